/*
 * Applies a randomised force and torque to a Box2D body, with the force direction chosen by one of
 * four modes. The constructor reads a mode, force and torque ranges, a rotation offset and, for
 * the explicit and gravity-relative modes, a fixed direction; SetProperties then derives the
 * ranges. At apply time the direction is worked out for the mode, scaled by a random magnitude,
 * optionally turned by a random angle, and applied at the body's centre of mass together with a
 * separate random torque.
 */
using Box2D.Collision;
using Box2D.Dynamics;
using Foundation;
using System;
using UIKit;
using UnityEngine;


public class SimpleEffector : NSObject
{
	protected SimpleEffectorForceMode forceMode_;
	protected float forceMin_;
	protected float forceMax_;
	protected float forceRange_;
	protected float forceRotationOffset_;
	protected float forceRotationOffsetRange_;
	protected Vector2 forceDirection_;
	protected float torqueMin_;
	protected float torqueMax_;
	protected float torqueRange_;
	protected bool torqueReversable_;

	public SimpleEffector(NSDictionary effectorData)
	{
		Vector2 forceDirection = Vector2.zero;
		string forceModeString = (string)effectorData.objectForKey("force_mode");
		// A missing or unrecognised force_mode string falls back to explicit.
		SimpleEffectorForceMode forceMode = SimpleEffectorForceMode.SimpleEffectorForceModeExplicit;
		
		if (forceModeString == "gravity_relative")
		{
			forceMode = SimpleEffectorForceMode.SimpleEffectorForceModeGravityRelative;
		}
		else if (forceModeString == "repel")
		{
			forceMode = SimpleEffectorForceMode.SimpleEffectorForceModeRepel;
		}
		else if (forceModeString == "attract")
		{
			forceMode = SimpleEffectorForceMode.SimpleEffectorForceModeAttract;
		}
		
		float forceMin = 0.0f;
		float forceMax = 0.0f;
		float forceRotationOffset = 0.0f;
		
		if (effectorData.objectForKey("force") != null)
		{
			forceMin = NSValueExtensions.floatValue(effectorData.objectForKey("force"));
			forceMax = forceMin;
		}
		else if ((effectorData.objectForKey("force_min") != null) && (effectorData.objectForKey("force_max") != null))
		{
			forceMin = NSValueExtensions.floatValue(effectorData.objectForKey("force_min"));
			forceMax = NSValueExtensions.floatValue(effectorData.objectForKey("force_max"));
		}
		
		if (effectorData.objectForKey("force_rotation_offset") != null)
		{
			// Read in degrees, made non-negative, and stored in radians.
			forceRotationOffset = Cocos2D.ccMacros.CC_DEGREES_TO_RADIANS(Mathf.Abs(NSValueExtensions.floatValue(effectorData.objectForKey("force_rotation_offset"))));
		}
		else
		{
			forceRotationOffset = 0.0f;
		}
		
		// Repel and attract work out their direction from positions when the force is applied, so
		// no force_direction is read for them and the stored direction stays zero.
		if ((forceMode == SimpleEffectorForceMode.SimpleEffectorForceModeExplicit) ||
			(forceMode == SimpleEffectorForceMode.SimpleEffectorForceModeGravityRelative))
		{
			Vector2 temp = UIKit.UIGeometry.CGPointFromString((string)effectorData.objectForKey("force_direction"));
			forceDirection.Set(temp.x, temp.y);
		}
		
		float torqueMin = 0.0f;
		float torqueMax = 0.0f;
		
		if (effectorData.objectForKey("torque") != null)
		{
			torqueMin = NSValueExtensions.floatValue(effectorData.objectForKey("torque"));
			torqueMax = torqueMin;
		}
		else if ((effectorData.objectForKey("torque_min") != null) && (effectorData.objectForKey("torque_max") != null))
		{
			torqueMin = NSValueExtensions.floatValue(effectorData.objectForKey("torque_min"));
			torqueMax = NSValueExtensions.floatValue(effectorData.objectForKey("torque_max"));
		}
		
		bool torqueReversable = NSValueExtensions.boolValue(effectorData.objectForKey("torque_reversable"));

		SetProperties(forceMode, forceMin, forceMax, forceRotationOffset, forceDirection, torqueMin, torqueMax, torqueReversable);
	}

