/*
 * Declares value structs for per-body position and velocity, step settings, solver data and
 * profiling timings, plus callback interfaces for fixture queries and ray casts.
 */
using UnityEngine;
namespace Box2D.Dynamics
{
	struct b2Position
	{
		internal Vector2 c;
		internal float a;
	}

	struct b2Profile
	{
		internal float step;
		internal float collide;
		internal float solve;
		internal float solveInit;
		internal float solveVelocity;
		internal float solvePosition;
		internal float solveTOI;
	}

	public interface b2QueryCallback
	{
		bool ReportFixture(b2Fixture fixture);
	}

	public interface b2RayCastCallback
	{
		/// <summary>
		/// Receives the fixture together with a point, a normal and a fraction, and answers with a
		/// float.
		/// </summary>
		float ReportFixture(b2Fixture fixture,
			Vector2 point,
			Vector2 normal, float fraction);
	}


	/// <summary>
	/// Holds the same step, positions and velocities fields as b2ContactSolverDef, but has no
	/// contact list or count.
	/// </summary>
	struct b2SolverData
	{
		internal b2TimeStep step;
		internal b2Position[] positions;
		internal b2Velocity[] velocities;
	}

	struct b2TimeStep
	{
		internal float dt;
		internal float inv_dt;
		internal float dtRatio;
		internal int velocityIterations;
		internal int positionIterations;
		internal bool warmStarting;
	}

	struct b2Velocity
	{
		internal Vector2 v;
		internal float w;
	}

}
