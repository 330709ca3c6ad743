// Replaces Box2D, written from its callers: b2Joint.GetAnchorA/B (VRope), b2RevoluteJointDef (BLGameObject, Balloon,
// Cart, Crane, Flower, Raft, RoboCam, Rotator, Wheel), b2PrismaticJointDef (Crane), b2WeldJointDef (BLGameObject,
// GroundEnemy), b2RopeJointDef (Balloon, Structure), b2WheelJointDef (Raft), with the joint types CreateJoint
// returns. The solvers follow Box2D's, with the coupled constraints solved one after another.
using System;
using Box2D.Common;
using UnityEngine;

namespace Box2D.Dynamics
{
	public abstract class b2JointDef
	{
		internal b2JointType type = b2JointType.e_unknownJoint;
		public b2Body bodyA;
		public b2Body bodyB;
		// Whether the two joined bodies still collide with each other.
		public bool collideConnected = false;
	}

	/// <summary>
	/// Holds two bodies together at anchors given in each body's frame. During a step the
	/// constraint works on the solver's positions and velocities through the bodies' slots.
	/// </summary>
	public abstract class b2Joint
	{
		internal b2JointType m_type;
		internal b2Body m_bodyA;
		internal b2Body m_bodyB;
		internal bool m_collideConnected;
		internal Vector2 m_localAnchorA;
		internal Vector2 m_localAnchorB;

		internal int m_indexA;
		internal int m_indexB;
		internal Vector2 m_localCenterA;
		internal Vector2 m_localCenterB;
		internal float m_invMassA;
		internal float m_invMassB;
		internal float m_invIA;
		internal float m_invIB;
		// Anchors relative to the centres of mass, in world axes, for the velocity solver.
		internal Vector2 m_rA;
		internal Vector2 m_rB;

		internal b2Joint(b2JointDef def, Vector2 localAnchorA, Vector2 localAnchorB)
		{
			m_type = def.type;
			m_bodyA = def.bodyA;
			m_bodyB = def.bodyB;
			m_collideConnected = def.collideConnected;
			m_localAnchorA = localAnchorA;
			m_localAnchorB = localAnchorB;
		}

		internal static b2Joint Create(b2JointDef def)
		{
			switch (def.type)
			{
			case b2JointType.e_revoluteJoint:
				return new b2RevoluteJoint((b2RevoluteJointDef)def);
			case b2JointType.e_prismaticJoint:
				return new b2PrismaticJoint((b2PrismaticJointDef)def);
			case b2JointType.e_weldJoint:
				return new b2WeldJoint((b2WeldJointDef)def);
			case b2JointType.e_ropeJoint:
				return new b2RopeJoint((b2RopeJointDef)def);
			case b2JointType.e_wheelJoint:
				return new b2WheelJoint((b2WheelJointDef)def);
			}
			return null;
		}

		/// <summary>
		/// The anchor on body A in world coordinates.
		/// </summary>
		public Vector2 GetAnchorA()
		{
			return m_bodyA.GetWorldPoint(m_localAnchorA);
		}

		public Vector2 GetAnchorB()
		{
			return m_bodyB.GetWorldPoint(m_localAnchorB);
		}

		internal abstract void InitVelocityConstraints(ref b2SolverData data);
		internal abstract void SolveVelocityConstraints(ref b2SolverData data);
		internal abstract bool SolvePositionConstraints(ref b2SolverData data);

		/// <summary>
		/// Reads the bodies' slots and masses for this step and the anchor offsets m_rA, m_rB.
		/// </summary>
		internal void InitBodies(ref b2SolverData data)
		{
			m_indexA = m_bodyA.m_islandIndex;
			m_indexB = m_bodyB.m_islandIndex;
			m_localCenterA = m_bodyA.m_localCenter;
			m_localCenterB = m_bodyB.m_localCenter;
			m_invMassA = m_bodyA.m_invMass;
			m_invMassB = m_bodyB.m_invMass;
			m_invIA = m_bodyA.m_invI;
			m_invIB = m_bodyB.m_invI;
			m_rA = AnchorOffsetA(ref data);
			m_rB = AnchorOffsetB(ref data);
		}

		internal Vector2 AnchorOffsetA(ref b2SolverData data)
		{
			return b2Math.b2Mul(new b2Rot(data.positions[m_indexA].a), m_localAnchorA - m_localCenterA);
		}

		internal Vector2 AnchorOffsetB(ref b2SolverData data)
		{
			return b2Math.b2Mul(new b2Rot(data.positions[m_indexB].a), m_localAnchorB - m_localCenterB);
		}

