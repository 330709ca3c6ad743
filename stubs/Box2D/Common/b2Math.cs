// Replaces Box2D, written from its callers: b2Transform and b2Rot (BLGameObject, Rotator, Wheel, PhysicsUtils),
// b2Math.b2Mul/b2Min/b2Max (PhysicsUtils, BLGameObject, src/Box2D/Collision/b2ChainShape.cs), plus the few
// vector helpers the rest of this stand-in uses.
using System;
using UnityEngine;

namespace Box2D.Common
{
	/// <summary>
	/// A rotation kept as the sine and cosine of its angle.
	/// </summary>
	public struct b2Rot
	{
		public float s;
		public float c;

		public b2Rot(float angle)
		{
			s = (float)Math.Sin(angle);
			c = (float)Math.Cos(angle);
		}

		public void Set(float angle)
		{
			s = (float)Math.Sin(angle);
			c = (float)Math.Cos(angle);
		}

		public float GetAngle()
		{
			return (float)Math.Atan2(s, c);
		}
	}

	/// <summary>
	/// A translation p and a rotation q; a new transform is the identity.
	/// </summary>
	public class b2Transform
	{
		public Vector2 p;
		public b2Rot q;

		public b2Transform()
		{
			SetIdentity();
		}

		internal b2Transform(Vector2 position, float angle)
		{
			p = position;
			q = new b2Rot(angle);
		}

		public void SetIdentity()
		{
			p = Vector2.zero;
			q = new b2Rot(0f);
		}
	}

	public static class b2Math
	{
		/// <summary>
		/// Rotates v by the transform's rotation, then moves it by its translation.
		/// </summary>
		public static Vector2 b2Mul(b2Transform T, Vector2 v)
		{
			return new Vector2(T.q.c * v.x - T.q.s * v.y + T.p.x, T.q.s * v.x + T.q.c * v.y + T.p.y);
		}

		/// <summary>
		/// The inverse of b2Mul: a world point into the transform's frame.
		/// </summary>
		internal static Vector2 b2MulT(b2Transform T, Vector2 v)
		{
			return b2MulT(T.q, v - T.p);
		}

		internal static Vector2 b2Mul(b2Rot q, Vector2 v)
		{
			return new Vector2(q.c * v.x - q.s * v.y, q.s * v.x + q.c * v.y);
		}

		internal static Vector2 b2MulT(b2Rot q, Vector2 v)
		{
			return new Vector2(q.c * v.x + q.s * v.y, -q.s * v.x + q.c * v.y);
		}

		public static Vector2 b2Min(Vector2 a, Vector2 b)
		{
			return new Vector2(Math.Min(a.x, b.x), Math.Min(a.y, b.y));
		}

		public static Vector2 b2Max(Vector2 a, Vector2 b)
		{
			return new Vector2(Math.Max(a.x, b.x), Math.Max(a.y, b.y));
		}

		internal static float b2Dot(Vector2 a, Vector2 b)
		{
			return a.x * b.x + a.y * b.y;
		}

		internal static float b2Cross(Vector2 a, Vector2 b)
		{
			return a.x * b.y - a.y * b.x;
		}

		/// <summary>
		/// Cross of a vector and a scalar: the vector turned clockwise and scaled.
		/// </summary>
		internal static Vector2 b2Cross(Vector2 a, float s)
		{
			return new Vector2(s * a.y, -s * a.x);
		}

		/// <summary>
		/// Cross of a scalar and a vector: the vector turned counter-clockwise and scaled, e.g. the
		/// velocity w x r of a point r turning at w.
		/// </summary>
		internal static Vector2 b2Cross(float s, Vector2 a)
		{
			return new Vector2(-s * a.y, s * a.x);
		}

		internal static float b2Clamp(float a, float low, float high)
		{
			return Math.Max(low, Math.Min(a, high));
		}
	}

	/// <summary>
	/// Box2D's tuning constants, in metres (physics units), seconds and radians.
	/// </summary>
	internal static class b2Settings
	{
		// Collision and constraint tolerance; shapes may sink this far into each other at rest.
		internal const float b2_linearSlop = 0.005f;
		internal const float b2_angularSlop = 2.0f / 180.0f * (float)Math.PI;
		// Skin around polygons and edges.
		internal const float b2_polygonRadius = 2.0f * b2_linearSlop;
		// Contact pairs are kept while their boxes, grown by this much, overlap.
		internal const float b2_aabbExtension = 0.1f;
		internal const float b2_maxLinearCorrection = 0.2f;
		internal const float b2_maxAngularCorrection = 8.0f / 180.0f * (float)Math.PI;
		internal const float b2_maxTranslation = 2.0f;
		internal const float b2_maxRotation = 0.5f * (float)Math.PI;
		// Fraction of the overlap removed per position iteration.
		internal const float b2_baumgarte = 0.2f;
		// Approach speeds below this bounce inelastically.
		internal const float b2_velocityThreshold = 1.0f;
	}
}
