/*
 * Abstract Box2D contact listener base: subclasses supply the four callbacks, and PhysicsSystem
 * calls reset before and handleContacts after each world step.
 */
using UnityEngine;
using System.Collections.Generic;

using Box2D;
using Box2D.Dynamics;
using Box2D.Collision;

using Foundation;

public abstract class PhysicsSystemContactListener: NSObject, b2ContactListener {
	protected List<b2Body> contactBodyList;
	protected bool hasContacts;

	public abstract void PostSolve(b2Contact contact, ref b2ContactImpulse impulse);
	public abstract void PreSolve(b2Contact contact, ref b2Manifold oldManifold);
	public abstract void BeginContact(b2Contact contact);
	public abstract void EndContact(b2Contact contact);

	public PhysicsSystemContactListener() {
		hasContacts = false;
	}
	~PhysicsSystemContactListener() {
	}
	
	/// <summary>
	/// Clears recorded bodies only when hasContacts is set.
	/// </summary>
	public virtual void reset() {
		if (hasContacts) {
			contactBodyList.Clear();
			hasContacts = false;
		}
	}
	
	public virtual void handleContacts() {
	}
}
