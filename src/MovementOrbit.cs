/*
 * Moves a point, and optionally a cocos2d node, around a centre on a circle whose radius can
 * oscillate. Angles are kept in radians, radii in pixels and angular speeds in radians per second.
 * The setup methods and the dictionary factory fill the orbit and oscillation data, then call
 * calcPrevPosition and updateSystem with a 1/60 s step so that position, velocity and rotation are
 * valid at once, and syncNode to push them to the node. Each frame, update advances both angles by
 * dt times their speeds and recomputes; updateSystemPaused recomputes without advancing them.
 * updateSystem derives velocity from prevPosition_ and then overwrites it, so calcPrevPosition
 * must run before it.
 */
using UnityEngine;

using Foundation;
using ApplicationServices;
using Cocos2D;

public class MovementOrbit : NSObject, MovementProtocol {

	/// <summary>
	/// Converts a linear speed along the circle into radians per second: 50 px/s at radius 100
	/// gives 0.5 rad/s.
	/// </summary>
	public static float MOVEMENT_ORBIT_SPEED_TO_ANGULAR(float __speed__, float __radius__) { return __speed__ / __radius__; }
	/// <summary>
	/// Inverse of the helper above: 0.5 rad/s at radius 100 gives 50 px/s.
	/// </summary>
	public static float MOVEMENT_ORBIT_ANGULAR_TO_SPEED(float __angularSpeed__, float __radius__) { return __angularSpeed__ * __radius__; }

	#region System

	/// <summary>
	/// Optional target node; when it is null, every setter and update still computes state but
	/// skips syncNode.
	/// </summary>
	protected CCNode node_;

	protected bool orientToPath_;
	protected bool orientToOrbit_;
	protected bool orientToGravity_;
	/// <summary>
	/// Cached OR of the three OrientTo flags; syncNode writes rotation and applies flips only while
	/// it is true.
	/// </summary>
	protected bool isRotating_;
	protected bool allowFlip_;
	/// <summary>
	/// Degrees added to every computed heading before it is converted with WORLD_TO_NODE_ROTATION.
	/// </summary>
	protected float rotationOffset_;

	// variables

	protected Vector2 position_;
	/// <summary>
	/// Position one step earlier; updateSystem divides the difference to it by dt to get velocity,
	/// then sets it to the new position.
	/// </summary>
	protected Vector2 prevPosition_;
	protected Vector2 velocity_;
	protected float rotation_;

	protected bool flipX_;
	protected bool flipY_;

	/// <summary>
	/// Set by updateSystem when a flip state changes; the next syncNode that runs while rotating
	/// negates the matching node scale once and clears the flag.
	/// </summary>
	protected bool flipXDirty_;
	protected bool flipYDirty_;

	// properties

	public Vector2 Position { get { return position_; } }
	public Vector2 Velocity { get { return velocity_; } }
	public float Rotation { get { return rotation_; } }

	public float RotationOffset {
		get { return rotationOffset_; }
		set { rotationOffset_ = value; }
	}

	// populates

	public CCNode Node {
		get { return node_; }
		// Clears pending flips so that a flip computed for a previous node is not applied to this
		// node's scale.
		set {
			node_ = value;
			flipXDirty_ = false;
			flipYDirty_ = false;

			if (node_ != null) {
				// set initial properties if given a node
				syncNode();
			}
		}
	}

	public bool OrientToPath {
		get { return orientToPath_; }
		set {
			orientToPath_ = value;
			// Each orientation setter recomputes isRotating_ and then rebuilds prevPosition_ and
			// position, so the new heading is available without waiting for update.
			isRotating_ = orientToPath_ || orientToOrbit_ || orientToGravity_;

			// recalculate
			calcPrevPosition(0.016666668f);
			updateSystem(0.016666668f);

			// update current properties if given a node
			if (node_ != null) {
				syncNode();
			}
		}
	}

	public bool OrientToOrbit {
		get { return orientToOrbit_; }
		set {
			orientToOrbit_ = value;
			isRotating_ = orientToPath_ || orientToOrbit_ || orientToGravity_;

			// recalculate
			calcPrevPosition(0.016666668f);
			updateSystem(0.016666668f);

			// update current properties if given a node
			if (node_ != null) {
				syncNode();
			}
		}
	}

	public bool OrientToGravity {
		get { return orientToGravity_; }
		set {
			orientToGravity_ = value;
			isRotating_ = orientToPath_ || orientToOrbit_ || orientToGravity_;

			if (orientToGravity_) {
				// The offset is computed from the centre point and is added to orbitAngle_ in
				// every position calculation.
				gravityOrbitOffsetRads_ = MathUtils.angleRadsAtXY(centrePoint_.y, -centrePoint_.x);
			}

			// recalculate
			calcPrevPosition(0.016666668f);
			updateSystem(0.016666668f);

			// update current properties if given a node
			if (node_ != null) {
				syncNode();
			}
		}
	}

