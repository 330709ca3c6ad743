// Replaces Box2D, written from its callers: b2BodyType and b2BodyDef (every game object's body set-up, PhysicsSystem),
// b2Body's pose, velocities, forces, mass, type, user data and fixture list (PhysicsSprite, PhysicsSystem, the
// gravity, anti-gravity and auto-stop controllers, SimpleEffector, BeeLeaderGameLayer, Structure, Balloon, Crane,
// Cart, Pickup, RoboCam, PhysicsSystemUtils).
using System;
using System.Collections.Generic;
using Box2D.Collision;
using Box2D.Common;
using UnityEngine;

namespace Box2D.Dynamics
{
	/// <summary>
	/// Static bodies never move; kinematic bodies move only by their set velocity; dynamic bodies
	/// are moved by forces and contacts.
	/// </summary>
	public enum b2BodyType
	{
		b2_staticBody = 0,
		b2_kinematicBody,
		b2_dynamicBody
	}

	public class b2BodyDef
	{
		public b2BodyType type = b2BodyType.b2_staticBody;
		public Vector2 position = Vector2.zero;
		public float angle = 0.0f;
		public float linearDamping = 0.0f;
		public float angularDamping = 0.0f;
		public float gravityScale = 1.0f;
		public bool allowSleep = true;

		/// <summary>
		/// A new definition: a static body at the origin.
		/// </summary>
		public static b2BodyDef Allocate()
		{
			return new b2BodyDef();
		}
	}

	public class b2Body
	{
		private static int nextBodyId = 0;

		internal int m_bodyId;
		internal b2BodyType m_type;
		internal b2World m_world;
		internal b2Body m_prev;
		internal b2Body m_next;
		internal b2Fixture m_fixtureList;
		internal List<b2Joint> m_joints = new List<b2Joint>();

		// The origin's pose, and the centre of mass in the body frame and in the world.
		internal b2Transform m_xf;
		internal Vector2 m_localCenter;
		internal Vector2 m_center;
		internal float m_angle;

		internal Vector2 m_linearVelocity;
		internal float m_angularVelocity;
		internal Vector2 m_force;
		internal float m_torque;

		internal float m_mass;
		internal float m_invMass;
		// Rotational inertia about the centre of mass.
		internal float m_I;
		internal float m_invI;

		internal float m_linearDamping;
		internal float m_angularDamping;
		internal float m_gravityScale;
		internal object m_userData;

		// Slot in the solver's position and velocity arrays during a step.
		internal int m_islandIndex;

		internal b2Body(b2BodyDef bd, b2World world)
		{
			m_bodyId = nextBodyId++;
			m_world = world;
			m_type = bd.type;
			m_xf = new b2Transform(bd.position, bd.angle);
			m_localCenter = Vector2.zero;
			m_center = bd.position;
			m_angle = bd.angle;
			m_linearDamping = bd.linearDamping;
			m_angularDamping = bd.angularDamping;
			m_gravityScale = bd.gravityScale;
			if (m_type == b2BodyType.b2_dynamicBody)
			{
				m_mass = 1.0f;
				m_invMass = 1.0f;
			}
		}

		public b2Fixture CreateFixture(b2FixtureDef def)
		{
			b2Fixture fixture = new b2Fixture(this, def);
			fixture.m_next = m_fixtureList;
			m_fixtureList = fixture;
			if (fixture.m_density > 0.0f)
			{
				ResetMassData();
			}
			return fixture;
		}

		public b2Fixture CreateFixture(b2Shape shape, float density)
		{
			b2FixtureDef def = new b2FixtureDef();
			def.shape = shape;
			def.density = density;
			return CreateFixture(def);
		}

		/// <summary>
		/// The most recently created fixture first.
		/// </summary>
		public b2Fixture GetFixtureList()
		{
			return m_fixtureList;
		}

		public b2Body GetNext()
		{
			return m_next;
		}

		public b2World GetWorld()
		{
			return m_world;
		}

		public object GetUserData()
		{
			return m_userData;
		}

		public void SetUserData(object data)
		{
			m_userData = data;
		}

		public new b2BodyType GetType()
		{
			return m_type;
		}

		/// <summary>
		/// Recomputes the mass for the new type; a body made static stops.
		/// </summary>
		public void SetType(b2BodyType type)
		{
			if (m_type == type)
			{
				return;
			}
			m_type = type;
			ResetMassData();
			if (m_type == b2BodyType.b2_staticBody)
			{
				m_linearVelocity = Vector2.zero;
				m_angularVelocity = 0.0f;
			}
			m_force = Vector2.zero;
			m_torque = 0.0f;
		}

		/// <summary>
		/// This world has no deactivated bodies.
		/// </summary>
		public bool IsActive()
		{
			return true;
		}

		/// <summary>
		/// This world never puts bodies to sleep.
		/// </summary>
		public bool IsAwake()
		{
			return true;
		}

		/// <summary>
		/// The body origin's position.
		/// </summary>
		public Vector2 GetPosition()
		{
			return m_xf.p;
		}

		public float GetAngle()
		{
			return m_angle;
		}

		public void SetTransform(Vector2 position, float angle)
		{
			m_xf.p = position;
			m_xf.q.Set(angle);
			m_angle = angle;
			m_center = b2Math.b2Mul(m_xf, m_localCenter);
		}

		public Vector2 GetWorldCenter()
		{
			return m_center;
		}