		/// <summary>
		/// The vector from anchor A to anchor B at the solver positions.
		/// </summary>
		internal Vector2 AnchorSeparation(ref b2SolverData data, Vector2 rA, Vector2 rB)
		{
			return data.positions[m_indexB].c + rB - data.positions[m_indexA].c - rA;
		}

		/// <summary>
		/// Velocity of anchor B relative to anchor A.
		/// </summary>
		internal Vector2 AnchorVelocity(ref b2SolverData data)
		{
			return data.velocities[m_indexB].v + b2Math.b2Cross(data.velocities[m_indexB].w, m_rB) -
				data.velocities[m_indexA].v - b2Math.b2Cross(data.velocities[m_indexA].w, m_rA);
		}

		/// <summary>
		/// Applies the linear impulse P (minus to A, plus to B) and the angular impulses LA and LB.
		/// </summary>
		internal void ApplyImpulse(ref b2SolverData data, Vector2 P, float LA, float LB)
		{
			data.velocities[m_indexA].v -= m_invMassA * P;
			data.velocities[m_indexA].w -= m_invIA * LA;
			data.velocities[m_indexB].v += m_invMassB * P;
			data.velocities[m_indexB].w += m_invIB * LB;
		}

		internal void ApplyPositionImpulse(ref b2SolverData data, Vector2 P, float LA, float LB)
		{
			data.positions[m_indexA].c -= m_invMassA * P;
			data.positions[m_indexA].a -= m_invIA * LA;
			data.positions[m_indexB].c += m_invMassB * P;
			data.positions[m_indexB].a += m_invIB * LB;
		}

		/// <summary>
		/// The impulse that changes the anchors' relative velocity by b (point-to-point constraint).
		/// </summary>
		internal Vector2 SolvePoint(Vector2 rA, Vector2 rB, Vector2 b)
		{
			float mA = m_invMassA, mB = m_invMassB, iA = m_invIA, iB = m_invIB;
			float k11 = mA + mB + rA.y * rA.y * iA + rB.y * rB.y * iB;
			float k12 = -rA.y * rA.x * iA - rB.y * rB.x * iB;
			float k22 = mA + mB + rA.x * rA.x * iA + rB.x * rB.x * iB;
			return Solve22(k11, k12, k22, b);
		}

		/// <summary>
		/// Solves the symmetric system [k11 k12; k12 k22] x = b.
		/// </summary>
		internal static Vector2 Solve22(float k11, float k12, float k22, Vector2 b)
		{
			float det = k11 * k22 - k12 * k12;
			if (det != 0.0f)
			{
				det = 1.0f / det;
			}
			return new Vector2(det * (k22 * b.x - k12 * b.y), det * (k11 * b.y - k12 * b.x));
		}

		internal static float InverseOrZero(float k)
		{
			return k > 0.0f ? 1.0f / k : 0.0f;
		}

		/// <summary>
		/// Where value stands against the limits, with the accumulated impulse cleared when the
		/// state changes or the limit lets go.
		/// </summary>
		internal static b2LimitState LimitState(bool enabled, float value, float lower, float upper, float slop, b2LimitState oldState, ref float impulse)
		{
			b2LimitState state = b2LimitState.e_inactiveLimit;
			if (enabled && Math.Abs(upper - lower) < 2.0f * slop)
			{
				state = b2LimitState.e_equalLimits;
			}
			else if (enabled && value <= lower)
			{
				state = b2LimitState.e_atLowerLimit;
			}
			else if (enabled && value >= upper)
			{
				state = b2LimitState.e_atUpperLimit;
			}
			if (state != oldState && state != b2LimitState.e_equalLimits)
			{
				impulse = 0.0f;
			}
			return state;
		}

		/// <summary>
		/// Adds lambda to a limit's accumulated impulse, which may only push away from the limit
		/// it is at; returns the part actually added.
		/// </summary>
		internal static float AccumulateLimit(b2LimitState state, ref float accumulated, float lambda)
		{
			float old = accumulated;
			if (state == b2LimitState.e_atLowerLimit)
			{
				accumulated = Math.Max(old + lambda, 0.0f);
			}
			else if (state == b2LimitState.e_atUpperLimit)
			{
				accumulated = Math.Min(old + lambda, 0.0f);
			}
			else
			{
				accumulated = old + lambda;
			}
			return accumulated - old;
		}