	public bool AllowFlip {
		get { return allowFlip_; }
		set {
			// Turning flipping off while a node is attached negates any scale currently mirrored,
			// returning the node to its unflipped sign before the flags are cleared.
			if (node_ != null && allowFlip_ && !value) {
				// if no longer allowed to flip, undo the current flip
				if (flipX_) {
					node_.scaleX = -node_.scaleX;
				}
				if (flipY_) {
					node_.scaleY = -node_.scaleY;
				}
			}

			allowFlip_ = value;

			flipXDirty_ = false;
			flipYDirty_ = false;

			// reset flip if not allowed
			if (!value) {
				flipX_ = false;
				flipY_ = false;
			}

			// recalculate
			updateSystem(0.016666668f);

			// update current properties if given a node
			if (node_ != null) {
				syncNode();
			}
		}
	}

	public float OrbitSpeedPixelsPerSec {
		// Converts the stored angular speed back to pixels per second: 0.5 rad/s at height 100
		// gives 50.
		get { return orbitSpeed_ * orbitHeight_; }
		set {
			if (orbitHeight_ <= 1e-05f) {
				orbitSpeed_ = 0.0f;
			}
			else {
				// Stores radians per second from pixels per second using the current height, so
				// OrbitHeight should be set first when both change.
				orbitSpeed_  = value / orbitHeight_;
			}
		}
	}

	public float OrbitAngle {
		get { return ccMacros.CC_RADIANS_TO_DEGREES(orbitAngle_); }
		set {
			// The public value is in degrees and the field is in radians; the position is
			// recomputed right away, but prevPosition_ is not, so the next velocity includes the
			// jump.
			orbitAngle_ = ccMacros.CC_DEGREES_TO_RADIANS(value);

			// update position at angle for new orbitAngle
			updateSystem(0.016666668f);

			// update current properties if given a node
			if (node_ != null) {
				syncNode();
			}
		}
	}

	public float OscillationSpeedPixelsPerSec {
		get { return oscillationSpeed_ * oscillationHeight_; }
		set {
			if (oscillationHeight_ <= 1e-05f) {
				oscillationSpeed_ = 0.0f;
			}
			else {
				oscillationSpeed_  = value / oscillationHeight_;
			}
		}
	}

	public float OscillationAngle {
		get { return ccMacros.CC_RADIANS_TO_DEGREES(oscillationAngle_); }
		set {
			oscillationAngle_ = ccMacros.CC_DEGREES_TO_RADIANS(value);

			// update position at angle for new oscillationAngle
			updateSystem(0.016666668f);

			// update current properties if given a node
			if (node_ != null) {
				syncNode();
			}
		}
	}

	public bool FlipX {
		get { return flipX_; }
	}

	public bool FlipY {
		get { return flipY_; }
	}

	#endregion System

	#region OrbitOscillationData

	/// <summary>
	/// Centre of the orbit in the same space as position_; it is also the pivot for the rotation in
	/// calcPrevPosition and updateSystem.
	/// </summary>
	protected Vector2 centrePoint_;
	/// <summary>
	/// Extra rotation in radians added to orbitAngle_ when building positions; it is only
	/// recomputed while orientToGravity_ is set.
	/// </summary>
	protected float gravityOrbitOffsetRads_;

	// orbit data

	protected float orbitAngle_;
	protected float orbitHeight_;
	protected float orbitSpeed_;

	// oscillation data

	protected float oscillationAngle_;
	protected float oscillationHeight_;
	protected float oscillationSpeed_;

	// defaults

	protected bool preserveAngularSpeeds_;
	/// <summary>
	/// Recorded by the factory for orbit_direction 0; useRandomDirection reads it.
	/// </summary>
	protected bool usesRandomDirection_;

	// group variables

	public Vector2 CentrePoint {
		get { return centrePoint_; }
		set {
			centrePoint_ = value;

			if (orientToGravity_) {
				gravityOrbitOffsetRads_ = MathUtils.angleRadsAtXY(centrePoint_.y, -centrePoint_.x);
			}

			// recalculate
			updateSystem(0.016666668f);

			// update current properties if given a node
			if (node_ != null) {
				syncNode();
			}
		}
	}

	// group properties

	public float OrbitHeight {
		get { return orbitHeight_; }
		set {
			if (preserveAngularSpeeds_) {
				// The clamp to 0.0001 keeps the later speed / height divisions finite.
				orbitHeight_ = Mathf.Max(value, 0.0001f);
			}
			else {
				// Keeps the pixel speed: at 0.5 rad/s and height 100 (50 px/s), a new height of
				// 200 gives 50 / 200 = 0.25 rad/s.
				float orbitSpeedInPixelsPerSec = orbitSpeed_ * orbitHeight_;
				orbitHeight_ = Mathf.Max(value, 0.0001f);
				if (orbitHeight_ <= 1e-05f) {
					orbitSpeed_ = 0.0f;
				}
				else {
					orbitSpeed_  = orbitSpeedInPixelsPerSec / orbitHeight_;
				}
			}
		}
	}
	public float OrbitSpeed {
		get { return orbitSpeed_; }
		set { orbitSpeed_ = value; }
	}

