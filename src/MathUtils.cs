/*
 * Provides stateless 2D maths helpers built on Unity's Mathf, Vector2 and Random, together with
 * cocos2d point functions. The helpers cover random numbers, spring steps, angle wrapping and
 * comparison, direction vectors and the angle of a vector. Each degree variant converts its input
 * to radians and then applies the same formula as its radian twin. Randomness comes from Unity's
 * global generator.
 */
using System;
using UnityEngine;
using Cocos2D;

/// MathUtils

public static class MathUtils
{
	public const int TESTS = 0;

	/// Constants

	public const float		PI = 3.14159265358979323846264338327950288f;

	public const float  	TWO_PI = (2.0f * PI);
	public const float  	HALF_PI = (0.5f * PI);
	public const float		ONE_AND_A_HALF_PI = (1.5f * PI);

	public const float 		FLT_EPSILON = 1e-05f;

	/// Public modifiers

	/// MBRANDOM

	public static uint MBRANDOM_0_N (uint N) { return (uint)(UnityEngine.Random.Range (0, (int)N + 1)); }
	/// <summary>
	/// Unity's Random.value can return both 0 and 1.
	/// </summary>
	public static float MBRANDOM_0_1 () { return UnityEngine.Random.value; }
	/// <summary>
	/// The float Range overload includes both ends.
	/// </summary>
	public static float MBRANDOM_MINUS1_1 () { return UnityEngine.Random.Range (-1.0f, 1.0f); }

	/// MB_APPLY_SPRING

	public static void MB_APPLY_SPRING (ref Vector2 __position__, Vector2 __desiredPosition__, ref Vector2 __velocity__, float __springK__, float __springB__, float __dt__)
	{
		// Both reference arguments are updated. Velocity gains (−k·(position−desired) −
		// b·velocity)·dt, and position then moves by the whole new velocity, not velocity·dt.
		// Example: position (10,0), target (0,0), velocity 0, k 2, b 0.5, dt 0.1 gives velocity
		// (−2,0) and position (8,0).
		Vector2 oldPosition = __position__;
		__velocity__ = CGPointExtension.ccpAdd(
			__velocity__, 
			CGPointExtension.ccpMult(
				CGPointExtension.ccpSub(
					CGPointExtension.ccpMult(
						CGPointExtension.ccpSub(oldPosition, __desiredPosition__),
						(-__springK__)
					),
					CGPointExtension.ccpMult(
						__velocity__,
						__springB__
					)
				),
				__dt__
			)
		);
		__position__ = CGPointExtension.ccpAdd(oldPosition, __velocity__);
	}

	/// MB_APPLY_SPRING_MASS

	public static void MB_APPLY_SPRING_MASS (ref Vector2 __position__, Vector2 __desiredPosition__, ref Vector2 __velocity__,
			float __inverseMass__, float __springK__, float __springB__, float __dt__)
	{
		// Same step as MB_APPLY_SPRING, with dt scaled by the inverse mass. An inverse mass of 0
		// leaves velocity unchanged, while position still moves by it.
		Vector2 oldPosition = __position__;
		__velocity__ = CGPointExtension.ccpAdd(
			__velocity__, 
			CGPointExtension.ccpMult(
				CGPointExtension.ccpSub(
					CGPointExtension.ccpMult(
						CGPointExtension.ccpSub(oldPosition, __desiredPosition__),
						(-__springK__)
					),
					CGPointExtension.ccpMult(
						__velocity__,
						__springB__
					)
				),
				__dt__ * __inverseMass__
			)
		);
		__position__ = CGPointExtension.ccpAdd(oldPosition, __velocity__);
	}

	/// MB_SPEED_TO_ANGULAR

	public static float MB_SPEED_TO_ANGULAR (float __speed__, float __radius__)
	{
		// A radius of 0 follows float division, giving infinity or NaN.
		return __speed__ / __radius__;
	}

	/// MB_ANGULAR_TO_SPEED

	public static float MB_ANGULAR_TO_SPEED (float __angularSpeed__, float __radius__)
	{
		return __angularSpeed__ * __radius__;
	}

	/// b2Vec2Zero => cpPointZero

