/*
 * Plain holder stored as a body's user data, linking a numeric type tag, a game object and the
 * sprite that PhysicsSystem smooths and synchronises.
 */
using UnityEngine;
using System;

using Box2D;
using Box2D.Dynamics;

public class PhysicsSystemBinding {
	public uint type;
	public System.Object gameObject;
	public PhysicsSystemSynchronisable gameSprite;
	
	public PhysicsSystemBinding() {
		type = 0;
		gameObject = null;
		gameSprite = null;
	}
	
	public PhysicsSystemBinding(uint type, System.Object gameObject, PhysicsSystemSynchronisable gameSprite) {
		this.type = type;
		this.gameObject = gameObject;
		this.gameSprite = gameSprite;
	}
}