		/// <summary>
		/// The position error a limit corrects: toward the range, a slop inside it, at most
		/// maxCorrection per iteration; error gets the distance outside the range.
		/// </summary>
		internal static float LimitCorrection(b2LimitState state, float value, float lower, float upper, float slop, float maxCorrection, out float error)
		{
			error = 0.0f;
			if (state == b2LimitState.e_equalLimits)
			{
				error = Math.Abs(value - lower);
				return b2Math.b2Clamp(value - lower, -maxCorrection, maxCorrection);
			}
			if (state == b2LimitState.e_atLowerLimit)
			{
				error = Math.Max(lower - value, 0.0f);
				return b2Math.b2Clamp(value - lower + slop, -maxCorrection, 0.0f);
			}
			if (state == b2LimitState.e_atUpperLimit)
			{
				error = Math.Max(value - upper, 0.0f);
				return b2Math.b2Clamp(value - upper - slop, 0.0f, maxCorrection);
			}
			return 0.0f;
		}
	}

	public class b2RevoluteJointDef : b2JointDef
	{
		internal Vector2 localAnchorA;
		internal Vector2 localAnchorB;
		internal float referenceAngle;
		public bool enableLimit = false;
		public float lowerAngle = 0.0f;
		public float upperAngle = 0.0f;
		public bool enableMotor = false;
		public float motorSpeed = 0.0f;
		public float maxMotorTorque = 0.0f;

		public b2RevoluteJointDef()
		{
			type = b2JointType.e_revoluteJoint;
		}

		/// <summary>
		/// Pins the bodies together at a world point, at their current relative angle.
		/// </summary>
		public void Initialize(b2Body bA, b2Body bB, Vector2 anchor)
		{
			bodyA = bA;
			bodyB = bB;
			localAnchorA = bA.GetLocalPoint(anchor);
			localAnchorB = bB.GetLocalPoint(anchor);
			referenceAngle = bB.GetAngle() - bA.GetAngle();
		}
	}

	/// <summary>
	/// A hinge: the anchors stay together, the relative angle may be limited and driven by a motor.
	/// </summary>
	public class b2RevoluteJoint : b2Joint
	{
		private float m_referenceAngle;
		private bool m_enableLimit;
		private float m_lowerAngle;
		private float m_upperAngle;
		private bool m_enableMotor;
		private float m_motorSpeed;
		private float m_maxMotorTorque;

		private Vector2 m_impulse;
		private float m_motorImpulse;
		private float m_limitImpulse;
		private float m_motorMass;
		private b2LimitState m_limitState;

		internal b2RevoluteJoint(b2RevoluteJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
		{
			m_referenceAngle = def.referenceAngle;
			m_enableLimit = def.enableLimit;
			m_lowerAngle = def.lowerAngle;
			m_upperAngle = def.upperAngle;
			m_enableMotor = def.enableMotor;
			m_motorSpeed = def.motorSpeed;
			m_maxMotorTorque = def.maxMotorTorque;
		}

		private float JointAngle(ref b2SolverData data)
		{
			return data.positions[m_indexB].a - data.positions[m_indexA].a - m_referenceAngle;
		}

		internal override void InitVelocityConstraints(ref b2SolverData data)
		{
			InitBodies(ref data);
			m_motorMass = InverseOrZero(m_invIA + m_invIB);
			if (!m_enableMotor)
			{
				m_motorImpulse = 0.0f;
			}
			m_limitState = LimitState(m_enableLimit, JointAngle(ref data), m_lowerAngle, m_upperAngle, b2Settings.b2_angularSlop, m_limitState, ref m_limitImpulse);
			if (m_limitState == b2LimitState.e_inactiveLimit)
			{
				m_limitImpulse = 0.0f;
			}

			m_impulse *= data.step.dtRatio;
			m_motorImpulse *= data.step.dtRatio;
			m_limitImpulse *= data.step.dtRatio;
			float L = m_motorImpulse + m_limitImpulse;
			ApplyImpulse(ref data, m_impulse, b2Math.b2Cross(m_rA, m_impulse) + L, b2Math.b2Cross(m_rB, m_impulse) + L);
		}

		internal override void SolveVelocityConstraints(ref b2SolverData data)
		{
			if (m_enableMotor && m_limitState != b2LimitState.e_equalLimits)
			{
				float Cdot = data.velocities[m_indexB].w - data.velocities[m_indexA].w - m_motorSpeed;
				float oldImpulse = m_motorImpulse;
				float maxImpulse = data.step.dt * m_maxMotorTorque;
				m_motorImpulse = b2Math.b2Clamp(m_motorImpulse - m_motorMass * Cdot, -maxImpulse, maxImpulse);
				float impulse = m_motorImpulse - oldImpulse;
				ApplyImpulse(ref data, Vector2.zero, impulse, impulse);
			}
			if (m_limitState != b2LimitState.e_inactiveLimit)
			{
				float Cdot = data.velocities[m_indexB].w - data.velocities[m_indexA].w;
				float impulse = AccumulateLimit(m_limitState, ref m_limitImpulse, -m_motorMass * Cdot);
				ApplyImpulse(ref data, Vector2.zero, impulse, impulse);
			}
			Vector2 P = SolvePoint(m_rA, m_rB, -AnchorVelocity(ref data));
			m_impulse += P;
			ApplyImpulse(ref data, P, b2Math.b2Cross(m_rA, P), b2Math.b2Cross(m_rB, P));
		}

		internal override bool SolvePositionConstraints(ref b2SolverData data)
		{
			float angularError = 0.0f;
			if (m_limitState != b2LimitState.e_inactiveLimit)
			{
				float C = LimitCorrection(m_limitState, JointAngle(ref data), m_lowerAngle, m_upperAngle, b2Settings.b2_angularSlop, b2Settings.b2_maxAngularCorrection, out angularError);
				float limitImpulse = -m_motorMass * C;
				ApplyPositionImpulse(ref data, Vector2.zero, limitImpulse, limitImpulse);
			}
			Vector2 rA = AnchorOffsetA(ref data);
			Vector2 rB = AnchorOffsetB(ref data);
			Vector2 separation = AnchorSeparation(ref data, rA, rB);
			Vector2 P = -SolvePoint(rA, rB, separation);
			ApplyPositionImpulse(ref data, P, b2Math.b2Cross(rA, P), b2Math.b2Cross(rB, P));
			return separation.magnitude <= b2Settings.b2_linearSlop && angularError <= b2Settings.b2_angularSlop;
		}
	}

