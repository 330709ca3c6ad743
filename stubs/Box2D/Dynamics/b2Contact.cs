// Replaces Box2D, written from its callers: b2Contact, b2ContactImpulse, b2ContactListener (GameContactListener,
// PhysicsSystemContactListener), b2ContactFilter (PhysicsSystem); b2ContactSolver takes the given
// b2ContactSolverDef (src/Box2D/Dynamics/b2ContactSolverDef.cs) and pushes touching solid fixtures apart.
using System;
using System.Collections.Generic;
using Box2D.Collision;
using Box2D.Common;
using UnityEngine;

namespace Box2D.Dynamics
{
	/// <summary>
	/// The normal impulses the solver used on each contact point during a step.
	/// </summary>
	public struct b2ContactImpulse
	{
		public float[] normalImpulses;
	}

	/// <summary>
	/// Called during World.Step: BeginContact and EndContact once each time a pair starts and stops
	/// touching (EndContact also when a body goes away), PreSolve before and PostSolve after the
	/// solver works on a touching pair of solid fixtures.
	/// </summary>
	public interface b2ContactListener
	{
		void BeginContact(b2Contact contact);
		void EndContact(b2Contact contact);
		void PreSolve(b2Contact contact, ref b2Manifold oldManifold);
		void PostSolve(b2Contact contact, ref b2ContactImpulse impulse);
	}

	/// <summary>
	/// Decides whether two fixtures may touch; this one applies their b2Filter data.
	/// </summary>
	public class b2ContactFilter
	{
		public virtual bool ShouldCollide(b2Fixture fixtureA, b2Fixture fixtureB)
		{
			b2Filter filterA = fixtureA.GetFilterData();
			b2Filter filterB = fixtureB.GetFilterData();
			if (filterA.groupIndex == filterB.groupIndex && filterA.groupIndex != 0)
			{
				return filterA.groupIndex > 0;
			}
			return (filterA.maskBits & filterB.categoryBits) != 0 && (filterA.categoryBits & filterB.maskBits) != 0;
		}
	}

	/// <summary>
	/// A pair of fixture children whose boxes overlap; it is touching while the shapes do.
	/// </summary>
	public class b2Contact
	{
		internal b2Fixture m_fixtureA;
		internal b2Fixture m_fixtureB;
		internal int m_indexA;
		internal int m_indexB;
		internal b2Manifold m_manifold;
		internal bool m_touching;
		internal float m_friction;
		internal float m_restitution;
		// The last step in which the pair was still found.
		internal int m_stamp;

		internal b2Contact(b2Fixture fixtureA, int indexA, b2Fixture fixtureB, int indexB)
		{
			m_fixtureA = fixtureA;
			m_fixtureB = fixtureB;
			m_indexA = indexA;
			m_indexB = indexB;
			m_manifold = b2Manifold.Create();
			m_friction = (float)Math.Sqrt(fixtureA.m_friction * fixtureB.m_friction);
			m_restitution = Math.Max(fixtureA.m_restitution, fixtureB.m_restitution);
		}

		public b2Fixture GetFixtureA()
		{
			return m_fixtureA;
		}

		public b2Fixture GetFixtureB()
		{
			return m_fixtureB;
		}

		public b2Manifold GetManifold()
		{
			return m_manifold;
		}

		internal bool IsSensor()
		{
			return m_fixtureA.m_isSensor || m_fixtureB.m_isSensor;
		}

		internal b2Manifold Evaluate(b2Transform xfA, b2Transform xfB)
		{
			return b2Collision.Collide(new b2Proxy(m_fixtureA.m_shape, m_indexA, xfA), new b2Proxy(m_fixtureB.m_shape, m_indexB, xfB));
		}