	public static Vector2 b2Vec2Zero()
	{
		return new Vector2();
	}

	/// Rotate

	public static Vector2 rotateVec2ByAngle (Vector2 v, float angle)
	{
		// Rotates counter-clockwise by a radian angle: (1,0) rotated by HALF_PI gives about (0,1).
		float cosine = cosf (angle);
		float sine = sinf (angle);
		return new Vector2 (v.x * cosine - v.y * sine, 
		                    v.x * sine + v.y * cosine);
	}

	public static Vector2 rotateVec2AroundPivotByAngle (Vector2 v, Vector2 pivot, float angle)
	{
		// Moves to pivot-relative coordinates, rotates, then moves back. f keeps the old x because
		// pivotV.x is overwritten before y is computed.
		Vector2 pivotV = v - pivot;
		float cosine = cosf (angle);
		float sine = sinf (angle);
		float f = pivotV.x;
		pivotV.x = f * cosine - pivotV.y * sine + pivot.x;
		pivotV.y = f * sine + pivotV.y * cosine + pivot.y;
		return pivotV;
	}

	/// Angle normalisers

	public static float normaliseAngleDegs (float angle)
	{
		// C# % keeps the sign of the dividend: −90 % 360 is −90, which the next line lifts to 270.
		angle = fmodf (angle, 360.0f);
		return angle >= 0.0f ? angle : angle + 360.0f;
	}

	public static float normaliseAngleRads (float angle)
	{
		angle = fmodf (angle, TWO_PI);
		return angle >= 0.0f ? angle : angle + TWO_PI;
	}

	/// Relative angle normalisers

	/// non-overloaded

	public static float normaliseRelativeAngleDegs (float angle)
	{
		angle = fmodf (angle, 360.0f);
		// Maps to [−180, 180): 190 gives −170, −190 gives 170, and 180 gives −180.
		return angle >= 0.0f ? (angle < 180.0f ? angle : angle - 360.0f)
		                     : (angle >= -180.0f ? angle : angle + 360.0f);
	}

	public static float normaliseRelativeAngleRads (float angle)
	{
		angle = fmodf (angle, TWO_PI);
		return angle >= 0.0f ? (angle < PI ? angle : angle - TWO_PI)
		                     : (angle >= -PI ? angle : angle + TWO_PI);
	}

	/// Angles relative to a centre

	public static float normaliseAngleDegsAroundCentre (float angle, float centre)
	{
		// Moves the angle by whole turns into [centre−180, centre+180). Example: angle 350 with
		// centre 0 gives floor(530/360) = 1, so the result is −10.
		return angle - 360.0f * Mathf.Floor((angle + 180.0f - centre) / 360.0f);
	}

	public static float normaliseAngleRadsAroundCentre (float angle, float centre)
	{
		return angle - TWO_PI * Mathf.Floor((angle + PI - centre) / TWO_PI);
	}

	public static float normalisedDiffAngleDegs (float start, float end)
	{
		// Gives the signed shortest turn from start to end. Example: start 350, end 10 gives
		// floor(−160/360) = −1, so 10 + 360 − 350 = 20.
		return end - 360.0f * Mathf.Floor((end + 180.0f - start) / 360.0f) - start;
	}

	public static float normalisedDiffAngleRads (float start, float end)
	{
		return end - TWO_PI * Mathf.Floor((end + PI - start) / TWO_PI) - start;
	}

	/// Angle containment checkers

	public static bool angleWithinAnglesDegs (float start, float angle, float end)
	{
		// Treats the arc as running upward from start to end, wrapping at most once. Example:
		// start 350, end 10, angle 5 become end 370 and angle 365, so the result is true.
		if (end < start) end += 360.0f;
		if (angle < start) angle += 360.0f;
		return (start <= angle && angle <= end);
	}

	public static bool angleWithinAnglesRads (float start, float angle, float end)
	{
		if (end < start) end += TWO_PI;	
		if (angle < start) angle += TWO_PI;
		return (start <= angle && angle <= end);
	}

	/// sincosf

	public static float cosf (float angle) { return Mathf.Cos (angle); }
	public static float sinf (float angle) { return Mathf.Sin (angle); }