	public class b2PrismaticJointDef : b2JointDef
	{
		internal Vector2 localAnchorA;
		internal Vector2 localAnchorB;
		internal Vector2 localAxisA = new Vector2(1.0f, 0.0f);
		internal float referenceAngle;
		public bool enableLimit = false;
		public float lowerTranslation = 0.0f;
		public float upperTranslation = 0.0f;
		public bool enableMotor = false;
		public float maxMotorForce = 0.0f;
		public float motorSpeed = 0.0f;

		public b2PrismaticJointDef()
		{
			type = b2JointType.e_prismaticJoint;
		}

		/// <summary>
		/// Lets body B slide along a world axis through a world anchor, without turning relative
		/// to body A.
		/// </summary>
		public void Initialize(b2Body bA, b2Body bB, Vector2 anchor, Vector2 axis)
		{
			bodyA = bA;
			bodyB = bB;
			localAnchorA = bA.GetLocalPoint(anchor);
			localAnchorB = bB.GetLocalPoint(anchor);
			localAxisA = bA.GetLocalVector(axis).normalized;
			referenceAngle = bB.GetAngle() - bA.GetAngle();
		}
	}

	/// <summary>
	/// A slider: anchor B stays on the line through anchor A along the axis, the bodies keep their
	/// relative angle, and the translation along the axis may be limited and motor driven.
	/// </summary>
	public class b2PrismaticJoint : b2Joint
	{
		private Vector2 m_localXAxisA;
		private Vector2 m_localYAxisA;
		private float m_referenceAngle;
		private bool m_enableLimit;
		private float m_lowerTranslation;
		private float m_upperTranslation;
		private bool m_enableMotor;
		private float m_maxMotorForce;
		private float m_motorSpeed;

		// Accumulated impulses: perpendicular and angular, along the axis by motor and by limit.
		private Vector2 m_impulse;
		private float m_motorImpulse;
		private float m_limitImpulse;
		private b2LimitState m_limitState;

		// The axis and perpendicular in world axes, with their lever arms on A (a1, s1) and B (a2, s2).
		private Vector2 m_axis;
		private Vector2 m_perp;
		private float m_a1;
		private float m_a2;
		private float m_s1;
		private float m_s2;
		private float m_axialMass;

