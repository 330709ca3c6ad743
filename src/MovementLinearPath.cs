/*
 * Moves a node along a LinearPath at a signed speed and turns each step into a velocity, a
 * rotation and horizontal or vertical flip state. update advances pathPosition_ by dt * speed_,
 * updateSystem derives velocity from prevPosition_ and sets rotation_ and the flip flags, and
 * updateNode applies them to the node with an optional spring and rotation tween. syncNode instead
 * snaps the node straight to the computed state; setters and setPerc use it after a jump. The
 * static factory builds a path and its settings from two dictionaries, and must set Path before
 * setNode, because setNode can read the path's first normal.
 */
using UnityEngine;
using Foundation;
using Cocos2D;
using ApplicationServices;

public class MovementLinearPath : NSObject, MovementProtocol {

    /// <summary>
    /// Optional target; every node write is guarded by a null check except in syncNode, which
    /// callers guard.
    /// </summary>
    protected CCNode node_;

    protected bool orientToPath_;
    protected bool orientToNormal_;
    protected bool orientToGravity_;
    /// <summary>
    /// Computed only in setNode from the three orient flags; syncNode and updateNode apply rotation
    /// and flips only while it is true.
    /// </summary>
    protected bool isRotating_;
    protected bool allowFlip_;
    protected float rotationOffset_;
    /// <summary>
    /// Set in setNode when the node's left direction points against the path's first normal, so
    /// normal-based rotation and flips use the negated normal.
    /// </summary>
    protected bool useInvertedNormal_;

    protected bool tweenRotation_;
    /// <summary>
    /// Fraction of the remaining angle closed per updateNode call; 1 snaps at once.
    /// </summary>
    protected float tweenRotationPerc_;

    protected bool useSpring_;
    protected float springK_;
    protected float springB_;
    /// <summary>
    /// Spring state carried between updateNode calls and zeroed by syncNode and stop so a snap does
    /// not keep old momentum.
    /// </summary>
    protected Vector2 springVelocity_;

    /// <summary>
    /// Position at the end of the last updateSystem call; velocity is measured from it, so calling
    /// updateSystem twice without moving gives zero velocity.
    /// </summary>
    protected Vector2 prevPosition_;
    protected Vector2 velocity_;
    protected float rotation_;
    protected bool flipX_;
    protected bool flipY_;
    /// <summary>
    /// Dirty flags mark a flip decided in updateSystem but not yet applied to the node's scale;
    /// applying toggles the sign of scaleX or scaleY once.
    /// </summary>
    protected bool flipXDirty_;
    protected bool flipYDirty_;

    /// <summary>
    /// Path distance per second; a negative value moves backwards along the path.
    /// </summary>
    protected float speed_;

    protected PathPosition pathPosition_;
    protected LinearPath path_;

    protected bool usesRandomDirection_;

    /// <summary>
    /// Defaults leave rotation, flipping, tweening and springs off; the spring constants of 1 only
    /// matter once UseSpring is enabled.
    /// </summary>
    public MovementLinearPath() 
        : base() {

        isRotating_ = false;
        orientToPath_ = false;
        orientToNormal_ = false;
        orientToGravity_ = false;
        allowFlip_ = false;
        useInvertedNormal_ = false;
        tweenRotation_ = false;
        tweenRotationPerc_ = 1.0f;

        useSpring_ = false;
        springK_ = 1.0f;
        springB_ = 1.0f;
        springVelocity_ = Vector2.zero;

        prevPosition_ = Vector2.zero;
        velocity_ = Vector2.zero;
        rotation_ = 0;
        flipX_ = false;
        flipY_ = false;
        flipXDirty_ = false;
        flipYDirty_ = false;

        pathPosition_.position = Vector2.zero;
        pathPosition_.distance = 0;
        pathPosition_.distancePerc = 0;

        // This overwrites the zero position above, so a fresh instance reports (1, 0) until a path
        // position is set.
        pathPosition_.position = CGPointExtension.ccp(1.0f, 0);

        usesRandomDirection_ = false;
    }

    /// <summary>
    /// Assigning a node clears pending flips so a new node's scale is not toggled for flips
    /// computed earlier, then snaps it if a path exists.
    /// </summary>
    public CCNode Node {
        get {
            return node_;
        }
        set {
            node_ = value;

            flipXDirty_ = false;
            flipYDirty_ = false;

            if (node_ != null && path_ != null) {
                syncNode();
            }
        }
    }
    
