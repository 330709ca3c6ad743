/*
 * Spawns a physics-driven enemy projectile from level data and handles its removal. Setup runs
 * from initWithGameData or initWithType into createProjectile. createProjectile stores position
 * and physics settings in static fields and reads the nectar penalty and effects. For the listed
 * types it then calls createProjectileGeneric, which builds the sprite, Box2D body and fixtures
 * and registers them with gravity, physics sync and a foreground batch node. Contact with the
 * player, contact with another object, or the end of the day leads to destroy, which deactivates
 * the projectile, shows its destruction effect, detaches it and releases its body and sprite
 * through dealloc.
 */
using UnityEngine;
using ApplicationServices;
using Foundation;
using Cocos2D;
using Box2D;
using Box2D.Dynamics;

public class Projectile : BLGameObject, GameObjectProtocol, EnemyProtocol, ProjectileProtocol
{
    protected bool active_;
    protected uint nectarDropletsPenalty_;
    protected SimpleEffect contactEffect_;
    protected SimpleEffect destructionEffect_;
    protected SimpleEffector contactEffector_;
    protected SimpleSoundEffect contactSoundEffect_;
    protected PhysicsSprite physicsSprite_;
    /// <summary>
    /// initBasic and initPhysics are static, so every Projectile shares them. createProjectile
    /// writes them and createProjectileGeneric reads them straight after, so the two must run in
    /// that order.
    /// </summary>
    private static GameObjectBasicData initBasic;
    private static GameObjectPhysicsData initPhysics;
    public Projectile()
    {
    }

    public bool Active
    {
        get { return active_; }	
        set { active_ = value; }	
    }

    /// <summary>
    /// Hits count only while the projectile is active. destroy and onDayIsOver clear the flag
    /// before anything else, so a projectile being torn down reports false.
    /// </summary>
    public bool canHit
    {
        get { return active_; }	
    }

	public PhysicsSprite PhysicsSprite
    {
        get { return physicsSprite_; }	
    }

