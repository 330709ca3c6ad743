/*
 * Reads a projectile component's settings from a dictionary and keeps each quantity as a fixed
 * value or a min/max range, from which callers draw a random delay, speed, spin and count. For
 * each quantity the constructor picks a single value, a min/max pair, or a default, and stores max
 * minus min as a range. The random methods all compute min plus the MathUtils.MBRANDOM_0_1 draw
 * times that range, so they read the Min and Range fields and never Max. The delay_ field is a
 * countdown that update consumes and resetDelay refills with a new draw.
 */
using System;
using UnityEngine;
using Foundation;


public class ProjectileData : NSObject
{
	protected int type_;
	/// <summary>
	/// False when the offset key is absent and also when it parses to the origin, so a zero offset
	/// counts as no offset.
	/// </summary>
	protected bool hasOffset_;
	protected Vector2 offset_;
	/// <summary>
	/// Read only when an offset key exists; otherwise it keeps its default of false.
	/// </summary>
	protected bool useOffsetAsRange_;
	protected float delay_;
	protected float delayMin_;
	protected float delayMax_;
	/// <summary>
	/// The constructor sets this to delayMax_ minus delayMin_, but the property setters change each
	/// field on its own, so setting DelayMax alone leaves randomDelay unchanged.
	/// </summary>
	protected float delayRange_;
	protected float velocityMin_;
	protected float velocityMax_;
	protected float velocityRange_;
	protected float angularVelocityMin_;
	protected float angularVelocityMax_;
	protected float angularVelocityRange_;
	protected float targetLeadTime_;
	protected Vector2 targetOffset_;
	protected int countMin_;
	protected int countMax_;
	protected int countRange_;
	/// <summary>
	/// Read directly, or in gravity mode derived as directionGravityMax_ minus
	/// directionGravityMin_; it stays zero when neither form is given.
	/// </summary>
	protected float directionOffsetRange_;
	protected bool directionGravityRelative_;
	protected float directionGravityMin_;
	protected float directionGravityMax_;