    /// <summary>
    /// The orient setters recompute with a 1/60 s step, but isRotating_ is not recomputed here, so
    /// they only change output after setNode has enabled rotating.
    /// </summary>
    public bool OrientToPath {
        get {
            return orientToPath_;
        }
        set {
            orientToPath_ = value;

            if (path_ != null) {
                updateSystem(1.0f / 60.0f);
            }

            if (node_ != null && path_ != null) {
                syncNode();
            }
        }
    }

    public bool OrientToNormal {
        get {
            return orientToNormal_;
        }
        set {
            orientToNormal_ = value;

            if (path_ != null) {
                updateSystem(1.0f / 60.0f);
            }

            if (node_ != null && path_ != null) {
                syncNode();
            }
        }
    }

    public bool OrientToGravity {
        get {
            return orientToGravity_;
        }
        set {
            orientToGravity_ = value;

            if (path_ != null) {
                updateSystem(1.0f / 60.0f);
            }

            if (node_ != null && path_ != null) {
                syncNode();
            }
        }
    }

    /// <summary>
    /// Changing flip permission keeps the node's scale consistent with the flip flags.
    /// </summary>
    public bool AllowFlip {
        get {
            return allowFlip_;
        }
        set {
            if (node_ != null) {
                // Turning flipping off while it was on undoes any flip already applied to the
                // node's scale, since flipX_ and flipY_ are cleared below.
                if (allowFlip_ && value == false) {
                    if (flipX_) {
                        node_.scaleX = -node_.scaleX;
                    }
                    if (flipY_) {
                        node_.scaleY = -node_.scaleY;
                    }
                }
            }

            allowFlip_ = value;

            flipXDirty_ = false;
            flipYDirty_ = false;
            if (value == false) {
                flipX_ = false;
                flipY_ = false;
            }

            // updateSystem does not dereference path_, so this call is valid even before a path is
            // set.
            updateSystem(1.0f / 60.0f);

            if (node_ != null && path_ != null) {
                syncNode();
            }
        }
    }

    public float RotationOffset {
        get {
            return rotationOffset_;
        }
        set {
            rotationOffset_ = value;
        }
    }

    public bool TweenRotation {
        get {
            return tweenRotation_;
        }
        set {
            tweenRotation_ = value;
        }
    }
    
    public float TweenRotationPerc {
        get {
            return tweenRotationPerc_;
        }
        set {
            tweenRotationPerc_ = value;
        }
    }

    public bool UseSpring {
        get {
            return useSpring_;
        }
        set {
            useSpring_ = value;
        }
    }

    public float SpringK {
        get {
            return springK_;
        }
        set {
            springK_ = value;
        }
    }

    public float SpringB {
        get {
            return springB_;
        }
        set {
            springB_ = value;
        }
    }

    public Vector2 Position {
        get {
            return pathPosition_.position;
        }
    }

    public Vector2 Velocity {
        get {
            return velocity_;
        }
    }

    public float Rotation {
        get {
            return rotation_;
        }
    }

    public bool FlipX {
        get {
            return flipX_;
        }
    }

    public bool FlipY {
        get {
            return flipY_;
        }
    }

    public float Speed {
        get {
            return speed_;
        }
        set {
            speed_ = value;
        }
    }

    /// <summary>
    /// Jumping to a new position first rebuilds prevPosition_ one step behind it, so the velocity
    /// and path-facing rotation reflect the current direction rather than the jump.
    /// </summary>
    public PathPosition PathPosition {
        get {
            return pathPosition_;
        }
        set {
            pathPosition_ = value;

            if (path_ != null) {
                calcPrevPosition(1.0f / 60.0f);
                updateSystem(1.0f / 60.0f);
            }

            if (node_ != null && path_ != null) {
                syncNode();
            }
        }
    }
        
    /// <summary>
    /// Reassigning the same path returns early so the current position and node state are
    /// untouched.
    /// </summary>
    public LinearPath Path {
        get {
            return path_;
        }
        set {
            if (path_ == value) {
                return;
            }

            path_ = value;

            if (path_ != null) {
                calcPrevPosition(1.0f / 60.0f);
                updateSystem(1.0f / 60.0f);
            }

            if (node_ != null && path_ != null) {
                syncNode();
            }
        }
    }