    protected override void initWithGameData(NSDictionary projectileGameData)
	{
		base.initWithGameData(projectileGameData);
		
		createProjectileWithGameData(projectileGameData);
	}
	
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY);

        createProjectile(position, rotation, scaleX, scaleY);
	}
	
	/// <summary>
	/// The body is removed from the gravity controller and from physics sync only when
	/// autoDestroyAllBodies returns true. The sprite is removed from its parent with cleanup in
	/// every case. destroy calls this after the destruction effect has been shown.
	/// </summary>
	public override void dealloc()
	{
        if (global::PhysicsSprite.autoDestroyAllBodies())
        {
            BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSprite_.body);
            BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
        }

        physicsSprite_.removeFromParentAndCleanup(true);

        base.dealloc();
	}
	
	/// <summary>
	/// Reads position, rotation and scale from the dictionary into a fresh struct, then takes the
	/// same path as initWithType.
	/// </summary>
	public void createProjectileWithGameData(NSDictionary projectileGameData)
    {
        GameObjectBasicData gameObjectBasicData = new GameObjectBasicData();

        loadGameObjectSettingsFrom(projectileGameData, ref gameObjectBasicData, true);

        createProjectile(gameObjectBasicData.position, gameObjectBasicData.rotation, gameObjectBasicData.scaleX, gameObjectBasicData.scaleY);
	}
	
	public void createProjectile(Vector2 position, float rotation, float scaleX, float scaleY)
    {
		priority_ = 1;
		
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;

        // The physics values go into the static initPhysics for createProjectileGeneric to use
        // below.
        loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);

		active_ = true;
		
		// Nectar penalty
		nectarDropletsPenalty_ = 0;
		if (gameObjectData.objectForKey("nectar_penalty") != null)
        {
		    float nectarPenalty = gameObjectData.objectForKey("nectar_penalty").floatValue();
		    if (nectarPenalty > 0)
            {
                nectarDropletsPenalty_ = (uint)BeeLeader.NECTAR_TO_DROPLETS(nectarPenalty);
            }
		}

        // Effects
        contactEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effect"));
        destructionEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("destruction_effect"));
        contactEffector_ = SimpleEffector.simpleEffectorWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effector"));
        contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_sound_effect"));

        // Every listed type gets the same generic body. Any other type only logs a warning and
        // builds no sprite or body.
        switch (type_)
        {
            case BLGameObjectTypes.BLProjectileTypeRadynic:
            case BLGameObjectTypes.BLProjectileTypeLighting:
            case BLGameObjectTypes.BLProjectileTypeSnail:
            case BLGameObjectTypes.BLProjectileTypeStone:
            case BLGameObjectTypes.BLProjectileTypeAsteroid:
                createProjectileGeneric();
                break;
            case BLGameObjectTypes.BLProjectileTypeBossDotsPre:
                createProjectileGeneric();
                break;
            default:
                ccMacros.CCLOGWARN(string.Format("Projectile type {0} not supported!", type_));
                break;
		}
	}
	
	public void createProjectileGeneric()
    {
		// The sprite frame name is imageName_ with .png appended, for example an image name rock
		// becomes rock.png.
		physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
		
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
		bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
		// Positions are stored in pixels and converted to physics units. Rotation is stored in
		// degrees and converted to radians, for example 90 becomes about 1.571.
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        
        b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = body;
        physicsSprite_.physicsSystemBinding.type = (uint)GameEntityType.GET_PROJECTILE_BASE;
        // The binding tags the body as a projectile and points back to this object, so contact
        // handling can reach it.
        physicsSprite_.physicsSystemBinding.gameObject = this;

		NSArray fixturesData = (NSArray)gameObjectData.objectForKey("fixtures");
        // Fixtures are built from the fixtures array with the loaded density, friction and
        // restitution. They are tagged with the projectile category and a mask of shield, bee
        // leader and water.
        PhysicsUtils.parseFixturesForBody(body, fixturesData, null, initPhysics.density, initPhysics.friction, initPhysics.restitution,
            (short)~ContactFilterBits.CFB_PROJECTILE, (ushort)ContactCategoryBits.CCB_PROJECTILE, (ushort)(ContactMaskBits.CMB_SHIELD | ContactMaskBits.CMB_BEE_LEADER | ContactMaskBits.CMB_WATER));
		
        // Apply gravity
        BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);

		// Registered for sync so the sprite follows the body. dealloc undoes this and the gravity
		// registration when autoDestroyAllBodies returns true.
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		
		physicsSprite_.synchronise();
		
		// The batch node is looked up by the sprite's texture on the third foreground layer.
		CCSpriteBatchNode batchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, BLGameObjectLayer.BLGameObjectLayerForeground3);
		batchNode.addChild(physicsSprite_);
		
		ccMacros.CCLOG(string.Format("Projectile type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
	}

    public override void onDayIsOver()
    {
        active_ = false;

        destroy();
    }

    /// <summary>
    /// The penalty is read first and returned after destroy has torn the projectile down. The
    /// effect is shown at the player, and the effector is applied unless the body is null. The
    /// sound plays and the player's hit count rises by one before destruction.
    /// </summary>
    public uint contactPlayer()
    {
        uint tmpDropletsPenalty = nectarDropletsPenalty_;

        Player player = Player.currentPlayer();

        // Show effect
        contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);

        // Apply effector
        if (physicsSprite_.body != null)
        {
            contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
        }

        // Play sound
        contactSoundEffect_.play();

        player.StatProjectileHits++;

        destroy();

        return tmpDropletsPenalty;
    }

    /// <summary>
    /// Runs the same sequence as contactPlayer, but applies the effector without the null body
    /// check.
    /// </summary>
    public uint sensorContactPlayer()
    {
        uint tmpDropletsPenalty = nectarDropletsPenalty_;

        Player player = Player.currentPlayer();

        // Show effect
        contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);

        // Apply effector
        contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);

        // Play sound
        contactSoundEffect_.play();

        player.StatProjectileHits++;

        destroy();

        return tmpDropletsPenalty;
    }
	
	/// <summary>
	/// Contact with any game object destroys the projectile; the target is not used.
	/// </summary>
	public void contactGameObject(BLGameObject target)
    {
        destroy();
    }

    /// <summary>
    /// The destruction effect is shown at the sprite's position before dealloc removes the sprite.
    /// A projectile with a parent is removed from that parent; otherwise it is removed from the
    /// level's projectile list.
    /// </summary>
    public void destroy()
    {
        // Set inactive
        active_ = false;

        // Show effect
        destructionEffect_.showAtRotation(physicsSprite_.position, physicsSprite_.rotation);

        // Remove from children
        if (parent_)
        {
            parent_.removeChild(this);
        }
        else
        {
            Level.currentLevel().removeProjectile(this);
        }

        // Dealloc resources
        dealloc();
    }

    /// <summary>
    /// Vision contact has no effect on a projectile.
    /// </summary>
    public void visionContactPlayer()
    {
    }
}