	public ProjectileData(NSDictionary componentData)
	{
		type_ = NSValueExtensions.intValue(componentData.objectForKey("type"));

		hasOffset_ = (componentData.objectForKey("offset") != null) ? true : false;

		if (!hasOffset_)
		{
			offset_ = Vector2.zero;
		}
		else
		{
			// CGPointFromString parses a "{x, y}" string, and the offset is kept in the units
			// given, unlike target_offset, which is converted with PIXELS_TO_PHYSICS.
			offset_ = UIKit.UIGeometry.CGPointFromString((string)componentData.objectForKey("offset"));

			if (ApplicationServices.CGGeometry.CGPointEqualToPoint(offset_, Vector2.zero))
			{
				hasOffset_ = false;
			}

			if (componentData.objectForKey("use_offset_as_range") != null)
			{
				useOffsetAsRange_ = NSValueExtensions.boolValue(componentData.objectForKey("use_offset_as_range"));
			}
		}

		// A single value wins over a min/max pair, and the pair is used only when both keys exist,
		// so a lone delay_min or delay_max falls through to the default of one with no range. For
		// example, delay_min 0.5 and delay_max 2 give a range of 1.5, so randomDelay returns 0.5
		// plus 1.5 times the draw.
		if (componentData.objectForKey("delay") != null)
		{
			delayMin_ = NSValueExtensions.floatValue(componentData.objectForKey("delay"));
			delayMax_ = delayMin_;
			delayRange_ = 0.0f;
		}
		else if ((componentData.objectForKey("delay_min") != null) && (componentData.objectForKey("delay_max") != null))
		{
			delayMin_ = NSValueExtensions.floatValue(componentData.objectForKey("delay_min"));
			delayMax_ = NSValueExtensions.floatValue(componentData.objectForKey("delay_max"));
			delayRange_ = delayMax_ - delayMin_;
		}
		else
		{
			delayMin_ = 1.0f;
			delayMax_ = 1.0f;
			delayRange_ = 0.0f;
		}

		// Given speeds are converted with PhysicsSystem.PIXELS_TO_PHYSICS, but the default of one
		// is stored unconverted.
		if (componentData.objectForKey("velocity") != null)
		{
			velocityMin_ = PhysicsSystem.PIXELS_TO_PHYSICS(NSValueExtensions.floatValue(componentData.objectForKey("velocity")));
			velocityMax_ = velocityMin_;
			velocityRange_ = 0.0f;
		}
		else if ((componentData.objectForKey("velocity_min") != null) && (componentData.objectForKey("velocity_max") != null))
		{
			velocityMin_ = PhysicsSystem.PIXELS_TO_PHYSICS(NSValueExtensions.floatValue(componentData.objectForKey("velocity_min")));
			velocityMax_ = PhysicsSystem.PIXELS_TO_PHYSICS(NSValueExtensions.floatValue(componentData.objectForKey("velocity_max")));
			velocityRange_ = velocityMax_ - velocityMin_;
		}
		else
		{
			velocityMin_ = 1.0f;
			velocityMax_ = 1.0f;
			velocityRange_ = 0.0f;
		}

		// Angles are read in degrees and kept in radians; with no key the default spans minus pi
		// to pi, a range of 2 pi.
		if (componentData.objectForKey("angular_velocity") != null)
		{
			angularVelocityMin_ = Cocos2D.ccMacros.CC_DEGREES_TO_RADIANS(NSValueExtensions.floatValue(componentData.objectForKey("angular_velocity")));
			angularVelocityMax_ = angularVelocityMin_;
			angularVelocityRange_ = 0.0f;
		}
		else if ((componentData.objectForKey("angular_velocity_min") != null) && (componentData.objectForKey("angular_velocity_max") != null))
		{
			angularVelocityMin_ = Cocos2D.ccMacros.CC_DEGREES_TO_RADIANS(NSValueExtensions.floatValue(componentData.objectForKey("angular_velocity_min")));
			angularVelocityMax_ = Cocos2D.ccMacros.CC_DEGREES_TO_RADIANS(NSValueExtensions.floatValue(componentData.objectForKey("angular_velocity_max")));
			angularVelocityRange_ = angularVelocityMax_ - angularVelocityMin_;
		}
		else
		{
			angularVelocityMin_ = -Mathf.PI;
			angularVelocityMax_ = Mathf.PI;
			angularVelocityRange_ = Mathf.PI * 2.0f;
		}

		if (componentData.objectForKey("target_lead_time") != null)
		{
			targetLeadTime_ = NSValueExtensions.floatValue(componentData.objectForKey("target_lead_time"));
		}
		else
		{
			targetLeadTime_ = 0.0f;
		}

		if (componentData.objectForKey("target_offset") != null)
		{
			Vector2 temp = UIKit.UIGeometry.CGPointFromString((string)componentData.objectForKey("target_offset"));
			targetOffset_.Set(	PhysicsSystem.PIXELS_TO_PHYSICS(temp.x),
								PhysicsSystem.PIXELS_TO_PHYSICS(temp.y));
		}
		else
		{
			targetOffset_.Set(	0.0f, 0.0f);
		}

		// Same precedence as delay; count_min 2 and count_max 5 store a range of 3, which
		// randomCount passes to MathUtils.MBRANDOM_0_N.
		if (componentData.objectForKey("count") != null)
		{
			countMin_ = NSValueExtensions.intValue(componentData.objectForKey("count"));
			countMax_ = countMin_;
			countRange_ = 0;
		}
		else if ((componentData.objectForKey("count_min") != null) && (componentData.objectForKey("count_max") != null))
		{
			countMin_ = NSValueExtensions.intValue(componentData.objectForKey("count_min"));
			countMax_ = NSValueExtensions.intValue(componentData.objectForKey("count_max"));
			countRange_ = countMax_ - countMin_;
		}
		else
		{
			countMin_ = 1;
			countMax_ = 1;
			countRange_ = 0;
		}

		// A direction_offset_range key takes priority and leaves directionGravityRelative_ false
		// and both gravity limits at zero; the gravity pair applies only when both limits exist.
		if (componentData.objectForKey("direction_offset_range") != null)
		{
			directionOffsetRange_ = NSValueExtensions.floatValue(componentData.objectForKey("direction_offset_range"));
		}
		else if ((componentData.objectForKey("direction_gravity_min") != null) && (componentData.objectForKey("direction_gravity_max") != null))
		{
			directionGravityRelative_ = true;
			directionGravityMin_ = NSValueExtensions.floatValue(componentData.objectForKey("direction_gravity_min"));
			directionGravityMax_ = NSValueExtensions.floatValue(componentData.objectForKey("direction_gravity_max"));
			directionOffsetRange_ = directionGravityMax_ - directionGravityMin_;
		}

		// Has to run after the delay fields above are set, because randomDelay reads delayMin_ and
		// delayRange_.
		delay_ = randomDelay();
	}

