using System;
using UnityEngine;
using ApplicationServices;

namespace Cocos2D
{
	/// <summary>
	/// cocos2d's point helpers (CGPointExtension.h) over Vector2; angles are in radians.
	/// BeeLeaderMenuLayer calls ccp, ccpAdd, ccpMult, ccpNormalize and ccpRotateByAngle unqualified
	/// through `using static`, which imports no extension methods as plain calls, so those five are
	/// plain here and their extension forms live in Vector2CGPointExtension.
	/// </summary>
	public static class CGPointExtension
	{
		public static Vector2 ccp(float x, float y)					{ return new Vector2(x, y); }
		public static Vector2 ccpFromSize(CGSize s)					{ return new Vector2(s.width, s.height); }

		public static Vector2 ccpAdd(Vector2 v1, Vector2 v2)			{ return new Vector2(v1.x + v2.x, v1.y + v2.y); }
		public static Vector2 ccpSub(this Vector2 v1, Vector2 v2)		{ return new Vector2(v1.x - v2.x, v1.y - v2.y); }
		public static Vector2 ccpMult(Vector2 v, float s)				{ return new Vector2(v.x * s, v.y * s); }
		public static Vector2 ccpMidpoint(this Vector2 v1, Vector2 v2)	{ return ccpMult(ccpAdd(v1, v2), 0.5f); }
		public static float ccpDot(this Vector2 v1, Vector2 v2)		{ return v1.x * v2.x + v1.y * v2.y; }
		/// <summary>Rotated 90 degrees counter-clockwise.</summary>
		public static Vector2 ccpPerp(this Vector2 v)					{ return new Vector2(-v.y, v.x); }

		public static float ccpLengthSQ(this Vector2 v)				{ return ccpDot(v, v); }
		public static float ccpLength(this Vector2 v)					{ return (float) Math.Sqrt(ccpLengthSQ(v)); }
		public static float ccpDistance(this Vector2 v1, Vector2 v2)	{ return ccpLength(ccpSub(v1, v2)); }

		/// <summary>A zero vector gives (1, 0), as in cocos2d-x, rather than NaN.</summary>
		public static Vector2 ccpNormalize(Vector2 v)
		{
			float length = ccpLength(v);
			return length == 0 ? new Vector2(1, 0) : ccpMult(v, 1.0f / length);
		}

		/// <summary>The angle of v from the +X axis, counter-clockwise.</summary>
		public static float ccpToAngle(this Vector2 v)					{ return (float) Math.Atan2(v.y, v.x); }

		/// <summary>alpha 0 gives a, 1 gives b.</summary>
		public static Vector2 ccpLerp(this Vector2 a, Vector2 b, float alpha)
		{
			return ccpAdd(ccpMult(a, 1.0f - alpha), ccpMult(b, alpha));
		}

		/// <summary>v rotated counter-clockwise by angle round pivot.</summary>
		public static Vector2 ccpRotateByAngle(Vector2 v, Vector2 pivot, float angle)
		{
			Vector2 r = ccpSub(v, pivot);
			float cosa = (float) Math.Cos(angle), sina = (float) Math.Sin(angle);
			return new Vector2(r.x * cosa - r.y * sina + pivot.x, r.x * sina + r.y * cosa + pivot.y);
		}

		/// <summary>
		/// Bounds given the wrong way round are swapped first, so clampf(min, value, max) clamps
		/// value as well.
		/// </summary>
		public static float clampf(float value, float min_inclusive, float max_inclusive)
		{
			if (min_inclusive > max_inclusive)
				ccMacros.CC_SWAP(ref min_inclusive, ref max_inclusive);
			return value < min_inclusive ? min_inclusive : value < max_inclusive ? value : max_inclusive;
		}
	}

	/// <summary>
	/// Extension forms of the helpers that must stay plain in CGPointExtension.
	/// </summary>
	public static class Vector2CGPointExtension
	{
		public static Vector2 ccpAdd(this Vector2 v1, Vector2 v2)		{ return CGPointExtension.ccpAdd(v1, v2); }
		public static Vector2 ccpNormalize(this Vector2 v)				{ return CGPointExtension.ccpNormalize(v); }
		public static Vector2 ccpRotateByAngle(this Vector2 v, Vector2 pivot, float angle)
		{
			return CGPointExtension.ccpRotateByAngle(v, pivot, angle);
		}
	}
}