		/// <summary>
		/// Finds whether the pair touches now and tells the listener.
		/// </summary>
		internal void Update(b2ContactListener listener)
		{
			b2Manifold oldManifold = m_manifold;
			bool wasTouching = m_touching;
			b2Transform xfA = m_fixtureA.m_body.m_xf;
			b2Transform xfB = m_fixtureB.m_body.m_xf;
			if (IsSensor())
			{
				m_touching = b2Collision.TestOverlap(new b2Proxy(m_fixtureA.m_shape, m_indexA, xfA), new b2Proxy(m_fixtureB.m_shape, m_indexB, xfB));
				m_manifold = b2Manifold.Create();
			}
			else
			{
				m_manifold = Evaluate(xfA, xfB);
				m_touching = m_manifold.pointCount > 0;
				// A point still there keeps its impulses, so the solver starts from them.
				for (int i = 0; i < m_manifold.pointCount; i++)
				{
					for (int j = 0; j < oldManifold.pointCount; j++)
					{
						if (oldManifold.ids[j] == m_manifold.ids[i])
						{
							m_manifold.normalImpulses[i] = oldManifold.normalImpulses[j];
							m_manifold.tangentImpulses[i] = oldManifold.tangentImpulses[j];
							break;
						}
					}
				}
			}
			if (listener == null)
			{
				return;
			}
			if (!wasTouching && m_touching)
			{
				listener.BeginContact(this);
			}
			if (wasTouching && !m_touching)
			{
				listener.EndContact(this);
			}
			if (!IsSensor() && m_touching)
			{
				listener.PreSolve(this, ref oldManifold);
			}
		}
	}

	/// <summary>
	/// Sequential impulses on the touching points: friction and non-penetration on the velocities,
	/// then the remaining overlap pushed out of the positions.
	/// </summary>
	internal class b2ContactSolver
	{
		private class b2ContactConstraint
		{
			internal b2Contact contact;
			internal int indexA;
			internal int indexB;
			internal float invMassA;
			internal float invMassB;
			internal float invIA;
			internal float invIB;
			internal Vector2 localCenterA;
			internal Vector2 localCenterB;
			internal float friction;
			internal Vector2 normal;
			internal int pointCount;
			internal Vector2[] rA = new Vector2[2];
			internal Vector2[] rB = new Vector2[2];
			internal float[] normalImpulse = new float[2];
			internal float[] tangentImpulse = new float[2];
			internal float[] normalMass = new float[2];
			internal float[] tangentMass = new float[2];
			internal float[] velocityBias = new float[2];
		}

		private b2Position[] m_positions;
		private b2Velocity[] m_velocities;
		private b2ContactConstraint[] m_constraints;

		internal b2ContactSolver(b2ContactSolverDef def)
		{
			m_positions = def.positions;
			m_velocities = def.velocities;
			m_constraints = new b2ContactConstraint[def.count];
			for (int i = 0; i < def.count; i++)
			{
				b2Contact contact = def.contacts[i];
				b2Body bodyA = contact.m_fixtureA.m_body;
				b2Body bodyB = contact.m_fixtureB.m_body;
				b2ContactConstraint vc = new b2ContactConstraint();
				vc.contact = contact;
				vc.indexA = bodyA.m_islandIndex;
				vc.indexB = bodyB.m_islandIndex;
				vc.invMassA = bodyA.m_invMass;
				vc.invMassB = bodyB.m_invMass;
				vc.invIA = bodyA.m_invI;
				vc.invIB = bodyB.m_invI;
				vc.localCenterA = bodyA.m_localCenter;
				vc.localCenterB = bodyB.m_localCenter;
				vc.friction = contact.m_friction;
				vc.normal = contact.m_manifold.normal;
				vc.pointCount = contact.m_manifold.pointCount;

				Vector2 vA = m_velocities[vc.indexA].v;
				float wA = m_velocities[vc.indexA].w;
				Vector2 vB = m_velocities[vc.indexB].v;
				float wB = m_velocities[vc.indexB].w;
				Vector2 tangent = b2Math.b2Cross(vc.normal, 1.0f);
				for (int j = 0; j < vc.pointCount; j++)
				{
					Vector2 point = contact.m_manifold.points[j];
					Vector2 rA = point - m_positions[vc.indexA].c;
					Vector2 rB = point - m_positions[vc.indexB].c;
					vc.rA[j] = rA;
					vc.rB[j] = rB;
					vc.normalImpulse[j] = def.step.warmStarting ? def.step.dtRatio * contact.m_manifold.normalImpulses[j] : 0.0f;
					vc.tangentImpulse[j] = def.step.warmStarting ? def.step.dtRatio * contact.m_manifold.tangentImpulses[j] : 0.0f;
					vc.normalMass[j] = InverseOrZero(EffectiveMass(vc, rA, rB, vc.normal));
					vc.tangentMass[j] = InverseOrZero(EffectiveMass(vc, rA, rB, tangent));
					// Bounce only off approaches faster than the threshold.
					float vRel = b2Math.b2Dot(vc.normal, vB + b2Math.b2Cross(wB, rB) - vA - b2Math.b2Cross(wA, rA));
					vc.velocityBias[j] = vRel < -b2Settings.b2_velocityThreshold ? -contact.m_restitution * vRel : 0.0f;
				}
				m_constraints[i] = vc;
			}
		}

