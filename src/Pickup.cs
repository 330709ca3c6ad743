using Box2D.Dynamics;
using Box2D.Common;
using UnityEngine;
using Cocos2D;
using Foundation;

/**
  * Represents a pickable bonus that can be:
  *  1) Explicitly consumed: the player will get the bonus by only touching it.
  *  E.g.: Gem, Coin, Gold, MovingDestable activator, Life
  *  2) Destroyable: the player must destroy it to get the bonus.
  *  E.g.: Gem wrapped in a cocoon, a can filled with honey, a can filled with nectar drops.
  *  Pickups can be:
  *  a) Static: physically inert.
  *  b) Interactable: this includes physically inert pickups that contain bonus pickup
  *  potentially undefined inside them, e.g. destroyable/consumable pickups, owner of pickups,
  *  those that can also contain and throw pickups.
  *  Those pickups usually use inner pickups to define their type of content,
  *  displaying the equal content type on the surface for the player to see.
  *  E.g.: a virtual pickup representing a barrel with nectar drops inside.
  */

public class Pickup : BLGameObject, GameObjectProtocol, DestructableProtocol, PickupProtocol
{
    protected bool                              active_;                        /**< Determine if this BLGameObject is active or not. */
    protected bool                              availableInstantly_;            /**< true if this pickup can be used just after pickup creation. */
    protected bool                              removeAfterConsumption_;        /**< determine whether this pickup should be removed from game upon consumption. */
    protected bool                              usesGravity_;                   /**< true if gravity should be applied to this pickup. */
    protected bool                              damageable_;                    /**< determine if we can damage this pickup. */
    protected float                             hitPoints_;                     /**< amount of damage to receive before losing all inner pickup. */
    protected float                             maxHitPoints_;                  /**< max hit points of this pickup. */
    protected float                             hitPointsPerc_;                 /**< changes in respect to hitPoints_. */
    protected float                             minImpulseToDamage_;            /**< if accumulatedImpulse_ is greater than this,
                                                                                 *  the pickup will receive damage. */
    protected float                             accumulatedImpulse_;            /**< force applied on this object. @see applyDamage */
    protected NSArray                           spriteFrameNames_;              /**< a list of image names. E.g.: states or damage images. */
    protected uint                              spriteNameConsumedIndex_;       /**< if spriteFramenames_, which index of spriteNames corresponds to
                                                                                 *  the consumed state. */
    protected uint                              spriteNameAvailableIndex_;      /**< name corresponding to the damaged but yet availableInstantly_ state. */
    protected uint                              spriteNameDamageIndexStart_;    /**< spriteFrameNames_ damageIndexStart. */
    protected uint                              spriteNameDamageIndexEnd_;      /**< spriteFrameNames_ damageIndexEnd. */
    protected uint                              spriteNameDamageIndexRange_;    /**< spriteDamageIndexEnd-spriteDamageIndexStart. @see physicsSprite_ */
    protected SimpleEffect                      consumptionEffect_;             /**< SimpleEffect created when pickup is removed. */
    protected SimpleSoundEffect                 damageSoundEffect_;             /**< SimpleSoundEffect played when damage has been applied.
                                                                                 *   @see applyDamage. */
    protected SimpleSoundEffect                 destructionSoundEffect_;        /**< SimpleSoundEffect played when pickup has been totally destroyed.
                                                                                 *   @see applyDamage. */
    protected SimpleSoundEffect                 consumptionSoundEffect_;        /**< SimpleSoundEffect played when pickup has been consumed.
                                                                                 *   @see consume. */
    protected int                               nectarDroplets_;                /**< nectar nectarDroplets_ gained upon consumption. */
    protected int                               honeyDroplets_;                 /**< honey nectarDroplets_ gained upon consumption. */
    protected int                               timeDifference_;                /**< time gained upon consumption. */
    protected int                               buddies_;                       /**< buddies gained upon consumption. */
    protected PhysicsSprite                     physicsSprite_;                 /**< Sprite representing pickup graphically and
                                                                                 *  physically. */

    private static BLGameObject.GameObjectBasicData   initBasic;
    private static BLGameObject.GameObjectPhysicsData initPhysics;

