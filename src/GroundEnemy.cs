/*
 * Builds and drives a ground-based enemy. Either initialiser stores the spawn position, rotation,
 * scale, path data and optional target body. createGroundEnemy then reads contact timing, effects,
 * nectar penalty, projectile and stamina settings from gameObjectData, and for the listed type
 * codes createGroundEnemyGeneric builds the sprite, optional turret, physics body, sensor fixtures
 * and movement. Each frame, update counts down the contact and projectile timers and steers the
 * body after a movement node. The contact methods return a nectar droplet penalty once the contact
 * delay has run out, and visionContactPlayer aims the turret and fires. The static init fields
 * carry spawn values from createGroundEnemy into createGroundEnemyGeneric, so those two calls must
 * run in that order.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Foundation;
using Box2D.Common;
using Box2D.Dynamics;

using Cocos2D;
using ApplicationServices;

/*
 doc: GroundEnemy
 type: <CLASS>
 parent: BLGameObject
 interfaces: GameObjectProtocol, EnemyProtocol
 
 doc: initialise
 type: <USAGE>
 initialisers: 
 
 - name: initWithGameData:
 synopsis: >
 - main initialiser called for GameObjects instantiated from a level definition (via Level.createAll())
 
 - name: initWithType:position:rotation:scaleX:scaleY:pathData:targetBody:
 synopsis: >
 - main initialiser called for GameObjects instantiated from another GameObject via instantiateWithType:position:rotation:scaleX:scaleY:
*/

public class GroundEnemy : BLGameObject, GameObjectProtocol, EnemyProtocol
{
	public bool Active {
		get { return this.active_; }
		set { active_ = value; }
	}
	public uint NectarDropletsPenalty { 
		get { return this.nectarDropletsPenalty_; }
		set { this.nectarDropletsPenalty_ = value; }
	}
	public MovementProtocol Movement { 
		get { return this.movement_; }
		set { this.movement_ = value; }
	}
	public PhysicsSprite PhysicsSprite { 
		get { return this.physicsSprite_; }
	}

	/// <summary>
	/// Cleared by onDayIsOver. While it is false, both contact methods return 0 and
	/// visionContactPlayer never fires.
	/// </summary>
	protected bool active_;
	protected uint nectarDropletsPenalty_;
	protected bool hasContactSensor_;
	/// <summary>
	/// Time left before the next contact can count. update subtracts dt from it, and the contact
	/// methods need it at zero or below before they call resetContactDelay.
	/// </summary>
	protected float contactDelay_;
	protected float contactDelayMin_;
	protected float contactDelayMax_;
	/// <summary>
	/// Equals max minus min, so resetContactDelay draws a delay between min and max. A range of
	/// zero gives a fixed delay.
	/// </summary>
	protected float contactDelayRange_;
	protected SimpleEffect contactEffect_;
	protected SimpleEffector contactEffector_;
	protected SimpleSoundEffect contactSoundEffect_;
	protected MovementProtocol movement_;
	/// <summary>
	/// Node moved by the movement component. update turns the gap between the body and this node
	/// into velocities, so the body follows it. It is set to null when no movement is created.
	/// </summary>
	protected CCNode movementNode_;
	protected ProjectileData projectile_;
	protected SimpleEffect projectileEffect_;
	protected Stamina stamina_;
	protected PhysicsSprite physicsSprite_;
	/// <summary>
	/// Binding placed on the vision sensor fixtures. It carries a type value different from the
	/// sprite's own binding, so vision contacts resolve separately from body sensor contacts.
	/// </summary>
	protected PhysicsSystemBinding physicsVisionBinding_ = new PhysicsSystemBinding();
	protected bool hasVisionSensor_;
	protected CCSprite turretSprite_;
	/// <summary>
	/// Read from turret_flip_y. When set, updateTurret gives the turret scaleY -1 whenever the
	/// cosine of its rotation is negative, for example at 120 degrees.
	/// </summary>
	protected bool flipTurret_;

	/// <summary>
	/// Static fields shared by every instance. createGroundEnemy writes them and
	/// createGroundEnemyGeneric reads them straight after, so creating one enemy must finish before
	/// another starts.
	/// </summary>
	private static GameObjectBasicData initBasic;
	private static GameObjectPhysicsData initPhysics;
	private static b2Body initTargetBody;
	private static NSDictionary initPathData = null;
	
