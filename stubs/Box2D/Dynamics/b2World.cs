// Replaces Box2D, written from its callers: b2World (PhysicsSystem, BeeLeaderGameLayer, PhysicsSprite, Pickup, RoboCam,
// Structure and every game object that creates bodies or joints).
using System;
using System.Collections.Generic;
using Box2D.Collision;
using Box2D.Common;
using UnityEngine;

namespace Box2D.Dynamics
{
	/// <summary>
	/// Owns bodies, joints and contacts. Step finds the touching fixture pairs, tells the contact
	/// listener, then moves the bodies and solves contacts and joints together.
	/// </summary>
	public class b2World
	{
		private static readonly b2ContactFilter defaultFilter = new b2ContactFilter();

		private Vector2 m_gravity;
		private b2Body m_bodyList;
		private int m_bodyCount;
		private List<b2Joint> m_joints = new List<b2Joint>();
		private List<b2Contact> m_contacts = new List<b2Contact>();
		private Dictionary<(b2Fixture, int, b2Fixture, int), b2Contact> m_contactMap = new Dictionary<(b2Fixture, int, b2Fixture, int), b2Contact>();
		private b2ContactListener m_contactListener;
		private b2ContactFilter m_contactFilter;
		private b2DestructionListener m_destructionListener;
		private int m_stepCount;
		// 1/dt of the previous step, to scale the impulses carried into this one.
		private float m_inv_dt0;

		public b2World(Vector2 gravity)
		{
			m_gravity = gravity;
		}

		/// <summary>
		/// This world never puts bodies to sleep, so the flag changes nothing.
		/// </summary>
		public void SetAllowSleeping(bool flag)
		{
		}

		public void SetContactListener(b2ContactListener listener)
		{
			m_contactListener = listener;
		}

		/// <summary>
		/// Without a filter the fixtures' filter data decides.
		/// </summary>
		public void SetContactFilter(b2ContactFilter filter)
		{
			m_contactFilter = filter;
		}

		public void SetDestructionListener(b2DestructionListener listener)
		{
			m_destructionListener = listener;
		}

		public b2Body CreateBody(b2BodyDef def)
		{
			b2Body body = new b2Body(def, this);
			body.m_next = m_bodyList;
			if (m_bodyList != null)
			{
				m_bodyList.m_prev = body;
			}
			m_bodyList = body;
			m_bodyCount++;
			return body;
		}

		/// <summary>
		/// Destroys the body's joints (SayGoodbye first), ends its contacts, says goodbye to its
		/// fixtures and takes it out of the list. A body already gone is left alone.
		/// </summary>
		public void DestroyBody(b2Body body)
		{
			if (body.m_prev == null && m_bodyList != body)
			{
				return;
			}
			foreach (b2Joint joint in body.m_joints.ToArray())
			{
				if (m_destructionListener != null)
				{
					m_destructionListener.SayGoodbye(joint);
				}
				DestroyJoint(joint);
			}
			foreach (b2Contact contact in m_contacts.ToArray())
			{
				if (contact.m_fixtureA.m_body == body || contact.m_fixtureB.m_body == body)
				{
					DestroyContact(contact);
				}
			}
			for (b2Fixture f = body.m_fixtureList; f != null; f = f.m_next)
			{
				if (m_destructionListener != null)
				{
					m_destructionListener.SayGoodbye(f);
				}
			}
			body.m_fixtureList = null;

			if (body.m_prev != null)
			{
				body.m_prev.m_next = body.m_next;
			}
			if (body.m_next != null)
			{
				body.m_next.m_prev = body.m_prev;
			}
			if (body == m_bodyList)
			{
				m_bodyList = body.m_next;
			}
			body.m_prev = null;
			body.m_next = null;
			m_bodyCount--;
		}

		public b2Joint CreateJoint(b2JointDef def)
		{
			b2Joint joint = b2Joint.Create(def);
			m_joints.Add(joint);
			joint.m_bodyA.m_joints.Add(joint);
			joint.m_bodyB.m_joints.Add(joint);
			return joint;
		}

		internal void DestroyJoint(b2Joint joint)
		{
			m_joints.Remove(joint);
			joint.m_bodyA.m_joints.Remove(joint);
			joint.m_bodyB.m_joints.Remove(joint);
		}

