// Replaces Box2D, written from its callers: b2Filter (Rooster, GameContactListener), b2FixtureDef (PhysicsUtils,
// Flower), b2Fixture's list walk, sensor flag, user data and filter data (Balloon, Bird, Cloud, GroundEnemy,
// Hunter, Pickup, RoboCam, Rooster, SteamCloud, Wheel, GameContactListener, LevelRayCast, Structure).
using System;
using Box2D.Collision;
using UnityEngine;

namespace Box2D.Dynamics
{
	/// <summary>
	/// Which fixtures may touch: the same non-zero group always (positive) or never (negative)
	/// collides; otherwise each category must be in the other's mask. Starts as category 1 in a
	/// mask of all.
	/// </summary>
	public struct b2Filter
	{
		public ushort categoryBits;
		public ushort maskBits;
		public short groupIndex;

		public b2Filter()
		{
			categoryBits = 0x0001;
			maskBits = 0xFFFF;
			groupIndex = 0;
		}
	}

	public class b2FixtureDef
	{
		public b2Shape shape;
		public float friction = 0.2f;
		public float restitution = 0.0f;
		public float density = 0.0f;
		public bool isSensor = false;
		public b2Filter filter = new b2Filter();
	}

	/// <summary>
	/// A shape attached to a body, with its own copy of the definition's shape.
	/// </summary>
	public class b2Fixture
	{
		internal b2Body m_body;
		internal b2Fixture m_next;
		internal b2Shape m_shape;
		internal float m_density;
		internal float m_friction;
		internal float m_restitution;
		internal bool m_isSensor;
		internal b2Filter m_filter;
		internal object m_userData;
		// World boxes of the shape's children, grown by b2_aabbExtension; refreshed every step.
		internal b2AABB[] m_aabbs;

		internal b2Fixture(b2Body body, b2FixtureDef def)
		{
			m_body = body;
			m_shape = def.shape.Clone();
			m_density = def.density;
			m_friction = def.friction;
			m_restitution = def.restitution;
			m_isSensor = def.isSensor;
			m_filter = def.filter;
			m_aabbs = new b2AABB[m_shape.GetChildCount()];
		}

		public b2Fixture GetNext()
		{
			return m_next;
		}

		public b2Body GetBody()
		{
			return m_body;
		}

		public bool IsSensor()
		{
			return m_isSensor;
		}

		public object GetUserData()
		{
			return m_userData;
		}

		public void SetUserData(object data)
		{
			m_userData = data;
		}

		public b2Filter GetFilterData()
		{
			return m_filter;
		}

		/// <summary>
		/// Takes effect at the next step, which ends contacts the new filter no longer allows.
		/// </summary>
		public void SetFilterData(b2Filter filter)
		{
			m_filter = filter;
		}

		internal void ComputeAABBs()
		{
			Vector2 r = new Vector2(Box2D.Common.b2Settings.b2_aabbExtension, Box2D.Common.b2Settings.b2_aabbExtension);
			for (int i = 0; i < m_aabbs.Length; i++)
			{
				m_shape.ComputeAABB(ref m_aabbs[i], m_body.m_xf, i);
				m_aabbs[i].lowerBound -= r;
				m_aabbs[i].upperBound += r;
			}
		}
	}
}