	public int Type
	{
		get { return type_; }
		set { type_ = value; }
	}
	public bool HasOffset
	{
		get { return hasOffset_; }
		set { hasOffset_ = value; }
	}
	public bool UseOffsetAsRange
	{
		get	{ return useOffsetAsRange_; }
		set	{ useOffsetAsRange_ = value; }
	}
	public Vector2 Offset
	{
		get { return offset_; }
		set { offset_ = value; }
	}
	public float Delay
	{
		get { return delay_; }
		set { delay_ = value; }
	}
	public float DelayMin
	{
		get { return delayMin_; }
		set { delayMin_ = value; }
	}
	public float DelayMax
	{
		get { return delayMax_; }
		set { delayMax_ = value; }
	}
	public float DelayRange
	{
		get { return delayRange_; }
		set { delayRange_ = value; }
	}
	public float VelocityMin
	{
		get { return velocityMin_; }
		set { velocityMin_ = value; }
	}
	public float VelocityMax
	{
		get { return velocityMax_; }
		set { velocityMax_ = value; }
	}
	public float VelocityRange
	{
		get { return velocityRange_; }
		set { velocityRange_ = value; }
	}
	public float AngularVelocityMin
	{
		get { return angularVelocityMin_; }
		set { angularVelocityMin_ = value; }
	}
	public float AngularVelocityMax
	{
		get { return angularVelocityMax_; }
		set { angularVelocityMax_ = value; }
	}
	public float AngularVelocityRange
	{
		get { return angularVelocityRange_; }
		set { angularVelocityRange_ = value; }
	}
	public float TargetLeadTime
	{
		get { return targetLeadTime_; }
		set { targetLeadTime_ = value; }
	}
	public Vector2 TargetOffset
	{
		get { return targetOffset_; }
		set { targetOffset_ = value; }
	}
	public int CountMin
	{
		get { return countMin_; }
		set { countMin_ = value; }
	}
	public int CountMax
	{
		get { return countMax_; }
		set { countMax_ = value; }
	}
	public int CountRange
	{
		get { return countRange_; }
		set { countRange_ = value; }
	}
	public float DirectionOffsetRange
	{
		get { return directionOffsetRange_; }
		set { directionOffsetRange_ = value; }
	}
	public bool DirectionGravityRelative
	{
		get { return directionGravityRelative_; }
		set { directionGravityRelative_ = value; }
	}
	public float DirectionGravityMin
	{
		get { return directionGravityMin_; }
		set { directionGravityMin_ = value; }
	}
	public float DirectionGravityMax
	{
		get { return directionGravityMax_; }
		set { directionGravityMax_ = value; }
	}

	public static ProjectileData componentWithDictionary(NSDictionary componentData)
	{
		return new ProjectileData(componentData);
	}

	public void setTargetOffset(Vector2 targetOffset)
	{
		targetOffset_ = targetOffset;
	}

	public float randomDelay()
	{
		return delayMin_ + MathUtils.MBRANDOM_0_1() * delayRange_;
	}

	public float randomVelocity()
	{
		return velocityMin_ + MathUtils.MBRANDOM_0_1() * velocityRange_;
	}

	public float randomAngularVelocity()
	{
		return angularVelocityMin_ + MathUtils.MBRANDOM_0_1() * angularVelocityRange_;
	}

	/// <summary>
	/// The range is cast to uint for MathUtils.MBRANDOM_0_N and the result is added to countMin_.
	/// </summary>
	public int randomCount()
	{
		return countMin_ + (int)MathUtils.MBRANDOM_0_N((uint)countRange_);
	}

	/// <summary>
	/// Starts a new countdown; update never refills delay_, so callers call this after update
	/// reports the delay has run out.
	/// </summary>
	public void resetDelay()
	{
		delay_ = randomDelay();
	}

	/// <summary>
	/// Subtracts dt and returns true once delay_ drops below 0.00001, and keeps returning true
	/// until resetDelay is called. Starting at 1.0 with dt 0.4, delay_ goes to 0.6, then 0.2, then
	/// -0.2, and only the third call returns true.
	/// </summary>
	public bool update(float dt)
	{
		delay_ -= dt;
		return (delay_ < 0.00001f);
	}
}