		private static float EffectiveMass(b2ContactConstraint vc, Vector2 rA, Vector2 rB, Vector2 direction)
		{
			float rnA = b2Math.b2Cross(rA, direction);
			float rnB = b2Math.b2Cross(rB, direction);
			return vc.invMassA + vc.invMassB + vc.invIA * rnA * rnA + vc.invIB * rnB * rnB;
		}

		private static float InverseOrZero(float k)
		{
			return k > 0.0f ? 1.0f / k : 0.0f;
		}

		private void ApplyImpulse(b2ContactConstraint vc, Vector2 P, Vector2 rA, Vector2 rB)
		{
			m_velocities[vc.indexA].v -= vc.invMassA * P;
			m_velocities[vc.indexA].w -= vc.invIA * b2Math.b2Cross(rA, P);
			m_velocities[vc.indexB].v += vc.invMassB * P;
			m_velocities[vc.indexB].w += vc.invIB * b2Math.b2Cross(rB, P);
		}

		private Vector2 RelativeVelocity(b2ContactConstraint vc, int j)
		{
			return m_velocities[vc.indexB].v + b2Math.b2Cross(m_velocities[vc.indexB].w, vc.rB[j]) -
				m_velocities[vc.indexA].v - b2Math.b2Cross(m_velocities[vc.indexA].w, vc.rA[j]);
		}

		/// <summary>
		/// Starts from the impulses the points had at the end of the last step.
		/// </summary>
		internal void WarmStart()
		{
			foreach (b2ContactConstraint vc in m_constraints)
			{
				Vector2 tangent = b2Math.b2Cross(vc.normal, 1.0f);
				for (int j = 0; j < vc.pointCount; j++)
				{
					ApplyImpulse(vc, vc.normalImpulse[j] * vc.normal + vc.tangentImpulse[j] * tangent, vc.rA[j], vc.rB[j]);
				}
			}
		}

