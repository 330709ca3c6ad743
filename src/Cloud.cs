/*
 * Creates cloud enemies: kinematic sensor bodies that can follow a path. When the player touches
 * one after its cooldown, it plays effects, applies an effector, counts a hit stat and returns a
 * nectar droplet penalty. Both init paths reach createCloud, which loads physics, contact timing,
 * optional effects and the penalty, then dispatches on type_ to one of the builders. Every builder
 * creates the sprite and body and points sensor fixtures at a binding that names this cloud. It
 * then attaches movement and adds the sprite to a batch node. Each update counts the cooldown down
 * and drives the movement, and sensorContactPlayer gates on active_ and that cooldown.
 */
using UnityEngine;
using System.Collections.Generic;
using Foundation;
using ApplicationServices;
using Cocos2D;
using Box2D.Dynamics;
using Box2D.Common;

public class Cloud : BLGameObject, GameObjectProtocol, EnemyProtocol {
	/// <summary>
	/// Set true by createCloud and false by onDayIsOver. While false, sensorContactPlayer returns 0
	/// and triggers nothing.
	/// </summary>
	protected bool active_ = false;
	/// <summary>
	/// Penalty in droplets returned per counted sensor contact; 0 when the data gives none or a
	/// non-positive value.
	/// </summary>
	protected uint nectarDropletsPenalty_ = 0;
	
	// effects and animations //
	protected float contactDelay_ = 0.0f;
	/// <summary>
	/// contactDelay_ is the live cooldown. Min, max and range describe the interval each reset
	/// draws from, with range = max − min.
	/// </summary>
	protected float contactDelayMin_ = 0.0f;
	protected float contactDelayMax_ = 0.0f;
	protected float contactDelayRange_ = 0.0f;
	protected SimpleEffect contactEffect_ = null;
	/// <summary>
	/// Set only by createLightningCloud. When non-null, each counted contact also shows a lightning
	/// bolt aimed at the player.
	/// </summary>
	protected SimpleEffect lightningEffect_ = null;
	protected CCAnimation contactAnimation_ = null;
	protected SimpleEffector contactEffector_ = null;
	protected SimpleSoundEffect contactSoundEffect_ = null;
	
	/// <summary>
	/// Null when no movement was created for the path data. update then skips movement and body
	/// sync.
	/// </summary>
	protected MovementProtocol movement_ = null;
	protected PhysicsSprite physicsSprite_ = null;
	
	// PATH DATA //
	static NSDictionary initPathData = null;
	
	/// <summary>
	/// initBasic and initPathData are static scratch shared by all clouds. createCloud fills them
	/// and the builders read them, so they are only meaningful during one creation.
	/// </summary>
	static BLGameObject.GameObjectBasicData initBasic = new BLGameObject.GameObjectBasicData();
	
	static BLGameObject.GameObjectPhysicsData initPhysics = new BLGameObject.GameObjectPhysicsData();
	
	// getters and setters //
	public bool Active {get{return active_; }set{active_ = value;}}
	public uint NectarDropletsPenalty {get{return nectarDropletsPenalty_; }set{nectarDropletsPenalty_ = value;}}
	public MovementProtocol Movement {get{return movement_;}set{movement_ = value;}}
	public PhysicsSprite PhysicsSprite {get{return physicsSprite_;}}
	
	protected override void initWithGameData(NSDictionary cloudGameData) {
		base.initWithGameData(cloudGameData);
		createCloudWithGameData(cloudGameData);
	}
	
