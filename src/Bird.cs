/*
 * Runs a physics-backed enemy that is built from a dictionary of game data, moves, hits the player
 * and can fire projectiles. Both init paths run the base setup and then createBird, which reads
 * settings into fields and into static scratch values that createBirdGeneric reads next to build
 * the sprite, optional turret, Box2D body, sensor fixtures and movement. Each frame, update counts
 * down the contact delay, ticks the projectile and stamina timers, and steers the body toward an
 * invisible movement node by setting its velocities. Contact callbacks apply effects and return a
 * nectar penalty, and vision contact aims the turret and fires. dealloc unregisters the body and
 * sensors before removing the sprite.
 */
using System;
using System.Xml.Linq;
using UnityEngine;
using Box2D.Common;
using Box2D.Dynamics;
using Cocos2D;
using Foundation;
using ApplicationServices;
using System.Collections.Generic;

public class Bird : BLGameObject, GameObjectProtocol, EnemyProtocol
{
	public Bird() {}


	// private System Variables
	
	protected bool			active_;
	
	/// <summary>
	/// Returned by the contact methods when a hit lands; set from "nectar_penalty" after droplet
	/// conversion, and left at 0 when that key is missing or not positive.
	/// </summary>
	protected uint			nectarDropletsPenalty_;
	
	protected bool			hasContactSensor_;
	/// <summary>
	/// Counts down by dt in update; a contact only lands once it is at or below zero, and each
	/// landed hit resets it to a new random value.
	/// </summary>
	protected float			contactDelay_;
	protected float			contactDelayMin_;
	protected float			contactDelayMax_;
	/// <summary>
	/// Max minus min, or zero when the delay is fixed, so resetContactDelay picks a value in the
	/// min..max span.
	/// </summary>
	protected float			contactDelayRange_;
	protected SimpleEffect		contactEffect_;
	protected CCAnimation		contactAnimation_;
	protected SimpleEffector		contactEffector_;
	protected SimpleSoundEffect	contactSoundEffect_;
	
	/// <summary>
	/// Null means the bird does not move: its body is made static and update skips all steering.
	/// </summary>
	protected MovementProtocol	movement_;
	/// <summary>
	/// Node moved by movement_; update drives the physics body toward its position, rotation and
	/// scale.
	/// </summary>
	protected CCNode		movementNode_;
	
	/// <summary>
	/// Null disables firing in visionContactPlayer.
	/// </summary>
	protected ProjectileData	projectile_;
	protected SimpleEffect		projectileEffect_;
	
	protected PhysicsSprite 	physicsSprite_;
	
	protected bool			hasVisionSensor_;
	protected CCSprite		turretSprite_;
	/// <summary>
	/// When set, updateTurret flips the turret vertically whenever it points into the left half, so
	/// it is not drawn upside down.
	/// </summary>
	protected bool			flipTurret_;
	
	/// <summary>
	/// When present, toggles the idle animation on and off over time.
	/// </summary>
	protected Stamina		animationStamina_;
	/// <summary>
	/// When present, alternates movement between running and paused.
	/// </summary>
	protected Stamina		movementStamina_;
	
	/// <summary>
	/// True while the one-shot contact animation plays; update resumes the idle animation once it
	/// has finished.
	/// </summary>
	protected bool			isStriking_;

	

	// initWithGameData
	protected override void initWithGameData( NSDictionary birdGameData )
	{
		base.initWithGameData( birdGameData );
		
		createBirdWithGameData( birdGameData );
	}

	
	// initWithType
	protected override void initWithType( int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData )
	{
		base.initWithType( type, position, rotation, scaleX, scaleY, pathData );
		
		createBird( position, rotation, scaleX, scaleY, pathData );
	}
	
	
	/// <summary>
	/// Second binding, put only on vision sensor fixtures so the contact listener can tell them
	/// apart from contact sensors, which carry the sprite's own binding.
	/// </summary>
	protected PhysicsSystemBinding physicsVisionBinding_ = new PhysicsSystemBinding();
	

	public bool Active
	{
		get { return active_; }
		set { active_ = value; }
	}
	
	
	public uint NectarDropletsPenalty
	{
		get { return nectarDropletsPenalty_; }
		set { nectarDropletsPenalty_ = value; }
	}
	