		internal b2PrismaticJoint(b2PrismaticJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
		{
			m_localXAxisA = def.localAxisA;
			m_localYAxisA = b2Math.b2Cross(1.0f, m_localXAxisA);
			m_referenceAngle = def.referenceAngle;
			m_enableLimit = def.enableLimit;
			m_lowerTranslation = def.lowerTranslation;
			m_upperTranslation = def.upperTranslation;
			m_enableMotor = def.enableMotor;
			m_maxMotorForce = def.maxMotorForce;
			m_motorSpeed = def.motorSpeed;
		}

		/// <summary>
		/// Axis, perpendicular and lever arms at the solver positions; returns the anchor separation.
		/// </summary>
		private Vector2 ComputeAxes(ref b2SolverData data, Vector2 rA, Vector2 rB)
		{
			Vector2 d = AnchorSeparation(ref data, rA, rB);
			b2Rot qA = new b2Rot(data.positions[m_indexA].a);
			m_axis = b2Math.b2Mul(qA, m_localXAxisA);
			m_perp = b2Math.b2Mul(qA, m_localYAxisA);
			m_a1 = b2Math.b2Cross(d + rA, m_axis);
			m_a2 = b2Math.b2Cross(rB, m_axis);
			m_s1 = b2Math.b2Cross(d + rA, m_perp);
			m_s2 = b2Math.b2Cross(rB, m_perp);
			m_axialMass = InverseOrZero(m_invMassA + m_invMassB + m_invIA * m_a1 * m_a1 + m_invIB * m_a2 * m_a2);
			return d;
		}

		/// <summary>
		/// Solves the perpendicular and angular constraints together for the impulse fixing C.
		/// </summary>
		private Vector2 SolvePerpAngle(Vector2 C)
		{
			float k11 = m_invMassA + m_invMassB + m_invIA * m_s1 * m_s1 + m_invIB * m_s2 * m_s2;
			float k12 = m_invIA * m_s1 + m_invIB * m_s2;
			float k22 = m_invIA + m_invIB;
			if (k22 == 0.0f)
			{
				k22 = 1.0f;
			}
			return Solve22(k11, k12, k22, -C);
		}

		private void ApplyAxial(ref b2SolverData data, float impulse, bool toPositions)
		{
			if (toPositions)
			{
				ApplyPositionImpulse(ref data, impulse * m_axis, impulse * m_a1, impulse * m_a2);
			}
			else
			{
				ApplyImpulse(ref data, impulse * m_axis, impulse * m_a1, impulse * m_a2);
			}
		}

		private float AxialSpeed(ref b2SolverData data)
		{
			return b2Math.b2Dot(m_axis, data.velocities[m_indexB].v - data.velocities[m_indexA].v) +
				m_a2 * data.velocities[m_indexB].w - m_a1 * data.velocities[m_indexA].w;
		}

		internal override void InitVelocityConstraints(ref b2SolverData data)
		{
			InitBodies(ref data);
			Vector2 d = ComputeAxes(ref data, m_rA, m_rB);
			m_limitState = LimitState(m_enableLimit, b2Math.b2Dot(m_axis, d), m_lowerTranslation, m_upperTranslation, b2Settings.b2_linearSlop, m_limitState, ref m_limitImpulse);
			if (m_limitState == b2LimitState.e_inactiveLimit)
			{
				m_limitImpulse = 0.0f;
			}
			if (!m_enableMotor)
			{
				m_motorImpulse = 0.0f;
			}

			m_impulse *= data.step.dtRatio;
			m_motorImpulse *= data.step.dtRatio;
			m_limitImpulse *= data.step.dtRatio;
			float axial = m_motorImpulse + m_limitImpulse;
			Vector2 P = m_impulse.x * m_perp + axial * m_axis;
			ApplyImpulse(ref data, P, m_impulse.x * m_s1 + m_impulse.y + axial * m_a1, m_impulse.x * m_s2 + m_impulse.y + axial * m_a2);
		}

		internal override void SolveVelocityConstraints(ref b2SolverData data)
		{
			if (m_enableMotor && m_limitState != b2LimitState.e_equalLimits)
			{
				float oldImpulse = m_motorImpulse;
				float maxImpulse = data.step.dt * m_maxMotorForce;
				m_motorImpulse = b2Math.b2Clamp(m_motorImpulse + m_axialMass * (m_motorSpeed - AxialSpeed(ref data)), -maxImpulse, maxImpulse);
				ApplyAxial(ref data, m_motorImpulse - oldImpulse, false);
			}
			if (m_limitState != b2LimitState.e_inactiveLimit)
			{
				ApplyAxial(ref data, AccumulateLimit(m_limitState, ref m_limitImpulse, -m_axialMass * AxialSpeed(ref data)), false);
			}
			b2Velocity vA = data.velocities[m_indexA];
			b2Velocity vB = data.velocities[m_indexB];
			Vector2 Cdot = new Vector2(b2Math.b2Dot(m_perp, vB.v - vA.v) + m_s2 * vB.w - m_s1 * vA.w, vB.w - vA.w);
			Vector2 df = SolvePerpAngle(Cdot);
			m_impulse += df;
			ApplyImpulse(ref data, df.x * m_perp, df.x * m_s1 + df.y, df.x * m_s2 + df.y);
		}

		internal override bool SolvePositionConstraints(ref b2SolverData data)
		{
			Vector2 d = ComputeAxes(ref data, AnchorOffsetA(ref data), AnchorOffsetB(ref data));
			Vector2 C = new Vector2(b2Math.b2Dot(m_perp, d), data.positions[m_indexB].a - data.positions[m_indexA].a - m_referenceAngle);
			float linearError = Math.Abs(C.x);
			float angularError = Math.Abs(C.y);
			Vector2 impulse = SolvePerpAngle(C);
			ApplyPositionImpulse(ref data, impulse.x * m_perp, impulse.x * m_s1 + impulse.y, impulse.x * m_s2 + impulse.y);
			if (m_limitState != b2LimitState.e_inactiveLimit)
			{
				float limitError;
				float C2 = LimitCorrection(m_limitState, b2Math.b2Dot(m_axis, d), m_lowerTranslation, m_upperTranslation, b2Settings.b2_linearSlop, b2Settings.b2_maxLinearCorrection, out limitError);
				linearError = Math.Max(linearError, limitError);
				ApplyAxial(ref data, -m_axialMass * C2, true);
			}
			return linearError <= b2Settings.b2_linearSlop && angularError <= b2Settings.b2_angularSlop;
		}
	}