	public float OscillationHeight {
		get { return oscillationHeight_; }
		set {
			if (preserveAngularSpeeds_) {
				// Unlike the orbit height, this height is only made non-negative and may be zero,
				// which the checks below treat as no oscillation speed.
				oscillationHeight_ = Mathf.Abs(value);
			}
			else {
				float oscillationSpeedInPixelsPerSec = oscillationSpeed_ * oscillationHeight_;
				oscillationHeight_ = Mathf.Abs(value);
				if (oscillationHeight_ <= 1e-05f) {
					oscillationSpeed_ = 0.0f;
				}
				else {
					oscillationSpeed_  = oscillationSpeedInPixelsPerSec / oscillationHeight_;
				}
			}
		}
	}
	public float OscillationSpeed {
		get { return oscillationSpeed_; }
		set { oscillationSpeed_ = value; }
	}

	public bool PreserveAngularSpeeds {
		get { return preserveAngularSpeeds_; }
		set { preserveAngularSpeeds_ = value; }
	}
	public bool UsesRandomDirection {
		get { return usesRandomDirection_; }
		set { usesRandomDirection_ = value; }
	}

	// constructors

	public MovementOrbit() {
		isRotating_			= false;
		orientToPath_		= false;
		orientToOrbit_		= false;
		orientToGravity_	= false;
		allowFlip_			= false;

		// Rotation flags and flips start off, and preserveAngularSpeeds_ starts on; orbit and
		// oscillation data keep the C# zero defaults until a setup method runs.
		position_			= prevPosition_ = CGGeometry.CGPointZero;
		velocity_			= CGGeometry.CGPointZero;
		rotation_			= 0.0f;

		flipX_				= false;
		flipY_				= false;
		flipXDirty_			= false;
		flipYDirty_			= false;

		preserveAngularSpeeds_ = true;
		usesRandomDirection_ = false;
	}

	// factories

	public static MovementOrbit movementOrbit() {
		return new MovementOrbit();
	}