	public SimpleEffector(SimpleEffectorForceMode forceMode, float force, float forceRotationOffset, Vector2 forceDirection, float torque, bool torqueReversable)
		: this(forceMode, force, force, forceRotationOffset, forceDirection, torque, torque, torqueReversable)
	{
	}

	public SimpleEffector(SimpleEffectorForceMode forceMode, float forceMin, float forceMax, float forceRotationOffset, Vector2 forceDirection, float torqueMin, float torqueMax, bool torqueReversable)
	{
		SetProperties(forceMode, forceMin, forceMax, forceRotationOffset, forceDirection, torqueMin, torqueMax, torqueReversable);
	}

	public static SimpleEffector simpleEffectorWithDictionary(NSDictionary effectorData)
	{
		return new SimpleEffector(effectorData);
	}


	private void SetProperties(SimpleEffectorForceMode forceMode, float forceMin, float forceMax, float forceRotationOffset, Vector2 forceDirection, float torqueMin, float torqueMax, bool torqueReversable)
	{
		forceMode_ = forceMode;
		forceMin_ = forceMin;
		forceMax_ = forceMax;
		forceRange_ = forceMax_ - forceMin_;
		forceRotationOffset_ = forceRotationOffset;
		// Twice the offset, so the random turn ranges from plus the offset down to minus it.
		forceRotationOffsetRange_ = 2.0f * forceRotationOffset_;
		forceDirection_ = forceDirection;
		torqueMin_ = torqueMin;
		torqueMax_ = torqueMax;
		torqueRange_ = torqueMax_ - torqueMin_;
		torqueReversable_ = torqueReversable;
	}

	/// <summary>
	/// The source point is fromBody's position at the moment of the call.
	/// </summary>
	public void applyFromBodyToBody(b2Body fromBody, b2Body toBody)
	{
		Vector2 worldPosition = fromBody.GetPosition();
		applyFromWorldPositionToBody(worldPosition, toBody);
	}


	private void applyFromWorldPositionToBody(Vector2 worldPosition, b2Body body)
	{
		Vector2 forceDirection = Vector2.zero;
		
		switch (forceMode_)
		{
			case SimpleEffectorForceMode.SimpleEffectorForceModeRepel:
				// Points from the source to the body; Unity's Normalize gives a zero vector when
				// the two positions coincide, so no force results.
				forceDirection = body.GetPosition() - worldPosition;
				forceDirection.Normalize();
				break;
			
			case SimpleEffectorForceMode.SimpleEffectorForceModeAttract:
				forceDirection = worldPosition - body.GetPosition();
				forceDirection.Normalize();
				break;
			
			case SimpleEffectorForceMode.SimpleEffectorForceModeGravityRelative:
				forceDirection.Set(forceDirection_.x, forceDirection_.y);
				// The stored direction is turned by the angle MathUtils.angleRadsAtXY returns for
				// the source position, less a quarter turn.
				forceDirection = MathUtils.rotateVec2ByAngle(forceDirection, MathUtils.angleRadsAtXY(worldPosition.x, worldPosition.y) - (Mathf.PI * 0.5f));
				break;
			
			case SimpleEffectorForceMode.SimpleEffectorForceModeExplicit:
				// The stored vector is not normalised, so its length also scales the force.
				forceDirection = forceDirection_;
				break;

			default:
				break;
		}

		// The direction is scaled by the random magnitude; for force_min 10 and force_max 20 the
		// magnitude is 10 plus 10 times the draw.
		forceDirection *= (forceMin_ + MathUtils.MBRANDOM_0_1() * forceRange_);

		// With no rotation offset, both the turn and its random draw are skipped.
		if (forceRotationOffset_ > 0.00001f)
		{
			forceDirection = MathUtils.rotateVec2ByAngle(forceDirection, forceRotationOffset_ - MathUtils.MBRANDOM_0_1() * forceRotationOffsetRange_);
		}
		
		// When torque_reversable is set, a second draw above 0.5 keeps the sign and any other draw
		// flips it.
		float torque = (torqueMin_ + MathUtils.MBRANDOM_0_1() * torqueRange_) * (torqueReversable_ ? ((MathUtils.MBRANDOM_0_1() > 0.5f) ? 1.0f : -1.0f) : 1.0f);
		
		// Applying the force at the world centre adds no torque of its own, so spin comes only
		// from ApplyTorque.
		body.ApplyForce(forceDirection, body.GetWorldCenter());
		body.ApplyTorque(torque);
	}
}