	public MovementProtocol Movement
	{
		get { return movement_; }
		set { movement_= value; }
	}
	
	
	
	public PhysicsSprite PhysicsSprite {
		get {
			return physicsSprite_;
		}
	}
	
	

	
	// dealloc
	public override void dealloc()
	{
		// Body and sensor registrations are only undone when bodies are destroyed automatically;
		// the sprite is removed in every case.
		if( PhysicsSprite.autoDestroyAllBodies() ) {
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync( physicsSprite_.body );
			
			// Only moving birds were added to the auto-stop controller in createBirdGeneric, so
			// only they are removed here.
			if( movement_ != null ) {
				BeeLeaderGameLayer.currentGameLayer().autoStopController.removeBody( physicsSprite_.body );
			}
			
			if( hasContactSensor_ ) {
				BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemySensorContactList.Remove( (EnemyProtocol) this );
			}
			
			if( hasVisionSensor_ ) {
				BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemyVisionContactList.Remove( (EnemyProtocol) this );
			}
		}
		
		physicsSprite_.removeFromParentAndCleanup( true );

		base.dealloc();
	}
	
	
	/// <summary>
	/// Static scratch values shared by every Bird: createBird fills them and createBirdGeneric
	/// reads them right away, so the next bird's creation overwrites them and the two calls must
	/// stay back to back.
	/// </summary>
	private static BLGameObject.GameObjectBasicData initBasic;
	private static GameObjectPhysicsData initPhysics;
	
	private static NSDictionary initPathData = null;
	