	/// <summary>
	/// Reads a configuration dictionary in a fixed order: node and orientation first, so that the
	/// orbit setup sees the gravity flag; then the orbit, then the oscillation; start angles last,
	/// because setOscillation_* resets the oscillation angle to zero.
	/// </summary>
	public static MovementOrbit movementOrbitFromDictionaryNode(NSDictionary data, CCNode node) {
		MovementOrbit movementOrbit = MovementOrbit.movementOrbit();

		// system
		bool orientToPath			= data.objectForKey("orient_to_path") != null ? (bool)data.objectForKey("orient_to_path") : false;
		bool orientToOrbit			= data.objectForKey("orient_to_orbit") != null ? (bool)data.objectForKey("orient_to_orbit") : false;
		bool orientToGravity		= data.objectForKey("orient_to_gravity") != null ? (bool)data.objectForKey("orient_to_gravity") : false;
		bool allowFlip				= data.objectForKey("allow_flip") != null ? (bool)data.objectForKey("allow_flip") : false;
		float rotationOffset		= data.objectForKey("rotation_offset") != null ? (float)data.objectForKey("rotation_offset") : 0.0f;

		movementOrbit.setNode(node, orientToPath, orientToOrbit, orientToGravity, allowFlip, rotationOffset);

		float orbitSpeed = 0.0f;
		float orbitTime = 0.0f;

		// orbit speed or orbit time
		bool hasOrbitSpeed = true;
		// Key precedence is orbit_speed, then orbit_time, then a speed range, then a time range;
		// each range value interpolates min to max by MathUtils.MBRANDOM_0_1().
		if (data.objectForKey("orbit_speed") != null) {
			orbitSpeed				= (float)data.objectForKey("orbit_speed");
		}
		else if (data.objectForKey("orbit_time") != null) {
			orbitTime				= (float)data.objectForKey("orbit_time");
			hasOrbitSpeed = false;
		}
		else if (data.objectForKey("orbit_speed_min") != null && data.objectForKey("orbit_speed_max") != null) {
			float orbitSpeedMin		= (float)data.objectForKey("orbit_speed_min");
			float orbitSpeedMax		= (float)data.objectForKey("orbit_speed_max");
			orbitSpeed				= orbitSpeedMin + MathUtils.MBRANDOM_0_1() * (orbitSpeedMax - orbitSpeedMin);
		}
		else {
			// Reached when none of the other orbit keys are present; these two time keys are read
			// without a presence check, so the data must supply them.
			float orbitTimeMin		= (float)data.objectForKey("orbit_time_min");
			float orbitTimeMax		= (float)data.objectForKey("orbit_time_max");
			orbitTime				= orbitTimeMin + MathUtils.MBRANDOM_0_1() * (orbitTimeMax - orbitTimeMin);
			hasOrbitSpeed = false;
		}

		// direction in which to start
		bool usesRandomDirection = false;
		if (data.objectForKey("orbit_direction") != null) {
			// Only the sign matters: a negative value forces a negative speed or time, a positive
			// value forces a positive one, and 0 picks either sign at random.
			int orbitDirection		= (int)data.objectForKey("orbit_direction");

			// 0 = random direction
			usesRandomDirection = orbitDirection == 0;

			if (hasOrbitSpeed) {
				if (orbitDirection < 0) {
					orbitSpeed		= -Mathf.Abs(orbitSpeed);
				}
				else if (orbitDirection > 0) {
					orbitSpeed		= Mathf.Abs(orbitSpeed);
				}
				else {
					orbitSpeed		= MathUtils.MBRANDOM_0_1() > 0.5f ? orbitSpeed : -orbitSpeed;
				}
			}
			else {
				if (orbitDirection < 0) {
					orbitTime		= -Mathf.Abs(orbitTime);
				}
				else if (orbitDirection > 0) {
					orbitTime		= Mathf.Abs(orbitTime);
				}
				else {
					orbitTime		= MathUtils.MBRANDOM_0_1() > 0.5f ? orbitTime : -orbitTime;
				}
			}
		}

		// orbit local distance
		bool orbitLocal				= data.objectForKey("orbit_local") != null ? (bool)data.objectForKey("orbit_local") : false;
		// A local orbit uses the node's position as the centre and starts at the given distance
		// from it; otherwise the node's position is the start point and the centre is the origin.
		if (orbitLocal) {
			float distance = 0.0f;
			if (data.objectForKey("orbit_local_distance") != null) {
				distance			= (float)data.objectForKey("orbit_local_distance");
			}
			else {
				float distanceMin	= 	(float)data.objectForKey("orbit_local_distance_min");
				float distanceMax	= 	(float)data.objectForKey("orbit_local_distance_max");
				distance			= distanceMin + MathUtils.MBRANDOM_0_1() * (distanceMax - distanceMin);
			}

			if (hasOrbitSpeed) {
				movementOrbit.setOrbit_DistanceSpeed(node.position, distance, orbitSpeed);
			}
			else {
				movementOrbit.setOrbit_DistanceTime(node.position, distance, orbitTime);
			}
		}
		else if (hasOrbitSpeed) {
			movementOrbit.setOrbit_Speed(node.position, orbitSpeed);
		}
		else {
			movementOrbit.setOrbit_Time(node.position, orbitTime);
		}
		movementOrbit.UsesRandomDirection = usesRandomDirection;

		float oscillationHeight = 0.0f;

		// properties that give oscillation their initial values
		if (data.objectForKey("oscillation_height") != null) {
			oscillationHeight				= (float)data.objectForKey("oscillation_height");
		}
		else if (data.objectForKey("oscillation_height_min") != null && data.objectForKey("oscillation_height_max") != null) {
			float oscillationHeightMin		= (float)data.objectForKey("oscillation_height_min");
			float oscillationHeightMax		= (float)data.objectForKey("oscillation_height_max");
			oscillationHeight				= oscillationHeightMin + MathUtils.MBRANDOM_0_1() * (oscillationHeightMax - oscillationHeightMin);
		}
		// Oscillation is configured only for a non-zero height and only if speed or time keys
		// exist; speed keys take precedence over time keys.
		if (Mathf.Abs(oscillationHeight) > 1e-05f) {

			if (data.objectForKey("oscillation_speed") != null ||
				(data.objectForKey("oscillation_speed_min") != null && data.objectForKey("oscillation_speed_max") != null)) {
				float oscillationSpeed = 0.0f;
				if (data.objectForKey("oscillation_speed") != null) {
					oscillationSpeed			= (float)data.objectForKey("oscillation_speed");
				}
				else {
					float oscillationSpeedMin	= (float)data.objectForKey("oscillation_speed_min");
					float oscillationSpeedMax	= (float)data.objectForKey("oscillation_speed_max");
					oscillationSpeed			= oscillationSpeedMin + MathUtils.MBRANDOM_0_1() * (oscillationSpeedMax - oscillationSpeedMin);
				}
				movementOrbit.setOscillation_Speed(oscillationHeight, oscillationSpeed);
			}
			else if (data.objectForKey("oscillation_time") != null ||
				(data.objectForKey("oscillation_time_min") != null && data.objectForKey("oscillation_time_max") != null)) {
				float oscillationTime = 0.0f;
				if (data.objectForKey("oscillation_time") != null) {
					oscillationTime			= (float)data.objectForKey("oscillation_time");
				}
				else {
					float oscillationTimeMin		= (float)data.objectForKey("oscillation_time_min");
					float oscillationTimeMax		= (float)data.objectForKey("oscillation_time_max");
					oscillationTime			= oscillationTimeMin + MathUtils.MBRANDOM_0_1() * (oscillationTimeMax - oscillationTimeMin);
				}
				movementOrbit.setOscillation_Time(oscillationHeight, oscillationTime);
			}

		}

		// start angles
		if (data.objectForKey("orbit_angle_start") != null) {
			float orbitangleStart		= (float)data.objectForKey("orbit_angle_start");
			// Start angles are in degrees and go through the OrbitAngle and OscillationAngle
			// setters, which convert them and recompute the position.
			movementOrbit.OrbitAngle = orbitangleStart;
		}
		else if (data.objectForKey("orbit_angle_start_min") != null && data.objectForKey("orbit_angle_start_max") != null) {
			float orbitAngleStartMin	= (float)data.objectForKey("orbit_angle_start_min");
			float orbitAngleStartMax	= (float)data.objectForKey("orbit_angle_start_max");
			float orbitAngleStart		= orbitAngleStartMin + MathUtils.MBRANDOM_0_1() * (orbitAngleStartMax - orbitAngleStartMin);
			movementOrbit.OrbitAngle = orbitAngleStart;
		}

		if (data.objectForKey("oscillation_angle_start") != null) {
			float oscillationAngleStart = (float)data.objectForKey("oscillation_angle_start");
			movementOrbit.OscillationAngle = oscillationAngleStart;
		}
		else if (data.objectForKey("oscillation_angle_start_min") != null && data.objectForKey("oscillation_angle_start_max") != null) {
			float oscillationAngleStartMin = (float)data.objectForKey("oscillation_angle_start_min");
			float oscillationAngleStartMax = (float)data.objectForKey("oscillation_angle_start_max");
			float oscillationAngleStart = oscillationAngleStartMin + MathUtils.MBRANDOM_0_1() * (oscillationAngleStartMax - oscillationAngleStartMin);
			movementOrbit.OscillationAngle = oscillationAngleStart;
		}

		return movementOrbit;
	}

