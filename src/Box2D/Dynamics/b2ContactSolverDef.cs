/*
 * Groups a time step, a contact list with its count, and position and velocity arrays.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Box2D.Dynamics
{
	struct b2ContactSolverDef
	{
		internal b2TimeStep step;
		internal List<b2Contact> contacts;
		internal int count;
		internal b2Position[] positions;
		internal b2Velocity[] velocities;
	}

}