	public class b2WeldJointDef : b2JointDef
	{
		internal Vector2 localAnchorA;
		internal Vector2 localAnchorB;
		internal float referenceAngle;

		public b2WeldJointDef()
		{
			type = b2JointType.e_weldJoint;
		}

		/// <summary>
		/// Glues the bodies together at a world point, as they are now.
		/// </summary>
		public void Initialize(b2Body bA, b2Body bB, Vector2 anchor)
		{
			bodyA = bA;
			bodyB = bB;
			localAnchorA = bA.GetLocalPoint(anchor);
			localAnchorB = bB.GetLocalPoint(anchor);
			referenceAngle = bB.GetAngle() - bA.GetAngle();
		}
	}

	/// <summary>
	/// Keeps the anchors together and the relative angle fixed.
	/// </summary>
	public class b2WeldJoint : b2Joint
	{
		private float m_referenceAngle;
		private Vector2 m_impulse;
		private float m_angularImpulse;
		private float m_axialMass;

		internal b2WeldJoint(b2WeldJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
		{
			m_referenceAngle = def.referenceAngle;
		}

		internal override void InitVelocityConstraints(ref b2SolverData data)
		{
			InitBodies(ref data);
			m_axialMass = InverseOrZero(m_invIA + m_invIB);
			m_impulse *= data.step.dtRatio;
			m_angularImpulse *= data.step.dtRatio;
			ApplyImpulse(ref data, m_impulse, b2Math.b2Cross(m_rA, m_impulse) + m_angularImpulse, b2Math.b2Cross(m_rB, m_impulse) + m_angularImpulse);
		}

		internal override void SolveVelocityConstraints(ref b2SolverData data)
		{
			float impulse = -m_axialMass * (data.velocities[m_indexB].w - data.velocities[m_indexA].w);
			m_angularImpulse += impulse;
			ApplyImpulse(ref data, Vector2.zero, impulse, impulse);
			Vector2 P = SolvePoint(m_rA, m_rB, -AnchorVelocity(ref data));
			m_impulse += P;
			ApplyImpulse(ref data, P, b2Math.b2Cross(m_rA, P), b2Math.b2Cross(m_rB, P));
		}

		internal override bool SolvePositionConstraints(ref b2SolverData data)
		{
			float C = data.positions[m_indexB].a - data.positions[m_indexA].a - m_referenceAngle;
			float angularImpulse = -m_axialMass * C;
			ApplyPositionImpulse(ref data, Vector2.zero, angularImpulse, angularImpulse);
			Vector2 rA = AnchorOffsetA(ref data);
			Vector2 rB = AnchorOffsetB(ref data);
			Vector2 separation = AnchorSeparation(ref data, rA, rB);
			Vector2 P = -SolvePoint(rA, rB, separation);
			ApplyPositionImpulse(ref data, P, b2Math.b2Cross(rA, P), b2Math.b2Cross(rB, P));
			return separation.magnitude <= b2Settings.b2_linearSlop && Math.Abs(C) <= b2Settings.b2_angularSlop;
		}
	}

	public class b2RopeJointDef : b2JointDef
	{
		public Vector2 localAnchorA = new Vector2(-1.0f, 0.0f);
		public Vector2 localAnchorB = new Vector2(1.0f, 0.0f);
		public float maxLength = 0.0f;

