/*
 * Builds and runs a stationary or path-following enemy with a Box2D body that hits and strikes at
 * the player. Setup goes from initWithGameData or initWithType into
 * createRoosterRotationScaleXScaleYPathData, which reads delays, effects and penalty from
 * gameObjectData. For type 1006 it then calls createRoosterGeneric, which builds the sprite,
 * optional turret, body, contact, vision and strike fixtures, and the movement. The static
 * initBasic, initPhysics and initPathData are shared by every instance and carry values from the
 * first step into createRoosterGeneric, so the two must run back to back. At run time update
 * counts down timers and drives the strike, while the contact methods gate on those timers.
 */
using UnityEngine;

using ApplicationServices;
using Foundation;

using Box2D.Collision;
using Box2D.Common;
using Box2D.Dynamics;

using Cocos2D;

public class Rooster : BLGameObject, GameObjectProtocol, EnemyProtocol
{
	/// <summary>
	/// Cleared by onDayIsOver; while false, both contact methods return 0 and visionContactPlayer
	/// does nothing.
	/// </summary>
	protected bool active_;
	protected uint nectarDropletsPenalty_;
	
	protected bool hasContactSensor_;
	/// <summary>
	/// Counts down by dt in update; contacts only take effect once it reaches 0 or below. It is
	/// refilled as contactDelayMin_ plus contactDelayRange_ times a random factor.
	/// </summary>
	protected float contactDelay_;
	protected float contactDelayMin_;
	protected float contactDelayMax_;
	protected float contactDelayRange_;
	protected SimpleEffect contactEffect_;
	protected SimpleEffector contactEffector_;
	/// <summary>
	/// Used instead of contactEffector_ when the hit comes through sensorContactPlayer.
	/// </summary>
	protected SimpleEffector sensorContactEffector_;
	protected SimpleSoundEffect contactSoundEffect_;
	
	protected MovementProtocol movement_;
	/// <summary>
	/// Receives the pose from the movement; set back to null when no movement is created.
	/// </summary>
	protected CCNode movementNode_;
	
	protected PhysicsSprite physicsSprite_;
	
	protected bool hasVisionSensor_;
	/// <summary>
	/// Separate binding (type 9) from the sprite's own binding (type 8). It is put as user data on
	/// vision sensor fixtures.
	/// </summary>
	protected PhysicsSystemBinding physicsVisionBinding_ = new PhysicsSystemBinding();

	protected CCSprite turretSprite_;
	
	/// <summary>
	/// True from strike() until update sees the strike animation has ended.
	/// </summary>
	protected bool isStriking_;
	protected bool isStrikeSensorEnabled_;
	/// <summary>
	/// Time left after strike() before a strike fixture is switched on.
	/// </summary>
	protected float strikeSensorEnabledDelay_;
	/// <summary>
	/// Both filters share group and category. The disabled one has maskBits 0, so a strike fixture
	/// with it collides with nothing.
	/// </summary>
	protected b2Filter strikeFixtureEnabledFilter;
	protected b2Filter strikeFixtureDisabledFilter;
	protected b2Fixture strikeFixtureLeft;
	protected b2Fixture strikeFixtureRight;
	protected float strikeDelay_;
	protected float strikeDelayMin_;
	protected float strikeDelayMax_;
	protected float strikeDelayRange_;
	
	/// <summary>
	/// Static scratch data shared by all roosters, filled just before createRoosterGeneric reads
	/// it.
	/// </summary>
	private static GameObjectBasicData initBasic;
	private static GameObjectPhysicsData initPhysics;
	
	public Rooster()
	{
	}
	
	private static NSDictionary initPathData = null;
	
	public bool Active {set{active_ = value;} get{return active_;}}
	public uint NectarDropletsPenalty {set{nectarDropletsPenalty_ = value;} get{return nectarDropletsPenalty_;}}
	
	public MovementProtocol Movement {get{return movement_;} set{movement_ = value;}}
	public PhysicsSprite PhysicsSprite {get{return physicsSprite_;}}
	
