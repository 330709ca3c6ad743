/*
 * Declares enums for joint kinds and limit states; e_unknownJoint and e_inactiveLimit take the
 * default value zero.
 */
namespace Box2D.Dynamics
{
	enum b2JointType
	{
		e_unknownJoint,
		e_revoluteJoint,
		e_prismaticJoint,
		e_distanceJoint,
		e_pulleyJoint,
		e_mouseJoint,
		e_gearJoint,
		e_wheelJoint,
		e_weldJoint,
		e_frictionJoint,
		e_ropeJoint
	}

	enum b2LimitState
	{
		e_inactiveLimit,
		e_atLowerLimit,
		e_atUpperLimit,
		e_equalLimits
	}

}