	// setup - system

	public void setNode(CCNode node, bool orientToPath, bool orientToOrbit, bool orientToGravity, bool allowFlip, float rotationOffset) {
		node_				= node;

		orientToPath_		= orientToPath;
		orientToOrbit_		= orientToOrbit;
		orientToGravity_	= orientToGravity;
		// isRotating_ is derived here and again in the OrientTo* property setters, so
		// syncNode's rotation and flip writes follow the current orientation flags.
		isRotating_			= orientToPath_ || orientToOrbit_ || orientToGravity_;
		allowFlip_			= allowFlip;
		rotationOffset_		= rotationOffset;

		// give initial values
		if (node_ != null) {
			position_		= node_.position;
			rotation_		= node_.rotation;
		}

		if (orientToGravity_) {
			// Uses whatever centrePoint_ holds at this moment, which is zero until an orbit setup
			// method stores a centre.
			gravityOrbitOffsetRads_ = MathUtils.angleRadsAtXY(centrePoint_.y, -centrePoint_.x);
		}
	}

	// setup - orbit

	public void setOrbit_Speed(Vector2 position, float speed) {
		setOrbit_SpeedCentrePoint(position, speed, CGGeometry.CGPointZero);
	}

	public void setOrbit_Time(Vector2 position, float time) {
		setOrbit_TimeCentrePoint(position, time, CGGeometry.CGPointZero);
	}

	public void setOrbit_SpeedCentrePoint(Vector2 position, float speed, Vector2 centrePoint) {
		position_ = position;
		centrePoint_ = centrePoint;

		if (orientToGravity_) {
			gravityOrbitOffsetRads_ = MathUtils.angleRadsAtXY(centrePoint_.y, -centrePoint_.x);
		}

		// The stored angle has the gravity offset removed, because updateSystem adds it back when
		// it rotates the point.
		orbitAngle_ = MathUtils.angleRadsAtPoint(CGPointExtension.ccpSub(position_, centrePoint_)) - gravityOrbitOffsetRads_;
		orbitHeight_ = CGPointExtension.ccpLength(CGPointExtension.ccpSub(position_, centrePoint_));
		orbitHeight_ = Mathf.Max(orbitHeight_, 0.0001f);
		if (orbitHeight_ <= 1e-05f) {
			orbitSpeed_ = 0.0f;
		}
		else {
			// Converts pixels per second into radians per second: start (100, 0) around (0, 0) at
			// speed 50 gives height 100 and 0.5 rad/s.
			orbitSpeed_  = speed / orbitHeight_;
		}

		calcPrevPosition(0.016666668f);
		updateSystem(0.016666668f);
		if (node_ != null) {
			syncNode();
		}
	}

