/*
 * Builds an enemy from a game-data dictionary: a dynamic physics body with a sprite, an optional
 * turret sprite, contact and vision sensor fixtures, and a pivot body joined to it by a revolute
 * joint. Construction runs from initWithGameData or initWithType into createRoboCam with a
 * transform, which fills the static init fields and reads the settings; the parameterless
 * createRoboCam then builds the sprites, bodies and joint from those fields. Each frame, update
 * counts down the contact delay, ticks the projectile and stamina, and steers the pivot body
 * toward a movement node by setting its velocities. The contact callbacks return the nectar
 * penalty once the delay has elapsed, the vision callback aims the turret and fires projectiles,
 * and dealloc undoes the physics and listener registrations.
 */
using System;
using System.Collections.Generic;
using ApplicationServices;
using Box2D.Common;
using Box2D.Dynamics;
using Cocos2D;
using Foundation;
using UnityEngine;

// Robocam
public class RoboCam : BLGameObject, GameObjectProtocol, EnemyProtocol
{
    /// <summary>
    /// Active gates contactPlayer, sensorContactPlayer and projectile firing; onDayIsOver clears
    /// it.
    /// </summary>
    public bool Active { get { return active_; } set { active_ = value; } }
    /// <summary>
    /// Penalty in droplets that the contact methods return; it is 0 unless a positive
    /// "nectar_penalty" is configured.
    /// </summary>
    public uint NectarDropletsPenalty { get { return nectarDropletsPenalty_; } set { nectarDropletsPenalty_ = value; } }
    public MovementProtocol Movement { get { return movement_; } set { movement_ = value; } }
    public PhysicsSprite PhysicsSprite { get { return physicsSprite_; } }

    //
    // Object data
    //
    protected bool active_;
    protected uint nectarDropletsPenalty_;

    //
    // Contact
    //
    protected bool hasContactSensor_;
    /// <summary>
    /// contactDelay_ is decreased by dt in update and may go below zero; the contact methods act
    /// only when it is at or below zero and then draw a new value.
    /// </summary>
    protected float contactDelay_;
    protected float contactDelayMin_;
    protected float contactDelayMax_;
    /// <summary>
    /// contactDelayRange_ is max minus min, and resetContactDelay adds a random fraction of it to
    /// min. For example, min 0.5 and max 2 give a range of 1.5.
    /// </summary>
    protected float contactDelayRange_;
    protected SimpleEffect contactEffect_;
    protected SimpleEffector contactEffector_;
    protected SimpleSoundEffect contactSoundEffect_;

    //
    // Movement
    //
    protected MovementProtocol movement_;
    /// <summary>
    /// movementNode_ is the target that movement_ moves; update pushes pivotBody_ toward its
    /// position and rotation. It is set back to null when no movement is created.
    /// </summary>
    protected CCNode movementNode_;

    //
    // Projectile
    //
    protected ProjectileData projectile_;
    /// <summary>
    /// Optional effect shown at the projectile's spawn point with the sprite's rotation.
    /// </summary>
    protected SimpleEffect projectileEffect_;

    //
    // Stamina
    //
    protected Stamina stamina_;

    //
    // Sprites
    //
    protected PhysicsSprite physicsSprite_;

    //
    // Vision sensor
    //
    protected bool hasVisionSensor_;
    /// <summary>
    /// A second binding, distinct from the sprite's, is attached to the vision fixtures so they
    /// carry their own binding type along with this object.
    /// </summary>
    protected PhysicsSystemBinding physicsVisionBinding_ = new PhysicsSystemBinding();

    //
    // Turret
    //
    protected CCSprite turretSprite_;
    /// <summary>
    /// When set, updateTurret mirrors the turret vertically whenever it points into the left
    /// half-turn.
    /// </summary>
    protected bool flipTurret_;

    //
    // Physics joint
    //
    protected b2Body pivotBody_;

    /// <summary>
    /// Game-data path: the base init runs first, then the settings are read from the dictionary in
    /// createRoboCamWithGameData.
    /// </summary>
    protected override void initWithGameData(NSDictionary roboCamGameData)
    {
        base.initWithGameData(roboCamGameData);

        createRoboCamWithGameData(roboCamGameData);
    }

