using UnityEngine;
using System.Linq;

using Foundation;
using Box2D;
using Box2D.Dynamics;
using Box2D.Collision;

public class PhysicsSystemUtils : NSObject {
	public PhysicsSystemUtils() {
		
	}
	
	/// <summary>
	/// Same as PhysicsSystem.createWorldWalls but for any world; note the parameter order is
	/// bottom, left, top, right.
	/// </summary>
	public static void createWorldWalls(b2World world, b2Body groundBody, float bottom, float left, float top, float right, float thickness, bool useOverlap) {
		
		if (groundBody == null) {
			b2BodyDef bodyDef = b2BodyDef.Allocate();
			bodyDef.position.Set(left, bottom);
			groundBody = world.CreateBody(bodyDef);
		}
		
		b2PolygonShape polyShape = new b2PolygonShape();
		
		float halfThickness = 0.5f * thickness;
		
		float width = right - left;
		float height = top - bottom;
		
		float halfWidth = 0.5f * width;
		float halfHeight = 0.5f * height;
		
		// shapes use the local position and rotation from the parent!
		if (useOverlap) {
			polyShape.SetAsBox(halfWidth + thickness, halfThickness, new Vector2(halfWidth, -halfThickness), 0.0f);
		} else {
			polyShape.SetAsBox(halfWidth, halfThickness, new Vector2(halfWidth, -halfThickness), 0.0f);
		}
		groundBody.CreateFixture(polyShape, 0.0f);
		
		if (useOverlap) {
			polyShape.SetAsBox(halfWidth + thickness, halfThickness, new Vector2(halfWidth, height + halfThickness), 0.0f);
		} else {
			polyShape.SetAsBox(halfWidth, halfThickness, new Vector2(halfWidth, height + halfThickness), 0.0f);
		}
		groundBody.CreateFixture(polyShape, 0.0f);
		
		if (useOverlap) {
			polyShape.SetAsBox(halfThickness, halfHeight + thickness, new Vector2(-halfThickness, halfHeight), 0.0f);
		} else {
			polyShape.SetAsBox(halfThickness, halfHeight, new Vector2(-halfThickness, halfHeight), 0.0f);
		}
		groundBody.CreateFixture(polyShape, 0.0f);
		
		if (useOverlap) {
			polyShape.SetAsBox(halfThickness, halfHeight + thickness, new Vector2(width + halfThickness, halfHeight), 0.0f);
		} else {
			polyShape.SetAsBox(halfThickness, halfHeight, new Vector2(width + halfThickness, halfHeight), 0.0f);
		}
		groundBody.CreateFixture(polyShape, 0.0f);
	}
	
	// torque functions
	
	public static float torqueToRotateBodyToAngle(b2Body body, float desiredAngle, float maxTorque) {
		float w = body.GetAngularVelocity();
		float i = body.GetInertia();
		float a = body.GetAngle();
		
		//  compute the difference as an angle in the range [0, 2*PI)
		float ecartAngle = MathUtils.fmodf(desiredAngle - a, Mathf.PI * 2);
		if (ecartAngle < 0) {
			ecartAngle += Mathf.PI * 2;
		}

		// amount of time to decelerate when braking is applied is equal to w * i / |T|, assuming constant decceleration
		// the angular distance traveled is the area of the trapezoidal shaped v = factor * w (factor < 1)
		float angleTravelledDuringStop = (w < 0 ? -1 : 1) * w * w * i / (2 * maxTorque);
		angleTravelledDuringStop = MathUtils.fmodf(angleTravelledDuringStop, Mathf.PI * 2);
		if (angleTravelledDuringStop < 0) {
			angleTravelledDuringStop += Mathf.PI * 2;
		}
		
		float torque = maxTorque;
		
		// A gap above PI is reached faster by turning the negative way.
		if (ecartAngle > Mathf.PI) {
			torque = -torque;
		}
		if (w < 0) {
			if (ecartAngle >= angleTravelledDuringStop) {
				// w<0, A>A stop, rotation +, t+
				torque = -torque;
			} else {
				// w<0, A<A stop, rotation -, t-
			}
		} else {
			if (ecartAngle <= angleTravelledDuringStop) {
				// w>0, A<A stop, rotation -, t-
				torque = -torque;
			} else {
				// w>0, A>A stop, rotation +, t+
			}
		}
		
		return torque;
	}
}