    public bool Active
    {
        get { return active_; }
        set { active_ = value; }
    }

    public bool UsesGravity
    {
        get { return usesGravity_; }
    }

    public bool CanBeDamaged
    {
        get { return active_ && damageable_ && !availableInstantly_; }
    }

    public bool canBeConsumed
    {
        get { return active_ && availableInstantly_; }
    }

    public float HitPoints
    {
        get { return hitPoints_; }
    }

    public float MaxHitPoints
    {
        get { return maxHitPoints_; }
    }

    public float HitPointsPerc
    {
        get { return hitPointsPerc_; }
    }

    public float MinImpulseToDamage
    {
        get { return minImpulseToDamage_; }
    }

    public float AccumulatedImpulse
    {
        get { return accumulatedImpulse_; }
        set { accumulatedImpulse_ = value; }
    }

    public SimpleEffect ConsumptionEffect
    {
        get { return consumptionEffect_; }
    }

    public int NectarDroplets
    {
        get { return nectarDroplets_; }
        set { nectarDroplets_ = value; }
    }

    public int HoneyDroplets
    {
        get { return honeyDroplets_; }
        set { honeyDroplets_ = value; }
    }

    public int TimeDifference
    {
        get { return timeDifference_; }
        set { timeDifference_ = value; }
    }

    public int Buddies
    {
        get { return buddies_; }
        set { buddies_ = value; }
    }

    public PhysicsSprite PhysicsSprite
    {
        get { return physicsSprite_; }
    }

    /** Overridden to init a BLPickupType with data.
      * @param pickupGameData content with informations to parse.
      */
    protected override void initWithGameData(NSDictionary pickupGameData)
    {
        base.initWithGameData(pickupGameData);

        createPickupWithGameData(pickupGameData);
    }