	public static float atan2f (float y, float x) { return Mathf.Atan2 (y, x); }

	/// Gravity

	/// non-overloaded

	public static Vector2 gravityAtAngleDegs (float angle)
	{
		// A vector of length 10 pointing opposite the angle: 90° gives about (0, −10).
		angle = ccMacros.CC_DEGREES_TO_RADIANS(angle);
		return new Vector2(-10.0f * cosf (angle), -10.0f * sinf (angle));
	}

	public static Vector2 gravityAtAngleRads (float angle)
	{
		return new Vector2(-10.0f * cosf (angle), -10.0f * sinf (angle));
	}

	/// Compass

	/// non-overloaded

	public static Vector2 upAtAngleDegs (float angle)
	{
		// A unit vector at the angle. The down variants negate it, right turns it a quarter turn
		// clockwise, and left turns it a quarter turn counter-clockwise.
		angle = ccMacros.CC_DEGREES_TO_RADIANS(angle);
		return new Vector2(cosf (angle), sinf (angle));
	}

	public static Vector2 upAtAngleRads (float angle)
	{
		return new Vector2(cosf (angle), sinf (angle));
	}

	public static Vector2 downAtAngleDegs (float angle)
	{
		angle = ccMacros.CC_DEGREES_TO_RADIANS(angle);
		return new Vector2(-cosf (angle), -sinf (angle));
	}

	public static Vector2 downAtAngleRads (float angle)
	{
		return new Vector2(-cosf (angle), -sinf (angle));
	}

	public static Vector2 rightAtAngleDegs (float angle)
	{
		angle = ccMacros.CC_DEGREES_TO_RADIANS(angle);
		// Angle 0 gives (0, −1).
		return new Vector2(sinf (angle), -cosf (angle));
	}

	public static Vector2 rightAtAngleRads (float angle)
	{
		return new Vector2(sinf (angle), -cosf (angle));
	}

	// overloaded

	public static Vector2 rightAtPoint (Vector2 point)
	{
		// A quarter turn clockwise, then normalised: (0,1) gives (1,0).
		return CGPointExtension.ccpNormalize(new Vector2(point.y, -point.x));
	}
	
	public static Vector2 rightAtXY (float x, float y)
	{
		return CGPointExtension.ccpNormalize(new Vector2(y, -x));
	}

	/// non-overloaded

	public static Vector2 leftAtPoint (Vector2 point)
	{
		// A quarter turn counter-clockwise, then normalised: (1,0) gives (0,1).
		return CGPointExtension.ccpNormalize(new Vector2(-point.y, point.x));
	}
	
	public static Vector2 leftAtXY (float x, float y)
	{
		return CGPointExtension.ccpNormalize(new Vector2(-y, x));
	}

	public static Vector2 leftAtAngleDegs (float angle)
	{
		angle = ccMacros.CC_DEGREES_TO_RADIANS(angle);
		return new Vector2(-sinf (angle), cosf (angle));
	}

	public static Vector2 leftAtAngleRads (float angle)
	{
		return new Vector2(-sinf (angle), cosf (angle));
	}

	/// Angles

	/// non-overloaded

	public static float angleDegsAtXY(float x, float y)
	{
		// atan2 takes y first, so the result lies in (−180, 180]: (0,1) gives 90 and (−1,0) gives
		// 180.
		return ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.atan2f (y, x));
	}

	public static float angleRadsAtXY(float x, float y)
	{
		return MathUtils.atan2f (y, x);
	}

	/// overloaded

	public static float angleDegsAtPoint (Vector2 p) { return ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.atan2f (p.y, p.x)); }
	public static float angleRadsAtPoint (Vector2 p) { return MathUtils.atan2f (p.y, p.x); }

	/// Overriding fmodf as Unity3D's Mathf.Repeat function doesn't modulus

	public static float fmodf(float x, float y)
	{
		// The result keeps the sign of x: −370 % 360 is −10.
		return x % y;
	}
	
	/// Maths!

	public static float fabs(float angle) { return Mathf.Abs (angle); }

	public static float acosf(float angle) { return Mathf.Acos (angle); }
}