		internal void SolveVelocityConstraints()
		{
			foreach (b2ContactConstraint vc in m_constraints)
			{
				Vector2 tangent = b2Math.b2Cross(vc.normal, 1.0f);
				// Friction first, bounded by the normal impulse of the point.
				for (int j = 0; j < vc.pointCount; j++)
				{
					float vt = b2Math.b2Dot(RelativeVelocity(vc, j), tangent);
					float maxFriction = vc.friction * vc.normalImpulse[j];
					float newImpulse = b2Math.b2Clamp(vc.tangentImpulse[j] - vc.tangentMass[j] * vt, -maxFriction, maxFriction);
					float lambda = newImpulse - vc.tangentImpulse[j];
					vc.tangentImpulse[j] = newImpulse;
					ApplyImpulse(vc, lambda * tangent, vc.rA[j], vc.rB[j]);
				}
				// The accumulated normal impulse may only push.
				for (int j = 0; j < vc.pointCount; j++)
				{
					float vn = b2Math.b2Dot(RelativeVelocity(vc, j), vc.normal);
					float newImpulse = Math.Max(vc.normalImpulse[j] - vc.normalMass[j] * (vn - vc.velocityBias[j]), 0.0f);
					float lambda = newImpulse - vc.normalImpulse[j];
					vc.normalImpulse[j] = newImpulse;
					ApplyImpulse(vc, lambda * vc.normal, vc.rA[j], vc.rB[j]);
				}
			}
		}

		/// <summary>
		/// Keeps the impulses on the contacts for the next step's warm start.
		/// </summary>
		internal void StoreImpulses()
		{
			foreach (b2ContactConstraint vc in m_constraints)
			{
				for (int j = 0; j < vc.pointCount; j++)
				{
					vc.contact.m_manifold.normalImpulses[j] = vc.normalImpulse[j];
					vc.contact.m_manifold.tangentImpulses[j] = vc.tangentImpulse[j];
				}
			}
		}

		/// <summary>
		/// Finds the points again at the moved positions and removes part of each overlap beyond
		/// the slop; true once no overlap is deeper than three slops.
		/// </summary>
		internal bool SolvePositionConstraints()
		{
			float minSeparation = 0.0f;
			foreach (b2ContactConstraint vc in m_constraints)
			{
				b2Transform xfA = SolverTransform(m_positions[vc.indexA], vc.localCenterA);
				b2Transform xfB = SolverTransform(m_positions[vc.indexB], vc.localCenterB);
				b2Manifold manifold = vc.contact.Evaluate(xfA, xfB);
				for (int j = 0; j < manifold.pointCount; j++)
				{
					Vector2 normal = manifold.normal;
					float separation = manifold.separations[j];
					Vector2 rA = manifold.points[j] - m_positions[vc.indexA].c;
					Vector2 rB = manifold.points[j] - m_positions[vc.indexB].c;
					minSeparation = Math.Min(minSeparation, separation);
					float C = b2Math.b2Clamp(b2Settings.b2_baumgarte * (separation + b2Settings.b2_linearSlop), -b2Settings.b2_maxLinearCorrection, 0.0f);
					float K = EffectiveMass(vc, rA, rB, normal);
					Vector2 P = (K > 0.0f ? -C / K : 0.0f) * normal;
					m_positions[vc.indexA].c -= vc.invMassA * P;
					m_positions[vc.indexA].a -= vc.invIA * b2Math.b2Cross(rA, P);
					m_positions[vc.indexB].c += vc.invMassB * P;
					m_positions[vc.indexB].a += vc.invIB * b2Math.b2Cross(rB, P);
				}
			}
			return minSeparation >= -3.0f * b2Settings.b2_linearSlop;
		}

		/// <summary>
		/// Tells the listener the impulses each solid contact used.
		/// </summary>
		internal void Report(b2ContactListener listener)
		{
			foreach (b2ContactConstraint vc in m_constraints)
			{
				b2ContactImpulse impulse = new b2ContactImpulse();
				impulse.normalImpulses = (float[])vc.normalImpulse.Clone();
				listener.PostSolve(vc.contact, ref impulse);
			}
		}

		/// <summary>
		/// The body-origin transform of a solver position (centre of mass and angle).
		/// </summary>
		internal static b2Transform SolverTransform(b2Position position, Vector2 localCenter)
		{
			b2Transform xf = new b2Transform();
			xf.q.Set(position.a);
			xf.p = position.c - b2Math.b2Mul(xf.q, localCenter);
			return xf;
		}
	}
}