	protected override void initWithGameData(NSDictionary roosterGameData)
	{
		base.initWithGameData(roosterGameData);
		createRoosterWithGameData(roosterGameData);
	}
	
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY, pathData);
		createRoosterRotationScaleXScaleYPathData(position, rotation, scaleX, scaleY, pathData);
	}
	
	/// <summary>
	/// Unregistering from the physics system, the auto stop controller and the listener lists
	/// happens only when autoDestroyAllBodies() is true. The sprite is removed either way.
	/// </summary>
	public override void dealloc()
	{
		if (global::PhysicsSprite.autoDestroyAllBodies())
		{
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
			if (movement_ != null)
				BeeLeaderGameLayer.currentGameLayer().autoStopController.removeBody(physicsSprite_.body);
			if (hasContactSensor_)
				BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemySensorContactList.Remove(this);
			if (hasVisionSensor_)
				BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemyVisionContactList.Remove(this);
		}
		physicsSprite_.removeFromParentAndCleanup(true);
		base.dealloc();
	}
	
	public void createRoosterWithGameData(NSDictionary roosterGameData)
	{
		GameObjectBasicData basicData = new GameObjectBasicData();
		// Fills position, rotation and scale from the dictionary; the path comes from
		// "linear_path_data".
		loadGameObjectSettingsFrom(roosterGameData, ref basicData, true);
		NSDictionary pathData = (NSDictionary)roosterGameData.objectForKey("linear_path_data");
		this.createRoosterRotationScaleXScaleYPathData(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY, pathData);
	}
	
	public void createRoosterRotationScaleXScaleYPathData(Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData)
	{
		priority_ = 2;
		
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		initPathData = pathData;
		// Physics values come from gameObjectData, not from the arguments.
		loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);
		
		active_ = true;
		// animation_ is checked later in createRoosterGeneric to choose the sprite's first frame.
		createSimpleAnimation();
		
		// Contact delay
		if (gameObjectData.objectForKey("contact_delay") != null)
		{
			// A single "contact_delay" gives a fixed delay, and a min/max pair gives a random one.
			// Otherwise the delay is 1. For example, min 0.5 and max 2 give a range of 1.5.
			contactDelayMin_ = gameObjectData.objectForKey("contact_delay").floatValue();
			contactDelayMax_ = contactDelayMin_;
			contactDelayRange_ = 0.0f;
		}
		else if (gameObjectData.objectForKey("contact_delay_min") != null && gameObjectData.objectForKey("contact_delay_max") != null)
		{
			contactDelayMin_ = gameObjectData.objectForKey("contact_delay_min").floatValue();
			contactDelayMax_ = gameObjectData.objectForKey("contact_delay_max").floatValue();
			contactDelayRange_ = contactDelayMax_ - contactDelayMin_;			
		}
		else
		{
			contactDelayMin_ = 1.0f;
			contactDelayMax_ = 1.0f;
			contactDelayRange_ = 0.0f;			
		}
		// Fills the first countdown, so contact is ignored until it runs out.
		resetContactDelay();
		
		contactEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effect"));
		contactEffector_ = SimpleEffector.simpleEffectorWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_effector"));
		sensorContactEffector_ = SimpleEffector.simpleEffectorWithDictionary((NSDictionary)gameObjectData.objectForKey("sensor_contact_effector"));
		contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("contact_sound_effect"));

		// Strike delay
		if (gameObjectData.objectForKey("strike_delay") != null)
		{
			// Same three-way scheme as the contact delay.
			strikeDelayMin_ = gameObjectData.objectForKey("strike_delay").floatValue();
			strikeDelayMax_ = strikeDelayMin_;
			strikeDelayRange_ = 0.0f;			
		}
		else if (gameObjectData.objectForKey("strike_delay_min") != null && gameObjectData.objectForKey("strike_delay_max") != null)
		{
			strikeDelayMin_ = gameObjectData.objectForKey("strike_delay_min").floatValue();
			strikeDelayMax_ = gameObjectData.objectForKey("strike_delay_max").floatValue();
			strikeDelayRange_ = strikeDelayMax_ - strikeDelayMin_;			
		}
		else
		{
			strikeDelayMin_ = 1.0f;
			strikeDelayMax_ = 1.0f;
			strikeDelayRange_ = 0.0f;			
		}
		resetStrikeDelay();		
		
		nectarDropletsPenalty_ = 0;
		
		if (gameObjectData.objectForKey("nectar_penalty") != null)
		{
			// A value of 0 or below leaves the penalty at 0. A positive value is converted with
			// NECTAR_TO_DROPLETS and cast to uint.
			float nectarPenalty = gameObjectData.objectForKey("nectar_penalty").floatValue();
			if (nectarPenalty > 0)
				nectarDropletsPenalty_ = (uint)BeeLeader.NECTAR_TO_DROPLETS(nectarPenalty);
		}

		// Only type 1006 builds a sprite and body; any other type just logs a warning.
		switch(type_)
		{
		case 1006:
			createRoosterGeneric();
			break;			
		default:
			ccMacros.CCLOGWARN("Rooster type %i not supported!", type_);
			break;		
		}
	}
	
	public void createRoosterGeneric()
	{
		// PhysicsSprite creation
		if (animation_ == null)
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName(NSString.stringWithFormat("%@.png", imageName_));
		else
		{
			// Starts from the first animation frame and halts the animation, so it plays only when
			// strike() starts it.
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
			stopSimpleAnimationWithSprite(physicsSprite_);
		}

		// Turret creation
		string turretImageName = (string)gameObjectData.objectForKey("turret_image_name");
		if (turretImageName != null)
		{
			Vector2 turretPosition  = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_position"));
			Vector2 turretAnchorPoint = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_anchor_point"));
			CCAnimation turretAnimation = AnimationUtils.createSimpleAnimation_animationData_baseImageName(turretImageName,
				(NSDictionary)gameObjectData.objectForKey("turret_animation"), turretImageName);
			
			if (turretAnimation == null)
				turretSprite_ = CCSprite.spriteWithSpriteFrameName(NSString.stringWithFormat("%@.png", turretImageName));
			else
				turretSprite_ = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)turretAnimation.frames.objectAtIndex(0)).spriteFrame);
			
			CGSize turretSizeInPoints = turretSprite_.contentSize();
			// Turns the anchor from points into the 0 to 1 fraction cocos2d expects. For example,
			// anchor (10,5) on a 40x20 turret gives (0.25,0.25).
			turretSprite_.anchorPoint = CGPointExtension.ccp(turretAnchorPoint.x / turretSizeInPoints.width, turretAnchorPoint.y / turretSizeInPoints.height);
			Vector2 physicsSpriteAnchor = CGPointExtension.ccpMult(CGPointExtension.ccpFromSize(physicsSprite_.contentSize()), 0.5f);
			// Child positions use the parent's lower-left corner as origin, so the half-size is
			// added to make turret_position relative to the sprite's centre. With a 64x48 sprite
			// and turret_position (0,10), the turret sits at (32,34).
			turretSprite_.position = CGPointExtension.ccpAdd(turretPosition, physicsSpriteAnchor);
			AnimationUtils.playSimpleAnimationWith_sprite_loop(turretAnimation, turretSprite_, true);
			physicsSprite_.addChild(turretSprite_);
		}
		
		// Create the Box2D body for this object.
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = initPhysics.linearDamping;
		bodyDef.angularDamping = initPhysics.angularDamping;
		bodyDef.gravityScale = initPhysics.gravityScale;
		// Box2D works in physics units and radians, so position and angle are converted from
		// pixels and degrees.
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		
		// Bind the PhysicsSprite.
		physicsSprite_.body = body;
		physicsSprite_.physicsSystemBinding.type = 8;
		physicsSprite_.physicsSystemBinding.gameObject = this;

		// Build the fixtures.
		int myCategory = 128;
		short defaultGroupIndex = -2;
		NSArray fixtures = (NSArray)gameObjectData.objectForKey("fixtures");
		foreach (NSDictionary fixtureDictionary in fixtures)
		{
			PhysicsUtils.parseFixtureForBody(
				body,
				fixtureDictionary,
				null, null,
				initPhysics.density,
				initPhysics.friction,
				initPhysics.restitution,
				defaultGroupIndex,
				(ushort)myCategory,
				(ushort)4098);
		}
		
		// Any sensor among the "fixtures" entries becomes a contact sensor tagged with the
		// sprite's binding.
		b2Fixture fixture = body.GetFixtureList();
		while (fixture != null)
		{
			if (fixture.IsSensor())
			{
				hasContactSensor_ = true;
				fixture.SetUserData(physicsSprite_.physicsSystemBinding);
			}
			
			fixture = fixture.GetNext();
		}
		
		// Build the vision sensors.
		NSArray visionFixtures = (NSArray)gameObjectData.objectForKey("vision_fixtures");
		// Vision fixtures use category 32768 and mask 2. Only sensors still without user data get
		// the vision binding, which leaves the contact sensors tagged above alone.
		if (visionFixtures != null)
		{
			hasVisionSensor_ = true;
			physicsVisionBinding_.type = 9;
			physicsVisionBinding_.gameObject = this;

			int myVisionCategory = 32768;
			defaultGroupIndex = -2;
			foreach (NSDictionary fixtureDictionary in visionFixtures)
			{
				PhysicsUtils.parseFixtureForBody(
					body,
					fixtureDictionary,
					null, null,
					initPhysics.density,
					initPhysics.friction,
					initPhysics.restitution,
					defaultGroupIndex,
					(ushort)myVisionCategory,
					(ushort)2);
			}
			
			fixture = body.GetFixtureList();
			while (fixture != null)
			{
				if (fixture.IsSensor() && fixture.GetUserData() == null)
					fixture.SetUserData(physicsVisionBinding_);
				
				fixture = fixture.GetNext();
			}
		}
		
		// Build the strike sensors.
		NSArray strikeFixtures = (NSArray)gameObjectData.objectForKey("strike_fixtures");
		// Index 0 is the right strike fixture and index 1 the left, so "strike_fixtures" needs at
		// least two entries.
		NSDictionary rightFixtureDictionary = (NSDictionary)strikeFixtures.objectAtIndex(0);
		NSDictionary leftFixtureDictionary = (NSDictionary)strikeFixtures.objectAtIndex(1);
		strikeFixtureRight = PhysicsUtils.parseFixtureForBody(
			body,
			rightFixtureDictionary,
			null, null,
			initPhysics.density,
			initPhysics.friction,
			initPhysics.restitution,
			defaultGroupIndex,
			(ushort)myCategory,
			(ushort)4098);	
		strikeFixtureLeft = PhysicsUtils.parseFixtureForBody(
			body,
			leftFixtureDictionary,
			null, null,
			initPhysics.density,
			initPhysics.friction,
			initPhysics.restitution,
			defaultGroupIndex,
			(ushort)myCategory,
			(ushort)4098);	
		
		strikeFixtureEnabledFilter = new b2Filter();
		strikeFixtureEnabledFilter.groupIndex = defaultGroupIndex;
		strikeFixtureEnabledFilter.categoryBits = (ushort)myCategory;
		strikeFixtureEnabledFilter.maskBits = (ushort)4098;
		strikeFixtureDisabledFilter = new b2Filter();		
		strikeFixtureDisabledFilter.groupIndex = defaultGroupIndex;
		strikeFixtureDisabledFilter.categoryBits = (ushort)myCategory;
		strikeFixtureDisabledFilter.maskBits = 0;

		// 0 matches neither 1 nor -1, so both strike fixtures start switched off.
		disableStrikeSensor(0);
		
		// Search for sensors not already bind to a GameContactListener object.
		fixture = body.GetFixtureList();
		while (fixture != null)
		{
			if (fixture.IsSensor() && fixture.GetUserData() == null)
			{
				hasContactSensor_ = true;
				fixture.SetUserData(physicsSprite_.physicsSystemBinding);
			}
			
			fixture = fixture.GetNext();
		}

		// The body must be registered before synchronise() aligns the sprite with it.
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		physicsSprite_.synchronise();
		
		// Movement creation
		movementNode_ = CCNode.node();
		// The movement node starts from the sprite's synced pose.
		movementNode_.position = physicsSprite_.position;
		movementNode_.rotation = physicsSprite_.rotation;
		movement_ = createMovementForNode(movementNode_, initPathData);
		// Without movement the body becomes static and is dropped from sync and auto stop
		// handling.
		if (movement_ == null)
		{
			movementNode_ = null;
			body.SetType(b2BodyType.b2_staticBody);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(body);
		}
		else
		{
			BeeLeaderGameLayer.currentGameLayer().autoStopController.addBody(body);
		}
		
		// Add to scene.
		CCSpriteBatchNode spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
		spriteBatchNode.addChild(physicsSprite_);

		ccMacros.CCLOG("Rooster type %i created at %.2f,%.2f", type_, initBasic.position.x, initBasic.position.y);
	}
	
	public void resetContactDelay()
	{
		// For example, min 0.5, range 1.0 and a random factor of 0.25 give 0.75.
		contactDelay_ = contactDelayMin_ + MathUtils.MBRANDOM_0_1()*contactDelayRange_;
	}
	
	public override void update(float dt)
	{
		base.update(dt);
		
		// Both timers keep falling below 0 until they are refilled.
		contactDelay_ -= dt;
		strikeDelay_ -= dt;
		
		if (isStriking_)
		{
			// A null animation means the strike animation has finished. The sensors are then
			// closed, the strike cooldown restarts and a new strike is allowed.
			CCAnimate strikeAnimation = AnimationUtils.getSimpleAnimation(physicsSprite_);
			if (strikeAnimation == null)
			{
				disableStrikeSensor(0);
				resetStrikeDelay();
				isStriking_ = false;				
			}
			else if (strikeAnimation.elapsed / strikeAnimation.animation.duration > 0.5f)
			{
				disableStrikeSensor(0);
			}
			else if (isStrikeSensorEnabled_ == false)
			{
				strikeSensorEnabledDelay_ -= dt;
				if (strikeSensorEnabledDelay_ <= 0)
				{
					// Opens only the side the sprite faces: -1 (flipped) opens the left fixture
					// and 1 opens the right.
					enableStrikeSensor((physicsSprite_.scaleX < 0) ? -1 : 1);
				}
			}
		}
	}
	
	public override void onDayIsOver()
	{
		active_ = false;
	}
	
	public void resetStrikeDelay()
	{
		strikeDelay_ = strikeDelayMin_ + MathUtils.MBRANDOM_0_1()*strikeDelayRange_;
	}
	
	public void strike()
	{
		// A second call during a strike is ignored.
		if (isStriking_ == false)
		{
			// Strike now!
			isStriking_ = true;
			// Reads "strike_enabled_delay" without a null check, so strike-capable data must
			// define it.
			strikeSensorEnabledDelay_ = gameObjectData.objectForKey("strike_enabled_delay").floatValue();
			
			// Contact sensor delay "rapidly" set.
			contactDelay_ = 0.0f;

			// Turn in the direction of the player
			Vector2 up = MathUtils.upAtAngleDegs(BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation));
			Vector2 playerNormal = CGPointExtension.ccpNormalize(CGPointExtension.ccpSub(Player.currentPlayer().Position, physicsSprite_.position));
			// A negative dot product means the player is on the side opposite the body's up
			// direction, so the sprite is mirrored.
			if (CGPointExtension.ccpDot(up, playerNormal) < 0)
				physicsSprite_.scaleX = -1.0f;
			else
				physicsSprite_.scaleX = 1.0f;
		
			// Animation start.
			AnimationUtils.playSimpleAnimationWith_sprite_loop(animation_, physicsSprite_, false);
		}
	}
	
	/// <summary>
	/// 1 opens only the right fixture, -1 only the left, and any other value both.
	/// disableStrikeSensor uses the same rule.
	/// </summary>
	public void enableStrikeSensor(int sensorFixtureType)
	{
		isStrikeSensorEnabled_ = true;
		if (sensorFixtureType != 1)
			strikeFixtureLeft.SetFilterData(strikeFixtureEnabledFilter);
		if (sensorFixtureType != -1)
			strikeFixtureRight.SetFilterData(strikeFixtureEnabledFilter);
	}
	
	public void disableStrikeSensor(int sensorFixtureType)
	{
		isStrikeSensorEnabled_ = false;
		if (sensorFixtureType != 1)
			strikeFixtureLeft.SetFilterData(strikeFixtureDisabledFilter);
		if (sensorFixtureType != -1)
			strikeFixtureRight.SetFilterData(strikeFixtureDisabledFilter);
	}
	
	public uint contactPlayer()
	{
		// Returns 0 with no effects while inactive or in the contact cooldown. Otherwise the
		// cooldown restarts, effects and sound play, a strike begins if none is running, and the
		// penalty is returned.
		if (active_ == false || contactDelay_ > 0)
			return 0;
		
		resetContactDelay();
		Player player = Player.currentPlayer();
		contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
		contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
		contactSoundEffect_.play();
		if (isStriking_ == false)
			strike();
		player.StatGroundHits++;
		
		return nectarDropletsPenalty_;
	}
	
	/// <summary>
	/// Same gate and result as contactPlayer, but with sensorContactEffector_ and without starting
	/// a strike.
	/// </summary>
	public uint sensorContactPlayer()
	{
		if (active_ == false || contactDelay_ > 0)
			return 0;
		
		resetContactDelay();
		Player player = Player.currentPlayer();
		contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
		sensorContactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
		contactSoundEffect_.play();
		player.StatGroundHits++;
		
		return nectarDropletsPenalty_;
	}
	
	public void visionContactPlayer()
	{
		// The strike cooldown is refilled only when a strike animation ends, so it counts from the
		// end of the last strike.
		if (active_ == false || isStriking_ == true || strikeDelay_ > 0)
			return;
		
		// Seen the Player!
		strike();
	}
	
	public void destroy()
	{
		// Same as dealloc.
		dealloc();
	}
}