	protected override void initWithGameData(Foundation.NSDictionary groundEnemyGameData)
	{
		// Base initialisation runs before creation, which reads gameObjectData and type_.
		base.initWithGameData(groundEnemyGameData);
		
		this.createGroundEnemyWithGameData(groundEnemyGameData);
	}
	
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData, b2Body targetBody)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY, pathData, targetBody);
		
		this.createGroundEnemy(position, rotation, scaleX, scaleY, pathData, targetBody);
	}

	public override void dealloc()
	{
		// Deregistration happens only when PhysicsSprite.autoDestroyAllBodies() is true. It undoes
		// each registration that createGroundEnemyGeneric made, and the sprite is removed from its
		// parent in every case.
		if (PhysicsSprite.autoDestroyAllBodies()) {
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(this.physicsSprite_.body);
			if (this.movement_ != null) {
				BeeLeaderGameLayer.currentGameLayer().autoStopController.removeBody(this.physicsSprite_.body);
			}
			if (this.hasContactSensor_) {
				BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemySensorContactList.Remove(this);
			}
			if (this.hasVisionSensor_) {
				BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemyVisionContactList.Remove(this);
			}
		}
		
		this.physicsSprite_.removeFromParentAndCleanup(true);
		base.dealloc();
	}
	
	public void createGroundEnemyWithGameData(NSDictionary groundEnemyGameData)
	{
		// Path for objects from level data. It reads position, rotation and scale plus the
		// optional linear_path_data, and passes no target body, so an enemy without movement
		// becomes static.
		GroundEnemy.GameObjectBasicData basicData = new GroundEnemy.GameObjectBasicData();
		this.loadGameObjectSettingsFrom(groundEnemyGameData, ref basicData, true);
		NSDictionary pathData = (NSDictionary)groundEnemyGameData.objectForKey("linear_path_data");
		
		this.createGroundEnemy(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY, pathData, null);
	}
	
	public void createGroundEnemy(Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData, b2Body targetBody)
	{
		priority_ = 2;
		
		// Stores the spawn values in the static fields that createGroundEnemyGeneric reads.
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		initPathData = pathData;
		loadPhysicsSettingsFrom(this.gameObjectData, ref initPhysics, true);
		initTargetBody = targetBody;

		this.active_ = true;
		
		this.createSimpleAnimation();
		
		// contact_delay takes precedence and gives a fixed delay. Otherwise a random range needs
		// both min and max, for example 0.5 and 2 give a range of 1.5. With neither, the delay is
		// fixed at 1.
		if (this.gameObjectData.objectForKey("contact_delay") != null) {
			this.contactDelayMin_ = (this.gameObjectData.objectForKey("contact_delay")).floatValue();
			this.contactDelayMax_ = this.contactDelayMin_;
			this.contactDelayRange_ = 0;
		} else if (this.gameObjectData.objectForKey("contact_delay_min") != null && this.gameObjectData.objectForKey("contact_delay_max") != null) {
			this.contactDelayMin_ = (this.gameObjectData.objectForKey("contact_delay_min")).floatValue();
			this.contactDelayMax_ = (this.gameObjectData.objectForKey("contact_delay_max")).floatValue();
			this.contactDelayRange_ = this.contactDelayMax_ - this.contactDelayMin_;
		} else {
			this.contactDelayMin_ = 1;
			this.contactDelayMax_ = 1;
			this.contactDelayRange_ = 0;
		}
		
		// Draws the first delay, so even the first contact counts only after it has run down.
		this.resetContactDelay();
		
		this.contactEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)this.gameObjectData.objectForKey("contact_effect"));
		this.contactEffector_ = SimpleEffector.simpleEffectorWithDictionary((NSDictionary)this.gameObjectData.objectForKey("contact_effector"));
		this.contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary((NSDictionary)this.gameObjectData.objectForKey("contact_sound_effect"));
		
		this.nectarDropletsPenalty_ = 0;
		// The penalty stays 0 when the key is missing or not positive. Otherwise
		// NECTAR_TO_DROPLETS converts the nectar amount, which is then cast to uint.
		if (this.gameObjectData.objectForKey("nectar_penalty") != null) {
			float nectarPenalty = ((NSValueExtensions.floatValue(this.gameObjectData.objectForKey("nectar_penalty"))));
			if (nectarPenalty > 0) {
				this.nectarDropletsPenalty_ = (uint)BeeLeader.NECTAR_TO_DROPLETS(nectarPenalty);
			}
		}
		
		// projectile_, projectileEffect_ and stamina_ stay null when their keys are missing.
		// update and visionContactPlayer check projectile_ and stamina_ for null before using
		// them.
		NSDictionary projectileData = (NSDictionary)this.gameObjectData.objectForKey("projectile");
		if (projectileData != null) { this.projectile_ = ProjectileData.componentWithDictionary(projectileData); } 
		NSDictionary projectileEffectData = (NSDictionary)this.gameObjectData.objectForKey("projectile_effect");
		if (projectileEffectData != null) { this.projectileEffect_ = SimpleEffect.simpleEffectWithDictionary(projectileEffectData); } 

		NSDictionary staminaData = (NSDictionary)this.gameObjectData.objectForKey("stamina");
		if (staminaData != null) { this.stamina_ = Stamina.componentWithDictionary(staminaData); }
		
		// Only these type codes build a sprite and body. Any other type just logs a warning and
		// leaves physicsSprite_ unset.
		switch (this.type_) {  
		case 230: 
		case 231: 
		case 232: 
		case 233: 
		case 234: 
		case 235: 
		case 236: 
		case 237: 
		case 238: 
		case 239: 
		case 260: 
		case 261: 
		case 262: 
		case 263: 
		case 265:
			this.createGroundEnemyGeneric();
			break;
		default:
	   		ccMacros.CCLOGWARN(String.Format("GroundEnemy type {0} not supported!", type_));
			break;
		}
	}
	
	public void createGroundEnemyGeneric()
	{
		// Uses imageName_.png when there is no animation, otherwise the first animation frame. The
		// animation plays unless a stamina component exists and is inactive.
		if (animation_ == null) {
			physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(String.Format("{0}.png", imageName_));
		} else {
			physicsSprite_ = PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
			if (stamina_ != null) {
				if (stamina_.active) {
					playSimpleAnimationWithSprite(physicsSprite_);
				} else {
					stopSimpleAnimationWithSprite(physicsSprite_);
				}
			} else {
				playSimpleAnimationWithSprite(physicsSprite_);
			}
		}
		
		// turret_anchor_point is in pixels and is divided by the turret size to get a normalised
		// anchor. For example, (8,16) on a 32x32 sprite gives (0.25,0.5).
		string turretImageName = (string)gameObjectData.objectForKey("turret_image_name");
		if (turretImageName != null) {
		    Vector2 turretPosition = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_position"));
		    Vector2 turretAnchorPoint = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_anchor_point"));
			CCAnimation turretAnimation = AnimationUtils.createSimpleAnimation_animationData_baseImageName(turretImageName, (NSDictionary)gameObjectData.objectForKey("turret_animation"), turretImageName);
			if (turretAnimation == null) { 
				turretSprite_ = CCSprite.spriteWithSpriteFrameName(String.Format("{0}.png", turretImageName));
			} else {
				turretSprite_ = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)turretAnimation.frames.objectAtIndex(0)).spriteFrame);
			}
			CGSize turretSpriteSize = turretSprite_.contentSize();
			turretSprite_.anchorPoint = CGPointExtension.ccp(turretAnchorPoint.x / turretSpriteSize.width, turretAnchorPoint.y / turretSpriteSize.height);
			// turret_position is measured from the body sprite's centre, and adding half the
			// body's content size converts it. For example, (0,10) on a 64x40 sprite gives
			// (32,30).
			Vector2 offsetToAnchor = CGPointExtension.ccpMult(CGPointExtension.ccpFromSize(physicsSprite_.contentSize()), 0.5f);
			turretSprite_.position = CGPointExtension.ccpAdd(turretPosition, offsetToAnchor);
			AnimationUtils.playSimpleAnimationWith_sprite_loop(turretAnimation, turretSprite_, true);
			physicsSprite_.addChild(turretSprite_);
			// Once the turret is a child, its node position is shifted back by the parent's anchor
			// in points, and its transform by its own anchor.
			turretSprite_.position = turretSprite_.position - physicsSprite_.anchorPointInPoints;
			turretSprite_.transform.localPosition = turretSprite_.transform.localPosition - (Vector3)turretSprite_.anchorPointInPoints;
			flipTurret_ = gameObjectData.objectForKey("turret_flip_y") != null ? (((gameObjectData.objectForKey("turret_flip_y"))).boolValue()) : false;
		}
				
		// The body starts dynamic at the spawn position, converted to physics units, with its
		// rotation in radians. It may become static below if no movement is created.
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = initPhysics.linearDamping;
		bodyDef.angularDamping = initPhysics.angularDamping;
		bodyDef.gravityScale = initPhysics.gravityScale;
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		
		physicsSprite_.body = body;
		physicsSprite_.physicsSystemBinding.type = 8;
		physicsSprite_.physicsSystemBinding.gameObject = this;

		// Each listed fixture gets the default density, friction and restitution. Any sensor among
		// them marks the enemy as having a contact sensor and receives the sprite's binding.
		NSArray fixtures = (NSArray)this.gameObjectData.objectForKey("fixtures");
		foreach (NSDictionary fixtureData in fixtures) {
			PhysicsUtils.parseFixtureForBody(
				body, fixtureData, 
				null, null, 
				initPhysics.density, initPhysics.friction, initPhysics.restitution,
				-2, 128, 4098
			);
		}
		for (b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext()) {
			if (fixture.IsSensor()) {
				this.hasContactSensor_ = true;
				fixture.SetUserData(this.physicsSprite_.physicsSystemBinding);
			}
		}
		
		// Vision fixtures are added after the body fixtures, which already have their binding. So
		// sensors still without user data are the new vision fixtures, and they get
		// physicsVisionBinding_.
		NSArray visionFixtures = (NSArray)this.gameObjectData.objectForKey("vision_fixtures");
		if (visionFixtures != null) {
			this.hasVisionSensor_ = true;
			physicsVisionBinding_.type = 9;
			physicsVisionBinding_.gameObject = this;
			foreach (NSDictionary fixtureData in visionFixtures) {
				PhysicsUtils.parseFixtureForBody(
					body, fixtureData, 
					null, null, 
					initPhysics.density, initPhysics.friction, initPhysics.restitution,
					-2, 32768, 2
				);
			}
			for (b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext()) {
				if (fixture.IsSensor() && fixture.GetUserData() == null) {
					fixture.SetUserData(this.physicsVisionBinding_);
				}
			}
		}
		
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		
		physicsSprite_.synchronise();
		
		// The movement node starts from the sprite's synchronised position and rotation, so the
		// first update sees no gap between node and body.
		movementNode_ = CCNode.node();
		movementNode_.position = physicsSprite_.position;
		movementNode_.rotation = physicsSprite_.rotation;
		movement_ = this.createMovementForNode(movementNode_, initPathData);
		// With no movement, the body is welded to initTargetBody at its current position if one
		// was given. Otherwise it is made static and removed from physics syncing. A moving body
		// goes to the auto-stop controller, which dealloc later removes it from.
		if (movement_ == null) {
			movementNode_ = null;
			if (initTargetBody != null) {
				b2WeldJointDef weldJointDef = new b2WeldJointDef();
				weldJointDef.Initialize(body, initTargetBody, body.GetPosition());
				BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(weldJointDef);
			} else {
				body.SetType(b2BodyType.b2_staticBody);
				BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(body);
			}		
		} else {
			BeeLeaderGameLayer.currentGameLayer().autoStopController.addBody(body);
		}

		// The sprite joins the foreground batch node that matches its texture.
		CCSpriteBatchNode containerSpriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
		containerSpriteBatchNode.addChild(physicsSprite_);
	}
	
	public void resetContactDelay()
	{
		// Draws a delay uniformly from min to min plus range. For example, min 0.5, range 1.5 and
		// a random value of 0.4 give 1.1.
		contactDelay_ = contactDelayMin_ + MathUtils.MBRANDOM_0_1() * contactDelayRange_;
	}
	
	public void fireProjectile()
	{
		Vector2 firingPosition;
		// Fires from the turret's anchor, converted into the parent's space, or from the body
		// sprite position when there is no turret.
		if (turretSprite_ != null) {
			firingPosition = physicsSprite_.parent.convertToNodeSpaceAR(turretSprite_.convertToWorldSpaceAR(CGGeometry.CGPointZero));
		} else {
			firingPosition = physicsSprite_.position;
		}

		if (projectile_.HasOffset) {
			Vector2 offset;
			// With UseOffsetAsRange, the offset becomes a random length up to the offset's own
			// length, rotated by a random full-circle angle. Otherwise the fixed offset is rotated
			// by the turret plus body rotation, or by the body rotation alone.
			if (projectile_.UseOffsetAsRange) {
				float offsetLength = MathUtils.MBRANDOM_0_1() * CGPointExtension.ccpLength(projectile_.Offset);
				offset = CGPointExtension.ccpMult(CGPointExtension.ccpNormalize(projectile_.Offset), offsetLength);
				offset = CGPointExtension.ccpRotateByAngle(offset, CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * (float)(2 * Math.PI));
			} else if (turretSprite_ != null) {
				offset = CGPointExtension.ccpRotateByAngle(projectile_.Offset, CGPointExtension.ccp(0, 0), ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation + turretSprite_.rotation)));
			} else {
				offset = CGPointExtension.ccpRotateByAngle(projectile_.Offset, CGGeometry.CGPointZero, ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation)));
			}
			firingPosition = CGPointExtension.ccpAdd(firingPosition, offset);
		} 
		
		// Must not be reached without a projectile; it and the optional projectile effect are null
		// unless their data is present.
		Projectile projectile = Projectile.InstantiateWithType<Projectile>(projectile_.Type, firingPosition, BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation), 1, 1);
		Level.currentLevel().addProjectile(projectile);
		
		if (projectileEffect_ != null) { projectileEffect_.showAtRotation(firingPosition, physicsSprite_.rotation); }
		
		// Aims at the bee leader body in physics units. TargetLeadTime shifts the aim along its
		// velocity, for example a lead of 0.5 with velocity (4,0) moves the aim 2 units along x.
		b2Body target = BeeLeaderGameLayer.currentGameLayer().beeLeader.body;
		
		Vector2 targetPosition = target.GetPosition();
		if (projectile_.TargetLeadTime > 0.00001f) {
			targetPosition = targetPosition + projectile_.TargetLeadTime * target.GetLinearVelocity();
		}

		// TargetOffset is rotated by the target position's angle about the origin, minus 90
		// degrees, before it is added.
		Vector2 targetOffset = MathUtils.rotateVec2AroundPivotByAngle(projectile_.TargetOffset, Vector2.zero, MathUtils.angleRadsAtXY(targetPosition.x, targetPosition.y) - (float)(Math.PI / 2.0));
		targetPosition = targetPosition + targetOffset;

		// The direction runs from the spawned projectile's body to the aim point. It is
		// normalised, then scaled by a random speed, and the spin is also randomised.
		Vector2 directionVector = targetPosition - projectile.PhysicsSprite.body.GetPosition();
		directionVector.Normalize();
		directionVector = directionVector * projectile_.randomVelocity();
	    projectile.PhysicsSprite.body.SetLinearVelocity(directionVector);
		projectile.PhysicsSprite.body.SetAngularVelocity(projectile_.randomAngularVelocity());

		// Restarting the delay keeps visionContactPlayer from firing again until
		// projectile_.update has counted it down.
		projectile_.resetDelay();
	}
	
	public override void update(float dt)
	{
		base.update(dt);
		
		// The contact delay keeps falling below zero, and the contact methods check only that it
		// is zero or below.
		contactDelay_ = contactDelay_ - dt;
		if (projectile_ != null) {
			projectile_.update(dt);
		}

		if (movement_ != null) {
			// When stamina_.update returns true, movement restarts in a random direction with the
			// animation playing if stamina is now active. Otherwise movement stops and the
			// animation pauses.
			if (stamina_ != null && stamina_.update(dt)) {
				if (stamina_.active) {
					movement_.useRandomDirection();
					playSimpleAnimationWithSprite(physicsSprite_);
				} else {
					movement_.stop();
					stopSimpleAnimationWithSprite(physicsSprite_);
				}
			}
			
			// Movement advances only while stamina is absent or active.
			if (stamina_ == null || stamina_.active) {
				movement_.update(dt);
				
				Vector2 position = physicsSprite_.body.GetPosition();
				float rotation = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(this.physicsSprite_.body.GetAngle()));
				
				// Velocity is the gap from the body to the movement node, in physics units, times
				// the timesteps per second, so the body closes the gap in one step. For example, a
				// gap of 0.1 at 60 steps per second gives 6.
				Vector2 velocity = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(movementNode_.position.x) - position.x, PhysicsSystem.PIXELS_TO_PHYSICS(movementNode_.position.y) - position.y);
				velocity = velocity * Constants.PHYSICS_SYSTEM_TIMESTEPS_PER_SEC;

				// Angular velocity closes the normalised angle difference between body and node in
				// one step, in the same way.
				float angularVelocity = ccMacros.CC_DEGREES_TO_RADIANS(BeeLeader.NODE_TO_WORLD_ROTATION(MathUtils.normalisedDiffAngleDegs(rotation, movementNode_.rotation))) * (float)Constants.PHYSICS_SYSTEM_TIMESTEPS_PER_SEC;
				this.physicsSprite_.body.SetLinearVelocity(velocity);
				this.physicsSprite_.body.SetAngularVelocity(angularVelocity);
				
				this.physicsSprite_.scaleX = movementNode_.scaleX;
				this.physicsSprite_.scaleY = movementNode_.scaleY;
			}
		}
		
		// Without a vision sensor the turret tracks the player every frame. With one, it is aimed
		// only from visionContactPlayer.
		if ((turretSprite_ != null) && (!hasVisionSensor_)) {
			updateTurret();
		}
	}
	
	public override void onDayIsOver()
	{
		active_ = false;
	}
	
	//MARK: EnemyProtocol methods
	public uint contactPlayer() 
	{
		// Counts a hit only when active and the delay has run out. It then resets the delay, shows
		// the effect at the player, applies the effector from this body to the player's, plays the
		// sound and increments StatGroundHits.
		if ((active_) && (contactDelay_ <= 0)) {
			this.resetContactDelay();
			
			Player player = Player.currentPlayer();
			contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
			contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
			contactSoundEffect_.play();

			player.StatGroundHits = player.StatGroundHits + 1;
			
			return this.nectarDropletsPenalty_;
		}
		return 0;
	}
	
	public uint sensorContactPlayer() 
	{
		// Follows the same steps as contactPlayer and shares the same delay, so a hit through
		// either method also holds off the other.
		if ((active_) && (contactDelay_ <= 0)) {
			this.resetContactDelay();
			
			Player player = Player.currentPlayer();
			contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
			contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
			contactSoundEffect_.play();

			player.StatGroundHits = player.StatGroundHits + 1;
			
			return this.nectarDropletsPenalty_;
		}
		return 0;
	}
	
	public void visionContactPlayer() 
	{
		// Aims the turret on every call. It fires only when active, a projectile is configured and
		// that projectile's delay has reached zero.
		this.updateTurret();

		if ((active_) && (projectile_ != null) && (projectile_.Delay <= 0)) {
			this.fireProjectile();
		}
	}
	
	public void updateTurret()
	{
		if (turretSprite_ != null) {
			Vector2 firingPosition = physicsSprite_.parent.convertToNodeSpaceAR(turretSprite_.convertToWorldSpaceAR(CGGeometry.CGPointZero));
			Vector2 vecToPlayer = CGPointExtension.ccpSub(Player.currentPlayer().BeeLeaderSprite.position, firingPosition);
			// Rotation is the world angle to the player, made relative to the body's rotation. 180
			// degrees are added when exactly one body scale is negative, for example scaleX -1
			// with scaleY 1.
			turretSprite_.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(MathUtils.angleDegsAtPoint(vecToPlayer)) - physicsSprite_.rotation + ((physicsSprite_.scaleX < 0) == (physicsSprite_.scaleY < 0) ? 0 : 180);

			if (flipTurret_) {
				turretSprite_.scaleY = MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(turretSprite_.rotation)) < 0 ? -1 : 1;
			}
		}
	}
	
	public void destroy()
	{
		// Destruction runs through dealloc.
		this.dealloc();
	}
}