    /** Overridden to init a BLPickupType with type.
      * @param type pickup's type.
      * @param position pickup's position.
      * @param rotation pickup's rotation angle.
      * @param scaleX amount of scale on X-axis.
      * @param scaleY amount of scale on Y-axis.
      */
    protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)
    {
        base.initWithType(type, position, rotation, scaleX, scaleY);

        createPickup(position, rotation, scaleX, scaleY);
    }

    /** Overridden to destroy all the allocated objects by this BLPickupType. */
    public override void dealloc() {

        // Removal mirrors createGenericBonus: the gravity controller only holds bodies with
        // usesGravity_, and the physics system only holds non-static bodies.
        if (global::PhysicsSprite.autoDestroyAllBodies())
        {
            if (usesGravity_)
            {
                BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSprite_.body);
            }

            if (physicsSprite_.body != null && physicsSprite_.body.GetType() != b2BodyType.b2_staticBody)
            {
                BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
            }
        }

        // The sprite is detached even when bodies are not destroyed automatically here.
        physicsSprite_.removeFromParentAndCleanup(true);

        base.dealloc();
    }

    /** Creates the pickup from its game data.
      * @param pickupGameData content with informations to parse.
      */
    public void createPickupWithGameData(NSDictionary pickupGameData) {

        GameObjectBasicData basicData = new GameObjectBasicData();

        loadGameObjectSettingsFrom(pickupGameData, ref basicData, false);

        createPickup(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY);
    }

    /** Specializes a BLGameObjectType inited with a proper type already.
      * @param position pickup's position.
      * @param rotation pickup's rotation angle.
      * @param scaleX amount of scale on X-axis.
      * @param scaleY amount of scale on Y-axis.
      */
    public void createPickup(Vector2 position, float rotation, float scaleX, float scaleY) {

        //Priority of pickups.
        priority_                       = 1u;

        //Read the data needed from member variables.
        //Basic data.
        initBasic.position              = position;
        initBasic.rotation              = rotation;
        initBasic.scaleX                = scaleX;
        initBasic.scaleY                = scaleY;

        //Physical data.
        loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);

        //By default, pickups can be always consumed.
        active_                         = true;                 // For now all pickups are active by default.
        availableInstantly_             = true;                 // They can be taken.
        removeAfterConsumption_         = true;                 // And they must be removed after that.
        usesGravity_                    = true;                 // They will obey to gravity if they were not explicitly specified otherwise.
        damageable_                     = false;                // See below.
        hitPoints_                      = 0.0f;
        maxHitPoints_                   = 0.0f;
        hitPointsPerc_                  = 0.0f;
        minImpulseToDamage_             = 0.0f;
        accumulatedImpulse_             = 0.0f;

        //Reset all effects.
        nectarDroplets_ = honeyDroplets_ = timeDifference_ = buddies_ = 0;

        if (gameObjectData.objectForKey("nectar") != null)
        {
            float nectar = NSValueExtensions.floatValue(gameObjectData.objectForKey("nectar"));
            // The sign is split off before conversion so a negative nectar value converts like a
            // positive one and is then negated; such a pickup takes nectar away.
            if (nectar >= 0.0f)
            {
                nectarDroplets_ = (int)BeeLeader.NECTAR_TO_DROPLETS(nectar);
            }
            else
            {
                nectarDroplets_ = -(int)BeeLeader.NECTAR_TO_DROPLETS(-nectar);            
            }
        }

        if (gameObjectData.objectForKey("honey") != null)
        {
            float honey = NSValueExtensions.floatValue(gameObjectData.objectForKey("honey"));
            // Honey is only applied when positive; zero or a negative value leaves it at 0.
            if (honey > 0.0f)
            {
                honeyDroplets_ = (int)(BeeLeader.NECTAR_TO_DROPLETS(honey));
            }
        }

        if (gameObjectData.objectForKey("time") != null)
        {
            timeDifference_ = NSValueExtensions.intValue(gameObjectData.objectForKey("time"));
        }

        if (gameObjectData.objectForKey("buddies") != null)
        {
            buddies_ = NSValueExtensions.intValue(gameObjectData.objectForKey("buddies"));
        }

        //At last, check if pickup must be removed or not after consumption.
        if (gameObjectData.objectForKey("remove_after_consumption") != null)
        {
            removeAfterConsumption_ = NSValueExtensions.boolValue(gameObjectData.objectForKey("remove_after_consumption"));
        }

        //Check the damagability of this pickup.
        if (gameObjectData.objectForKey("hit_points") != null)
        {
            float hitPoints = NSValueExtensions.floatValue(gameObjectData.objectForKey("hit_points"));
            // Zero or negative hit points leave the pickup instantly available and not damageable.
            if (hitPoints > 0.0f)
            {
                availableInstantly_ = false;
                damageable_ = true;

                hitPoints_ = hitPoints;
                maxHitPoints_ = hitPoints;
                hitPointsPerc_ = 1.0f;

                if (gameObjectData.objectForKey("min_impulse_to_damage") != null)
                {
                    float minImpulseToDamage = NSValueExtensions.floatValue(gameObjectData.objectForKey("min_impulse_to_damage"));
                    if (minImpulseToDamage > 0.0f)
                    {
                       minImpulseToDamage_ = minImpulseToDamage;
                    }
                }

                // image_names is read only for damageable pickups, so the sprite-frame branches in
                // the create methods depend on hit_points having been set above zero.
                spriteFrameNames_ = (NSArray)gameObjectData.objectForKey("image_names");

                if (removeAfterConsumption_)
                {
                    //Name index array is: [consumed][damage]... [damage]
                    spriteNameAvailableIndex_ = spriteNameConsumedIndex_ = 0;
                    spriteNameDamageIndexStart_ = 1;
                    // The damage range runs up to the last name. With removal this needs at least
                    // two names and without it at least three; fewer leave end below start, and
                    // the uint subtraction for the range wraps around.
                    spriteNameDamageIndexEnd_ = (uint)(spriteFrameNames_.count()-1);
                }
                else
                {
                    //Name index array is: [consumed][available][damage]... [damage]
                    spriteNameConsumedIndex_ = 0;
                    spriteNameAvailableIndex_ = 1;
                    spriteNameDamageIndexStart_ = 2;
                    spriteNameDamageIndexEnd_ = (uint)(spriteFrameNames_.count()-1);
                }

                // Example: five names without removal give start 2, end 4 and range 2.
                spriteNameDamageIndexRange_ = spriteNameDamageIndexEnd_-spriteNameDamageIndexStart_;
            }
        }

        // Damageable pickups show frames from image_names, so the plain animation is built only
        // for the others.
        if (!damageable_)
        {
            createSimpleAnimation();
        }

        //Extract usual effects.
        NSDictionary effectAttributes = (NSDictionary)gameObjectData.objectForKey("consumption_effect");
        if (effectAttributes != null)
        {
            consumptionEffect_ = SimpleEffect.simpleEffectWithDictionary(effectAttributes);
        }
        
        effectAttributes = (NSDictionary)gameObjectData.objectForKey("damage_sound_effect");
        if (effectAttributes != null)
        {
            damageSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary(effectAttributes);
        }
        
        effectAttributes = (NSDictionary)gameObjectData.objectForKey("destruction_sound_effect");
        if (effectAttributes != null)
        {
            destructionSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary(effectAttributes);
        }
        
        effectAttributes = (NSDictionary)gameObjectData.objectForKey("consumption_sound_effect");
        if (effectAttributes != null)
        {
            consumptionSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary(effectAttributes);
        }
        
        //Specialize these generic pickups.
        switch (type_)
        {
            //Static pickups (or dynamic ones with no particular constraints).
            // Gold, Gem, Coin, Nectar.
            case (int)BLPickupType.BL_PICKUP_TYPE_GENERIC:
            case (int)BLPickupType.BL_PICKUP_TYPE_GENERIC_LIFE:
            case (int)BLPickupType.BL_PICKUP_TYPE_GENERIC_NECTAR:
            case (int)BLPickupType.BL_PICKUP_TYPE_GENERIC_HONEY:
            case (int)BLPickupType.BL_PICKUP_TYPE_GENERIC_TIME:
            case (int)BLPickupType.BL_PICKUP_TYPE_GENERIC_BUDDY:
                createGenericBonus();
                break;

            //Destroyable pickups.
            case (int)BLPickupType.BL_PICKUP_TYPE_DESTROYABLE_NECTAR:
            case (int)BLPickupType.BL_PICKUP_TYPE_DESTROYABLE_HONEY:
            case (int)BLPickupType.BL_PICKUP_TYPE_DESTROYABLE_GEM_COCOON:
            case (int)BLPickupType.BL_PICKUP_TYPE_DESTROYABLE_STICK:
                createScaleableBonus();
                break;

            // Locked/Unlock pickups.
            case (int)BLPickupType.BL_PICKUP_TYPE_MOVING_PLATFORM_LOCK:
            case (int)BLPickupType.BL_PICKUP_TYPE_MOVING_PLATFORM_UNLOCK:
                createScaleableBonus();
                break;
            
            //Dynamic pickup.
            // Exploding Seed Box, Discovery Tome.
            case (int)BLPickupType.BL_PICKUP_TYPE_DYNAMIC_EXPLODING_SEED_BOX:
            case (int)BLPickupType.BL_PICKUP_TYPE_DYNAMIC_DISCOVERY_TOME:
                createGenericBonus();
                break;

            default:
                ccMacros.CCLOGWARN(string.Format("Pickup type {0} not supported!", type_));
                break;
        }
    }

    /// <summary>
    /// Chooses the picture in this order: the image_names frame for full health, then the first
    /// frame of the animation, then "&lt;imageName_&gt;.png". It then builds a dynamic body at the
    /// pixel-to-physics converted position.
    /// </summary>
    public void createGenericBonus()
    {
        if (spriteFrameNames_ != null)
        {
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName((string)spriteFrameNames_.objectAtIndex((int)spriteNameDamageIndexEnd_));
        }
        else if (animation_ != null)
        {
            CCAnimationFrame firstFrame = (CCAnimationFrame)(animation_.frames.objectAtIndex(0));
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrame(firstFrame.spriteFrame);

            playSimpleAnimationWithSprite(physicsSprite_);
        }
        else
        {
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        }
        physicsSprite_.scaleX = initBasic.scaleX;
        physicsSprite_.scaleY = initBasic.scaleY;

        //body
        b2BodyDef bodyDef = b2BodyDef.Allocate();
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping   = initPhysics.linearDamping;
        bodyDef.angularDamping  = initPhysics.angularDamping;
        bodyDef.gravityScale    = initPhysics.gravityScale;
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x),
                             PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        
        b2Body body             = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        physicsSprite_.body     = body;
        physicsSprite_.physicsSystemBinding.type            = 7u;
        physicsSprite_.physicsSystemBinding.gameObject      = this;
        
        //fixtures
        NSArray fixturesList = (NSArray)gameObjectData.objectForKey("fixtures");
        
        PhysicsUtils.parseFixturesForBody(body, fixturesList, null, initBasic.scaleX, initBasic.scaleY,
                                          initPhysics.density, initPhysics.friction, initPhysics.restitution,
                                          5, 512, 30483);
        
        //Check gravity data.
        usesGravity_ = false;
        for (b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext())
        {
            if (!fixture.IsSensor())
            {
                usesGravity_ = true;
                break;
            }
        }

        if (usesGravity_)
        {
            BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);
            BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
        }
        else
        {
            body.SetType(b2BodyType.b2_staticBody);
        }

        // This runs after the body type is final, so the sprite takes its pose from the body
        // before it is added to batch layer 3.
        physicsSprite_.synchronise();

        CCSpriteBatchNode spriteBatch = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        spriteBatch.addChild(physicsSprite_);

    }

    /// <summary>
    /// Builds the sprite and body the same way as createGenericBonus. Keep both methods in step
    /// when changing either one.
    /// </summary>
    public void createScaleableBonus()
    {
        if (spriteFrameNames_ != null)
        {
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName((string)spriteFrameNames_.objectAtIndex((int)spriteNameDamageIndexEnd_));
        }
        else if (animation_ != null)
        {
            CCAnimationFrame firstFrame = (CCAnimationFrame)animation_.frames.objectAtIndex(0);
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrame(firstFrame.spriteFrame);

            playSimpleAnimationWithSprite(physicsSprite_);
        }
        else
        {
            physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        }
        physicsSprite_.scaleX = initBasic.scaleX;
        physicsSprite_.scaleY = initBasic.scaleY;

        //body
        b2BodyDef bodyDef = b2BodyDef.Allocate();
        bodyDef.type            = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping   = initPhysics.linearDamping;
        bodyDef.angularDamping  = initPhysics.angularDamping;
        bodyDef.gravityScale    = initPhysics.gravityScale;
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x),
                             PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        
        b2Body body             = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        physicsSprite_.body     = body;
        physicsSprite_.physicsSystemBinding.type            = 7u;
        physicsSprite_.physicsSystemBinding.gameObject      = this;
        
        //fixtures
        NSArray fixturesList = (NSArray)gameObjectData.objectForKey("fixtures");
        
        PhysicsUtils.parseFixturesForBody(body, fixturesList, null, initBasic.scaleX, initBasic.scaleY,
                                          initPhysics.density, initPhysics.friction, initPhysics.restitution,
                                          5, 512, 30483);
        
        //Check gravity data.
        usesGravity_ = false;
        for (b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext())
        {
            if (!fixture.IsSensor())
            {
                usesGravity_ = true;
                break;
            }
        }

        if (usesGravity_)
        {
            BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);
            BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
        }
        else
        {
            body.SetType(b2BodyType.b2_staticBody);
        }
        
        physicsSprite_.synchronise();

        CCSpriteBatchNode spriteBatch = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        spriteBatch.addChild(physicsSprite_);
    }

    /** Deactivates this pickup.
      * @see BLPickupProtocol::onDayIsOver for more details.
      */
    public override void onDayIsOver() {
        active_ = false;
    }

    /** @see BLDestroyableProtocol::applyDamage for more details. */
    public void applyDamage() {
        
        //Check if pickup is not destroyed yet.
        if (accumulatedImpulse_ >= minImpulseToDamage_)
        {
            // Damage equals the whole accumulated impulse, clamped so hit points never go below
            // zero. Example: 10 hit points hit by an impulse of 4 leaves 6, and hitPointsPerc_
            // becomes 0.6.
            hitPoints_ = Mathf.Max(0.0f, hitPoints_-accumulatedImpulse_);
            hitPointsPerc_ = hitPoints_/maxHitPoints_;

            //Switch to available image and play destruction sound.
            if (hitPointsPerc_ <= 1e-05f)
            {
                // Once broken the pickup stops being damageable (CanBeDamaged turns false) and
                // becomes consumable (canBeConsumed turns true).
                availableInstantly_ = true;
                //Ensure to eliminate rounded 0s.
                hitPoints_ = 0.0f;
                hitPointsPerc_ = 0.0f;

                CCSpriteFrame spriteFrame =
                  CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName((string)spriteFrameNames_.objectAtIndex((int)spriteNameAvailableIndex_));

                physicsSprite_.setDisplayFrame(spriteFrame);

                if (destructionSoundEffect_ != null) destructionSoundEffect_.play();
            }
            //Switch to damage image based on hitPointsPercentage of gameObject and play damage sound.
            else
            {
                // Maps remaining health onto the damage frames, so fuller health picks a later
                // frame. Example: start 1, end 4 (range 3), hitPointsPerc_ 0.5 gives 1 +
                // RoundToInt(1.5) = 1 + 2 = 3. At full health the index is the last name in
                // spriteFrameNames_, the frame the sprite is created with.
                uint damagedImageIndex = spriteNameDamageIndexStart_ +
                    (uint)(Mathf.RoundToInt(hitPointsPerc_ * spriteNameDamageIndexRange_));

                CCSpriteFrame spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName((string)spriteFrameNames_.objectAtIndex((int)(damagedImageIndex)));

                physicsSprite_.setDisplayFrame(spriteFrame);

                if (damageSoundEffect_ != null) damageSoundEffect_.play();
            }
        }

        // The impulse is cleared on every call, including calls below the threshold, so weak hits
        // never add up across calls into damage.
        accumulatedImpulse_ = 0.0f;
    }

    /** @see BLDestroyableProtocol::destroy for more details. */
    public void destroy()
    {
        // Forces removal, so a destroyed pickup always leaves the game even if the data asked to
        // keep it.
        removeAfterConsumption_ = true;
        consume();
    }

    /** @see BLPickupProtocol::consume for more details.*/
    public void consume() {

        // Turning the pickup off first makes canBeConsumed and CanBeDamaged false for any later
        // check.
        active_ = false;

        //Damagable pickup can change to a "consumed" state graphic.
        if (damageable_)
        {
            // Only damageable pickups loaded image_names, so only they can switch to the consumed
            // frame.
            CCSpriteFrame spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName((string)spriteFrameNames_.objectAtIndex((int)spriteNameConsumedIndex_));

            physicsSprite_.setDisplayFrame(spriteFrame);
        }

        //Reset damaging data.
        hitPoints_                      = 0.0f;
        hitPointsPerc_                  = 0.0f;
        accumulatedImpulse_             = 0.0f;

        //Reset qualities.
        nectarDroplets_                 = 0;
        honeyDroplets_                  = 0;
        timeDifference_                 = 0;
        buddies_                        = 0;

        //Play consumption sound in any case.
        if (consumptionSoundEffect_ != null) consumptionSoundEffect_.play();

        //Check if pickup should be removed from game.
        if (removeAfterConsumption_)
        {
            //Hide the pickup by removing it from scene and rendering.
            if (consumptionEffect_ != null)
            {
                consumptionEffect_.showAtRotation(physicsSprite_.position, physicsSprite_.rotation);
            }

            // A pickup owned by a parent is detached from that parent; otherwise the level itself
            // removes it.
            if (this.parent_)
            {
                this.parent_.removeChild(this);
            }
            else
            {
                Level.currentLevel().removePickup(this);
            }

            gameObject.SetActive(false);
            physicsSprite_.gameObject.SetActive(false);


            // The body is destroyed last, after its position and rotation have been read for the
            // effect. physicsSprite_.body must not be used after this.
            physicsSprite_.body.GetWorld().DestroyBody(physicsSprite_.body);
        }
    }

    /** @see BLGameObject::getPrimaryBody for more details about this methods. */
    public override b2Body getPrimaryBody()
    {
        return physicsSprite_.body;
    }
}