		public b2RopeJointDef()
		{
			type = b2JointType.e_ropeJoint;
		}
	}

	/// <summary>
	/// Keeps the anchors at most maxLength apart; slack otherwise.
	/// </summary>
	public class b2RopeJoint : b2Joint
	{
		private float m_maxLength;
		private float m_length;
		private Vector2 m_u;
		private float m_mass;
		private float m_impulse;

		internal b2RopeJoint(b2RopeJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
		{
			m_maxLength = def.maxLength;
		}

		internal override void InitVelocityConstraints(ref b2SolverData data)
		{
			InitBodies(ref data);
			m_u = AnchorSeparation(ref data, m_rA, m_rB);
			m_length = m_u.magnitude;
			if (m_length <= b2Settings.b2_linearSlop)
			{
				m_u = Vector2.zero;
				m_mass = 0.0f;
				m_impulse = 0.0f;
				return;
			}
			m_u *= 1.0f / m_length;
			float crA = b2Math.b2Cross(m_rA, m_u);
			float crB = b2Math.b2Cross(m_rB, m_u);
			m_mass = InverseOrZero(m_invMassA + m_invIA * crA * crA + m_invMassB + m_invIB * crB * crB);
			m_impulse *= data.step.dtRatio;
			Vector2 P = m_impulse * m_u;
			ApplyImpulse(ref data, P, b2Math.b2Cross(m_rA, P), b2Math.b2Cross(m_rB, P));
		}

		internal override void SolveVelocityConstraints(ref b2SolverData data)
		{
			float C = m_length - m_maxLength;
			float Cdot = b2Math.b2Dot(m_u, AnchorVelocity(ref data));
			// While slack, only the speed that would overshoot the length within this step is stopped.
			if (C < 0.0f)
			{
				Cdot += data.step.inv_dt * C;
			}
			float oldImpulse = m_impulse;
			m_impulse = Math.Min(0.0f, m_impulse - m_mass * Cdot);
			Vector2 P = (m_impulse - oldImpulse) * m_u;
			ApplyImpulse(ref data, P, b2Math.b2Cross(m_rA, P), b2Math.b2Cross(m_rB, P));
		}

		internal override bool SolvePositionConstraints(ref b2SolverData data)
		{
			Vector2 rA = AnchorOffsetA(ref data);
			Vector2 rB = AnchorOffsetB(ref data);
			Vector2 u = AnchorSeparation(ref data, rA, rB);
			float length = u.magnitude;
			if (length > 0.0f)
			{
				u *= 1.0f / length;
			}
			float C = b2Math.b2Clamp(length - m_maxLength, 0.0f, b2Settings.b2_maxLinearCorrection);
			Vector2 P = -m_mass * C * u;
			ApplyPositionImpulse(ref data, P, b2Math.b2Cross(rA, P), b2Math.b2Cross(rB, P));
			return length - m_maxLength < b2Settings.b2_linearSlop;
		}
	}

	public class b2WheelJointDef : b2JointDef
	{
		internal Vector2 localAnchorA;
		internal Vector2 localAnchorB;
		internal Vector2 localAxisA = new Vector2(1.0f, 0.0f);
		public float frequencyHz = 2.0f;
		public float dampingRatio = 0.7f;

		public b2WheelJointDef()
		{
			type = b2JointType.e_wheelJoint;
		}

		/// <summary>
		/// Anchor B rides on a spring along a world axis through the world anchor, free to turn.
		/// </summary>
		public void Initialize(b2Body bA, b2Body bB, Vector2 anchor, Vector2 axis)
		{
			bodyA = bA;
			bodyB = bB;
			localAnchorA = bA.GetLocalPoint(anchor);
			localAnchorB = bB.GetLocalPoint(anchor);
			localAxisA = bA.GetLocalVector(axis);
		}
	}

	/// <summary>
	/// Anchor B stays on the line through anchor A along the axis, held along it by a spring of
	/// frequencyHz and dampingRatio; the bodies turn freely.
	/// </summary>
	public class b2WheelJoint : b2Joint
	{
		private Vector2 m_localXAxisA;
		private Vector2 m_localYAxisA;
		private float m_frequencyHz;
		private float m_dampingRatio;

		private Vector2 m_ax;
		private Vector2 m_ay;
		private float m_sAx;
		private float m_sBx;
		private float m_sAy;
		private float m_sBy;
		private float m_mass;
		private float m_impulse;
		private float m_springMass;
		private float m_springImpulse;
		private float m_bias;
		private float m_gamma;