		public b2Body GetBodyList()
		{
			return m_bodyList;
		}

		public int GetBodyCount()
		{
			return m_bodyCount;
		}

		public int GetJointCount()
		{
			return m_joints.Count;
		}

		public int GetContactCount()
		{
			return m_contacts.Count;
		}

		/// <summary>
		/// Reports each fixture the ray from point1 to point2 hits; the callback's answer clips the
		/// ray (fraction), ends the cast (0) or lets it go on unchanged (-1).
		/// </summary>
		public void RayCast(b2RayCastCallback callback, Vector2 point1, Vector2 point2)
		{
			b2RayCastInput input = new b2RayCastInput();
			input.p1 = point1;
			input.p2 = point2;
			input.maxFraction = 1.0f;
			for (b2Body b = m_bodyList; b != null; b = b.m_next)
			{
				for (b2Fixture f = b.m_fixtureList; f != null; f = f.m_next)
				{
					for (int child = 0; child < f.m_shape.GetChildCount(); child++)
					{
						b2RayCastOutput output;
						if (!f.m_shape.RayCast(out output, input, b.m_xf, child))
						{
							continue;
						}
						float fraction = output.fraction;
						Vector2 point = (1.0f - fraction) * point1 + fraction * point2;
						float value = callback.ReportFixture(f, point, output.normal, fraction);
						if (value == 0.0f)
						{
							return;
						}
						if (value > 0.0f)
						{
							input.maxFraction = value;
						}
					}
				}
			}
		}

		public void Step(float dt, int velocityIterations, int positionIterations)
		{
			b2TimeStep step = new b2TimeStep();
			step.dt = dt;
			step.inv_dt = dt > 0.0f ? 1.0f / dt : 0.0f;
			step.dtRatio = m_inv_dt0 * dt;
			step.velocityIterations = velocityIterations;
			step.positionIterations = positionIterations;
			step.warmStarting = true;

			Collide();
			if (step.dt > 0.0f)
			{
				Solve(step);
				m_inv_dt0 = step.inv_dt;
			}
			for (b2Body b = m_bodyList; b != null; b = b.m_next)
			{
				b.m_force = Vector2.zero;
				b.m_torque = 0.0f;
			}
		}

		private b2Body[] BodyArray()
		{
			b2Body[] bodies = new b2Body[m_bodyCount];
			int i = 0;
			for (b2Body b = m_bodyList; b != null; b = b.m_next)
			{
				bodies[i++] = b;
			}
			return bodies;
		}

		/// <summary>
		/// Two fixtures can touch when their bodies may collide and the filter agrees; two edges or
		/// chains never touch.
		/// </summary>
		private bool ShouldCollide(b2Fixture fixtureA, b2Fixture fixtureB)
		{
			if (ShapeRank(fixtureA) == 0 && ShapeRank(fixtureB) == 0)
			{
				return false;
			}
			return (m_contactFilter != null ? m_contactFilter : defaultFilter).ShouldCollide(fixtureA, fixtureB);
		}

		/// <summary>
		/// Contacts keep edges and chains as fixture A and circles as fixture B, as Box2D does.
		/// </summary>
		private static int ShapeRank(b2Fixture fixture)
		{
			switch (fixture.m_shape.m_type)
			{
			case b2Shape.Type.e_circle:
				return 2;
			case b2Shape.Type.e_polygon:
				return 1;
			default:
				return 0;
			}
		}