		public Vector2 GetWorldPoint(Vector2 localPoint)
		{
			return b2Math.b2Mul(m_xf, localPoint);
		}

		public Vector2 GetLocalPoint(Vector2 worldPoint)
		{
			return b2Math.b2MulT(m_xf, worldPoint);
		}

		internal Vector2 GetLocalVector(Vector2 worldVector)
		{
			return b2Math.b2MulT(m_xf.q, worldVector);
		}

		public Vector2 GetLinearVelocity()
		{
			return m_linearVelocity;
		}

		/// <summary>
		/// Static bodies keep still.
		/// </summary>
		public void SetLinearVelocity(Vector2 v)
		{
			if (m_type == b2BodyType.b2_staticBody)
			{
				return;
			}
			m_linearVelocity = v;
		}

		public float GetAngularVelocity()
		{
			return m_angularVelocity;
		}

		public void SetAngularVelocity(float w)
		{
			if (m_type == b2BodyType.b2_staticBody)
			{
				return;
			}
			m_angularVelocity = w;
		}

		/// <summary>
		/// Adds a force at a world point for the next step; off the centre of mass it also turns
		/// the body. Only dynamic bodies take forces.
		/// </summary>
		public void ApplyForce(Vector2 force, Vector2 point)
		{
			if (m_type != b2BodyType.b2_dynamicBody)
			{
				return;
			}
			m_force += force;
			m_torque += b2Math.b2Cross(point - m_center, force);
		}

		public void ApplyTorque(float torque)
		{
			if (m_type != b2BodyType.b2_dynamicBody)
			{
				return;
			}
			m_torque += torque;
		}

		public float GetMass()
		{
			return m_mass;
		}

		/// <summary>
		/// Rotational inertia about the body origin.
		/// </summary>
		public float GetInertia()
		{
			return m_I + m_mass * b2Math.b2Dot(m_localCenter, m_localCenter);
		}

		public float GetGravityScale()
		{
			return m_gravityScale;
		}

		/// <summary>
		/// Overrides the mass the fixtures give a dynamic body, until a fixture with density is
		/// added; massData.I is about the body origin.
		/// </summary>
		public void SetMassData(b2MassData massData)
		{
			if (m_type != b2BodyType.b2_dynamicBody)
			{
				return;
			}
			m_mass = massData.mass > 0.0f ? massData.mass : 1.0f;
			m_invMass = 1.0f / m_mass;
			m_I = 0.0f;
			m_invI = 0.0f;
			if (massData.I > 0.0f)
			{
				m_I = massData.I - m_mass * b2Math.b2Dot(massData.center, massData.center);
				m_invI = m_I > 0.0f ? 1.0f / m_I : 0.0f;
			}
			MoveCenter(massData.center);
		}

		/// <summary>
		/// Mass, centre and inertia from the fixtures' densities. A dynamic body without any gets a
		/// mass of 1; static and kinematic bodies have none.
		/// </summary>
		internal void ResetMassData()
		{
			m_mass = 0.0f;
			m_invMass = 0.0f;
			m_I = 0.0f;
			m_invI = 0.0f;
			if (m_type != b2BodyType.b2_dynamicBody)
			{
				m_localCenter = Vector2.zero;
				m_center = m_xf.p;
				return;
			}
			Vector2 localCenter = Vector2.zero;
			for (b2Fixture f = m_fixtureList; f != null; f = f.m_next)
			{
				if (f.m_density == 0.0f)
				{
					continue;
				}
				b2MassData massData;
				f.m_shape.ComputeMass(out massData, f.m_density);
				m_mass += massData.mass;
				localCenter += massData.mass * massData.center;
				m_I += massData.I;
			}
			if (m_mass > 0.0f)
			{
				m_invMass = 1.0f / m_mass;
				localCenter *= m_invMass;
			}
			else
			{
				m_mass = 1.0f;
				m_invMass = 1.0f;
			}
			if (m_I > 0.0f)
			{
				// Moves the inertia to the centre of mass.
				m_I -= m_mass * b2Math.b2Dot(localCenter, localCenter);
				m_invI = 1.0f / m_I;
			}
			else
			{
				m_I = 0.0f;
			}
			MoveCenter(localCenter);
		}

		/// <summary>
		/// Moves the centre of mass, keeping the velocity of the points it passes over.
		/// </summary>
		private void MoveCenter(Vector2 localCenter)
		{
			Vector2 oldCenter = m_center;
			m_localCenter = localCenter;
			m_center = b2Math.b2Mul(m_xf, m_localCenter);
			m_linearVelocity += b2Math.b2Cross(m_angularVelocity, m_center - oldCenter);
		}

		/// <summary>
		/// The origin's pose from the centre of mass and angle the solver moved.
		/// </summary>
		internal void SynchronizeTransform()
		{
			m_xf.q.Set(m_angle);
			m_xf.p = m_center - b2Math.b2Mul(m_xf.q, m_localCenter);
		}

		/// <summary>
		/// Box2D's rule: at least one body must be dynamic, and a joint between them keeps them
		/// apart unless it lets them collide.
		/// </summary>
		internal bool ShouldCollide(b2Body other)
		{
			if (m_type != b2BodyType.b2_dynamicBody && other.m_type != b2BodyType.b2_dynamicBody)
			{
				return false;
			}
			foreach (b2Joint joint in m_joints)
			{
				if ((joint.m_bodyA == other || joint.m_bodyB == other) && !joint.m_collideConnected)
				{
					return false;
				}
			}
			return true;
		}
	}
}