		internal b2WheelJoint(b2WheelJointDef def) : base(def, def.localAnchorA, def.localAnchorB)
		{
			m_localXAxisA = def.localAxisA;
			m_localYAxisA = b2Math.b2Cross(1.0f, m_localXAxisA);
			m_frequencyHz = def.frequencyHz;
			m_dampingRatio = def.dampingRatio;
		}

		/// <summary>
		/// The line's normal ay and its lever arms at the solver positions; returns the anchor
		/// separation.
		/// </summary>
		private Vector2 ComputeLine(ref b2SolverData data, Vector2 rA, Vector2 rB)
		{
			Vector2 d = AnchorSeparation(ref data, rA, rB);
			m_ay = b2Math.b2Mul(new b2Rot(data.positions[m_indexA].a), m_localYAxisA);
			m_sAy = b2Math.b2Cross(d + rA, m_ay);
			m_sBy = b2Math.b2Cross(rB, m_ay);
			return d;
		}

		internal override void InitVelocityConstraints(ref b2SolverData data)
		{
			InitBodies(ref data);
			Vector2 d = ComputeLine(ref data, m_rA, m_rB);
			m_mass = InverseOrZero(m_invMassA + m_invMassB + m_invIA * m_sAy * m_sAy + m_invIB * m_sBy * m_sBy);

			// The spring as a soft constraint along the axis.
			m_springMass = 0.0f;
			m_bias = 0.0f;
			m_gamma = 0.0f;
			m_ax = b2Math.b2Mul(new b2Rot(data.positions[m_indexA].a), m_localXAxisA);
			m_sAx = b2Math.b2Cross(d + m_rA, m_ax);
			m_sBx = b2Math.b2Cross(m_rB, m_ax);
			float invMass = m_invMassA + m_invMassB + m_invIA * m_sAx * m_sAx + m_invIB * m_sBx * m_sBx;
			if (m_frequencyHz > 0.0f && invMass > 0.0f)
			{
				float springMass = 1.0f / invMass;
				float omega = 2.0f * (float)Math.PI * m_frequencyHz;
				float damping = 2.0f * springMass * m_dampingRatio * omega;
				float k = springMass * omega * omega;
				float h = data.step.dt;
				m_gamma = InverseOrZero(h * (damping + h * k));
				m_bias = b2Math.b2Dot(d, m_ax) * h * k * m_gamma;
				m_springMass = InverseOrZero(invMass + m_gamma);
			}
			else
			{
				m_springImpulse = 0.0f;
			}

			m_impulse *= data.step.dtRatio;
			m_springImpulse *= data.step.dtRatio;
			Vector2 P = m_impulse * m_ay + m_springImpulse * m_ax;
			ApplyImpulse(ref data, P, m_impulse * m_sAy + m_springImpulse * m_sAx, m_impulse * m_sBy + m_springImpulse * m_sBx);
		}

		internal override void SolveVelocityConstraints(ref b2SolverData data)
		{
			b2Velocity vA = data.velocities[m_indexA];
			b2Velocity vB = data.velocities[m_indexB];
			float Cdot = b2Math.b2Dot(m_ax, vB.v - vA.v) + m_sBx * vB.w - m_sAx * vA.w;
			float impulse = -m_springMass * (Cdot + m_bias + m_gamma * m_springImpulse);
			m_springImpulse += impulse;
			ApplyImpulse(ref data, impulse * m_ax, impulse * m_sAx, impulse * m_sBx);

			vA = data.velocities[m_indexA];
			vB = data.velocities[m_indexB];
			Cdot = b2Math.b2Dot(m_ay, vB.v - vA.v) + m_sBy * vB.w - m_sAy * vA.w;
			impulse = -m_mass * Cdot;
			m_impulse += impulse;
			ApplyImpulse(ref data, impulse * m_ay, impulse * m_sAy, impulse * m_sBy);
		}

		internal override bool SolvePositionConstraints(ref b2SolverData data)
		{
			Vector2 rA = AnchorOffsetA(ref data);
			Vector2 rB = AnchorOffsetB(ref data);
			float C = b2Math.b2Dot(ComputeLine(ref data, rA, rB), m_ay);
			float k = m_invMassA + m_invMassB + m_invIA * m_sAy * m_sAy + m_invIB * m_sBy * m_sBy;
			float impulse = k != 0.0f ? -C / k : 0.0f;
			ApplyPositionImpulse(ref data, impulse * m_ay, impulse * m_sAy, impulse * m_sBy);
			return Math.Abs(C) <= b2Settings.b2_linearSlop;
		}
	}
}