    /// <summary>
    /// Explicit-transform path: the base init stores the type, then createRoboCam builds the object
    /// from the given values.
    /// </summary>
    protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
    {
        base.initWithType(type, position, rotation, scaleX, scaleY, pathData);

        createRoboCam(position, rotation, scaleX, scaleY, pathData);
    }

    public override void dealloc()
    {
        if (PhysicsSprite.autoDestroyAllBodies())
        {
            // The dealloc steps undo the registrations made in createRoboCam: gravity, sync,
            // auto-stop, the contact lists and the pivot body. They run only when the sprite
            // destroys its bodies automatically, as during play, not at the level's teardown.
            BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSprite_.body);
            BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);

            // The pivot body was registered with autoStopController only when a movement was
            // created, so it is removed only in that case.
            if (movement_ != null)
            {
                BeeLeaderGameLayer.currentGameLayer().autoStopController.removeBody(pivotBody_);
            }
            
            if (hasContactSensor_)
            {
                BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemySensorContactList.Remove(this);
            }

            if (hasVisionSensor_)
            {
                BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemyVisionContactList.Remove(this);
            }

            // pivotBody_ is null when the parameterless createRoboCam never ran, for example for
            // an unsupported type. In Box2D, destroying a body also destroys the revolute joint
            // attached to it.
            if (pivotBody_ != null)
            {
                BeeLeaderGameLayer.currentPhysicsWorld().DestroyBody(pivotBody_);
            }
        }

        // The sprite is detached in every case, including when its bodies are not auto-destroyed.
        physicsSprite_.removeFromParentAndCleanup(true);

        base.dealloc();
    }

    /// <summary>
    /// Reads the basic transform settings, takes the optional "linear_path_data" dictionary (which
    /// may be null), and hands both to createRoboCam.
    /// </summary>
    public void createRoboCamWithGameData(NSDictionary roboCamGameData)
    {
        var basicData = new GameObjectBasicData();

        loadGameObjectSettingsFrom(roboCamGameData, ref basicData, true);

        var pathData = (NSDictionary)roboCamGameData.objectForKey("linear_path_data");

        createRoboCam(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY, pathData);
    }

    /// <summary>
    /// Stores the transform and path in the static init fields. The parameterless createRoboCam
    /// reads these fields, so both overloads must run back to back for the same object.
    /// </summary>
    public void createRoboCam(Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
    {
        priority_ = 2;

        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;
        initPathData = pathData;

        loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);

        // The "pivot" dictionary must exist, because its "rotation_joint" entry is read from it
        // directly.
        pivotObjectData = (NSDictionary)gameObjectData.objectForKey("pivot");

        loadPhysicsSettingsFrom(pivotObjectData, ref initPhysicsPivot, true);

        loadPhysicsRotationJointSettingsFrom((NSDictionary)pivotObjectData.objectForKey("rotation_joint"), ref initPhysicsPivotRotationJoint, true);
        
        active_ = true;

        createSimpleAnimation();

        // Contact delay
        if (gameObjectData.objectForKey("contact_delay") != null)
        {
            // A single "contact_delay" gives a fixed delay with zero range.
            contactDelayMin_ = gameObjectData.objectForKey("contact_delay").floatValue();
            contactDelayMax_ = contactDelayMin_;
            contactDelayRange_ = 0.0f;
        }
        else if (gameObjectData.objectForKey("contact_delay_min") != null &&
                 gameObjectData.objectForKey("contact_delay_max") != null)
        {
            // Example: min 0.5 and max 2.0 give a range of 1.5, so each reset picks a delay
            // between 0.5 and 2.0.
            contactDelayMin_ = gameObjectData.objectForKey("contact_delay_min").floatValue();
            contactDelayMax_ = gameObjectData.objectForKey("contact_delay_max").floatValue();
            contactDelayRange_ = contactDelayMax_ - contactDelayMin_;
        }
        else
        {
            // Without any delay keys, the delay is a fixed 1.0 in the same units as dt.
            contactDelayMin_ = 1.0f;
            contactDelayMax_ = 1.0f;
            contactDelayRange_ = 0.0f;
        }
        // Draws the first delay, so the first contact also waits for it to run down.
        resetContactDelay();

        // Contact effect
        contactEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effect"));

        // Contact effector
        contactEffector_ = SimpleEffector.simpleEffectorWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effector"));

        // Contact sound
        contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_sound_effect"));

        // Nectar penalty
        nectarDropletsPenalty_ = 0;
        // Only a positive "nectar_penalty" is converted to droplets; a missing, zero or negative
        // value leaves the penalty at 0.
        if (gameObjectData.objectForKey("nectar_penalty") != null)
        {
            float nectarPenalty = gameObjectData.objectForKey("nectar_penalty").floatValue();
            if (nectarPenalty > 0.0f)
            {
                nectarDropletsPenalty_ = (uint)BeeLeader.NECTAR_TO_DROPLETS(nectarPenalty);
            }
        }

        // Projectile
        var projectileData = (NSDictionary)gameObjectData.objectForKey("projectile");
        // projectile_ stays null without a "projectile" entry. update and visionContactPlayer
        // check for null, and fireProjectile is reached only after that check.
        if (projectileData != null)
        {
            projectile_ = ProjectileData.componentWithDictionary(projectileData);
        }

        // Projectile effect
        var projectileEffectData = (NSDictionary)gameObjectData.objectForKey("projectile_effect");
        if (projectileEffectData != null)
        {
            projectileEffect_ = SimpleEffect.simpleEffectWithDictionary(projectileEffectData);
        }

        // Stamina component
        stamina_ = Stamina.componentWithDictionary((NSDictionary)gameObjectData.objectForKey("stamina"));

        // Only type 265 builds the sprite and bodies. Any other type logs a warning and leaves
        // physicsSprite_ and pivotBody_ null.
        switch (type_)
        {
            case 265:
                {
                    createRoboCam();
                    break;
                }
            default:
                {
                    ccMacros.CCLOGWARN(string.Format("RoboCam type {0} not supported!", type_));
                    break;
                }
        }
    }

    public void createRoboCam()
    {
        // Create Robocam sprite
        if (animation_ == null)
        {
            // Without an animation, the sprite frame is imageName_ with ".png" appended.
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        }
        else
        {
            // With an animation, the first frame seeds the sprite. The animation plays unless a
            // stamina component exists and is currently inactive, in which case it starts stopped.
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
            if (stamina_ != null)
            {
                if (stamina_.active)
                {
                    playSimpleAnimationWithSprite(physicsSprite_);
                }
                else
                {
                    stopSimpleAnimationWithSprite(physicsSprite_);
                }
            }
            else
            {
                playSimpleAnimationWithSprite(physicsSprite_);
            }
        }

        // Turret sprite
        var turretImageName = (string)gameObjectData.objectForKey("turret_image_name");
        if (turretImageName != null)
        {
            // The turret position and anchor are read as point strings. The anchor is given in
            // pixels and converted below to the fraction of the turret's size that cocos expects.
            var turretPosition = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_position"));
            var turretAnchorPoint = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_anchor_point"));
            var turretAnimation = AnimationUtils.createSimpleAnimation_animationData_baseImageName(
                turretImageName, (NSDictionary)gameObjectData.objectForKey("turret_animation"), turretImageName);
            
            if (turretAnimation == null)
            {
                turretSprite_ = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", turretImageName));
            }
            else
            {
                turretSprite_ = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)turretAnimation.frames.objectAtIndex(0)).spriteFrame);
            }

            var size = turretSprite_.contentSize();
            // Example: a pixel anchor of (16, 8) on a 32x32 turret gives an anchorPoint of (0.5,
            // 0.25).
            turretSprite_.anchorPoint = CGPointExtension.ccp(turretAnchorPoint.x / size.width, turretAnchorPoint.y / size.height);
            turretSprite_.position = turretPosition;
            AnimationUtils.playSimpleAnimationWith_sprite_loop(turretAnimation, turretSprite_, true);

            physicsSprite_.addChild(turretSprite_);

            // The turret's vertical flip defaults to off when "turret_flip_y" is absent.
            flipTurret_ = gameObjectData.objectForKey("turret_flip_y") != null ?
                gameObjectData.objectForKey("turret_flip_y").boolValue() : false;
        }

        // Body definition
        var bodyDef = b2BodyDef.Allocate();
        // The main body is dynamic and placed at the initial transform, with pixels converted to
        // physics units and degrees to radians.
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
        bodyDef.position.Set(
            PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x),
            PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);

        // Create body
        var body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        physicsSprite_.body = body;

        //
        // Attach nodes to physics body
        //
        physicsSprite_.physicsSystemBinding.type = 8;
        physicsSprite_.physicsSystemBinding.gameObject = this;

        // Attach fixture to body
        var fixtures = (NSArray)gameObjectData.objectForKey("fixtures");
        // The "fixtures" array is required; each entry is parsed with the density, friction and
        // restitution loaded from the physics settings.
        foreach (NSDictionary fixtureData in fixtures)
        {
            PhysicsUtils.parseFixtureForBody(body, fixtureData, null, null,
                initPhysics.density, initPhysics.friction, initPhysics.restitution,
                (short)-2, (ushort)128,
                (ushort)4098);
        }

        // Attach physics sprite to contact sensor fixture
        var fix = body.GetFixtureList();
        // Every sensor fixture created so far receives the sprite's binding and marks the contact
        // sensor as present. This runs before the vision fixtures are added, so they are not
        // tagged here.
        for (; fix != null; fix = fix.GetNext())
        {
            if (fix.IsSensor())
            {
                hasContactSensor_ = true;
                fix.SetUserData(physicsSprite_.physicsSystemBinding);
            }
        }

        // Vision sensors
        var visionFixtures = (NSArray)gameObjectData.objectForKey("vision_fixtures");
        if (visionFixtures != null)
        {
            hasVisionSensor_ = true;
            physicsVisionBinding_.type = 9;
            physicsVisionBinding_.gameObject = this;

            foreach (NSDictionary fixtureData in visionFixtures)
            {
                PhysicsUtils.parseFixtureForBody(body, fixtureData, null, null,
                    initPhysics.density, initPhysics.friction, initPhysics.restitution,
                    (short)-2, (ushort)32768,
                    (ushort)2);
            }

            // Attach physics sprite vision binding to sensor fixture
            fix = body.GetFixtureList();
            // Vision fixtures are recognised as the sensors that still have no user data, because
            // the contact sensors already carry the sprite's binding. Non-sensor fixtures are
            // skipped.
            for (; fix != null; fix = fix.GetNext())
            {
                if (fix.IsSensor() && fix.GetUserData() == null)
                {
                    fix.SetUserData(physicsVisionBinding_);
                }
            }
        }
        
        // Add body as managed physics body
        BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);

        // Synchronise sprite to body
        physicsSprite_.synchronise();

        //
        // Create physics pivot
        //
        
        // Body definition
        var pivotBodyDef = b2BodyDef.Allocate();
        // The pivot is a kinematic body placed at the same position and angle as the main body, so
        // the joint anchors at the body's origin.
        pivotBodyDef.type = b2BodyType.b2_kinematicBody;
        pivotBodyDef.linearDamping = initPhysicsPivot.linearDamping;
        pivotBodyDef.angularDamping = initPhysicsPivot.angularDamping;
        pivotBodyDef.gravityScale = initPhysicsPivot.gravityScale;
        pivotBodyDef.position.Set(
            PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x),
            PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        pivotBodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);

        // Create body
        pivotBody_ = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(pivotBodyDef);

        // Rotation joint definition
        var pivotBodyJointDef = new b2RevoluteJointDef();
        pivotBodyJointDef.lowerAngle = ccMacros.CC_DEGREES_TO_RADIANS(initPhysicsPivotRotationJoint.lowerAngle);
        pivotBodyJointDef.upperAngle = ccMacros.CC_DEGREES_TO_RADIANS(initPhysicsPivotRotationJoint.upperAngle);
        pivotBodyJointDef.enableLimit = initPhysicsPivotRotationJoint.enableLimit ? true : false;
        pivotBodyJointDef.maxMotorTorque = initPhysicsPivotRotationJoint.maxMotorTorque;
        pivotBodyJointDef.motorSpeed = initPhysicsPivotRotationJoint.motorSpeed;
        pivotBodyJointDef.enableMotor = initPhysicsPivotRotationJoint.enableMotor ? true : false;

        // Anchoring the joint at the pivot's position makes the main body rotate about that point,
        // within the configured limits and driven by the optional motor.
        pivotBodyJointDef.Initialize(pivotBody_, body, pivotBody_.GetPosition());
        BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(pivotBodyJointDef);

        //
        // Create movement
        //
        movementNode_ = CCNode.node();
        var position = pivotBody_.GetPosition();
        movementNode_.position = CGPointExtension.ccp(
            PhysicsSystem.PHYSICS_TO_PIXELS(position.x),
            PhysicsSystem.PHYSICS_TO_PIXELS(position.y));
        // The sign is negated because Box2D angles run counterclockwise while cocos node rotation
        // runs clockwise.
        movementNode_.rotation = -ccMacros.CC_RADIANS_TO_DEGREES(pivotBody_.GetAngle());
        movement_ = createMovementForNode(movementNode_, initPathData);
        // Without a movement, the pivot becomes static and is not registered for auto-stop, and
        // update skips the steering branch because movement_ is null.
        if (movement_ == null)
        {
            movementNode_ = null;
            pivotBody_.SetType(b2BodyType.b2_staticBody);
        }
        else
        {
            BeeLeaderGameLayer.currentGameLayer().autoStopController.addBody(pivotBody_);
        }

        // Add gravity
        BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);

        // Add body as managed physics body
        BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);

        // Synchronise sprite to body
        physicsSprite_.synchronise();

        // Add child to sprite batch node
        var spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        // The sprite goes into the foreground batch node that matches its texture.
        spriteBatchNode.addChild(physicsSprite_);

        ccMacros.CCLOG(String.Format("RoboCam type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
    }

    public void resetContactDelay()
    {
        // Example: min 0.5, range 1.5 and a random value of 0.4 give a delay of 0.5 + 0.6 = 1.1.
        contactDelay_ = contactDelayMin_ + 
            MathUtils.MBRANDOM_0_1() * contactDelayRange_;
    }

    public void fireProjectile()
    {
        // Position & rotation for projectile
        Vector2 projectilePosition;
        // With a turret, the spawn point is the turret's origin converted into the sprite parent's
        // space; otherwise it is the sprite's own position.
        if (turretSprite_ != null)
        {
            projectilePosition = physicsSprite_.parent.convertToNodeSpaceAR(
                turretSprite_.convertToWorldSpaceAR(CGGeometry.CGPointZero));
        }
        else
        {
            projectilePosition = physicsSprite_.position;
        }

        // Apply offset, if any
        if (projectile_.HasOffset)
        {
            Vector2 offset;
            // In range mode, a random distance up to the offset's length is taken along the
            // offset's direction and then rotated by a random full-turn angle. Example: an offset
            // of (0, 10) and a random value of 0.5 give (0, 5) before the random rotation.
            if (projectile_.UseOffsetAsRange)
            {
                var distance = MathUtils.MBRANDOM_0_1() * CGPointExtension.ccpLength(projectile_.Offset);
                offset = CGPointExtension.ccpMult(CGPointExtension.ccpNormalize(projectile_.Offset), distance);
                offset = CGPointExtension.ccpRotateByAngle(offset, CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * (2.0f * Mathf.PI));
            }
            else if (turretSprite_ != null)
            {
                // Otherwise the fixed offset turns with the turret's rotation added to the
                // sprite's rotation, so it stays aligned with where the turret points.
                offset = CGPointExtension.ccpRotateByAngle(
                    projectile_.Offset, CGPointExtension.ccp(0.0f, 0.0f),
                    ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation + turretSprite_.rotation)));
            }
            else
            {
                offset = CGPointExtension.ccpRotateByAngle(
                    projectile_.Offset, CGGeometry.CGPointZero,
                    ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation)));
            }
            projectilePosition = CGPointExtension.ccpAdd(projectilePosition, offset);
        }

        // Create projectile
        var projectile = InstantiateWithType<Projectile>(projectile_.Type, projectilePosition, BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation), 1.0f, 1.0f);
        Level.currentLevel().addProjectile(projectile);

        // Play effect
        if (projectileEffect_ != null)
        {
            projectileEffect_.showAtRotation(projectilePosition, physicsSprite_.rotation);
        }

        // Apply velocity, offset
        b2Body beeLeaderBody = BeeLeaderGameLayer.currentGameLayer().beeLeader.body;
        Vector2 beeLeaderPosition = beeLeaderBody.GetPosition();

        // Apply lead from velocity, if any 
        if (projectile_.TargetLeadTime > 1e-05f)
        {
            beeLeaderPosition = beeLeaderPosition + (projectile_.TargetLeadTime * beeLeaderBody.GetLinearVelocity());
        }

        Vector2 projectileTargetOffset = projectile_.TargetOffset;
        // TargetOffset is rotated by the angle that angleRadsAtXY gives for the target position,
        // minus a quarter turn, and then added to the target.
        Vector2 rotatedOffset = MathUtils.rotateVec2AroundPivotByAngle(
            projectileTargetOffset, Vector2.zero, MathUtils.angleRadsAtXY(beeLeaderPosition.x, beeLeaderPosition.y) - (Mathf.PI / 2.0f)); // Rotate based on angle to target Bee Leader, as if sprite is naturally pointing upwards
        beeLeaderPosition += rotatedOffset;

        // The direction runs from the new projectile's body to the target. It is normalised and
        // then scaled by a random speed from the projectile data.
        Vector2 projectileVelocity = beeLeaderPosition - projectile.PhysicsSprite.body.GetPosition();
        projectileVelocity.Normalize();
        projectileVelocity *= projectile_.randomVelocity();

        // Apply velocity to projectile
        projectile.PhysicsSprite.body.SetLinearVelocity(projectileVelocity);
        projectile.PhysicsSprite.body.SetAngularVelocity(projectile_.randomAngularVelocity());

        // Reset projectile delay
        projectile_.resetDelay();
    }

    public override void update(float dt)
    {
        base.update(dt);

        // This countdown runs even while inactive, but an inactive object still ignores contacts.
        contactDelay_ -= dt;

        if (projectile_ != null)
        {
            projectile_.update(dt);
        }

        if (movement_ != null)
        {
            // Stamina update
            if (stamina_ != null && stamina_.update(dt))
            {
                if (stamina_.active)
                {
                    movement_.useRandomDirection();
                    playSimpleAnimationWithSprite(physicsSprite_);
                }
                else
                {
                    movement_.stop();
                    stopSimpleAnimationWithSprite(physicsSprite_);
                }
            }

            // Movement advances only when there is no stamina component or the stamina is active;
            // otherwise the pivot keeps its last velocities.
            if (stamina_ == null || stamina_.active)
            {
                movement_.update(dt);

                // Update physics body: store sprite position, update pivot body
                var pivotPosition = pivotBody_.GetPosition();
                var pivotRotation = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(pivotBody_.GetAngle()));

                // The velocity is set so the pivot covers the gap to the movement node in one
                // physics step. For example, a gap of 0.1 with PHYSICS_SYSTEM_TIMESTEPS_PER_SEC at
                // 60 gives 6 units per second.
                var velocity = new Vector2(
                    (PhysicsSystem.PIXELS_TO_PHYSICS(movementNode_.position.x) - pivotPosition.x),
                    (PhysicsSystem.PIXELS_TO_PHYSICS(movementNode_.position.y) - pivotPosition.y));
                velocity *= Constants.PHYSICS_SYSTEM_TIMESTEPS_PER_SEC;

                // Angular velocity uses the normalised difference between the pivot's and the
                // node's rotation, converted to a world-space direction in radians and scaled by
                // the same steps per second.
                var angularVelocity =
                    ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(
                        MathUtils.normalisedDiffAngleDegs(pivotRotation, movementNode_.rotation))) *
                    Constants.PHYSICS_SYSTEM_TIMESTEPS_PER_SEC;

                pivotBody_.SetLinearVelocity(velocity);
                pivotBody_.SetAngularVelocity(angularVelocity);
            }
        }

        // Without a vision sensor, the turret tracks the player every frame; with one, it is aimed
        // only in visionContactPlayer.
        if (turretSprite_ != null && !hasVisionSensor_)
        {
            updateTurret();
        }
    }

    public override void onDayIsOver()
    {
        // After this, contacts return 0 and no projectiles are fired.
        active_ = false;
    }

    //
    // EnemyProtocol
    //

    public uint contactPlayer()
    {
        // When the delay has run out, the method draws a new delay, shows the effect, applies the
        // effector push, plays the sound, counts a ground hit and returns the penalty. Otherwise
        // it returns 0 with no side effects.
        if (active_ && contactDelay_ <= 0.0f)
        {
            resetContactDelay();
            var player = Player.currentPlayer();

            contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
            contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
            contactSoundEffect_.play();
            player.StatGroundHits++;

            return nectarDropletsPenalty_;
        }
        return (0);
    }

    public uint sensorContactPlayer()
    {
        // Same as contact
        if (active_ && contactDelay_ <= 0.0f)
        {
            resetContactDelay();
            var player = Player.currentPlayer();

            contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
            contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
            contactSoundEffect_.play();
            player.StatGroundHits++;

            return nectarDropletsPenalty_;
        }
        return (0);
    }

    public void visionContactPlayer()
    {
        // The turret is aimed on every vision contact, even when the object is inactive; firing
        // also requires active_, a projectile and an elapsed delay.
        updateTurret();

        // Fire projectile, if any
        if (active_ && projectile_ != null && projectile_.Delay <= 0.0f)
        {
            fireProjectile();
        }
    }

    public void updateTurret()
    {
        // Update Robocam's turret
        if (turretSprite_ != null)
        {
            // The turret origin is converted into the parent's space so it can be compared with
            // the bee leader sprite's position.
            Vector2 turretWorldPosition = physicsSprite_.parent.convertToNodeSpaceAR(
                turretSprite_.convertToWorldSpaceAR(CGGeometry.CGPointZero));
            Vector2 toBeeLeader = CGPointExtension.ccpSub(Player.currentPlayer().BeeLeaderSprite.position, turretWorldPosition);

            // The rotation is the world angle toward the player, converted to node rotation, minus
            // the body's rotation. A further 180 degrees is added when exactly one scale axis is
            // negative: scaleX -1 with scaleY 1 adds 180, while both negative adds 0.
            turretSprite_.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(MathUtils.angleDegsAtPoint(toBeeLeader)) - physicsSprite_.rotation +
                ((physicsSprite_.scaleX < 0.0f) == (physicsSprite_.scaleY < 0.0f) ? 0.0f : 180.0f);

            if (flipTurret_)
            {
                // The turret is flipped vertically when the cosine of its rotation is negative,
                // that is, for rotations between 90 and 270 degrees.
                turretSprite_.scaleY = (MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(turretSprite_.rotation)) < 0.0f ? -1.0f : 1.0f);
            }
        }
    }

    public void destroy()
    {
        // destroy only forwards to dealloc.
        dealloc();
    }

    //
    // Static
    //
    static BLGameObject.GameObjectBasicData initBasic;
    /// <summary>
    /// The static init fields are shared by every RoboCam. They carry values from createRoboCam
    /// with a transform to the parameterless createRoboCam, so each object's build must finish
    /// before another begins.
    /// </summary>
    static NSDictionary initPathData;
    static BLGameObject.GameObjectPhysicsData initPhysics;
    static BLGameObject.GameObjectPhysicsData initPhysicsPivot;
    static BLGameObject.GameObjectPhysicsRotationJointData initPhysicsPivotRotationJoint;
    /// <summary>
    /// This is the "pivot" sub-dictionary from the last build; its "rotation_joint" entry fills
    /// initPhysicsPivotRotationJoint.
    /// </summary>
    static NSDictionary pivotObjectData = null;
}
