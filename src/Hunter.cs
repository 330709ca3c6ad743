/*
 * Runs one enemy, a "hunter", as a Box2D body that steers itself each frame by applying a force
 * and a turning torque. update moves between three states: Idle (hold near a target), Hunting
 * (circle the origin at a random height and direction) and Chasing (head for where the player is
 * about to be). The contact listener must call visionContactPlayer between updates; update reads
 * that flag, then clears it. contactPlayer and sensorContactPlayer return the nectar penalty,
 * limited by a cooldown. Enough hits in a short time make the hunter ignore the player and go back
 * to hunting until the count decays.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Foundation;

using Box2D.Common;
using Box2D.Dynamics;
using Cocos2D;
using UnityEngine;

using CGPoint = UnityEngine.Vector2;

/// <summary>
/// Creation passes through createHunter, which sets the shared static init data and then builds the
/// sprite and body in createHornet; from then on the physics and contact listener drive the hunter
/// through update and the contact callbacks.
/// </summary>
public class Hunter : BLGameObject, GameObjectProtocol, EnemyProtocol
{
    public enum HunterState
    {
        Idle = 0,
        Chasing = 1,
        Hunting = 2
    }

    // The hunter's settings
    
    // Whether the hunter starts off active (Move/Hover around!) or inactive (Watch you wings spin!)
    protected bool active_;
    public bool Active{
        get{ return active_;}
        set{ active_ = value;}
    }
    

    /// <summary>
    /// Half-width, in degrees, of the dead band around 90° used when deciding to flip facing, so
    /// that small wobbles near the boundary do not flip the sprite back and forth.
    /// </summary>
    private const float HUNTER_DIRECTION_CHANGE_SLOP_ANGLE = 10f;

    /// <summary>
    /// Reset every frame by update from the vision flags, the idle timer and the ignore state.
    /// </summary>
    protected HunterState hunterState;
    /// <summary>
    /// Set only by visionContactPlayer and cleared at the end of each update, so it is true only if
    /// the player was seen since the last update.
    /// </summary>
    protected bool seesPlayer;
    /// <summary>
    /// The value seesPlayer had in the previous update; true while seesPlayer is false means sight
    /// was lost this frame.
    /// </summary>
    protected bool didSeePlayer;
    
    /// <summary>
    /// Seconds left in Idle before switching to Hunting.
    /// </summary>
    protected float idleDelay;
    /// <summary>
    /// Seconds before Hunting picks a new height and direction.
    /// </summary>
    protected float huntDelay;
    
    protected float idleDelayMin;
    protected float idleDelayMax;
    protected float idleDelayRange;
    
    protected float huntDelayMin;
    protected float huntDelayMax;
    protected float huntDelayRange;
    
    /// <summary>
    /// True only when both ignore_threshold and ignore_contact_amount are in the data; when false,
    /// the other ignore fields are never read.
    /// </summary>
    protected bool useIgnore;
    /// <summary>
    /// Grows by ignoreContactAmount on each counted contact and decays by dt each update, never
    /// below zero.
    /// </summary>
    protected float ignoreCurrent;
    /// <summary>
    /// Switches between ignoreThresholdDefault and 0 to give hysteresis: once ignoreCurrent reaches
    /// the default, the threshold drops to 0, so ignoring lasts until ignoreCurrent has fully
    /// decayed.
    /// </summary>
    protected float ignoreThreshold;
    protected float ignoreThresholdDefault;
    protected float ignoreContactAmount;
    protected bool isIgnoring;
    
    
    
    /// <summary>
    /// Target distance from the world origin while hunting; the level is treated as radial, with
    /// ground and sky as radii.
    /// </summary>
    protected float huntingHeight;
    
    protected float huntingHeightMin;
    protected float huntingHeightMax;
    protected float huntingHeightRange;
    
    /// <summary>
    /// Direction of travel along the circle while hunting; chosen at random each time the hunt
    /// delay expires.
    /// </summary>
    protected bool huntRight;
    
    /// <summary>
    /// Point steered to while Idle or right after losing sight; starts at the spawn position and is
    /// then the last predicted player position.
    /// </summary>
    protected CGPoint currentTarget;
    
    /// <summary>
    /// Which way the sprite currently faces; the sprite is mirrored with scaleY -1 when false.
    /// </summary>
    protected bool facingRight;
    
    /// <summary>
    /// Force applied to the body this frame; also decides the target rotation.
    /// </summary>
    protected CGPoint acceleration;
    protected float huntAccelerationForce;
    protected float chaseAccelerationForce;
    protected float rotationTorque;
    /// <summary>
    /// Holds the square of min_rotation_force, so it can be compared with SqrMagnitude without a
    /// square root.
    /// </summary>
    protected float minRotationForceSquared;
    
    /// <summary>
    /// Droplets returned by a successful contact; stays 0 unless nectar_penalty is given and
    /// positive.
    /// </summary>
    protected uint nectarDropletsPenalty_;
    public uint NectarDropletsPenalty{
        get{ return nectarDropletsPenalty_;}
        set{ nectarDropletsPenalty_ = value;}
    }
    
    /// <summary>
    /// Set during creation when any sensor fixture gets the body binding; dealloc uses it to leave
    /// the sensor contact list.
    /// </summary>
    protected bool hasContactSensor_;
    
    /// <summary>
    /// Counts down by dt in update; a contact only counts once it reaches zero or below.
    /// </summary>
    protected float contactDelay_;
    protected float contactDelayMin_;
    protected float contactDelayMax_;
    protected float contactDelayRange_;
    
    protected SimpleEffect contactEffect_;
    protected SimpleEffector contactEffector_;
    protected SimpleSoundEffect contactSoundEffect_;
    protected ProjectileData projectile_;
    protected SimpleEffect projectileEffect_;
    
    public PhysicsSprite PhysicsSprite{
        get{ return physicsSprite_;}
    }
    
    #region BLGameObject overrides
    
    protected override void initWithGameData(NSDictionary hunterGameData)
    {
        base.initWithGameData(hunterGameData);
        // Creation reads the settings from the dictionary and then runs the same path as
        // initWithType.
        createHunterWithGameData(hunterGameData);
    }
    
    protected override void initWithType(int type, CGPoint position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
    {
        base.initWithType(type, position, rotation, scaleX, scaleY, pathData);
        
        // The base initialiser runs first so type_ and gameObjectData are ready when createHunter
        // reads them.
        createHunter(position, rotation, scaleX, scaleY, pathData);
    }
    
    public override void dealloc()
    {
        // Bodies and listener entries are only removed when the physics sprite destroys bodies
        // itself, as during play; at the level's teardown it does not. The sprite is always detached.
        if(global::PhysicsSprite.autoDestroyAllBodies())
        {
        	BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
        	
            if(hasContactSensor_)
            {
                // Taken off the listener lists so the listener does not call back into a released
                // hunter.
                BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemySensorContactList.Remove(this);
            }
            if(hasVisionSensor_)
            {
                BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemyVisionContactList.Remove(this);
            }
        }
        
        // Runs whether or not bodies are destroyed here.
        physicsSprite_.removeFromParentAndCleanup(true);
        
        // The base teardown runs last, after the sprite and body it owns are gone.
        base.dealloc();
    }
    #endregion
    
    #region Init
    /// <summary>
    /// Builds a hunter from saved level data: position, rotation and scale come from the
    /// dictionary, and the optional linear_path_data is passed on.
    /// </summary>
    public void createHunterWithGameData(NSDictionary hunterGameData)
    {
        GameObjectBasicData basicData = new GameObjectBasicData();
        
        // Now the basic data
        loadGameObjectSettingsFrom(hunterGameData, ref basicData, true);
        
        NSDictionary pathData = (NSDictionary)hunterGameData.objectForKey("linear_path_data");
        
        createHunter(basicData.position, 
                  basicData.rotation, 
                  basicData.scaleX, 
                  basicData.scaleY, 
                  pathData);
    }
    
    public void createHunter(CGPoint position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
    {
        // Draw or update priority given to every hunter.
        priority_ = 2;
        
        // initBasic and initPhysics are static, so every hunter shares them; createHornet reads
        // them straight away, so these writes and that read must stay in one unbroken sequence.
        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;
        
        // And now the physics data
        loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);
         
        
        // Every hunter starts active; only onDayIsOver sets this to false.
        active_ = true;
        
        hunterState = HunterState.Idle;
        
        seesPlayer = false;
        didSeePlayer = false;
        
        idleDelayMin = NSValueExtensions.floatValue(gameObjectData.objectForKey("idle_delay_min"));
        idleDelayMax = NSValueExtensions.floatValue(gameObjectData.objectForKey("idle_delay_max"));
        idleDelayRange = idleDelayMax - idleDelayMin;
        
        huntDelayMin = NSValueExtensions.floatValue(gameObjectData.objectForKey("hunt_delay_min"));
        huntDelayMax = NSValueExtensions.floatValue(gameObjectData.objectForKey("hunt_delay_max"));
        huntDelayRange = huntDelayMax - huntDelayMin;
        
        // The first Idle period is random within [min, max]; for example, min 2 and max 5 with a
        // random 0.4 gives 2 + 0.4·3 = 3.2 s.
        idleDelay = idleDelayMin + MathUtils.MBRANDOM_0_1() * idleDelayRange;
        // Zero makes the first Hunting update choose new parameters at once.
        huntDelay = 0;
        
        // The spawn point's distance from the origin is the first hunting height, until Hunting
        // picks one at random.
        huntingHeight = position.ccpLength();
        
        huntRight = true;
        
        // Idle steers toward this point, so a new hunter holds near where it spawned.
        currentTarget = position;
        
        facingRight = true;
        acceleration = ApplicationServices.CGGeometry.CGPointZero;
        
        
        Level currentLevel = Level.currentLevel();
        // Keeps a 40-unit margin inside the ground and sky radii; for example, ground 300 and sky
        // 900 give heights in [340, 860].
        huntingHeightMin = currentLevel.GroundRadius + 40f;
        huntingHeightMax = currentLevel.SkyRadius - 40f;
        huntingHeightRange = huntingHeightMax - huntingHeightMin;
        
        huntAccelerationForce = NSValueExtensions.floatValue(gameObjectData.objectForKey("hunt_acceleration_force"));
        chaseAccelerationForce = NSValueExtensions.floatValue(gameObjectData.objectForKey("chase_acceleration_force"));
        
        rotationTorque = NSValueExtensions.floatValue(gameObjectData.objectForKey("rotation_torque"));
        minRotationForceSquared = NSValueExtensions.floatValue(gameObjectData.objectForKey("min_rotation_force"));
        // Squared here once, because the update compares it with a squared length.
        minRotationForceSquared *= minRotationForceSquared;
                
        createSimpleAnimation();
        
        
        // A single contact_delay fixes the cooldown; otherwise both min and max give a random
        // range; with neither, the cooldown is a fixed 1 s.
        if(gameObjectData.objectForKey("contact_delay") != null)
        {
            contactDelayMin_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay"));
            contactDelayMax_ = contactDelayMin_;
            contactDelayRange_ = 0f;
        }
        else if(gameObjectData.objectForKey("contact_delay_min") != null
            && gameObjectData.objectForKey("contact_delay_max") != null)
        {
            contactDelayMin_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay_min"));
            contactDelayMax_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay_max"));
            contactDelayRange_ = contactDelayMax_ - contactDelayMin_;
        }
        else
        {
            contactDelayMin_ = 1f;
            contactDelayMax_ = 1f;
            contactDelayRange_ = 0f;
        }
        // Arms the first cooldown, so a contact right at spawn counts only after this delay.
        resetContactDelay();
        
        useIgnore = false;
        isIgnoring = false;
        if(gameObjectData.objectForKey("ignore_threshold") != null
            && gameObjectData.objectForKey("ignore_contact_amount") != null)
        {
            // Ignoring is on only when both keys are present; having just one of them leaves it
            // off.
            useIgnore = true;
            
            ignoreThresholdDefault = NSValueExtensions.floatValue(gameObjectData.objectForKey("ignore_threshold"));
            ignoreContactAmount = NSValueExtensions.floatValue(gameObjectData.objectForKey("ignore_contact_amount"));
            
            ignoreCurrent = 0f;
            // Begins at the full threshold with no built-up contacts.
            ignoreThreshold = ignoreThresholdDefault;
        }
        
        NSDictionary contactEffectData = (NSDictionary)gameObjectData.objectForKey("contact_effect");
		if(contactEffectData != null)
        {
            contactEffect_ = SimpleEffect.simpleEffectWithDictionary(contactEffectData);
        }
        
        NSDictionary contactEffectorData = (NSDictionary)gameObjectData.objectForKey("contact_effector");
		if(contactEffectorData != null)
        {
            contactEffector_ = SimpleEffector.simpleEffectorWithDictionary(contactEffectorData);
        }
        
        NSDictionary contactSoundEffectData = (NSDictionary)gameObjectData.objectForKey("contact_sound_effect");
		if(contactSoundEffectData != null)
        {
            contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary(contactSoundEffectData);
        }
        
        nectarDropletsPenalty_ = 0;
        if(gameObjectData.objectForKey("nectar_penalty") != null)
        {
            var nectarPenalty = NSValueExtensions.floatValue(gameObjectData.objectForKey("nectar_penalty"));
            // Zero or negative penalties leave nectarDropletsPenalty_ at 0, so the uint cast never
            // sees a negative value.
            if(nectarPenalty > 0f)
            {
                nectarDropletsPenalty_ = (uint)BeeLeader.NECTAR_TO_DROPLETS(nectarPenalty);
            } 
        }
        
        NSDictionary projectileData = (NSDictionary)gameObjectData.objectForKey("projectile");
		if(projectileData != null)
        {
            projectile_ = ProjectileData.componentWithDictionary(projectileData);
        }
        
        NSDictionary projectileEffectData = (NSDictionary)gameObjectData.objectForKey("projectile_effect");
		if(projectileEffectData != null)
        {
            projectileEffect_ = SimpleEffect.simpleEffectWithDictionary(projectileEffectData);
        }
        
        // The subclasses will support other hunters
        switch(type_)
        {
        // Both types share the hornet setup; later, only type 240 adds to the player's hornet-hit
        // stat.
        case 240:
        case 241: // Mossy Hornet with wings
            createHornet();
            break;
        default:
            // Other types only log a warning here and get no sprite or body from this method.
            ccMacros.CCLOGWARN(String.Format("Hunter type {0} not supported!", type_));
            break;
        }
    }
    
    public void createHornet()
    {
        // The image names come from typeName_ with _body and _wings suffixes; the body animation
        // is kept so contactPlayer can replay it.
        animation_ = AnimationUtils.createSimpleAnimation_animationData_baseImageName(String.Format("{0}_body", typeName_), 
                                                               (NSDictionary)gameObjectData.objectForKey("body_animation"),
                                                               null);
        animation2_ = AnimationUtils.createSimpleAnimation_animationData_baseImageName(String.Format("{0}_wings", typeName_), 
                                        					   (NSDictionary)gameObjectData.objectForKey("wings_animation"),
                                        					   null);
        
        // The first body frame sets the physics sprite's look before any animation runs.
        physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
        CCSprite animationSprite2 = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation2_.frames.objectAtIndex(0)).spriteFrame);

        // The wings loop for good on their own child sprite, apart from the body animation.
        AnimationUtils.playSimpleAnimationWith_sprite_loop(animation2_, animationSprite2, true);
        
        CGPoint animationSpritePosition = ApplicationServices.CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("wings_position"));
        // wings_position is shifted by half the wings sprite's size before it is used as the child
        // position.
        animationSpritePosition = animationSpritePosition - new CGPoint(animationSprite2.contentSize().width/2, animationSprite2.contentSize().height/2);
        animationSprite2.position = animationSpritePosition;
        
        physicsSprite_.addChild(animationSprite2);
        
        string turretImageName = ((string)gameObjectData.objectForKey("turret_image_name"));
        if(turretImageName != null)
        {
            CGPoint turretPosition = ApplicationServices.CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_position"));
            CGPoint turretAnchorPoint = ApplicationServices.CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_anchor_point"));
            
            CCAnimation turretAnimation = AnimationUtils.createSimpleAnimation_animationData_baseImageName(turretImageName, 
                                                                                    (NSDictionary)gameObjectData.objectForKey("turret_animation"),
                                                                                    turretImageName);
            
            // Create the sprite
        	if(turretAnimation == null)
        	{
        		turretSprite_ = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", turretImageName));
        	}
        	else
        	{
        		turretSprite_ = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)turretAnimation.frames.objectAtIndex(0)).spriteFrame);	
        	}
                    
            // The anchor is given in pixels and turned into the 0–1 fraction that cocos2d expects;
            // for example, (10, 20) on a 40×40 sprite gives (0.25, 0.5).
            turretSprite_.anchorPoint = new CGPoint(turretAnchorPoint.x / turretSprite_.contentSize().width,
                                                    turretAnchorPoint.y / turretSprite_.contentSize().height);
            // Child positions count from the parent's lower-left corner, so adding half the body
            // size makes turret_position relative to the body's centre.
            turretSprite_.position = turretPosition + CGPointExtension.ccpFromSize(physicsSprite_.contentSize()) * 0.5f;
            AnimationUtils.playSimpleAnimationWith_sprite_loop(turretAnimation, turretSprite_, true);
            
            physicsSprite_.addChild(turretSprite_);
        }
        
        // Create the Physics body
        
        // Create the body
        b2BodyDef bodyDef = b2BodyDef.Allocate();
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
        
        // Box2D works in physics units, so the pixel position is converted; the rotation is
        // changed from degrees to radians.
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        
        b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        physicsSprite_.body = body;
        // This binding lets the contact listener map body and sensor contacts back to this hunter.
        physicsSprite_.physicsSystemBinding.type = 8;
        physicsSprite_.physicsSystemBinding.gameObject = this;
        
        // Create the fixtures
        NSArray fixtures = (NSArray)gameObjectData.objectForKey("fixtures");
        foreach(var obj in fixtures)
        {
            NSDictionary fixture = (NSDictionary)obj;
            PhysicsUtils.parseFixtureForBody(body, fixture, null, null, initPhysics.density, initPhysics.friction, initPhysics.restitution,
                                             -2,
                                             64,
                                             2);
        }
        
        // Each sensor made by the fixtures above gets the body binding; this must happen before
        // the vision fixtures are added, so the next pass can tell them apart.
        b2Fixture fixtureContainer = body.GetFixtureList();
        while(fixtureContainer != null)
        {
            if(fixtureContainer.IsSensor())
            {
                hasContactSensor_ = true;
                fixtureContainer.SetUserData(physicsSprite_.physicsSystemBinding);
            }
            
            fixtureContainer = fixtureContainer.GetNext();
        }
        
        
        NSArray visionFixtures = (NSArray)gameObjectData.objectForKey("vision_fixtures");
        if(visionFixtures != null)
        {
            // Marks that dealloc must take the hunter off the vision contact list.
            hasVisionSensor_ = true;
            
            physicsVisionBinding_.type = 9;
            physicsVisionBinding_.gameObject = this;
            
            foreach(var obj in visionFixtures)
            {
                NSDictionary fixture = (NSDictionary)obj;
                PhysicsUtils.parseFixtureForBody(body, fixture, null, null, initPhysics.density, initPhysics.friction, initPhysics.restitution,
                                             -2,
                                             32768,
                                             2);
            }
            
            fixtureContainer = body.GetFixtureList();
            while(fixtureContainer != null)
            {
                // Only sensors still without user data are the new vision fixtures; contact
                // sensors tagged above keep the body binding.
                if(fixtureContainer.IsSensor() && fixtureContainer.GetUserData() == null)
                {
                    fixtureContainer.SetUserData(physicsVisionBinding_);
                }
                
                fixtureContainer = fixtureContainer.GetNext();
            }
        }
        
        // Registers the body with the physics system; dealloc undoes this with removeBodySync.
        BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		
		// Moves the sprite to the body's position and angle right away, so it is not drawn at a
		// stale spot before the first step.
		physicsSprite_.synchronise();
        
        // The sprite joins the batch node for its texture on layer 2 of the level.
        CCSpriteBatchNode batchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, 2);     
        batchNode.addChild(physicsSprite_);
    }
    
    #endregion
    
    /// <summary>
    /// Picks a new cooldown in [min, min + range]; with a fixed delay the range is 0, so it is
    /// always the same.
    /// </summary>
    public void resetContactDelay()
    {
        contactDelay_ = contactDelayMin_ + MathUtils.MBRANDOM_0_1() * contactDelayRange_;
    }
    
    /// <summary>
    /// Spawns one projectile at the turret or the body, aims it at a lead point near the player and
    /// restarts the projectile delay.
    /// </summary>
    public void fireProjectile()
    {
        CGPoint projectilePosition;
        
        if(turretSprite_ != null)
        {
            // The turret's anchor is turned into world space and then into the body's parent
            // space, the same space the body position uses.
            projectilePosition = physicsSprite_.parent.convertToNodeSpaceAR(turretSprite_.convertToWorldSpaceAR(ApplicationServices.CGGeometry.CGPointZero));
        }
        else
        {
            projectilePosition = physicsSprite_.position;
        }
        
        if(projectile_.HasOffset)
        {
            CGPoint offset;
            
            // Need to create a random offset based on the amount
            if(projectile_.UseOffsetAsRange)
            {
                // Range mode: a random length up to the offset's length, in a random direction, so
                // shots start anywhere in a disc.
                float offsetAmount = MathUtils.MBRANDOM_0_1() * projectile_.Offset.ccpLength();
                offset = projectile_.Offset.ccpNormalize() * offsetAmount;
                offset = offset.ccpRotateByAngle(ApplicationServices.CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * MathUtils.TWO_PI);
            }
            // The offset needs to rotate with the sprite, do this based on turret or body
            else if(turretSprite_ != null)
            {
                // Fixed mode: the offset turns with the body plus the turret, so it stays in the
                // same place relative to the barrel.
                offset = projectile_.Offset.ccpRotateByAngle(CGPointExtension.ccp(0, 0), ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation + turretSprite_.rotation)));
            }
            else
            {
                offset = projectile_.Offset.ccpRotateByAngle(ApplicationServices.CGGeometry.CGPointZero, ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation)));
            }
            projectilePosition = projectilePosition + offset;
        }
        
        // The projectile uses the body's world rotation, not the turret's.
        Projectile projectile = InstantiateWithType<Projectile>(projectile_.Type, 
                                                                projectilePosition, 
                                                                BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation), 
                                                                1f, 1f);
        
        Level.currentLevel().addProjectile(projectile);
        
        // The projectile effect is optional and skipped when there is no projectile_effect data.
        if(projectileEffect_ != null)
        {
        	projectileEffect_.showAtRotation(projectilePosition, physicsSprite_.rotation);
        }
        
        // Finally, need to set the Velocity of the projectile
        b2Body player = BeeLeaderGameLayer.currentGameLayer().beeLeader.body;
        
        // Forcast its location ahead based in linear velocity
        CGPoint forecastPosition = player.GetPosition();
        if(projectile_.TargetLeadTime > 0.00001f)
        {
            // Predicts where the player will be: for example, lead time 0.5 and velocity (4, 0)
            // move the target 2 units along x.
            forecastPosition += projectile_.TargetLeadTime*player.GetLinearVelocity();
        }
        
        CGPoint targetOffset = projectile_.TargetOffset;
        // Target offset is turned by the angle of the forecast point minus a quarter turn, so it
        // is measured in a frame lined up with the player's direction from the origin.
        CGPoint worldRotated = MathUtils.rotateVec2AroundPivotByAngle(targetOffset, UnityEngine.Vector2.zero,
                                                            MathUtils.angleRadsAtXY(forecastPosition.x, forecastPosition.y) - MathUtils.HALF_PI );
        
        
        forecastPosition += worldRotated;
        
        // Use that to work out new direction
        CGPoint diffPosition = forecastPosition - projectile.PhysicsSprite.body.GetPosition();
        // Unity's Normalize makes very short vectors zero, so a projectile already on the target
        // gets no velocity.
        diffPosition.Normalize();
        
        diffPosition *= projectile_.randomVelocity();
        
        projectile.PhysicsSprite.body.SetLinearVelocity(diffPosition);
        
        projectile.PhysicsSprite.body.SetAngularVelocity(projectile_.randomAngularVelocity());
        
        // visionContactPlayer fires only while Delay is zero or less, so this restart sets the
        // fire rate.
        projectile_.resetDelay();
    }
    
    #region Update
    /// <summary>
    /// Each frame: count down timers, update the ignore state, choose the steering force for the
    /// state, apply force and torque toward the target rotation, then flip facing if needed and
    /// consume the vision flag.
    /// </summary>
    public override void update(float dt)
    {
        base.update(dt);
        
        contactDelay_ -= dt;
        if(projectile_ != null)
        {
            projectile_.update(dt);
        }
        
        
        // Check ignore flags
        if(useIgnore)
        {
            // Decay happens only while something has built up; the threshold is checked only after
            // the decay step.
            if(ignoreCurrent > 0.00001f)
            {
                ignoreCurrent = Mathf.Max(ignoreCurrent - dt, 0f);
                // Once fully decayed, the threshold goes back to the default.
                if(ignoreCurrent < 0.00001f)
                {
                    // We are below minimum threshold, reset regeneration threshold
                    ignoreThreshold = ignoreThresholdDefault;
                }
                else if(ignoreCurrent >= ignoreThresholdDefault)
                {
                    // We hit max threshold, turn off regeneration
                    ignoreThreshold = 0;
                }
            }
            
            // While ignoring, visionContactPlayer returns early and contacts stop adding to
            // ignoreCurrent.
            isIgnoring = ignoreCurrent > ignoreThreshold;
            if(isIgnoring)
            {
                // Force state change to hunting
                seesPlayer = false;
                didSeePlayer = false;
                // Clearing both vision flags makes this update take the Hunting branch below.
                hunterState = HunterState.Hunting;
            }
        }
        
        float angleRadsAtPoint = MathUtils.angleRadsAtPoint(physicsSprite_.position);
        if(seesPlayer)
        {
            // Chase!
            hunterState = HunterState.Chasing;
            
            Player player = Player.currentPlayer();
            // Aims at where the player will be one second from now at their current velocity.
            currentTarget = player.Position + player.BeeLeaderVelocity*1.0f;
            acceleration = currentTarget - physicsSprite_.position;
            
            // Within 0.1 units (squared length 0.01) no force is applied, which avoids normalising
            // a near-zero vector.
            if(acceleration.ccpLengthSQ() > 0.01f)
            {
                acceleration = acceleration.ccpNormalize()*chaseAccelerationForce;
            }
            else
            {
                acceleration = ApplicationServices.CGGeometry.CGPointZero;
            }
        }
        else if(didSeePlayer)
        {
            // Go back to idle, lose scent!
            hunterState = HunterState.Idle;
            // Sight was lost this frame: go back to Idle with a new random wait and head for the
            // last chase target.
            idleDelay = idleDelayMin + MathUtils.MBRANDOM_0_1()*idleDelayRange;
            
            acceleration = currentTarget - physicsSprite_.position;
            if(acceleration.ccpLengthSQ() > 0.01f)
            {
                acceleration = acceleration.ccpNormalize()*chaseAccelerationForce;
            }
            else
            {
                acceleration = ApplicationServices.CGGeometry.CGPointZero;
            }
        }
        else if(hunterState == HunterState.Idle)
        {
            idleDelay -= dt;
            
            if(idleDelay <= 0)
            {
                // When idle time runs out, switch to Hunting; huntDelay 0 makes the next update
                // choose new hunt values.
                hunterState = HunterState.Hunting;
                huntDelay = 0f;
            }
            acceleration = currentTarget - physicsSprite_.position;
            if(acceleration.ccpLengthSQ() > 0.01f)
            {
                acceleration = acceleration.ccpNormalize()*chaseAccelerationForce;
            }
            else
            {
                acceleration = ApplicationServices.CGGeometry.CGPointZero;
            }
        }
        else
        {
            huntDelay -= dt;
            // The check is against dt, not 0, so new values come one frame before the delay would
            // reach zero.
            if(huntDelay <= dt)
            {
                huntDelay = huntDelayMin + MathUtils.MBRANDOM_0_1()*huntDelayRange;
                // New height in [min, min + range], and a coin flip for direction.
                huntingHeight = huntingHeightMin + MathUtils.MBRANDOM_0_1() * huntingHeightRange;
                huntRight = MathUtils.MBRANDOM_0_1() > 0.5f;
            }


            
            // Need to get angle to work in radians.
            acceleration = huntRight
                ? MathUtils.rightAtAngleRads(angleRadsAtPoint)
                : MathUtils.leftAtAngleRads(angleRadsAtPoint);
            
            // Adjust for height
            float rho = physicsSprite_.position.ccpLength();
            // Clamps (rho − huntingHeight)/100 to [−1, 1] and negates it. For example, 50 units
            // above the target height gives −0.5, half a unit against up; 100 or more gives −1.
            float weightModifier = -Mathf.Max(-1f, Mathf.Min((rho - huntingHeight)/100f, 1f));
            // The sum is normalised, so force is always huntAccelerationForce whatever the height
            // error.
            acceleration = (acceleration + MathUtils.upAtAngleRads(angleRadsAtPoint)*weightModifier).ccpNormalize();
            acceleration *= huntAccelerationForce;
        }

        
        // Apply our velocity changes
        physicsSprite_.body.ApplyForce(acceleration, physicsSprite_.body.GetWorldCenter());
        
        // To simulate thrust, we use torque (deltaTheta) to rotate the ship to face the direction it is going to travel (either normalise movement, or target, depending on current state)
        float destRotationRadians;
        
        // Turns out that whenever we have 0 force, we don't want to turn around 360, call that world right.
        var tempRightRotationRadians = angleRadsAtPoint - MathUtils.HALF_PI;
        if(acceleration.SqrMagnitude() < minRotationForceSquared)
        {
            // With too little force to show a direction, the hunter holds a tangent direction
            // (world right or its reverse, by facing) instead of spinning.
            destRotationRadians =  facingRight ? tempRightRotationRadians : tempRightRotationRadians + MathUtils.PI;
        }
        else
        {
            destRotationRadians = Mathf.Atan2(acceleration.y, acceleration.x);
        }
        
        // Torque is computed for the body's current angle and turning rate, so it turns toward
        // destRotationRadians.
        float torque = PhysicsSystemUtils.torqueToRotateBodyToAngle(physicsSprite_.body, destRotationRadians, rotationTorque);
        physicsSprite_.body.ApplyTorque(torque);
        
        
        float rotationDegs = BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation);

        // Tangent direction around the origin at the hunter's position; facing is judged against
        // it.
        float angleOfMovementDegs = ccMacros.CC_RADIANS_TO_DEGREES(tempRightRotationRadians);
        
        float angleOfMovementDiff = Mathf.Abs(MathUtils.normalisedDiffAngleDegs(rotationDegs, angleOfMovementDegs));
        
        bool shouldFlipFacing = false;
        // Flips to left only when the body turns at least 100° away from the tangent, and back to
        // right only below 80°; the 20° gap stops flicker.
        if(facingRight && angleOfMovementDiff >= (90f + HUNTER_DIRECTION_CHANGE_SLOP_ANGLE))
        {
            shouldFlipFacing = true;
        }
        else if(!facingRight && angleOfMovementDiff <= (90f - HUNTER_DIRECTION_CHANGE_SLOP_ANGLE))
        {
            shouldFlipFacing = true;
        }
        
        if(shouldFlipFacing)
        {
            facingRight = !facingRight;
            
            // Local space is turned upside down
            if(facingRight)
            {
                // When facing left the body is turned about 180°, so mirroring on Y keeps the
                // sprite upright.
                physicsSprite_.scaleY = 1f;
            }
            else
            {
                physicsSprite_.scaleY = -1f;
            }
        }
        
        // Save previous state for next location.
        didSeePlayer = seesPlayer;
        seesPlayer = false;
    }
    #endregion
    
    /// <summary>
    /// Only stops contacts and firing, which check active_; update keeps steering the body.
    /// </summary>
    public override void onDayIsOver()
    {
        // Set to stop moving
        active_ = false;
    }
    
    // Do a contact.
    public uint contactPlayer()
    {
        // Counts only when active and the cooldown is over; a counted hit restarts the cooldown,
        // so repeat contacts inside it return 0.
        if(active_ && contactDelay_ <= 0)
        {
            resetContactDelay();
            
            // Reset the cooldown
            if(useIgnore && !isIgnoring)
            {
                // Builds toward the ignore threshold; contacts made while already ignoring do not
                // add more.
                ignoreCurrent += ignoreContactAmount;
            }

            // Plays the body animation once as a hit reaction; sensorContactPlayer does not do
            // this.
            AnimationUtils.playSimpleAnimationWith_sprite_loop(animation_, physicsSprite_, false);
            
            // Do the effect stuff
            Player player = Player.currentPlayer();
            // The contact effect, effector and sound are each optional and skipped when the
            // hunter's data does not define them.
            if(contactEffect_ != null)
            {
            	contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
            }
            if(contactEffector_ != null)
            {
            	contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
            }
            if(contactSoundEffect_ != null)
            {
            	contactSoundEffect_.play();
            }
            
            // Only type 240 adds to the hornet-hit stat, not 241.
            if(type_ == 240)
            {
            	player.StatHornetHits++;
            }
            
            // The caller gets the penalty in droplets; 0 means no hit counted.
            return nectarDropletsPenalty_;
        }
        
        return 0;
    }
    
    // The hunter makes contact
    public uint sensorContactPlayer()
    {
        // Same cooldown, ignore count, effects and penalty as contactPlayer, but with no hit
        // animation.
        if(active_ && contactDelay_ <= 0)
        {
            resetContactDelay();
            
            // Reset the cooldown
            if(useIgnore && !isIgnoring)
            {
                ignoreCurrent += ignoreContactAmount;
            }
            
            // Do the effect stuff
            Player player = Player.currentPlayer();
            if(contactEffect_ != null)
            {
            	contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
            }
            if(contactEffector_ != null)
            {
            	contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
            }
            if(contactSoundEffect_ != null)
            {
            	contactSoundEffect_.play();
            }
            
            if(type_ == 240)
            {
            	player.StatHornetHits++;
            }
            
            return nectarDropletsPenalty_;
        }
        
        return 0;
    }
    
    // The hunter detects the player
    public void visionContactPlayer()
    {
        // An ignoring hunter acts as if it never saw the player: no chase, no turret aim, no shot.
        if(isIgnoring)
        {
            return;
        }
        seesPlayer = true;
        
        
        
        // If our hunter has a turret, rotate it with a correction cos it's rotated a la Flappy Bird
        if(turretSprite_ != null)
        {
            CGPoint turretPosition =  
                physicsSprite_.parent.convertToNodeSpaceAR(turretSprite_.convertToWorldSpaceAR(ApplicationServices.CGGeometry.CGPointZero));
            CGPoint playerRelativeVector = 
                Player.currentPlayer().BeeLeaderSprite.position - turretPosition;

            // Turret aim is the world angle to the player, minus the body rotation, plus 180° when
            // exactly one axis of the body is mirrored (facing left gives scaleY −1).
            turretSprite_.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(
                                             MathUtils.angleDegsAtPoint(playerRelativeVector)) 
                - physicsSprite_.rotation 
                + ((physicsSprite_.scaleX < 0 == physicsSprite_.scaleY < 0)
                    ? 0f : 180f);
            // When the turret points into the left half, it is mirrored on Y so its image stays
            // upright.
            turretSprite_.scaleY = 
                (MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(turretSprite_.rotation)) < 0)
                    ? -1f : 1f;
        }
        
        
        // If this enemy can see the player and has a projectile, shoot it
        if(active_ && projectile_ != null && projectile_.Delay <= 0)
        {
            fireProjectile();
        }
    }
    
    public void destroy()
    {
        // Tears down the hunter through the same path as dealloc.
        dealloc();
    }
    
    #region Hunter specific stuff
    
    protected PhysicsSprite physicsSprite_;
    protected bool hasVisionSensor_;
    protected CCSprite turretSprite_;

    // The sub-fixture with the detection area :)
    protected PhysicsSystemBinding physicsVisionBinding_ = new PhysicsSystemBinding();
    /// <summary>
    /// Wing animation, looping on its own child sprite.
    /// </summary>
    protected CCAnimation animation2_;
    
    // Default path
    private static GameObjectBasicData initBasic;
    /// <summary>
    /// Physics settings that createHunter loads and createHornet reads; like initBasic, shared by
    /// all hunters.
    /// </summary>
    private static GameObjectPhysicsData initPhysics;
    
    #endregion
}