	// createBirdWithGameData
	public void createBirdWithGameData( NSDictionary birdGameData )
	{
		BLGameObject.GameObjectBasicData basic;
		basic = new BLGameObject.GameObjectBasicData();
		loadGameObjectSettingsFrom( birdGameData, ref basic, true );
		
		// Path data may be absent; it is handed on unchanged to createMovementForNode.
		NSDictionary pathData = (NSDictionary)birdGameData.objectForKey("linear_path_data");
		
		
		createBird( basic.position, basic.rotation, basic.scaleX, basic.scaleY, pathData );
	}

	
	// createBird
	public void createBird( Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData )
	{
		priority_ = 2;
		
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		
		initPathData = pathData;
		
		// Physics defaults from the object's data; createBirdGeneric uses them for damping,
		// gravity and fixture density, friction and restitution.
		loadPhysicsSettingsFrom( gameObjectData, ref initPhysics, true );
		
		active_ = true;
		
		// initialise simple animation
		createSimpleAnimation();
		
		// initialise contact delay
		if( gameObjectData.objectForKey("contact_delay") != null ) {
			// A single "contact_delay" wins over a min/max pair and gives a fixed delay with zero
			// range.
			contactDelayMin_ = gameObjectData.objectForKey("contact_delay").floatValue();
			contactDelayMax_ = contactDelayMin_;
			contactDelayRange_ = 0.0f;
		}
		else if( gameObjectData.objectForKey("contact_delay_min") != null && gameObjectData.objectForKey("contact_delay_max") != null ) {
			// Both keys must be present; for example, min 0.5 and max 1.5 give a range of 1.0, so
			// each reset gives 0.5 plus the random factor times 1.0.
			contactDelayMin_ = gameObjectData.objectForKey("contact_delay_min").floatValue();
			contactDelayMax_ = gameObjectData.objectForKey("contact_delay_max").floatValue();
			contactDelayRange_ = contactDelayMax_ - contactDelayMin_;
		}
		else {
			// With no delay keys, the default is a fixed one second between hits.
			contactDelayMin_ = 1.0f;
			contactDelayMax_ = 1.0f;
			contactDelayRange_ = 0.0f;
		}
		// Starts the countdown at creation, so a freshly spawned bird cannot hit during its first
		// delay.
		resetContactDelay();
		
		NSDictionary contactEffectData = (NSDictionary)gameObjectData.objectForKey("contact_effect");
		if( contactEffectData != null ) {
			contactEffect_ = SimpleEffect.simpleEffectWithDictionary( contactEffectData );
		}
		
		NSDictionary contactAnimationData = (NSDictionary)gameObjectData.objectForKey("contact_animation");
		if( contactAnimationData != null ) {
			// The contact animation is named after typeName_, so each bird type gets its own name.
			string contactAnimationName = string.Format( "{0}_contact_animation", typeName_ );
			contactAnimation_ = AnimationUtils.createSimpleAnimation_animationData_baseImageName( contactAnimationName, contactAnimationData, null );
		}
		
		NSDictionary contactEffectorData = (NSDictionary)gameObjectData.objectForKey("contact_effector");
		if( contactEffectorData != null ) {
			contactEffector_ = SimpleEffector.simpleEffectorWithDictionary( contactEffectorData );
		}
		
		NSDictionary contactSoundEffectData = (NSDictionary)gameObjectData.objectForKey("contact_sound_effect");
		if( contactSoundEffectData != null ) {
			contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary( contactSoundEffectData );
		}
		
		nectarDropletsPenalty_ = 0;
		if( gameObjectData.objectForKey("nectar_penalty") != null ) {
			float penaltyNectar = gameObjectData.objectForKey("nectar_penalty").floatValue();
			// Penalties of zero or less leave the penalty at 0; positive nectar amounts are
			// converted to droplets and cast to uint.
			if( penaltyNectar > 0.0f ) { nectarDropletsPenalty_ = (uint)BeeLeader.NECTAR_TO_DROPLETS( penaltyNectar ); }
		}
		
		NSDictionary projectileData = (NSDictionary)gameObjectData.objectForKey("projectile");
		if( projectileData != null ) {
			projectile_ = ProjectileData.componentWithDictionary( projectileData );
		}
		
		NSDictionary projectileEffectData = (NSDictionary)gameObjectData.objectForKey("projectile_effect");
		if( projectileEffectData != null ) {
			projectileEffect_ = SimpleEffect.simpleEffectWithDictionary( projectileEffectData );
		}
		
		NSDictionary animationStaminaData = (NSDictionary)gameObjectData.objectForKey("animation_stamina");
		if( animationStaminaData != null ) {
			animationStamina_ = Stamina.componentWithDictionary( animationStaminaData );
		}
		
		NSDictionary movementStaminaData = (NSDictionary)gameObjectData.objectForKey("movement_stamina");
		if( movementStaminaData != null ) {
			movementStamina_ = Stamina.componentWithDictionary( movementStaminaData );
		}
		
		// Every listed type builds the same way; any other type only logs a warning, and no sprite
		// or body is created.
		switch( type_ ) {
		    
		case 220:
		case 221:
		case 222:
		case 223:
		case 224:
		case 225:
		case 226:
		case 227:
		case 228:
		case 229:
			createBirdGeneric();
			break;

		case 245:
		case 246:
		case 247:
			createBirdGeneric();
			break;
			
		case 252:
		case 253:
		case 254:
			createBirdGeneric();
			break;

		default:
			Cocos2D.ccMacros.CCLOGWARN( string.Format("Bird type {0} not supported!",type_) );
			break;
		}
		
	}
	
	
	// createBirdGeneric
	public void createBirdGeneric()
	{
		// sprite
		if( animation_ == null ) {
			// With no animation, a still frame named from imageName_ is used; otherwise the sprite
			// starts on the animation's first frame.
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName( string.Format("{0}.png",imageName_) );
		}
		else {
			// sprite image
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrame( ((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame );
			// play animation
			if( animationStamina_ != null ) {
				// The animation stamina's current state decides whether the animation starts
				// playing; without stamina, it always plays.
				if( animationStamina_.active ) { playSimpleAnimationWithSprite( physicsSprite_ ); }
				else { stopSimpleAnimationWithSprite( physicsSprite_ ); }
			}
			else { playSimpleAnimationWithSprite( physicsSprite_ ); }
		}
		
		// turret
		string turretImageName = (string)gameObjectData.objectForKey("turret_image_name");
		if( turretImageName != null ) {
			// Turret position and anchor are read as point strings and given in pixels.
			Vector2 turretPosition = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_position"));
			Vector2 turretAnchorPoint = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("turret_anchor_point"));
			CCAnimation turretAnimation = AnimationUtils.createSimpleAnimation_animationData_baseImageName( turretImageName, (NSDictionary)gameObjectData.objectForKey("turret_animation"), turretImageName );
			if( turretAnimation == null ) { turretSprite_ = CCSprite.spriteWithSpriteFrameName( string.Format("{0}.png", turretImageName) ); }
			else { turretSprite_ = CCSprite.spriteWithSpriteFrame( ((CCAnimationFrame)turretAnimation.frames.objectAtIndex(0)).spriteFrame ); }
			CGSize turretSize = turretSprite_.contentSize();
			// Converts the pixel anchor to the normalised anchor that cocos2d expects; for
			// example, an anchor of (10,5) on a 40x20 turret becomes (0.25,0.25).
			turretSprite_.anchorPoint = CGPointExtension.ccp( turretAnchorPoint.x/turretSize.width, turretAnchorPoint.y/turretSize.height );
			// A child's coordinates start at its parent's bottom-left corner, so adding half the
			// bird's size measures turret_position from the bird's centre.
			Vector2 halfSpriteSize = CGPointExtension.ccpMult( CGPointExtension.ccpFromSize(physicsSprite_.contentSize()), 0.5f );
			turretSprite_.position = CGPointExtension.ccpAdd( turretPosition, halfSpriteSize );
			AnimationUtils.playSimpleAnimationWith_sprite_loop( turretAnimation, turretSprite_, true );
			physicsSprite_.addChild( turretSprite_ );
			// Flip defaults to false when the key is missing.
			flipTurret_ = (gameObjectData.objectForKey("turret_flip_y")!=null) ? gameObjectData.objectForKey("turret_flip_y").boolValue() : false;
		}
		
		// body definition
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		// The body starts dynamic and is switched to static below if no movement is created.
		bodyDef.type = b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = initPhysics.linearDamping;
		bodyDef.angularDamping = initPhysics.angularDamping;
		bodyDef.gravityScale = initPhysics.gravityScale;
		// Pixel position is converted to physics units, and rotation from degrees to radians.
		bodyDef.position.Set( PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y) );
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS( initBasic.rotation );
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody( bodyDef );
		physicsSprite_.body = body;
		
		// set body binding
		physicsSprite_.physicsSystemBinding.type = 8;
		// Lets the contact listener find this game object from the body.
		physicsSprite_.physicsSystemBinding.gameObject = this;
		
		// create fixtures
		NSArray fixturesData = (NSArray)gameObjectData.objectForKey("fixtures");
		// The "fixtures" array is iterated without a null check, so the data must provide it.
		foreach( NSDictionary fixtureData in fixturesData ) {
			PhysicsUtils.parseFixtureForBody( body, fixtureData,
					 null, null,
					 initPhysics.density, initPhysics.friction, initPhysics.restitution,
					 (Int16)(-2), 64,
					 2 );
		}
		
		// initialise contact sensor
		b2Fixture fixture = body.GetFixtureList();
		// Any sensor among the regular fixtures marks the bird as having a contact sensor and
		// carries the sprite binding; dealloc uses the flag to leave enemySensorContactList.
		while( fixture != null ) {
			if( fixture.IsSensor() ) {
				hasContactSensor_ = true;
				fixture.SetUserData( physicsSprite_.physicsSystemBinding );
			}
			fixture = fixture.GetNext();
		}
		
		// create fixtures
		NSArray visionFixturesData = (NSArray)gameObjectData.objectForKey("vision_fixtures");
		// Vision fixtures are added after the contact sensors, so both kinds sit on the same body.
		if( visionFixturesData != null ) {
			hasVisionSensor_ = true;
			physicsVisionBinding_.type = 9;
			physicsVisionBinding_.gameObject = this;
			foreach( NSDictionary fixtureData in visionFixturesData ) {
				PhysicsUtils.parseFixtureForBody( body, fixtureData,
						 null, null,
						 initPhysics.density, initPhysics.friction, initPhysics.restitution,
						 (Int16)(-2), 32768,
						 2 );
			}
			
			// initialise contact sensor
			fixture = body.GetFixtureList();
			// Sensors tagged in the first loop already have user data and are skipped, so only
			// sensors added here get the vision binding.
			while( fixture != null ) {
				if( fixture.IsSensor() && fixture.GetUserData() == null ) {
					fixture.SetUserData( physicsVisionBinding_ );
				}
				fixture = fixture.GetNext();
			}
		}
		
		// add body to system
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync( body );
		
		// synchronise physicsSprite with body
		physicsSprite_.synchronise();

		// movement node
		movementNode_ = CCNode.node();
		movementNode_.position = physicsSprite_.position;
		movementNode_.rotation = physicsSprite_.rotation;
		
		// movement
		movement_ = createMovementForNode( movementNode_, initPathData );
		// Without movement, the body becomes static and leaves the physics system; moving bodies
		// are registered with the auto-stop controller instead, and dealloc mirrors both choices.
		if( movement_ == null ) {
			movementNode_ = null;
			
			// make static
			body.SetType(b2BodyType.b2_staticBody);
			
			// remove from system
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync( body );
			
		}
		else {
			BeeLeaderGameLayer.currentGameLayer().autoStopController.addBody( body );
		}
		
		// add to batch node
		CCSpriteBatchNode batchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer( physicsSprite_.texture, 2 );
		batchNode.addChild( physicsSprite_ );
	}
	
	
	