    public bool UsesRandomDirection {
        get {
            return usesRandomDirection_;
        }
        set {
            usesRandomDirection_ = value;
        }
    }

    /// <summary>
    /// Plain instance with the constructor defaults and no path; callers must set Path before
    /// calling update or setPerc.
    /// </summary>
    public static MovementLinearPath movementLinearPath() {
        return new MovementLinearPath();
    }
    
    /// <summary>
    /// Builds a ready-to-run movement from behaviour and path dictionaries; missing optional keys
    /// fall back to false or 0.
    /// </summary>
    public static MovementLinearPath movementLinearPath(NSDictionary behaviourData, NSDictionary pathData, CCNode node) {
        MovementLinearPath movementLinearPath = MovementLinearPath.movementLinearPath();

        bool orientToPath = behaviourData.objectForKey("orient_to_path") != null ? (bool)behaviourData.objectForKey("orient_to_path") : false;
        bool orientToNormal = behaviourData.objectForKey("orient_to_normal") != null ? (bool)behaviourData.objectForKey("orient_to_normal") : false;
        bool orientToGravity = behaviourData.objectForKey("orient_to_gravity") != null ? (bool)behaviourData.objectForKey("orient_to_gravity") : false;
        bool allowFlip = behaviourData.objectForKey("allow_flip") != null ? (bool)behaviourData.objectForKey("allow_flip") : false;
        float rotationOffset = behaviourData.objectForKey("rotation_offset") != null ? (float)behaviourData.objectForKey("rotation_offset") : 0;

        bool isGlobal = pathData.objectForKey("is_global") != null ? (bool)pathData.objectForKey("is_global") : false;
        // Vertices are strings parsed with CGPointFromString; vertices and mode are read without
        // presence checks.
        NSArray vertices = (NSArray)pathData.objectForKey("vertices");
        string mode = (string)pathData.objectForKey("mode");
        // Any mode string other than the four listed, including a missing one, stays auto-close.
        LinearPathMode pathMode = LinearPathMode.LinearPathModeAutoClose;
        if (mode == "autoclose") {
            pathMode = LinearPathMode.LinearPathModeAutoClose;
        }
        else if (mode == "pingpong") {
            pathMode = LinearPathMode.LinearPathModePingPong;
        }
        else if (mode == "open") {
            pathMode = LinearPathMode.LinearPathModeNormalOpen;
        }
        else if (mode == "closed") {
            pathMode = LinearPathMode.LinearPathModeNormalClosed;
        }

        float angleOffsetRad = 0.0f;
        // Local paths in gravity mode are turned by an angle built from the node position as (y,
        // -x), the same form updateSystem uses as the gravity reference for flips.
        if (isGlobal == false && orientToGravity == true) {
            angleOffsetRad = MathUtils.angleRadsAtXY(node.position.y, -node.position.x);
        }
        int vertCount = vertices.count();
        NSArray pathPoints = NSArray.arrayWithCapacity(vertCount);
        {
            Vector2 point;
            for (int i = 0; i < vertCount; ++i) {
                point = CGGeometry.CGPointFromString((string)vertices[i]);
                // Non-global vertices are relative to the node: each is offset by the node
                // position and, for gravity, rotated about it.
                if (isGlobal == false) {
                    point = CGPointExtension.ccpAdd(point, node.position);
                    if (orientToGravity) {
                        point = CGPointExtension.ccpRotateByAngle(point, node.position, angleOffsetRad);
                    }
                }
                pathPoints.addObject(point);
            }
        }

        // The path must exist here because the speed and start-distance rules below read its
        // TotalDistance.
        movementLinearPath.Path = LinearPath.linearPathWithPoints(pathPoints, pathMode);

        float finalSpeed = 0.0f;

        // The first speed rule present wins, in this order; if none is present speed stays 0.
        // Ranges draw uniformly between min and max.
        if (behaviourData.objectForKey("speed") != null) {
            finalSpeed = (float)behaviourData.objectForKey("speed");
        }
        else if (behaviourData.objectForKey("speed_min") != null && behaviourData.objectForKey("speed_max") != null) {
            float speedMin = (float)behaviourData.objectForKey("speed_min");
            float speedMax = (float)behaviourData.objectForKey("speed_max");
            finalSpeed = speedMin + MathUtils.MBRANDOM_0_1() * (speedMax - speedMin);
        }
        else if (behaviourData.objectForKey("speed_perc") != null) {
            float speedPerc = (float)behaviourData.objectForKey("speed_perc");
            // A percentage is of total path length per second: perc 0.25 on a 400-unit path gives
            // 100 units per second.
            finalSpeed = speedPerc * movementLinearPath.Path.TotalDistance;
        }
        else if (behaviourData.objectForKey("speed_perc_min") != null && behaviourData.objectForKey("speed_perc_max") != null) {
            float speedPercMin = (float)behaviourData.objectForKey("speed_perc_min");
            float speedPercMax = (float)behaviourData.objectForKey("speed_perc_max");
            float speedPerc = speedPercMin + MathUtils.MBRANDOM_0_1() * (speedPercMax - speedPercMin);
            
            finalSpeed = speedPerc * movementLinearPath.Path.TotalDistance;
        }
        else if (behaviourData.objectForKey("time") != null) {
            float time = (float)behaviourData.objectForKey("time");
            // Speed is the speed that covers the whole path in the given time: 400 units in 8 s
            // gives 50; a time within 0.00001 of zero gives speed 0.
            finalSpeed = Mathf.Abs(time) > 0.00001f ? movementLinearPath.Path.TotalDistance / time : 0.0f;
        }
        else if (behaviourData.objectForKey("time_min") != null && behaviourData.objectForKey("time_max") != null) {
            float timeMin = (float)behaviourData.objectForKey("time_min");
            float timeMax = (float)behaviourData.objectForKey("time_max");
            float time = timeMin + MathUtils.MBRANDOM_0_1() * (timeMax - timeMin);

            finalSpeed = Mathf.Abs(time) > 0.00001f ? movementLinearPath.Path.TotalDistance / time : 0.0f;
        }
        
        bool usesRandomDirection = false;
        // Direction forces the sign: negative gives backwards, positive forwards, and 0 picks a
        // sign at random and marks the movement so useRandomDirection can re-pick later. Without
        // the key, the configured sign is kept.
        if (behaviourData.objectForKey("direction") != null) {
            int direction = (int)behaviourData.objectForKey("direction");
            usesRandomDirection = direction == 0;
            if (direction < 0) {
                finalSpeed = -Mathf.Abs(finalSpeed);
            }
            else if (direction > 0) {
                finalSpeed = Mathf.Abs(finalSpeed);
            }
            else {
                finalSpeed = MathUtils.MBRANDOM_0_1() > 0.5f ? finalSpeed : -finalSpeed;
            }
        }
        movementLinearPath.Speed = finalSpeed;
        movementLinearPath.usesRandomDirection_ = usesRandomDirection;

        float finalDistancePerc = 0.0f;
        // The start position is stored as a fraction of path length: start_distance 100 on a
        // 400-unit path gives 0.25; a path with near-zero length gives 0.
        if (behaviourData.objectForKey("start_distance") != null) {
            float startDistance = (float)behaviourData.objectForKey("start_distance");
            finalDistancePerc = movementLinearPath.Path.TotalDistance > 0.00001f ? startDistance / movementLinearPath.Path.TotalDistance : 0.0f;
        }
        else if (behaviourData.objectForKey("start_distance_min") != null && behaviourData.objectForKey("start_distance_max") != null) {
            float startDistanceMin = (float)behaviourData.objectForKey("start_distance_min");
            float startDistanceMax = (float)behaviourData.objectForKey("start_distance_max");
            float startDistance = startDistanceMin + MathUtils.MBRANDOM_0_1() * (startDistanceMax - startDistanceMin);
            
            finalDistancePerc = movementLinearPath.Path.TotalDistance > 0.00001f ? startDistance / movementLinearPath.Path.TotalDistance : 0.0f;
        }
        else if (behaviourData.objectForKey("start_distance_perc") != null) {
            float startDistancePerc = (float)behaviourData.objectForKey("start_distance_perc");
            finalDistancePerc = startDistancePerc;
        }
        else if (behaviourData.objectForKey("start_distance_perc_min") != null && behaviourData.objectForKey("start_distance_perc_max") != null) {
            float startDistancePercMin = (float)behaviourData.objectForKey("start_distance_perc_min");
            float startDistancePercMax = (float)behaviourData.objectForKey("start_distance_perc_max");
            float startDistancePerc = startDistancePercMin + MathUtils.MBRANDOM_0_1() * (startDistancePercMax - startDistancePercMin);
            
            finalDistancePerc = startDistancePerc;
        }

        movementLinearPath.PathPosition = movementLinearPath.Path.pathPositionAtDistancePerc(finalDistancePerc);
                
        
        
        // When use_spring is true, both spring constants are read without presence checks.
        bool useSpring = behaviourData.objectForKey("use_spring") != null ? (bool)behaviourData.objectForKey("use_spring") : false;
        if (useSpring) {
            float springK = (float)behaviourData.objectForKey("spring_tightness_k");
            float springB = (float)behaviourData.objectForKey("spring_damping_b");
            movementLinearPath.useSpringSpringKSpringB(useSpring, springK, springB);
        }
        
        
        bool tweenRotation = behaviourData.objectForKey("tween_rotation") != null ? (bool)behaviourData.objectForKey("tween_rotation") : false;
        if (tweenRotation) {
            movementLinearPath.TweenRotation = tweenRotation;
            movementLinearPath.TweenRotationPerc = (float)behaviourData.objectForKey("tween_rotation_perc");
        }
        
        // Called last so the orientation flags and the normal check in setNode see the finished
        // path, speed and start position.
        movementLinearPath.setNode(node, orientToPath, orientToNormal, orientToGravity, allowFlip, rotationOffset);
        
        return movementLinearPath;
    }