		/// <summary>
		/// Keeps a contact for every pair of fixture children whose boxes overlap and that may
		/// touch, ends the others, and updates the touching state of the rest.
		/// </summary>
		private void Collide()
		{
			b2Body[] bodies = BodyArray();
			// Each body's box around all its fixtures; a body without fixtures gets none.
			b2AABB[] boxes = new b2AABB[bodies.Length];
			bool[] hasBox = new bool[bodies.Length];
			for (int i = 0; i < bodies.Length; i++)
			{
				for (b2Fixture f = bodies[i].m_fixtureList; f != null; f = f.m_next)
				{
					f.ComputeAABBs();
					foreach (b2AABB aabb in f.m_aabbs)
					{
						boxes[i].lowerBound = hasBox[i] ? b2Math.b2Min(boxes[i].lowerBound, aabb.lowerBound) : aabb.lowerBound;
						boxes[i].upperBound = hasBox[i] ? b2Math.b2Max(boxes[i].upperBound, aabb.upperBound) : aabb.upperBound;
						hasBox[i] = true;
					}
				}
			}

			m_stepCount++;
			for (int i = 0; i < bodies.Length; i++)
			{
				for (int j = i + 1; j < bodies.Length; j++)
				{
					if (!hasBox[i] || !hasBox[j] || !boxes[i].Overlaps(boxes[j]) || !bodies[i].ShouldCollide(bodies[j]))
					{
						continue;
					}
					for (b2Fixture fA = bodies[i].m_fixtureList; fA != null; fA = fA.m_next)
					{
						for (b2Fixture fB = bodies[j].m_fixtureList; fB != null; fB = fB.m_next)
						{
							if (ShouldCollide(fA, fB))
							{
								AddPairs(fA, fB);
							}
						}
					}
				}
			}

			foreach (b2Contact contact in m_contacts.ToArray())
			{
				if (contact.m_stamp != m_stepCount)
				{
					DestroyContact(contact);
				}
				else
				{
					contact.Update(m_contactListener);
				}
			}
		}

		private void AddPairs(b2Fixture fixtureA, b2Fixture fixtureB)
		{
			if (ShapeRank(fixtureA) > ShapeRank(fixtureB))
			{
				b2Fixture f = fixtureA;
				fixtureA = fixtureB;
				fixtureB = f;
			}
			for (int indexA = 0; indexA < fixtureA.m_aabbs.Length; indexA++)
			{
				for (int indexB = 0; indexB < fixtureB.m_aabbs.Length; indexB++)
				{
					if (!fixtureA.m_aabbs[indexA].Overlaps(fixtureB.m_aabbs[indexB]))
					{
						continue;
					}
					var key = (fixtureA, indexA, fixtureB, indexB);
					b2Contact contact;
					if (!m_contactMap.TryGetValue(key, out contact))
					{
						contact = new b2Contact(fixtureA, indexA, fixtureB, indexB);
						m_contactMap.Add(key, contact);
						m_contacts.Add(contact);
					}
					contact.m_stamp = m_stepCount;
				}
			}
		}

		private void DestroyContact(b2Contact contact)
		{
			m_contacts.Remove(contact);
			m_contactMap.Remove((contact.m_fixtureA, contact.m_indexA, contact.m_fixtureB, contact.m_indexB));
			if (contact.m_touching && m_contactListener != null)
			{
				m_contactListener.EndContact(contact);
			}
		}