	// resetContactDelay
	public void resetContactDelay()
	{
		// Gives min plus the random factor times the range, so a fixed delay (range 0) always
		// comes back as min.
		contactDelay_ = contactDelayMin_ + MathUtils.MBRANDOM_0_1() * contactDelayRange_;
	}
	
	
	
	// fireProjectile
	public void fireProjectile()
	{
		// projectile position
		Vector2 projectilePosition;
		// Spawns at the turret's anchor, converted into the bird's parent space so the point
		// matches the bird's own position; without a turret, the bird's position is used.
		if( turretSprite_ != null ) { projectilePosition = physicsSprite_.parent.convertToNodeSpaceAR( turretSprite_.convertToWorldSpaceAR(CGGeometry.CGPointZero) ); }
		else { projectilePosition = physicsSprite_.position; }
		if( projectile_.HasOffset ) {
			Vector2 offset;
			// Range mode picks a random length up to the offset's length and a random direction
			// over a full circle.
			if( projectile_.UseOffsetAsRange ) {
				// random
				float mag = MathUtils.MBRANDOM_0_1() * CGPointExtension.ccpLength(projectile_.Offset);
				offset = CGPointExtension.ccpMult( CGPointExtension.ccpNormalize(projectile_.Offset), mag );
				offset = CGPointExtension.ccpRotateByAngle( offset, CGGeometry.CGPointZero, MathUtils.MBRANDOM_0_1() * (2.0f * Mathf.PI) );
			}
			else {
				// fixed
				if( turretSprite_ != null ) { offset = CGPointExtension.ccpRotateByAngle( projectile_.Offset, CGPointExtension.ccp(0.0f,0.0f), ccMacros.CC_DEGREES_TO_RADIANS( BeeLeader.NODE_TO_WORLD_ROTATION( physicsSprite_.rotation + turretSprite_.rotation ) ) ); }
				else { offset = CGPointExtension.ccpRotateByAngle( projectile_.Offset, CGGeometry.CGPointZero, ccMacros.CC_DEGREES_TO_RADIANS( BeeLeader.NODE_TO_WORLD_ROTATION( physicsSprite_.rotation ) ) ); }
			}
			projectilePosition = CGPointExtension.ccpAdd( projectilePosition, offset );
		}
		
		// create projectile
		Projectile projectile = InstantiateWithType<Projectile>( projectile_.Type, projectilePosition, BeeLeader.NODE_TO_WORLD_ROTATION(physicsSprite_.rotation), 1.0f, 1.0f );
		Level.currentLevel().addProjectile( projectile );
		
		// fire effect
		if( projectileEffect_ != null ) { projectileEffect_.showAtRotation( projectilePosition, physicsSprite_.rotation ); }

		// bee body & position
		b2Body beeBody = BeeLeaderGameLayer.currentGameLayer().beeLeader.body;
		// The target is computed in physics units from the bee leader's body.
		Vector2 beePosition = beeBody.GetPosition();
		
		// lead
		if( projectile_.TargetLeadTime > 0.00001f ) {
			Vector2 beeLinearVelocity = beeBody.GetLinearVelocity();
			beePosition += projectile_.TargetLeadTime * beeLinearVelocity;
		}
		
		// offset
		Vector2 targetOffset = projectile_.TargetOffset;
		// The target offset is turned by the bee position's angle about the origin minus a quarter
		// turn, so an offset is applied unturned when the bee sits straight above the origin.
		Vector2 rotatedOffset = MathUtils.rotateVec2AroundPivotByAngle( targetOffset, Vector2.zero, MathUtils.angleRadsAtXY( beePosition.x, beePosition.y ) - Mathf.PI/2.0f );
		beePosition += rotatedOffset;
		
		// linear velocity
		Vector2 velocity = beePosition - projectile.PhysicsSprite.body.GetPosition();
		velocity.Normalize();
		velocity *= projectile_.randomVelocity();
		projectile.PhysicsSprite.body.SetLinearVelocity( velocity );
		
		// angular velocity
		projectile.PhysicsSprite.body.SetAngularVelocity( projectile_.randomAngularVelocity() );
		
		// reset projectile delay
		projectile_.resetDelay();
	}
	
	
	// update
	public override void update( float dt )
	{
		base.update( dt );
		
		// update delay
		contactDelay_ -= dt;
		
		// update projectile
		if( projectile_ != null ) { projectile_.update( dt ); }
		
		// update animation
		if( isStriking_ ) {
			// Once the contact animation is over, the idle animation resumes and the stamina is
			// forced active so it does not stop it straight away.
			CCAnimate animate = AnimationUtils.getSimpleAnimation( physicsSprite_ );
			if( animate == null ) {
				isStriking_ = false;
				if( animationStamina_ != null ) { animationStamina_.active = true; }
				playSimpleAnimationWithSprite( physicsSprite_ );
			}
		}
		else if( animationStamina_ != null ) {
			// When the stamina update returns true, the active flag decides whether the idle
			// animation plays or stops.
			if( animationStamina_.update( dt ) == true ) {
				if( animationStamina_.active == true ) { playSimpleAnimationWithSprite( physicsSprite_ ); }
				else { stopSimpleAnimationWithSprite( physicsSprite_ ); }
			}
		}
		
		// update movement
		if( movement_ != null ) {
			// update movement stamina
			if( movementStamina_ != null ) {
				bool recharged = movementStamina_.update( dt ); 
				if( movementStamina_.active == true ) {
					// While active, a true return from the stamina update picks a new random
					// direction; while inactive, movement gets only the paused update.
					if( recharged == true ) { movement_.useRandomDirection(); }
					movement_.update( dt );
				}
				else {
					movement_.updateSystemPaused( dt );
				}
			}
			else {
				movement_.update( dt );
			}
			
			// update physics sprite
			Vector2 position = physicsSprite_.body.GetPosition();
			float rotation = BeeLeader.WORLD_TO_NODE_ROTATION( ccMacros.CC_RADIANS_TO_DEGREES(physicsSprite_.body.GetAngle()) );
			
			Vector2 posTarget;
			// The velocity that closes the whole gap in one physics step; for example, a 0.05 unit
			// gap at 60 steps per second gives 3 units per second.
			posTarget.x = PhysicsSystem.PIXELS_TO_PHYSICS(movementNode_.position.x) - position.x;
			posTarget.y = PhysicsSystem.PIXELS_TO_PHYSICS(movementNode_.position.y) - position.y;
			posTarget *= Constants.PHYSICS_SYSTEM_TIMESTEPS_PER_SEC;
			
			// The same rule for rotation: the shortest angle difference in degrees, turned into
			// world radians and multiplied by the step rate.
			float angleTarget = ccMacros.CC_DEGREES_TO_RADIANS( BeeLeader.NODE_TO_WORLD_ROTATION( MathUtils.normalisedDiffAngleDegs(rotation,movementNode_.rotation) ) ) * Constants.PHYSICS_SYSTEM_TIMESTEPS_PER_SEC;
			
			physicsSprite_.body.SetLinearVelocity( posTarget );
			physicsSprite_.body.SetAngularVelocity( angleTarget );
			
			// Scale is copied directly, so a movement that mirrors the node mirrors the sprite.
			physicsSprite_.scaleX = movementNode_.scaleX;
			physicsSprite_.scaleY = movementNode_.scaleY;
		}

	}
	
	
	// onDayIsOver
	public override void onDayIsOver()
	{
		// An inactive bird no longer lands hits or fires, but update keeps running.
		active_ = false;
	}
	
	
	public void playContactAnimation()
	{
		// A contact during the strike animation does not restart it; the animation plays once
		// without looping.
		if( contactAnimation_ != null && !isStriking_ ) {
			isStriking_ = true;
			AnimationUtils.playSimpleAnimationWith_sprite_loop( contactAnimation_, physicsSprite_, false );
		}
	}
	
	
	public uint contactPlayer()
	{
		// Returns the penalty for the caller to apply, or 0 when no hit lands. Resetting the delay
		// first makes further contacts inside the window return 0; with a fixed delay of 1, that
		// is about one second.
		if( active_ && contactDelay_ <= 0.0f ) {
			resetContactDelay();
			Player player = Player.currentPlayer();
			if( contactEffect_ != null ) { contactEffect_.showAtRotation( player.BeeLeaderSprite.position, physicsSprite_.rotation ); }
			if( contactEffector_ != null ) { contactEffector_.applyFromBodyToBody( physicsSprite_.body, player.BeeLeaderBody ); }
			if( contactSoundEffect_ != null ) { contactSoundEffect_.play(); }
			playContactAnimation();
			player.StatBirdHits++;
			return NectarDropletsPenalty;
		}
		return 0;
	}
	
	
	public uint sensorContactPlayer()
	{
		// Shares contactDelay_ with contactPlayer, so a body contact and a sensor contact cannot
		// both land within one delay window.
		if( active_ && contactDelay_ <= 0.0f ) {
			resetContactDelay();
			Player player = Player.currentPlayer();
			if( contactEffect_ != null ) { contactEffect_.showAtRotation( player.BeeLeaderSprite.position, physicsSprite_.rotation ); }
			if( contactEffector_ != null ) { contactEffector_.applyFromBodyToBody( physicsSprite_.body, player.BeeLeaderBody ); }
			if( contactSoundEffect_ != null ) { contactSoundEffect_.play(); }
			playContactAnimation();
			player.StatBirdHits++;
			return NectarDropletsPenalty;
		}
		return 0;
	}
	
	
	public void visionContactPlayer()
	{
		// The turret aims on every vision contact, even while the bird is inactive or the
		// projectile is cooling down.
		updateTurret();
		
		if( active_ && projectile_ != null && projectile_.Delay <= 0.0f ) {
			fireProjectile();
		}
		
	}
	

	
	// updateTurret
	public void updateTurret()
	{
		if( turretSprite_ != null ) {
			Vector2 absPos = physicsSprite_.parent.convertToNodeSpaceAR( turretSprite_.convertToWorldSpaceAR(CGGeometry.CGPointZero) );
			Vector2 posDiff = CGPointExtension.ccpSub( Player.currentPlayer().BeeLeaderSprite.position, absPos );
			// Turns the angle to the bee into a rotation relative to the bird, adding 180 degrees
			// when exactly one axis is mirrored; for example, scaleX -1 with scaleY 1 adds 180.
			turretSprite_.rotation = BeeLeader.WORLD_TO_NODE_ROTATION( MathUtils.angleDegsAtPoint(posDiff) ) - physicsSprite_.rotation + ( ((physicsSprite_.scaleX<0.0f) == (physicsSprite_.scaleY<0.0f)) ? 0.0f : 180.0f );
			// A negative cosine means the turret points into the left half, where flipping scaleY
			// keeps it upright.
			if( flipTurret_ ) { turretSprite_.scaleY = (MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(turretSprite_.rotation))<0.0f) ? -1.0f : 1.0f; }
		}
	}
	
	
	
	// destroy
	public void destroy()
	{
		// Shares all teardown with dealloc.
		dealloc();
	}

}