	public void setOrbit_TimeCentrePoint(Vector2 position, float time, Vector2 centrePoint) {
		position_ = position;
		centrePoint_ = centrePoint;

		if (orientToGravity_) {
			gravityOrbitOffsetRads_ = MathUtils.angleRadsAtXY(centrePoint_.y, -centrePoint_.x);
		}

		orbitAngle_ = MathUtils.angleRadsAtPoint(CGPointExtension.ccpSub(position_, centrePoint_)) - gravityOrbitOffsetRads_;
		orbitHeight_ = CGPointExtension.ccpLength(CGPointExtension.ccpSub(position_, centrePoint_));
		orbitHeight_ = Mathf.Max(orbitHeight_, 0.0001f);
		if (orbitHeight_ <= 1e-05f || Mathf.Abs(time) <= 1e-05f) {
			orbitSpeed_ = 0.0f;
		}
		else {
			// One full turn in the given time: a time of 4 gives 2π / 4 ≈ 1.571 rad/s; a negative
			// time gives a negative speed.
			orbitSpeed_  = 2.0f * Mathf.PI / time; // two pi radians in one circle around
		}

		calcPrevPosition(0.016666668f);
		updateSystem(0.016666668f);
		if (node_ != null) {
			syncNode();
		}
	}

	public void setOrbit_DistanceSpeed(Vector2 centrePoint, float distance, float speed) {
		// Places the start point at the given distance along the x axis from the centre, rotated
		// by the gravity offset when orientToGravity_ is set.
		Vector2 localPosition = CGPointExtension.ccp(distance, 0.0f);
		if (orientToGravity_) {
			float gravityOrbitOffsetRads = MathUtils.angleRadsAtXY(centrePoint.y, -centrePoint.x);
			localPosition = CGPointExtension.ccpRotateByAngle(localPosition, CGGeometry.CGPointZero, gravityOrbitOffsetRads);
		}

		Vector2 position = CGPointExtension.ccpAdd(centrePoint, localPosition);
		setOrbit_SpeedCentrePoint (position, speed, centrePoint);
	}

	public void setOrbit_DistanceTime(Vector2 centrePoint, float distance, float time) {
		Vector2 localPosition = CGPointExtension.ccp(distance, 0.0f);
		if (orientToGravity_) {
			float gravityOrbitOffsetRads = MathUtils.angleRadsAtXY(centrePoint.y, -centrePoint.x);
			localPosition = CGPointExtension.ccpRotateByAngle(localPosition, CGGeometry.CGPointZero, gravityOrbitOffsetRads);
		}

		Vector2 position = CGPointExtension.ccpAdd(centrePoint, localPosition);
		setOrbit_TimeCentrePoint(position, time, centrePoint);
	}

	// setup - oscillation

	public void setOscillation_Speed(float height, float speed) {
		oscillationAngle_ = 0.0f;
		oscillationHeight_ = Mathf.Abs(height);
		if (oscillationHeight_ <= 1e-05f) {
			oscillationSpeed_ = 0.0f;
		}
		else {
			oscillationSpeed_ = speed / oscillationHeight_;
		}

		calcPrevPosition(0.016666668f);
		updateSystem(0.016666668f);
		if (node_ != null) {
			syncNode();
		}
	}

	public void setOscillation_Time(float height, float time) {
		oscillationAngle_ = 0.0f;
		oscillationHeight_ = Mathf.Abs(height);
		if (oscillationHeight_ <= 1e-05f || Mathf.Abs(time) <= 1e-05f) {
			oscillationSpeed_ = 0.0f;
		}
		else {
			oscillationSpeed_  = 2.0f * Mathf.PI / time; // two pi radians in one circle around
		}

		calcPrevPosition(0.016666668f);
		updateSystem(0.016666668f);
		if (node_ != null) {
			syncNode();
		}
	}

	// set all orbit data - height speed

	public void setOrbit_HeightSpeed(float orbitAngle, float orbitHeight, float orbitSpeed) {
		setOrbit_HeightSpeedCentrePoint(orbitAngle, orbitHeight, orbitSpeed, CGGeometry.CGPointZero);
	}

	public void setOrbit_OrbitHeightOrbitTime(float orbitAngle, float orbitHeight, float orbitTime) {
		float orbitSpeed = 2.0f * Mathf.PI / orbitTime; // two pi radians in one circle around
		setOrbit_HeightSpeedCentrePoint(orbitAngle, orbitHeight, orbitSpeed, CGGeometry.CGPointZero);
	}