    /// <summary>
    /// Sets the node and the orientation options in one call and snaps the node. With
    /// orientToNormal true a path must already be set, since its first normal is read.
    /// </summary>
    public void setNode(CCNode node, bool orientToPath, bool orientToNormal, bool orientToGravity, bool allowFlip, float rotationOffset) {
        node_ = node;

        orientToPath_ = orientToPath; // whether the node always faces forward along the path
        orientToNormal_ = orientToNormal; // whether the node always faces inwards (against the normal of the path)
        orientToGravity_ = orientToGravity; // whether the node always faces gravity (in the direction of the path)
        isRotating_ = orientToPath_ || orientToNormal_ || orientToGravity_;
        allowFlip_ = allowFlip; // whether the node flips horizontally when the direction changes
        rotationOffset_ = rotationOffset;

        // Compares the node's left direction, from its current rotation plus offset, with the
        // first path normal; a negative dot product means the node faces the other side, so the
        // normal is inverted from then on. The flag is only ever set here, never cleared.
        if (orientToNormal_) {
            Vector2 leftDir = MathUtils.leftAtAngleDegs(BeeLeader.NODE_TO_WORLD_ROTATION(node.rotation + rotationOffset));
            float dotProd = CGPointExtension.ccpDot(leftDir, path_.Normals[0]);
            if (dotProd < 0) {
                useInvertedNormal_ = true;
            }
        }
        
        if (node_ != null && path_ != null) {
            syncNode();
        }
    }

