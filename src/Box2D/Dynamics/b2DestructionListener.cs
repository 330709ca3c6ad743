/*
 * Declares a callback with SayGoodbye overloads that take either a joint or a fixture.
 */
using UnityEngine;

namespace Box2D.Dynamics
{
	public interface b2DestructionListener
	{
		void SayGoodbye(b2Joint joint);
		void SayGoodbye(b2Fixture fixture);
	}
}