	public void setOrbit_HeightSpeedCentrePoint(float orbitAngle, float orbitHeight, float orbitSpeed, Vector2 centrePoint) {
		orbitAngle_			= orbitAngle;
		// The height goes through the same 0.0001 floor as the other setup paths, but the speed is
		// stored as given, in radians per second.
		orbitHeight_		= Mathf.Max(orbitHeight, 0.0001f);
		orbitSpeed_			= orbitSpeed;
		centrePoint_		= centrePoint;

		if (orientToGravity_) {
			gravityOrbitOffsetRads_ = MathUtils.angleRadsAtXY(centrePoint_.y, -centrePoint_.x);
		}

		// find new start values
		calcPrevPosition(0.016666668f);
		updateSystem(0.016666668f);

		if (node_ != null) {
			syncNode();
		}
	}
	public void setOrbit_HeightTimeCentrePoint(float orbitAngle, float orbitHeight, float orbitTime, Vector2 centrePoint) {
		// A time of zero yields a speed of zero here instead of a division.
		float orbitSpeed = Mathf.Abs(orbitTime) > 1e-05f ? 2.0f * Mathf.PI / orbitTime : 0.0f; // two pi radians in one circle around
		setOrbit_HeightSpeedCentrePoint(orbitAngle, orbitHeight, orbitSpeed, centrePoint);
	}

	// set all oscillation data - height speed

	public void setOscillation_HeightSpeed(float oscillationAngle, float oscillationHeight, float oscillationSpeed) {
		oscillationAngle_			= oscillationAngle;
		oscillationHeight_			= Mathf.Abs(oscillationHeight);
		oscillationSpeed_			= oscillationSpeed;

		// find new start values
		calcPrevPosition(0.016666668f);
		updateSystem(0.016666668f);
		if (node_ != null) {
			syncNode();
		}
	}
	public void setOscillation_HeightTime(float oscillationAngle, float oscillationHeight, float oscillationTime) {
		float oscillationSpeed = Mathf.Abs(oscillationTime) > 1e-05f ? 2.0f * Mathf.PI / oscillationTime : 0.0f; // two pi radians in one circle around
		setOscillation_HeightSpeed(oscillationAngle, oscillationHeight, oscillationSpeed);
	}

	#endregion OrbitOscillationData

	#region Update

	// calculations

	public void calcPrevPosition(float dt) {
		// Steps both angles back by one dt so that the velocity from the following updateSystem
		// matches steady motion instead of being zero or a jump.
		float prevOrbitAngle = MathUtils.fmodf(orbitAngle_ - dt * orbitSpeed_, 2.0f * Mathf.PI);
		float prevOscillationAngle = MathUtils.fmodf(oscillationAngle_ - dt * oscillationSpeed_, 2.0f * Mathf.PI);

		// The radius is the orbit height plus sin(oscillation angle) times the oscillation height;
		// the point is placed on the centre's x axis at that radius and then rotated about the
		// centre.
		prevPosition_ = CGPointExtension.ccp(centrePoint_.x + orbitHeight_ + MathUtils.sinf(prevOscillationAngle) * oscillationHeight_, centrePoint_.y);
		prevPosition_ = CGPointExtension.ccpRotateByAngle(prevPosition_, centrePoint_, prevOrbitAngle + gravityOrbitOffsetRads_);
	}

