/*
 * Base for per-step controllers holding a body list; PhysicsSystem calls step with the step length
 * before or after the world step. hasBodies stays true while the list is non-empty.
 */
using UnityEngine;
using System.Collections.Generic;

using Box2D.Dynamics;
using Foundation;

public class PhysicsSystemController : NSObject {
	public bool hasBodies;
	public List<b2Body> bodyList = new List<b2Body>();

	public PhysicsSystemController() {
		hasBodies = false;
	}
	~PhysicsSystemController() {
		
	}
	
	public void addBody(b2Body body) {
		bodyList.Add(body);
		hasBodies = true;
	}
	public void removeBody(b2Body body) {
		bodyList.Remove(body);
		if (bodyList.Count == 0) hasBodies = false;
	}
	
	private void reset() {
		if (hasBodies) {
			bodyList.Clear();
			hasBodies = false;
		}
	}
	
	public virtual void step(float dt) {
	}
}