    /// <summary>
    /// Only stores the values; springVelocity_ is left as it is.
    /// </summary>
    public void useSpringSpringKSpringB(bool useSpring, float springK, float springB) {
        useSpring_ = useSpring;
        springK_ = springK;
        springB_ = springB;
    }

    /// <summary>
    /// Called before updateSystem after a jump so velocity is taken over a plausible one-step move
    /// instead of from a stale position.
    /// </summary>
    public void calcPrevPosition(float dt) {
        // The offset is -(dt * speed), so with speed 60 and dt 1/60 this asks the path for the
        // point one unit behind the current distance.
        prevPosition_ = path_.positionAtDistance(pathPosition_.distance - (dt * speed_));
    }

    /// <summary>
    /// Derives velocity, rotation and flip flags from the current path position without moving
    /// along the path or touching the node.
    /// </summary>
    public void updateSystem(float dt) {
        // Velocity is displacement divided by dt: a move of 2 units with dt 1/60 gives a speed of
        // 120.
        velocity_ = CGPointExtension.ccpMult(CGPointExtension.ccpSub(pathPosition_.position, prevPosition_), 1.0f / dt);
        
        if (isRotating_) {
            if (orientToPath_) {
                // Path-facing needs a non-zero velocity; when the node did not move it falls back
                // to the normal, then gravity, and otherwise keeps the previous rotation.
                if (velocity_.x != 0 || velocity_.y != 0) {
                    rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(
                        ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.angleRadsAtPoint(velocity_)) + rotationOffset_);
                }
                else if (orientToNormal_) {
                    // Normal and gravity angles subtract 90 degrees so the node's forward axis
                    // lies across the reference direction rather than along it, before the offset
                    // and the BeeLeader conversion.
                    rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(
                        ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.angleRadsAtPoint(
                            useInvertedNormal_ == false ? pathPosition_.normal : CGPointExtension.ccp(-pathPosition_.normal.x, -pathPosition_.normal.y))) - 90.0f + rotationOffset_);
                }
                else if (orientToGravity_) {
                    // Gravity uses the angle of the position vector itself, so it is measured
                    // relative to the coordinate origin.
                    rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(
                        ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.angleRadsAtPoint(pathPosition_.position)) - 90.0f + rotationOffset_);
                }
            }
            else if (orientToNormal_) {
                rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(
                    ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.angleRadsAtPoint(
                        useInvertedNormal_ == false ? pathPosition_.normal : CGPointExtension.ccp(-pathPosition_.normal.x, -pathPosition_.normal.y))) - 90.0f + rotationOffset_);
            }
            else {
                // gravity
                rotation_ = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.angleRadsAtPoint(pathPosition_.position)) - 90.0f + rotationOffset_);
            }
        }

        // A flip is chosen when the facing is more than 90 degrees from the reference angle, with
        // cosine below -0.00001: a world rotation of 180 degrees against a reference of 0 gives
        // cos = -1 and flips.
        if (allowFlip_) {
            if (orientToPath_) {
                // The world rotation comes from rotation_, so it reflects the orientation chosen
                // above; with neither normal nor gravity the reference stays 0.
                float nodeRotRangeRads = ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(rotation_));
                float gravRotRangeRads = 0.0f;
                if (orientToNormal_) {
                    if (useInvertedNormal_) {
                        gravRotRangeRads = MathUtils.angleRadsAtXY(-pathPosition_.normal.y, pathPosition_.normal.x);
                    }
                    else {
                        gravRotRangeRads = MathUtils.angleRadsAtXY(pathPosition_.normal.y, -pathPosition_.normal.x);
                    }
                }
                else if (orientToGravity_) {
                    gravRotRangeRads = MathUtils.angleRadsAtXY(pathPosition_.position.y, -pathPosition_.position.x);
                }
                // Path-facing nodes flip vertically, so a sprite rotated to face left is not drawn
                // upside down.
                bool newFlipY = MathUtils.cosf(nodeRotRangeRads - gravRotRangeRads) < -0.00001f;
                if (flipY_ != newFlipY) {
                    flipY_ = newFlipY;
                    flipYDirty_ = true;
                }
            }
            else if (orientToNormal_ == true) {
                // For nodes not facing the path, the velocity direction is compared with the path
                // tangent taken from the (possibly inverted) normal, and the node flips
                // horizontally when moving against it.
                bool newFlipX = MathUtils.cosf(MathUtils.angleRadsAtPoint(velocity_) - (useInvertedNormal_ == false ? MathUtils.angleRadsAtXY(pathPosition_.normal.y, -pathPosition_.normal.x) : MathUtils.angleRadsAtXY(-pathPosition_.normal.y, pathPosition_.normal.x))) < -0.00001f;
                if (flipX_ != newFlipX) {
                    flipX_ = newFlipX;
                    flipXDirty_ = true;
                }
            }
            else {
                // Gravity case: the reference is the tangent built from the position as (y, -x).
                bool newFlipX = MathUtils.cosf(MathUtils.angleRadsAtPoint(velocity_) - MathUtils.angleRadsAtXY(pathPosition_.position.y, -pathPosition_.position.x)) < -0.00001f;
                if (flipX_ != newFlipX) {
                    flipX_ = newFlipX;
                    flipXDirty_ = true;
                }
            }
        }

        // Stored last so the next call measures only the movement since this one.
        prevPosition_ = pathPosition_.position;
    }

    /// <summary>
    /// Snaps the node to the computed state with no spring or tween; callers must ensure node_ is
    /// not null.
    /// </summary>
    public void syncNode() {
        node_.position = pathPosition_.position;

        if (useSpring_) {
            // The spring is reset because the node jumped to its target, so any leftover velocity
            // would push it away again.
            springVelocity_ = CGGeometry.CGPointZero;
        }
        
        // Pending flips are applied only while rotating, so with rotation off the dirty flags stay
        // set until it is enabled.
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

    /// <summary>
    /// Applies the computed state smoothly: the position follows a spring if enabled, and rotation
    /// can tween.
    /// </summary>
    public void updateNode(float dt) {
        if (useSpring_) {
            Vector2 p = node_.position;
            // MB_APPLY_SPRING pulls a copy of the node position toward the path position using
            // springK_, springB_ and the carried spring velocity, and the copy is written back.
            MathUtils.MB_APPLY_SPRING(ref p, pathPosition_.position, ref springVelocity_, springK_, springB_, dt);
            node_.position = p;
        }
        else {
            node_.position = pathPosition_.position;
        }
        
        if (isRotating_) {
            if (tweenRotation_) {
                // Turns toward rotation_ by the shortest normalised difference; within 0.25
                // degrees it snaps to avoid endless tiny steps.
                float diffRot = MathUtils.normalisedDiffAngleDegs(node_.rotation, rotation_);
                if (Mathf.Abs(diffRot) < 0.25f) {
                    node_.rotation = rotation_;
                }
                else {
                    // The step is a fixed fraction per call, not scaled by dt: a 40 degree gap
                    // with perc 0.25 turns 10 degrees this call.
                    diffRot *= tweenRotationPerc_;
                    node_.rotation += diffRot;
                }
            }
            else {
                node_.rotation = rotation_;
            }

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

    /// <summary>
    /// Per-frame step: advance along the path, recompute, then move the node. Requires a path.
    /// </summary>
    public void update(float dt) {
        // A zero or near-zero dt is skipped because updateSystem divides by dt to get velocity.
        if (dt < 0.00001f) {
            return;
        }
        
        // The path advances pathPosition_ in place by a signed distance: speed 120 and dt 1/60
        // moves 2 units, backwards when speed is negative.
        path_.positionAtDistance_DeltaPathPosition(dt * speed_, ref pathPosition_);

        updateSystem(dt);
        
        if (node_ != null) {
            updateNode(dt);
        }
    }

    /// <summary>
    /// Recomputes and applies state without advancing. Because prevPosition_ already equals the
    /// position, velocity is zero, so path-facing keeps or falls back as in updateSystem.
    /// </summary>
    public void updateSystemPaused(float dt) {
        if (dt < 0.00001f) {
            return;
        }
        updateSystem(dt);
        
        if (node_ != null) {
            updateNode(dt);
        }
    }

    /// <summary>
    /// Only drops the spring momentum; position and speed are unchanged.
    /// </summary>
    public void stop() {
        if (useSpring_) {
            springVelocity_ = CGGeometry.CGPointZero;
        }
    }

    /// <summary>
    /// Fraction of the path covered, as held in the current path position.
    /// </summary>
    public float perc() {
        return pathPosition_.distancePerc;
    }

    /// <summary>
    /// Jumps to a fraction of the path and snaps the node. prevPosition_ is not rebuilt, so the
    /// jump itself counts as one 1/60 s step of velocity.
    /// </summary>
    public void setPerc(float perc) {
        path_.positionAtDistance_PercPathPosition(perc, ref pathPosition_);
        
        updateSystem(1.0f / 60.0f);
        
        if (node_ != null) {
            syncNode();
        }
    }

    /// <summary>
    /// Same jump, but the node is moved with updateNode, so the spring and rotation tween smooth
    /// the change over the given dt.
    /// </summary>
    public void setPerc_Dt(float perc, float dt) {
        path_.positionAtDistance_PercPathPosition(perc, ref pathPosition_);
        
        updateSystem(dt);
        
        if (node_ != null) {
            updateNode(dt);
        }
    }

    /// <summary>
    /// Re-picks the sign of speed at random, only for movements created with direction 0 in the
    /// factory.
    /// </summary>
    public void useRandomDirection() {
        if (usesRandomDirection_) {
            speed_ = MathUtils.MBRANDOM_0_1() > 0.5f ? speed_ : -speed_;
        }
    }
}
