/*
 * Destruction listener with empty callbacks; PhysicsSystem calls reset before and
 * handleDestructions after each world step, both overridable.
 */
using UnityEngine;

using Box2D;
using Box2D.Dynamics;

using Foundation;

public class PhysicsSystemDestructionListener : b2DestructionListener {
	public PhysicsSystemDestructionListener() {
	}
	~PhysicsSystemDestructionListener() {
	}

	public void SayGoodbye(b2Joint joint) {
	}
	public void SayGoodbye(b2Fixture fixture) {
	}

	public virtual void reset() {
	}
	public virtual void handleDestructions() {
	}
}