	/// <summary>
	/// This variant passes the path dictionary through directly; the data variant reads it from
	/// "linear_path_data".
	/// </summary>
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData) {
		base.initWithType(type, position, rotation, scaleX, scaleY, pathData);
		createCloud(position, rotation, scaleX, scaleY, pathData);
	}
	
	public override void dealloc() {
		// The cloud leaves the listener's enemySensorContactList only when autoDestroyAllBodies is
		// true.
		if(global::PhysicsSprite.autoDestroyAllBodies()) {
			BeeLeaderGameLayer.currentGameLayer().gameContactListener.enemySensorContactList.Remove(this);
		}
		// Cleanup is true, unlike Cart. Cocos2d cleanup stops the sprite's running actions,
		// including the looping animation.
		physicsSprite_.removeFromParentAndCleanup(true);
		base.dealloc();
	}
	
	public void createCloudWithGameData(NSDictionary cloudGameData) {
		BLGameObject.GameObjectBasicData basic = new BLGameObject.GameObjectBasicData();
		loadGameObjectSettingsFrom(cloudGameData, ref basic, true);
		// May be null when the level gives no path; it is passed through unchanged.
		NSDictionary pathData = (NSDictionary)cloudGameData.objectForKey("linear_path_data");
		createCloud(basic.position, basic.rotation, basic.scaleX, basic.scaleY, pathData);
	}
	
	public void createCloud(Vector2 position, float rotation, float scaleX, float scaleY, NSDictionary pathData) {
		priority_ = 2;
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		initPathData = pathData;
		// Physics settings come from the top level of gameObjectData. Only density, friction,
		// restitution and gravityScale are used below.
		loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);
		
		active_ = true;
		
		// Runs before the type builders, which choose between a static frame and the first frame
		// of animation_.
		createSimpleAnimation();
		// Precedence: a single "contact_delay" fixes the cooldown. Otherwise both min and max are
		// needed. If either is missing, both fall back to 1. Example: min 2, max 5 gives range 3,
		// so each reset lands between 2 and 5, in the same units as dt.
		if(gameObjectData.objectForKey("contact_delay") != null) {
			contactDelayMin_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay"));
			contactDelayMax_ = contactDelayMin_;
			contactDelayRange_ = 0;
		}
		else if(gameObjectData.objectForKey("contact_delay_min") != null && gameObjectData.objectForKey("contact_delay_max") != null) {
			contactDelayMin_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay_min"));
			contactDelayMax_ = NSValueExtensions.floatValue(gameObjectData.objectForKey("contact_delay_max"));
			contactDelayRange_ = contactDelayMax_ - contactDelayMin_;
		}
		else {
			contactDelayMin_ = 1.0f;
			contactDelayMax_ = 1.0f;
			contactDelayRange_ = 0;
		}
		// The first counted contact also waits one full drawn delay after creation.
		resetContactDelay();
		NSDictionary contactEffectData = (NSDictionary)gameObjectData.objectForKey("contact_effect");
		if(contactEffectData != null) {
			contactEffect_ = SimpleEffect.simpleEffectWithDictionary(contactEffectData);
		}
		// CONTACT ANIMATION
		NSDictionary contactAnimationData = (NSDictionary)gameObjectData.objectForKey("contact_animation");
		if(contactAnimationData != null) {
			// The animation name is built from typeName_, so clouds of one type share the name.
			string animationName = string.Format("{0}_contact_animation", typeName_);
			contactAnimation_ = AnimationUtils.createSimpleAnimation_animationData_baseImageName(animationName, contactAnimationData, null);
		}
		NSDictionary contactEffectorData = (NSDictionary)gameObjectData.objectForKey("contact_effector");
		if(contactEffectorData != null) {
			contactEffector_ = SimpleEffector.simpleEffectorWithDictionary(contactEffectorData);
		}
		NSDictionary contactSoundEffectData = (NSDictionary)gameObjectData.objectForKey("contact_sound_effect");
		if(contactSoundEffectData != null) {
			contactSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary(contactSoundEffectData);
		}
		// Reset before reading, so a missing or non-positive "nectar_penalty" leaves 0 rather than
		// a previous value.
		nectarDropletsPenalty_ = 0;
		if(gameObjectData.objectForKey("nectar_penalty") != null) {
			float nectarPenalty = NSValueExtensions.floatValue(gameObjectData.objectForKey("nectar_penalty"));
			if(nectarPenalty > 0.0f) {
				nectarDropletsPenalty_ = (uint)((BeeLeader.NECTAR_TO_DROPLETS(nectarPenalty)));
			}
		}
		
		// Types 206–208 load a lightning effect and then build like the generic cloud. Unlisted
		// types log a warning and leave physicsSprite_ null.
		switch(type_) {
			case 200:
			case 201:
			case 202:
			case 210:
			case 211:
			case 212:
			case 213:
			case 214:
			case 215:
			case 217:
				createCloudGeneric();
				break;
			case 203:
			case 204:
			case 205:
				createRainCloud();
				break;
			case 206:
			case 207:
			case 208:
				createLightningCloud();
				break;
			case 250:
				createLightningCloudType1();
				break;
			case 251:
				createStormCloudType1();
				break;
			default:
				ccMacros.CCLOGWARN(string.Format("Cloud type {0} not supported!", type_));
				break;
		}
	}
	
	public void createCloudGeneric() {
		// With no animation the sprite shows the static "<imageName_>.png" frame; otherwise it
		// starts on the animation's first frame and plays it.
		if(animation_ == null) {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
		}
		else {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
			playSimpleAnimationWithSprite(physicsSprite_);
		}
		// BODY
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_kinematicBody;
		bodyDef.gravityScale = initPhysics.gravityScale;
		// Pixels are converted to physics units and degrees to radians, as in the other builders.
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = body;
		// Types 213–215 get a HideSensor binding and different fixture filter values below; every
		// other type handled here uses binding type 8.
		if(type_ == 213 || type_ == 214 || type_ == 215) {
			physicsSprite_.physicsSystemBinding.type = PhysicsSystemBindingType.HideSensor;
		}
		else {
			physicsSprite_.physicsSystemBinding.type = 8;
		}
		physicsSprite_.physicsSystemBinding.gameObject = this;
		// FIXTURES
		NSArray fixtureData = (NSArray)gameObjectData.objectForKey("fixtures");
		// Each array element is cast to NSDictionary, so every entry in "fixtures" must be a
		// dictionary.
		foreach(NSDictionary fixture in fixtureData) {
			if(type_ == 213 || type_ == 214 || type_ == 215) {
				PhysicsUtils.parseFixtureForBody(body, fixture, null, null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (short)(-3), (ushort)(32), (ushort)(2));
			}
			else {
				PhysicsUtils.parseFixtureForBody(body, fixture, null, null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (short)(-2), (ushort)(64), (ushort)(2));
			}
		}
		// Only sensor fixtures carry the binding, whose gameObject is this cloud. A sensor contact
		// can therefore be traced back to this cloud, while solid fixtures carry no user data
		// here.
		for(b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext()) {
			if(fixture.IsSensor()) {
				fixture.SetUserData(physicsSprite_.physicsSystemBinding);
			}
		}
		// The movement is built around the sprite node. After it exists, synchroniseBody brings
		// the body in line with the sprite, and update repeats that after each movement step.
		physicsSprite_.synchronise();
		movement_ = createMovementForNode(physicsSprite_, initPathData);
		if(movement_ != null) {
			physicsSprite_.synchroniseBody();
		}
		// Every cloud builder uses sprite layer 2 and the batch node matching the sprite's
		// texture.
		CCSpriteBatchNode spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, 2);
		spriteBatchNode.addChild(physicsSprite_);
	}
	
	public void createRainCloud() {
		if(animation_ == null) {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
		}
		else {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
			playSimpleAnimationWithSprite(physicsSprite_);
		}
		// The rain sprite is a child of the cloud sprite, so "rain_position" is relative to the
		// cloud and the rain moves with it. "rain_image_name" is used as both the animation name
		// and its base image name.
		Vector2 rainPosition = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("rain_position"));
		string rainCloudImageName = (string)gameObjectData.objectForKey("rain_image_name");
		CCAnimation rainCloudAnimation = AnimationUtils.createSimpleAnimation_animationData_baseImageName(rainCloudImageName, (NSDictionary)gameObjectData.objectForKey("rain_animation"), rainCloudImageName);
		CCSprite rainSprite = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)rainCloudAnimation.frames.objectAtIndex(0)).spriteFrame);
		rainSprite.position = rainPosition;
		// The rain loops without end, independent of the cloud's own animation.
		AnimationUtils.playSimpleAnimationWith_sprite_loop(rainCloudAnimation, rainSprite, true);
		physicsSprite_.addChild(rainSprite);
		// BODY
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_kinematicBody;
		bodyDef.gravityScale = initPhysics.gravityScale;
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = body;
		// Rain clouds always take binding type 8 and the same filter values as non-hiding generic
		// clouds.
		physicsSprite_.physicsSystemBinding.type = 8;
		physicsSprite_.physicsSystemBinding.gameObject = this;
		// FIXTURES
		NSArray fixtureData = (NSArray)gameObjectData.objectForKey("fixtures");
		foreach(NSDictionary fixture in fixtureData) {
			PhysicsUtils.parseFixtureForBody(body, fixture, null, null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (short)(-2), (ushort)(64), (ushort)(2));
		}
		for(b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext()) {
			if(fixture.IsSensor()) {
				fixture.SetUserData(physicsSprite_.physicsSystemBinding);
			}
		}
		physicsSprite_.synchronise();
		movement_ = createMovementForNode(physicsSprite_, initPathData);
		if(movement_ != null) {
			physicsSprite_.synchroniseBody();
		}
		CCSpriteBatchNode spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, 2);
		spriteBatchNode.addChild(physicsSprite_);
	}
	
	public void createLightningCloud() {
		// The effect is loaded before the generic build; sensorContactPlayer only draws a bolt
		// when this is non-null.
		lightningEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("lightning_effect"));
		createCloudGeneric();
	}
	
	/// <summary>
	/// Builds the same way as createCloudGeneric's non-hiding branch. No lightning effect is
	/// loaded, so no bolt is shown on contact.
	/// </summary>
	public void createLightningCloudType1() {
		if(animation_ == null) {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
		}
		else {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
			playSimpleAnimationWithSprite(physicsSprite_);
		}
		// BODY
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_kinematicBody;
		bodyDef.gravityScale = initPhysics.gravityScale;
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = body;
		physicsSprite_.physicsSystemBinding.type = 8;
		physicsSprite_.physicsSystemBinding.gameObject = this;
		// FIXTURES
		NSArray fixtureData = (NSArray)gameObjectData.objectForKey("fixtures");
		foreach(NSDictionary fixture in fixtureData) {
			PhysicsUtils.parseFixtureForBody(body, fixture, null, null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (short)(-2), (ushort)(64), (ushort)(2));
		}
		for(b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext()) {
			if(fixture.IsSensor()) {
				fixture.SetUserData(physicsSprite_.physicsSystemBinding);
			}
		}
		physicsSprite_.synchronise();
		movement_ = createMovementForNode(physicsSprite_, initPathData);
		if(movement_ != null) {
			physicsSprite_.synchroniseBody();
		}
		CCSpriteBatchNode spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, 2);
		spriteBatchNode.addChild(physicsSprite_);
	}
	
	/// <summary>
	/// Identical steps to createLightningCloudType1, with binding type 8 and the same filter
	/// values.
	/// </summary>
	public void createStormCloudType1() {
		if(animation_ == null) {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
		}
		else {
			physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
			playSimpleAnimationWithSprite(physicsSprite_);
		}
		// BODY
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_kinematicBody;
		bodyDef.gravityScale = initPhysics.gravityScale;
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = body;
		physicsSprite_.physicsSystemBinding.type = 8;
		physicsSprite_.physicsSystemBinding.gameObject = this;
		// FIXTURES
		NSArray fixtureData = (NSArray)gameObjectData.objectForKey("fixtures");
		foreach(NSDictionary fixture in fixtureData) {
			PhysicsUtils.parseFixtureForBody(body, fixture, null, null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (short)(-2), (ushort)(64), (ushort)(2));
		}
		for(b2Fixture fixture = body.GetFixtureList(); fixture != null; fixture = fixture.GetNext()) {
			if(fixture.IsSensor()) {
				fixture.SetUserData(physicsSprite_.physicsSystemBinding);
			}
		}
		physicsSprite_.synchronise();
		movement_ = createMovementForNode(physicsSprite_, initPathData);
		if(movement_ != null) {
			physicsSprite_.synchroniseBody();
		}
		CCSpriteBatchNode spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, 2);
		spriteBatchNode.addChild(physicsSprite_);
	}
	
	public void resetContactDelay() {
		// Draws from min to min + range. With min 2, range 3 and a random value of 0.5, the delay
		// becomes 3.5.
		contactDelay_ = contactDelayMin_ + (MathUtils.MBRANDOM_0_1() * contactDelayRange_);
	}
	
	public override void update(float dt) {
		base.update(dt);
		// The cooldown keeps going negative while no contact is counted; any value at or below
		// zero counts as ready.
		contactDelay_ -= dt;
		if(movement_ != null) {
			movement_.update(dt);
			// After the movement moves the sprite, the body is brought along so sensor contacts
			// follow the visible cloud.
			physicsSprite_.synchroniseBody();
		}
	}
	
	public override void onDayIsOver() {
		// Nothing here re-enables the cloud except createCloud or the Active setter.
		active_ = false;
	}
	
	public void playContactAnimation() {
		if(contactAnimation_ != null) {
			AnimationUtils.playSimpleAnimationSequenceAnimation2WithSpriteLoop(contactAnimation_, animation_, physicsSprite_, true);
		}
	}
	
	public uint contactPlayer() {
		// Solid contact never costs anything; only sensor contact can return a penalty.
		return 0;
	}
	
	public uint sensorContactPlayer() {
		if(active_ == true && contactDelay_ <= 0.0f) {
			// The cooldown restarts before any effect plays, so the next counted contact waits a
			// full new delay.
			resetContactDelay();
			Player player = Player.currentPlayer();
			// The contact effect, effector and sound are each optional and skipped when the
			// cloud's data does not define them.
			if(contactEffect_ != null) {
				contactEffect_.showAtRotation(player.BeeLeaderSprite.position, physicsSprite_.rotation);
			}
			if(contactEffector_ != null) {
				contactEffector_.applyFromBodyToBody(physicsSprite_.body, player.BeeLeaderBody);
			}
			if(contactSoundEffect_ != null) {
				contactSoundEffect_.play();
			}
			if(lightningEffect_ != null) {
				// Aims from the cloud to the player. When the two positions coincide, the angle is
				// undefined, so the vector falls back to straight down (0,-1).
				Vector2 toPlayerVector = CGPointExtension.ccpSub(player.BeeLeaderSprite.position, physicsSprite_.position);
				if(CGPointExtension.ccpLengthSQ(toPlayerVector) <= 0.00001f) {
					toPlayerVector = CGPointExtension.ccp(0.0f, -1.0f);
				}
				float lightningRotation = BeeLeader.WORLD_TO_NODE_ROTATION(MathUtils.angleDegsAtPoint(toPlayerVector)+90);
				CCSprite effectSprite = lightningEffect_.showAtRotation(physicsSprite_.position, lightningRotation);
				// A wrapper object is inserted between the effect sprite and its parent. The
				// (-15,-75) shift goes on the wrapper, leaving the sprite's own transform as
				// showAtRotation set it.
				GameObject parentGameObject = new GameObject();
				parentGameObject.transform.parent = effectSprite.transform.parent;
				parentGameObject.transform.localPosition = Vector3.zero;
				parentGameObject.transform.localRotation = Quaternion.identity;
				effectSprite.transform.parent = parentGameObject.transform;
				parentGameObject.transform.localPosition += (Vector3)CGPointExtension.ccp(-15.0f, -75.0f);
			}
			playContactAnimation();
			// Only these four type groups increment a stat. Types 213–217, 250 and 251 still apply
			// the penalty but count no hit.
			switch(type_) {
				case 200:
				case 201:
				case 202:
					player.StatCloudHits++;
					break;
				case 203:
				case 204:
				case 205:
					player.StatRainHits++;
					break;
				case 210:
				case 211:
				case 212:
					player.StatTornadoHits++;
					break;
				case 206:
				case 207:
				case 208:
					player.StatLightningHits++;
					break;
			}
			// The penalty is returned only for a counted contact; a blocked call returns 0 below.
			return nectarDropletsPenalty_;
		}
		return 0;
	}
	
	public void visionContactPlayer() {}
	
	public void destroy() {
		// Teardown goes through dealloc, which also detaches from the sensor contact list when
		// bodies are auto-destroyed.
		dealloc();
	}
}