		/// <summary>
		/// Integrates forces, solves joints and touching solid contacts, integrates positions and
		/// corrects them, then keeps fast bodies from passing through non-dynamic ones.
		/// </summary>
		private void Solve(b2TimeStep step)
		{
			b2Body[] bodies = BodyArray();
			float h = step.dt;
			b2Position[] positions = new b2Position[bodies.Length];
			b2Velocity[] velocities = new b2Velocity[bodies.Length];
			for (int i = 0; i < bodies.Length; i++)
			{
				b2Body b = bodies[i];
				b.m_islandIndex = i;
				Vector2 v = b.m_linearVelocity;
				float w = b.m_angularVelocity;
				if (b.m_type == b2BodyType.b2_dynamicBody)
				{
					v += h * (b.m_gravityScale * m_gravity + b.m_invMass * b.m_force);
					w += h * b.m_invI * b.m_torque;
					v *= 1.0f / (1.0f + h * b.m_linearDamping);
					w *= 1.0f / (1.0f + h * b.m_angularDamping);
				}
				positions[i].c = b.m_center;
				positions[i].a = b.m_angle;
				velocities[i].v = v;
				velocities[i].w = w;
			}

			b2SolverData data = new b2SolverData();
			data.step = step;
			data.positions = positions;
			data.velocities = velocities;

			b2ContactSolverDef contactSolverDef = new b2ContactSolverDef();
			contactSolverDef.step = step;
			contactSolverDef.contacts = m_contacts.FindAll(c => c.m_touching && !c.IsSensor());
			contactSolverDef.count = contactSolverDef.contacts.Count;
			contactSolverDef.positions = positions;
			contactSolverDef.velocities = velocities;
			b2ContactSolver contactSolver = new b2ContactSolver(contactSolverDef);
			contactSolver.WarmStart();
			foreach (b2Joint joint in m_joints)
			{
				joint.InitVelocityConstraints(ref data);
			}
			for (int i = 0; i < step.velocityIterations; i++)
			{
				foreach (b2Joint joint in m_joints)
				{
					joint.SolveVelocityConstraints(ref data);
				}
				contactSolver.SolveVelocityConstraints();
			}
			contactSolver.StoreImpulses();

			for (int i = 0; i < bodies.Length; i++)
			{
				// Caps a step's motion, as Box2D does, so one step never jumps too far.
				Vector2 v = velocities[i].v;
				float w = velocities[i].w;
				Vector2 translation = h * v;
				if (translation.sqrMagnitude > b2Settings.b2_maxTranslation * b2Settings.b2_maxTranslation)
				{
					v *= b2Settings.b2_maxTranslation / translation.magnitude;
				}
				float rotation = h * w;
				if (rotation * rotation > b2Settings.b2_maxRotation * b2Settings.b2_maxRotation)
				{
					w *= b2Settings.b2_maxRotation / Math.Abs(rotation);
				}
				positions[i].c += h * v;
				positions[i].a += h * w;
				velocities[i].v = v;
				velocities[i].w = w;
			}

			for (int i = 0; i < step.positionIterations; i++)
			{
				bool contactsOkay = contactSolver.SolvePositionConstraints();
				bool jointsOkay = true;
				foreach (b2Joint joint in m_joints)
				{
					jointsOkay = joint.SolvePositionConstraints(ref data) && jointsOkay;
				}
				if (contactsOkay && jointsOkay)
				{
					break;
				}
			}

			for (int i = 0; i < bodies.Length; i++)
			{
				b2Body b = bodies[i];
				Vector2 start = b.m_center;
				b.m_center = positions[i].c;
				b.m_angle = positions[i].a;
				b.m_linearVelocity = velocities[i].v;
				b.m_angularVelocity = velocities[i].w;
				if (b.m_type == b2BodyType.b2_dynamicBody)
				{
					StopAtCrossing(b, start, bodies);
				}
				b.SynchronizeTransform();
			}

			if (m_contactListener != null)
			{
				contactSolver.Report(m_contactListener);
			}
		}

		/// <summary>
		/// Stands in for Box2D's time of impact: when the centre of a dynamic body crossed a solid
		/// fixture of a static or kinematic body it may collide with during the step, the body is
		/// put back halfway to that surface and its speed into the surface is taken away.
		/// </summary>
		private void StopAtCrossing(b2Body body, Vector2 start, b2Body[] bodies)
		{
			b2RayCastInput input = new b2RayCastInput();
			input.p1 = start;
			input.p2 = body.m_center;
			input.maxFraction = 1.0f;
			if ((input.p2 - input.p1).sqrMagnitude < b2Settings.b2_linearSlop * b2Settings.b2_linearSlop)
			{
				return;
			}
			bool hit = false;
			Vector2 normal = Vector2.zero;
			foreach (b2Body other in bodies)
			{
				if (other.m_type == b2BodyType.b2_dynamicBody || !body.ShouldCollide(other))
				{
					continue;
				}
				for (b2Fixture f = other.m_fixtureList; f != null; f = f.m_next)
				{
					if (f.m_isSensor || !CollidesWithSolid(body, f))
					{
						continue;
					}
					for (int child = 0; child < f.m_shape.GetChildCount(); child++)
					{
						b2RayCastOutput output;
						if (f.m_shape.RayCast(out output, input, other.m_xf, child))
						{
							hit = true;
							input.maxFraction = output.fraction;
							normal = output.normal;
						}
					}
				}
			}
			if (!hit)
			{
				return;
			}
			body.m_center = start + (0.5f * input.maxFraction) * (input.p2 - input.p1);
			float vn = b2Math.b2Dot(body.m_linearVelocity, normal);
			if (vn < 0.0f)
			{
				body.m_linearVelocity -= vn * normal;
			}
		}

		private bool CollidesWithSolid(b2Body body, b2Fixture other)
		{
			for (b2Fixture f = body.m_fixtureList; f != null; f = f.m_next)
			{
				if (!f.m_isSensor && ShouldCollide(f, other))
				{
					return true;
				}
			}
			return false;
		}
	}
}