	public void updateSystem(float dt) {
		// find new position
		position_ = CGPointExtension.ccp(centrePoint_.x + orbitHeight_ + MathUtils.sinf(oscillationAngle_) * oscillationHeight_, centrePoint_.y);
		position_ = CGPointExtension.ccpRotateByAngle(position_, centrePoint_, orbitAngle_ + gravityOrbitOffsetRads_);
		// Velocity is the pixel displacement since prevPosition_ divided by dt, so dt must be
		// non-zero; update and updateSystemPaused return early for tiny dt.
		velocity_ = CGPointExtension.ccpMult(CGPointExtension.ccpSub(position_, prevPosition_), 1.0f / dt);

		// find new rotation
		if (isRotating_) {
			// Precedence is path, then orbit, then gravity; only the first flag that is set
			// decides the rotation.
			if (orientToPath_) {
				if (velocity_.x != 0.0f || velocity_.y != 0.0f) {
					// face direction of movement
					rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.angleRadsAtPoint(velocity_)) + rotationOffset_);
				}
				else if (orbitSpeed_ <= 0.0f) {
					// face direction of movement if prevPosition is not up to date
					rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(orbitAngle_ + gravityOrbitOffsetRads_) - 90.0f + rotationOffset_);
				}
				else {
					// face direction of movement if prevPosition is not up to date
					rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(orbitAngle_ + gravityOrbitOffsetRads_) + 90.0f + rotationOffset_);
				}
			}
			else if (orientToOrbit_) {
				rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(orbitAngle_ + gravityOrbitOffsetRads_)  - 90.0f + rotationOffset_);
			}
			else {
				// Gravity-only orientation uses the angle of position_ itself, measured from the
				// origin rather than from centrePoint_.
				rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.angleRadsAtPoint(position_)) - 90.0f + rotationOffset_);
			}
		}

		// check flip
		if (allowFlip_) {
			if (orientToPath_) {
				float rotation = ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(rotation_));
				float gravityRotation = orientToGravity_ ? MathUtils.angleRadsAtXY(position_.y, -position_.x) : 0.0f;
				bool newFlipY = MathUtils.cosf(rotation - gravityRotation) < -1e-05f;
				// A path-oriented sprite is mirrored vertically when its heading, measured against
				// the gravity direction at its position, points backwards (cosine below zero).
				if (flipY_ != newFlipY) {
					flipY_ = newFlipY;
					flipYDirty_ = true;
				}
			}
			else if (orientToOrbit_) {
				if (orientToGravity_) {
					float rotation = ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(rotation_));
					float gravityRotation = orientToGravity_ ? MathUtils.angleRadsAtXY(position_.y, -position_.x) : 0.0f;
					bool newFlipY = MathUtils.cosf(rotation - gravityRotation) < -1e-05f;
					if (flipY_ != newFlipY) {
						flipY_ = newFlipY;
						flipYDirty_ = true;
					}
				}

				// For orbit orientation, flipX follows the direction of travel: it is on for a
				// zero or positive orbit speed.
				bool newFlipX = orbitSpeed_ >= 0.0f;
				if (flipX_ != newFlipX) {
					flipX_ = newFlipX;
					flipXDirty_ = true;
				}
			}
			else {
				// Without path or orbit orientation, flipX is decided by which half of the circle
				// the orbit angle is in, and the halves swap when the speed is zero or negative.
				bool newFlipX = orbitSpeed_ <= 0.0f ? MathUtils.sinf(orbitAngle_) < -1e-05f : MathUtils.sinf(orbitAngle_) >= 0.0f;
				if (flipX_ != newFlipX) {
					flipX_ = newFlipX;
					flipXDirty_ = true;
				}
			}
		}

		// Stores this frame's position as the reference for the next velocity.
		prevPosition_ = position_;
	}

	/// <summary>
	/// Must only be called with a node set; every caller here checks node_ for null first.
	/// </summary>
	public void syncNode() {
		node_.position = position_;

		// Pending flips are applied only while rotating, so flips computed for a non-rotating node
		// stay pending.
		if (isRotating_) {
			node_.rotation = rotation_;
			if (flipXDirty_) {
				node_.scaleX = -node_.scaleX;
				flipXDirty_ = false;
			}
			if (flipYDirty_) {
				node_.scaleY = -node_.scaleY;
				flipYDirty_ = false;
			}
		}
	}

	public void update(float dt) {
		// Skips tiny or negative steps, which would otherwise divide by almost zero in the
		// velocity calculation.
		if (dt < 1e-05f) {
			return;
		}

		// find new angle
		orbitAngle_		= MathUtils.fmodf(orbitAngle_ + dt * orbitSpeed_, 2.0f * Mathf.PI);
		oscillationAngle_	= MathUtils.fmodf(oscillationAngle_ + dt * oscillationSpeed_, 2.0f * Mathf.PI);

		updateSystem (dt);

		if (node_ != null) {
			syncNode();
		}
	}

	public void updateSystemPaused(float dt) {

		if (dt < 1e-05f) {
			return;
		}

		// Recomputes without advancing the angles; since prevPosition_ already equals the
		// position, the velocity becomes zero unless a setter moved the angles, and path
		// orientation then uses its tangent fallback.
		updateSystem (dt);

		if (node_ != null) {
			syncNode();
		}
	}

	public void stop() {
		// do nothing, only relevant for targets with an end point
	}

	// convenience function for generic position %
	public float perc() {
		// Maps the orbit angle to a fraction of a full turn, for example π gives 0.5 when the
		// normalisation leaves it unchanged.
		float normOrbitAngle = MathUtils.normaliseAngleRads(orbitAngle_);
		return normOrbitAngle / (2.0f * Mathf.PI);
	}

	// convenience function for generic position %
	public void setPerc(float perc) {
		// Both angles are set to the same fraction of a turn; prevPosition_ is not rebuilt, so the
		// velocity from this call reflects the jump from the previous position.
		orbitAngle_ = perc * (2.0f * Mathf.PI);
		oscillationAngle_ = perc * (2.0f * Mathf.PI);

		updateSystem (0.016666668f);

		if (node_ != null) {
			syncNode();
		}
	}

	// convenience function for generic position %
	public void setPerc_Dt(float perc, float dt) {
		orbitAngle_ = perc * (2.0f * Mathf.PI);
		oscillationAngle_ = perc * (2.0f * Mathf.PI);

		updateSystem (dt);

		if (node_ != null) {
			syncNode();
		}
	}

	public void useRandomDirection() {
		// Has an effect only when the random-direction flag is set; it then keeps or negates the
		// current angular speed.
		if (usesRandomDirection_) {
			orbitSpeed_ = MathUtils.MBRANDOM_0_1() > 0.5f ? orbitSpeed_ : -orbitSpeed_;
		}
	}

	#endregion Update
}
