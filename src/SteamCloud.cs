/*
 * Runs a timed, drifting hazard that changes scale over its life and costs the player nectar on
 * sensor contact. Creation reads optional settings from gameObjectData, each given as a single
 * value or as a min/max pair drawn at random, then builds a kinematic Box2D body and adds the
 * sprite to a batch node. Each update ages the cloud, interpolates its scale, moves and turns the
 * sprite and copies that transform to the body. When age reaches lifetime, destroy shows an
 * effect, may fire projectiles, detaches the cloud and deallocates it. The static initBasic and
 * initPhysics are filled by createSteamCloud and read by createSteamCloudGeneric, so those two
 * steps must stay in that order.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

using Foundation;
using Cocos2D;
using System;

using ApplicationServices;

using Box2D.Common;
using Box2D.Collision;
using Box2D.Dynamics;

public class SteamCloud : BLGameObject, GameObjectProtocol, EnemyProtocol
{
    /// <summary>
    /// Added to the scaled contact radius in sensorContactPlayer, so the distance test passes this
    /// many points beyond the cloud's own radius.
    /// </summary>
    private const float BEELEADER_HEAD_RADIUS_POINTS = 19.0F;

    /// <summary>
    /// Cleared by onDayIsOver and destroy; while false, sensorContactPlayer returns 0 and destroy
    /// fires no projectiles.
    /// </summary>
    protected bool active_;
    protected uint nectarDropletsPenalty_;

    /// <summary>
    /// Counts down in update; a sensor contact registers only once it is at or below zero, and
    /// resetContactDelay then draws a new value.
    /// </summary>
    protected float contactDelay_;
    protected float contactDelayMin_;
    protected float contactDelayMax_;
    protected float contactDelayRange_;

    protected SimpleEffect contactEffect_;
    protected SimpleEffect destructionEffect_;

    protected SimpleEffector contactEffector_;
    protected SimpleSoundEffect contactSoundEffect_;

    /// <summary>
    /// age_ runs from 0 toward lifetime_, and scale_ is startScale_ plus age_/lifetime_ times
    /// scaleRange_ (endScale_ minus startScale_).
    /// </summary>
    protected float age_;
    protected float lifetime_;
    protected float contactRadius_;
    protected float scale_;
    protected float startScale_;
    protected float endScale_;
    protected float scaleRange_;

    /// <summary>
    /// Applied per second: update adds velocity_ * dt to the sprite position and angularVelocity_ *
    /// dt, converted to node rotation, to its rotation.
    /// </summary>
    protected Vector2 velocity_;
    protected float angularVelocity_;

    /// <summary>
    /// Null unless the data has a projectile entry; destroy checks it before firing.
    /// </summary>
    protected ProjectileData projectile_;
    protected PhysicsSprite physicsSprite_;

    public bool Active {
        get {
            return active_;
        }
        set {
            this.active_ = value;
        }
    }

    public uint NectarDropletsPenalty {
        get {
            return nectarDropletsPenalty_;
        }
        set {
            nectarDropletsPenalty_ = value;
        }
    }

    public PhysicsSprite PhysicsSprite {
        get {
            return physicsSprite_;
        }
    }

    override protected void initWithGameData(NSDictionary steamCloudGameData)
    {
        base.initWithGameData(steamCloudGameData);

        this.createSteamCloudWithGameData(steamCloudGameData);
    }

    override protected void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
    {
        base.initWithType(type, position, rotation, scaleX, scaleY, pathData);

        this.createSteamCloud(position, rotation, scaleX, scaleY, pathData);
    }

    /// <summary>
    /// Takes the cloud off the game layer's enemy sensor contact list when autoDestroyAllBodies is
    /// set, then detaches and cleans up the sprite before the base teardown.
    /// </summary>
    public override void dealloc()
    {
        if (PhysicsSprite.autoDestroyAllBodies()) {
            BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemySensorContactList.Remove(this);
        }
        physicsSprite_.removeFromParentAndCleanup(true);

        base.dealloc();
    }

    /// <summary>
    /// Shared by every SteamCloud; each createSteamCloud call overwrites them, so they hold the
    /// current cloud's values only while it is being built.
    /// </summary>
    private static GameObjectBasicData initBasic = new GameObjectBasicData();
    private static GameObjectPhysicsData initPhysics = new GameObjectPhysicsData();
    public void createSteamCloudWithGameData(NSDictionary steamCloudGameData)
    {
        GameObjectBasicData basicData = new GameObjectBasicData();
        this.loadGameObjectSettingsFrom(steamCloudGameData, ref basicData, true);

        NSDictionary pathData = (NSDictionary)steamCloudGameData.objectForKey("linear_path_data");

        this.createSteamCloud(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY, pathData);
    }

    public void createSteamCloud(Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
    {
        priority_ = 2; // enemy

        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;

        // Fills initPhysics with the gravity scale, density, friction and restitution later used
        // for the body and its fixtures.
        this.loadPhysicsSettingsFrom(this.gameObjectData, ref initPhysics, true);

        this.active_ = true;
        this.createSimpleAnimation();

        // contact check timing settings.
        if (gameObjectData.objectForKey("contact_delay") != null)
        {
            // A single contact_delay fixes the delay; otherwise both contact_delay_min and
            // contact_delay_max are needed, and with neither the delay is a fixed 1.0. The same
            // single value, min/max pair, default pattern repeats for the settings below.
            this.contactDelayMin_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay"));
            this.contactDelayMax_ = this.contactDelayMin_;
            this.contactDelayRange_ = 0.0f;
        }
        else if (gameObjectData.objectForKey("contact_delay_min") != null &&
            gameObjectData.objectForKey("contact_delay_max") != null)
        {
            this.contactDelayMin_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay_min"));
            this.contactDelayMax_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay_max"));
            // For example min 0.5 and max 1.5 give a range of 1.0, so each drawn delay lies
            // between 0.5 and 1.5.
            this.contactDelayRange_ = contactDelayMax_ - contactDelayMin_;
        }
        else
        {
            this.contactDelayMin_ = 1.0f;
            this.contactDelayMax_ = 1.0f;
            this.contactDelayRange_ = 0.0f;
        }

        // Draws the first delay now, so no contact can register until it has run down.
        this.resetContactDelay();

        // contact/destruction effects.
        this.contactEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effect"));
        this.destructionEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("destruction_effect"));

        this.contactEffector_ = SimpleEffector.simpleEffectorWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effector"));
        this.contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_sound_effect"));

        // optional projectile data.
        NSDictionary projectileData = (NSDictionary)gameObjectData.objectForKey("projectile");
        if (projectileData != null)
        {
            this.projectile_ = ProjectileData.componentWithDictionary(projectileData);
        }

        // nectar penalty
        this.nectarDropletsPenalty_ = 0;
        if (gameObjectData.objectForKey("nectar_penalty") != null)
        {
            var nectarPenalty = NSValueExtensions.floatValue(gameObjectData.objectForKey("nectar_penalty"));
            // Only a positive penalty is converted to droplets; a missing, zero or negative value
            // leaves the penalty at 0.
            if (nectarPenalty > 0.0f)
            {
                this.nectarDropletsPenalty_ = (uint)BeeLeader.NECTAR_TO_DROPLETS(nectarPenalty);
            }
        }

        // timing and scaling.
        this.age_ = 0.0f;
        if (gameObjectData.objectForKey("lifetime") != null)
        {
            this.lifetime_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("lifetime"));
        }
        else if (gameObjectData.objectForKey("lifetime_min") != null && gameObjectData.objectForKey("lifetime_max") != null)
        {
            var lifetimeMin = NSValueExtensions.floatValue(gameObjectData.objectForKey("lifetime_min"));
            var lifetimeMax = NSValueExtensions.floatValue(gameObjectData.objectForKey("lifetime_max"));
            // For example lifetime_min 2, lifetime_max 4 and a random factor of 0.5 give 2 + 0.5 *
            // 2 = 3.
            this.lifetime_ = lifetimeMin + MathUtils.MBRANDOM_0_1() * (lifetimeMax - lifetimeMin);
        }
        else
        {
            // A lifetime of zero or less makes the first update see age_ >= lifetime_ and destroy
            // the cloud at once.
            this.lifetime_ = 1.0f;
        }

        if (gameObjectData.objectForKey("start_scale") != null)
        {
            this.startScale_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("start_scale"));
        }
        else if (gameObjectData.objectForKey("start_scale_min") != null && gameObjectData.objectForKey("start_scale_max") != null)
        {
            var startScaleMin = NSValueExtensions.floatValue(gameObjectData.objectForKey("start_scale_min"));
            var startScaleMax = NSValueExtensions.floatValue(gameObjectData.objectForKey("start_scale_max"));
            this.startScale_ = startScaleMin + MathUtils.MBRANDOM_0_1() * (startScaleMax - startScaleMin);
        }
        else
        {
            this.startScale_ = 1.0f;
        }

        if (gameObjectData.objectForKey("end_scale") != null)
        {
            this.endScale_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("end_scale"));
        }
        else if (gameObjectData.objectForKey("end_scale_min") != null && gameObjectData.objectForKey("end_scale_max") != null)
        {
            var endScaleMin = NSValueExtensions.floatValue(gameObjectData.objectForKey("end_scale_min"));
            var endScaleMax = NSValueExtensions.floatValue(gameObjectData.objectForKey("end_scale_max"));
            this.endScale_ = endScaleMin + MathUtils.MBRANDOM_0_1() * (endScaleMax - endScaleMin);
        }
        else
        {
            this.endScale_ = 1.0f;
        }

        this.scale_ = this.startScale_;
        // A negative range, when endScale_ is below startScale_, makes the cloud shrink over its
        // life.
        this.scaleRange_ = this.endScale_ - this.startScale_;

        float movementSpeed;
        if (gameObjectData.objectForKey("movement_speed") != null)
        {
            movementSpeed = NSValueExtensions.floatValue(gameObjectData.objectForKey("movement_speed"));
        }
        else if (gameObjectData.objectForKey("movement_speed_min") != null && gameObjectData.objectForKey("movement_speed_max") != null)
        {
            var speedMin = NSValueExtensions.floatValue(gameObjectData.objectForKey("movement_speed_min"));
            var speedMax = NSValueExtensions.floatValue(gameObjectData.objectForKey("movement_speed_max"));
            movementSpeed = speedMin + MathUtils.MBRANDOM_0_1() * (speedMax - speedMin);
        }
        else
        {
            movementSpeed = 100.0f;
        }

        // The direction is the spawn position normalised, so the cloud drifts away from the world
        // origin along the line through its spawn point; position (30, 40) with speed 100 gives
        // velocity (60, 80).
        this.velocity_ = CGPointExtension.ccpMult(CGPointExtension.ccpNormalize(position), movementSpeed);
        if (gameObjectData.objectForKey("start_rotation_offset") != null) {
            // The sign of the offset is ignored and the rotation shifts by offset minus a random
            // share of twice the offset; offset 10 with a random factor of 0.25 gives +5.
            // initBasic.rotation is updated because the body angle is read from it.
            var offset = Mathf.Abs(NSValueExtensions.floatValue(gameObjectData.objectForKey("start_rotation_offset")));
            var doubleOffset = 2.0f * offset;
            rotation += offset - MathUtils.MBRANDOM_0_1() * doubleOffset;
            initBasic.rotation = rotation;
        }

        if (gameObjectData.objectForKey("movement_rotation") != null)
        {
            this.angularVelocity_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("movement_rotation"));
        }
        else if (gameObjectData.objectForKey("movement_rotation_min") != null && gameObjectData.objectForKey("movement_rotation_max") != null)
        {
            var angularMin = NSValueExtensions.floatValue(gameObjectData.objectForKey("movement_rotation_min"));
            var angularMax = NSValueExtensions.floatValue(gameObjectData.objectForKey("movement_rotation_max"));
            this.angularVelocity_ = angularMin + MathUtils.MBRANDOM_0_1() * (angularMax - angularMin);
        }
        else
        {
            this.angularVelocity_ = 0.0f;
        }

        // contact radius.
        this.contactRadius_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_radius"));

        // Types 209 and 216 build the sprite and body; any other type only logs a warning.
        switch (this.type_)
        {
            case 209:
            case 216:
                this.createSteamCloudGeneric();
                break;
            default:
                ccMacros.CCLOGWARN(string.Format("Steam Cloud type {0} not supported!", this.type_));
                break;
        }
    }

    public void createSteamCloudGeneric()
    {
        // Without an animation the sprite comes from the frame named after imageName_; with one,
        // it starts on the animation's first frame and the animation is played on it.
        if (this.animation_ == null) {
            this.physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", this.imageName_));
        }
        else
        {
            this.physicsSprite_ = PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)this.animation_.frames.objectAtIndex(0)).spriteFrame);
            this.playSimpleAnimationWithSprite(this.physicsSprite_);
        }

        this.physicsSprite_.scale = this.startScale_;

        b2BodyDef bodyDef = b2BodyDef.Allocate();
        // A kinematic body follows the transform copied in by synchroniseBody and is not moved by
        // forces.
        bodyDef.type = b2BodyType.b2_kinematicBody;
        bodyDef.gravityScale = initPhysics.gravityScale;
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        this.physicsSprite_.body = body;
        this.physicsSprite_.physicsSystemBinding.type = 8;
        this.physicsSprite_.physicsSystemBinding.gameObject = this;

        NSArray fixturesData = (NSArray)this.gameObjectData.objectForKey("fixtures");

        foreach (NSDictionary fixtureData in fixturesData)
        {
            // Fixtures are built once at the larger of the two scales, so they match the cloud's
            // largest size; start 0.5 and end 2 give fixtures at scale 2.
            var maxScale = Mathf.Max(this.startScale_, this.endScale_);

            // Type 216 passes a different set of filter values to parseFixtureForBody than every
            // other type.
            if (type_ == 216) {
                PhysicsUtils.parseFixtureForBody(body, fixtureData, null, null, maxScale, maxScale, initPhysics.density, initPhysics.friction, initPhysics.restitution, -2, 128, 4098);
            }
            else {
                PhysicsUtils.parseFixtureForBody(body, fixtureData, null, null, maxScale, maxScale, initPhysics.density, initPhysics.friction, initPhysics.restitution, -2, 64, 2);
            }
        }

        // Walks every fixture on the body and gives only the sensors the sprite's physics binding,
        // whose gameObject is this cloud, as user data.
        for (var fixtureNode = body.GetFixtureList(); fixtureNode != null; fixtureNode = fixtureNode.GetNext()) {
            if (fixtureNode.IsSensor()) {
                fixtureNode.SetUserData(this.physicsSprite_.physicsSystemBinding);
            }
        }

        // Aligns sprite and body before the sprite is added to the scene.
        this.physicsSprite_.synchronise();

        // Prefers the batch node for this texture on sprite layer 2 and falls back to the
        // GameWorld_Foreground layer.
        CCSpriteBatchNode batchParent = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(this.physicsSprite_.texture, 2);
        if (batchParent == null)
        {
            batchParent = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(this.physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        }
        batchParent.addChild(this.physicsSprite_);
    }

    public void resetContactDelay()
    {
        // With a fixed delay the range is 0 and the result is always the minimum.
        this.contactDelay_ = this.contactDelayMin_ + MathUtils.MBRANDOM_0_1() * this.contactDelayRange_;
    }

    public void fireProjectiles() {
        // Each projectile picks its own origin offset, direction, speed and spin in
        // fireProjectile.
        var count = this.projectile_.randomCount();
        for (var i = 0; i < count; ++i) {
            this.fireProjectile();
        }
    }

    public void fireProjectile()
    {
        // offset position.
        Vector2 projectileOrigin = this.physicsSprite_.position;
        // Without an offset the projectile starts at the cloud's position.
        if (this.projectile_.HasOffset)
        {
            Vector2 offset;
            if (this.projectile_.UseOffsetAsRange) {
                // Picks a random length up to the offset's length and a random full-turn angle,
                // giving a point inside a disc of that radius; an offset of (0, 20) gives a point
                // within 20 of the cloud.
                float magnitude = MathUtils.MBRANDOM_0_1() * CGPointExtension.ccpLength(this.projectile_.Offset);
                offset = CGPointExtension.ccpMult(CGPointExtension.ccpNormalize(this.projectile_.Offset), magnitude);
                offset = CGPointExtension.ccpRotateByAngle(offset, CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * 2.0F * Mathf.PI);
            }
            else {
                // A fixed offset is rotated with the cloud's facing, so it keeps the same place
                // relative to the turning sprite.
                offset = CGPointExtension.ccpRotateByAngle(this.projectile_.Offset, CGGeometry.CGPointZero, ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(this.physicsSprite_.rotation + 90.0f)));
            }
            projectileOrigin = CGPointExtension.ccpAdd(projectileOrigin, offset);
        }

        // Spawned at unit scale with the cloud's world rotation, and added to the level before its
        // body gets a velocity.
        var projectile = InstantiateWithType<Projectile>(this.projectile_.Type, projectileOrigin, BeeLeader.NODE_TO_WORLD_ROTATION(this.physicsSprite_.rotation), 1.0f, 1.0f);

        Level.currentLevel().addProjectile(projectile);

        Vector2 direction;
        if (this.projectile_.DirectionGravityRelative)
        {
            // Starts from the direction given by rightAtPoint at the origin and turns it by
            // DirectionGravityMin plus a random share of DirectionOffsetRange degrees; min -10 and
            // range 20 give a turn between -10 and +10.
            direction = MathUtils.rightAtPoint(projectileOrigin);
            float rot = projectile_.DirectionGravityMin + MathUtils.MBRANDOM_0_1() * projectile_.DirectionOffsetRange;
            direction = CGPointExtension.ccpRotateByAngle(direction, CGGeometry.CGPointZero, ccMacros.CC_DEGREES_TO_RADIANS(rot));
        }
        else
        {
            // Centres the spread on the cloud's facing; a range of 30 gives angles from 15 below
            // to 15 above it.
            float angle = BeeLeader.NODE_TO_WORLD_ROTATION(this.physicsSprite_.rotation + 90.0f) - (0.5f * this.projectile_.DirectionOffsetRange) + MathUtils.MBRANDOM_0_1() * this.projectile_.DirectionOffsetRange;
            direction = MathUtils.upAtAngleDegs(angle);
        }

        Vector2 velocity = new Vector2(direction.x, direction.y);
        // The unit direction is scaled by a speed drawn from the projectile data, and the spin is
        // drawn separately.
        velocity *= this.projectile_.randomVelocity();
        projectile.PhysicsSprite.body.SetLinearVelocity(velocity);
        projectile.PhysicsSprite.body.SetAngularVelocity(this.projectile_.randomAngularVelocity());
    }

    override public void update(float dt)
    {
        base.update(dt);

        this.age_ += dt;
        // destroy deallocates the cloud, so nothing else in this frame touches the sprite after
        // it.
        if (this.age_ >= this.lifetime_)
        {
            this.destroy();
        }
        else
        {
            this.contactDelay_ -= dt;
            // For example start 1, end 3, lifetime 2 and age 0.5 give 1 + 0.25 * 2 = 1.5.
            this.scale_ = this.startScale_ + (this.age_ / this.lifetime_) * this.scaleRange_;

            this.physicsSprite_.scale = this.scale_;
            this.physicsSprite_.position = CGPointExtension.ccpAdd(this.physicsSprite_.position, CGPointExtension.ccpMult(this.velocity_, dt));
            this.physicsSprite_.rotation += BeeLeader.WORLD_TO_NODE_ROTATION(this.angularVelocity_ * dt);

            // The sprite holds the moved transform and synchroniseBody copies it to the kinematic
            // body.
            this.physicsSprite_.synchroniseBody();
        }
    }

    override public void onDayIsOver()
    {
        // The cloud keeps moving and ageing, but stops costing nectar and will not fire
        // projectiles when destroyed.
        this.active_ = false;
    }

    public void destroy()
    {
        // Shown first, while the sprite's position and rotation are still available before
        // dealloc.
        this.destructionEffect_.showAtRotation(this.physicsSprite_.position, this.physicsSprite_.rotation);

        // Only a cloud still active when its lifetime ends fires projectiles.
        if (this.projectile_ != null && this.active_)
        {
            this.fireProjectiles();
        }

        this.active_ = false;
        // Removes the cloud through its parent if it has one, otherwise from the level's enemies;
        // dealloc runs last.
        if (this.parent_)
        {
            this.parent_.removeChild(this);
        }
        else
        {
            Level.currentLevel().removeEnemy(this);
        }
        this.dealloc();
    }

    public uint contactPlayer()
    {
        // Solid contact carries no penalty; effects and penalties come only from
        // sensorContactPlayer.
        return 0;
    }

    public uint sensorContactPlayer()
    {
        // Inactive clouds and clouds still inside their delay report no contact.
        if (this.active_ == false)
            return 0;

        if (this.contactDelay_ > 0.0f)
            return 0;

        if (this.contactRadius_ > 0.0f)
        {
            float distSq = CGPointExtension.ccpLengthSQ(CGPointExtension.ccpSub(this.physicsSprite_.position, Player.currentPlayer().BeeLeaderSprite.position));

            // For example scale 1.5 and contact radius 40 give 1.5 * 40 + 19 = 79, so contact
            // needs a squared distance of at most 6241.
            var effectiveContactRadius = this.scale_ * this.contactRadius_ + BEELEADER_HEAD_RADIUS_POINTS;
            if (distSq > effectiveContactRadius * effectiveContactRadius) {
                return 0;
            }
        }

        // A new delay is drawn before the effects, so further sensor calls return 0 until it runs
        // down again.
        this.resetContactDelay();

        Player player = Player.currentPlayer();
        this.contactEffect_.showAtRotation(player.BeeLeaderSprite.position, this.physicsSprite_.rotation);
        this.contactEffector_.applyFromBodyToBody(this.physicsSprite_.body, player.BeeLeaderBody);
        this.contactSoundEffect_.play();

        // Returns the droplet penalty, which is 0 unless nectar_penalty was positive.
        player.StatCloudHits++;

        return this.nectarDropletsPenalty_;
    }

    public void visionContactPlayer()
    {
        // Vision contact has no effect on a steam cloud.
        return;
    }
}
