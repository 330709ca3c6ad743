/*
 * Creates a breakable object from level data and tracks its damage. createDestructable resets the
 * hit-point state and reads sprite frame names, sound and visual effects and the static flag. It
 * then hands off by type to a generic or a scaleable builder that creates the body and sprite.
 * AccumulatedImpulse is settable from outside, and applyDamage turns what was collected into lost
 * hit points, picks a sprite frame matching the remaining share and calls destroy at zero. destroy
 * shows the first frame, plays effects, removes the object from its parent or the level and runs
 * dealloc, which releases the body registrations and the sprite.
 */
using System.Security;
using UnityEngine; 
using Box2D.Collision;
using Box2D.Dynamics;
using Foundation;
using Cocos2D;


/// <summary>
/// Frame names run from most damaged at index 0 to intact at the last index, and the object starts
/// on the last one.
/// </summary>
public class Destructable : BLGameObject, GameObjectProtocol, DestructableProtocol
{
	protected bool	active_;
	protected bool	isStaticBody_;
	protected bool	usesGravity_;
	/// <summary>
	/// hitPoints_ counts down from maxHitPoints_ and never goes below zero. hitPointsPerc_ is their
	/// ratio, 1 when intact.
	/// </summary>
	protected float	hitPoints_;
	protected float	maxHitPoints_;
	protected float	hitPointsPerc_;
	/// <summary>
	/// Impulse below this value is ignored in each applyDamage call. Zero means any collected
	/// impulse counts.
	/// </summary>
	protected float	minImpulseToDamage_;
	protected float	accumulatedImpulse_;
	protected NSArray	spriteFrameNames_;
	/// <summary>
	/// Index of the intact frame, the frame count minus one.
	/// </summary>
	protected uint	lastSpriteFrameIndex_;
	
	protected SimpleSoundEffect	damageSoundEffect_;
	protected SimpleSoundEffect	destructionSoundEffect_;
	protected SimpleEffect	destructionEffect_;
	
	protected PhysicsSprite	physicsSprite_;
	
	
	//! these variables are used during initialization so the physics settings can be fetched and parsed automatically
	private static GameObjectBasicData initBasic;
	/// <summary>
	/// Static and shared by all instances, overwritten by each createDestructable call before a
	/// builder reads it.
	/// </summary>
	private static GameObjectPhysicsData initPhysics;
	
	
	public bool	Active {
		get {	return active_;	}
		set {	active_ = value;	}
	}
	/// <summary>
	/// Damage is allowed only while active. destroy and onDayIsOver both switch that off.
	/// </summary>
	public bool	CanBeDamaged {
		get {	return active_;	}
	}
	public float HitPoints {
		get {	return hitPoints_;	}
	}
	public float MaxHitPoints {
		get {	return maxHitPoints_;	}
	}
	public float HitPointsPerc {
		get {	return hitPointsPerc_;	}
	}
	public float MinImpulseToDamage {
		get {	return minImpulseToDamage_;	}
	}
	public float AccumulatedImpulse {
		get {	return accumulatedImpulse_;	}
		set {	accumulatedImpulse_ = value;	}
	}
	public PhysicsSprite	PhysicsSprite {
		get{	return physicsSprite_;	}
	}
	
	
	// ================================================================================
	//! @name BLGameObject methods
	// ================================================================================
	
	protected override void	initWithGameData(NSDictionary destructableGameData)
	{
		base.initWithGameData(destructableGameData);
		
		createDestructableWithGameData(destructableGameData);
	}
	protected override void	initWithType(int type, Vector2 position,float rotation,float scaleX,float scaleY)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY);
		
		createDestructable(position, rotation, scaleX, scaleY);
	}
	
	
	public Destructable()
	{
	}
	public override void	dealloc()
	{
		// Only non-static bodies were added to the gravity controller and body sync, so only those
		// are taken out again. Static bodies skip both.
		if (global::PhysicsSprite.autoDestroyAllBodies()) {
			if (usesGravity_) {
				BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSprite_.body);
			}
			if (physicsSprite_.body.GetType() != b2BodyType.b2_staticBody) {
				BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
			}
		}
		physicsSprite_.removeFromParentAndCleanup(true);
		
		base.dealloc();
	}
	public void	createDestructableWithGameData(NSDictionary destructableGameData)
	{
		var	basicData = new GameObjectBasicData();
		
		loadGameObjectSettingsFrom(destructableGameData, ref basicData, false);
		createDestructable(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY);
	}
	
	
	public void	createDestructable(Vector2 position, float rotation, float scaleX, float scaleY)
	{
		priority_ = 1;
		
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);
		
		active_ = true;
		isStaticBody_ = gameObjectData.objectForKey("is_static_body").boolValue();
		// Static bodies get neither gravity nor body sync.
		usesGravity_ = !isStaticBody_;
		
		hitPoints_ = 0.0f;
		maxHitPoints_ = 0.0f;
		hitPointsPerc_ = 0.0f;
		minImpulseToDamage_ = 0.0f;
		accumulatedImpulse_ = 0.0f;
		//! parse hit points from game data so we can know the initial and current hit points of this destructable
		float HP = gameObjectData.objectForKey("hit_points").floatValue();
		if (HP > 0.0f)
		{
			hitPoints_ = HP;
			maxHitPoints_ = HP;
			hitPointsPerc_ = 1.0f;			
			// The minimum impulse is read only when hit points exist, and only a positive value
			// replaces zero.
			if (gameObjectData.objectForKey("min_impulse_to_damage") != null)
			{
				float	minImpulseToDamage = gameObjectData.objectForKey("min_impulse_to_damage").floatValue();
				if (minImpulseToDamage > 0.0f) {
					minImpulseToDamage_ = minImpulseToDamage;
				}
			}
		}
		
		spriteFrameNames_ = (NSArray)gameObjectData.objectForKey("image_names");
		lastSpriteFrameIndex_ = (uint)(spriteFrameNames_.count() - 1);
		
		damageSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("damage_sound_effect"));
		destructionSoundEffect_ = SimpleSoundEffect.simpleSoundEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("destruction_sound_effect"));
		destructionEffect_ = SimpleEffect.simpleEffectWithDictionary((NSDictionary)gameObjectData.objectForKey("destruction_effect"));
		
		// Rock types use the scaleable builder and the other listed types use the generic one. Any
		// other type only logs a warning and gets no sprite or body.
		switch (type_) {
			case GameObjectType.Destructable_Type_RockRound_Scaleable:
			case GameObjectType.Destructable_Type_RockSquare_Scaleable:
			case GameObjectType.Destructable_Type_RockA_Scaleable:
				createDestructableScaleable();
				break;
				
			case GameObjectType.Destructable_Type_MetalAntennaTriangle:
			case GameObjectType.Destructable_Type_MetalAntennaRound:
			case GameObjectType.Destructable_Type_ComputerSquareScreen:
			case GameObjectType.Destructable_Type_MetalBarrelUpright:
			case GameObjectType.Destructable_Type_MetalBarrelOnSide:
			case GameObjectType.Destructable_Type_Traffic_Light:
			case GameObjectType.Destructable_Type_Streetlight:
				createDestructableGeneric();
				break;
				
			default:
				ccMacros.CCLOGWARN(string.Format("Destructable type {0} not supported!", type_));
				break;
		}
	}
	public void	createDestructableGeneric()
	{
		// The sprite starts on the intact frame.
		physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName((string)spriteFrameNames_.objectAtIndex((int)lastSpriteFrameIndex_));
		
		var	bodyDef = b2BodyDef.Allocate();
		bodyDef.type = isStaticBody_ ? b2BodyType.b2_staticBody : b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = initPhysics.linearDamping;
		bodyDef.angularDamping = initPhysics.angularDamping;
		bodyDef.gravityScale = initPhysics.gravityScale;
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x),
			PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body	body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = (body);
		// The sprite's binding is marked as a game object and refers back to this instance.
		physicsSprite_.physicsSystemBinding.type = PhysicsSystemBindingType.GameObject;
		physicsSprite_.physicsSystemBinding.gameObject = this;
		
		NSArray	fixtures = (NSArray)gameObjectData.objectForKey("fixtures");
		// Only the round scaleable rock gets different filter values. The scaleable builder uses
		// the same two sets of values.
		if (type_ == GameObjectType.Destructable_Type_RockRound_Scaleable) {
			PhysicsUtils.parseFixturesForBody(body,
				fixtures,
				null,
				initPhysics.density,
				initPhysics.friction,
				initPhysics.restitution,
				6,
				2048,
				27667);
		}
		else {
			PhysicsUtils.parseFixturesForBody(body,
				fixtures,
				null,
				initPhysics.density,
				initPhysics.friction,
				initPhysics.restitution,
				6,
				1024,
				(ushort)ContactMaskBits.CMB_LEVEL);
		}
		
		// Only dynamic bodies join the gravity controller and body sync. synchronise still runs
		// once so a static sprite is placed at its body.
		if (usesGravity_) {
			BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);
			BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		}
		physicsSprite_.synchronise();
		
		var	spriteSheet = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Background);
		spriteSheet.addChild(physicsSprite_);
	}
	public void	createDestructableScaleable()
	{
		physicsSprite_ = global::PhysicsSprite.spriteWithSpriteFrameName((string)spriteFrameNames_.objectAtIndex((int)lastSpriteFrameIndex_));
		//! it is necessary to apply this scaling as no scaling is applied in the parseFixturesForBody when the body is static - hack fix
		physicsSprite_.scaleX = (initBasic.scaleX);
		physicsSprite_.scaleY = (initBasic.scaleY);
		
		
		var	bodyDef = b2BodyDef.Allocate();
		bodyDef.type = isStaticBody_ ? b2BodyType.b2_staticBody : b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = initPhysics.linearDamping;
		bodyDef.angularDamping = initPhysics.angularDamping;
		bodyDef.gravityScale = initPhysics.gravityScale;
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x),
			                 PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body	body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = (body);
		physicsSprite_.physicsSystemBinding.type = PhysicsSystemBindingType.GameObject;
		physicsSprite_.physicsSystemBinding.gameObject = this;
		
		NSArray	fixtures = (NSArray)gameObjectData.objectForKey("fixtures");
		if (type_ == GameObjectType.Destructable_Type_RockRound_Scaleable) {
			// Unlike the generic builder, both branches pass the instance scale to the fixtures so
			// the shape matches the scaled sprite.
			PhysicsUtils.parseFixturesForBody(body,
				                              fixtures,
				                              null,
				                              initBasic.scaleX,
				                              initBasic.scaleY,
				                              initPhysics.density,
				                              initPhysics.friction,
				                              initPhysics.restitution,
				                              6,
				                              2048,
				                              27667);
		}
		else {
			PhysicsUtils.parseFixturesForBody(body,
				                              fixtures,
				                              null,
				                              initBasic.scaleX,
				                              initBasic.scaleY,
				                              initPhysics.density,
				                              initPhysics.friction,
				                              initPhysics.restitution,
				                              6,
				                              1024,
				                              (ushort)ContactMaskBits.CMB_LEVEL);
		}
		
		if (usesGravity_) {
			BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);
			BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		}
		physicsSprite_.synchronise();
		
		var	spriteSheet = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Background);
		spriteSheet.addChild(physicsSprite_);
	}
	// ================================================================================
	//! @name GameObjectProtocol methods
	// ================================================================================
	
	
	public override void	onDayIsOver()
	{
		// Only deactivates the object; hit points and the sprite frame are left unchanged.
		active_ = false;
	}
	
	
	
	// ================================================================================
	//! @name DestructableProtocol methods
	// ================================================================================
	
	public void	applyDamage()
	{
		// The impulse collected since the last call is applied at once and then always reset, so
		// small hits below the minimum never add up across calls. Without hit points the object
		// takes no damage.
		if (maxHitPoints_ > 0.0f && accumulatedImpulse_ >= minImpulseToDamage_) {
			ccMacros.CCLOG(string.Format("Destructable damage impulse:{0} to hitpoints:{1}", accumulatedImpulse_, hitPoints_));
			// Example: 100 max, 100 hit points and 30 collected impulse with a minimum of 10 leave
			// 70 hit points and a share of 0.7.
			hitPoints_ = Mathf.Max(0.0f, hitPoints_ - accumulatedImpulse_);
			hitPointsPerc_ = (hitPoints_ / maxHitPoints_);
			
			// A small threshold instead of exact zero lets float leftovers count as fully
			// destroyed.
			if (hitPointsPerc_ <= 0.00001f)
			{
				ccMacros.CCLOG("  completely damaged, should be destroyed!");
				destroy();
			}
			else
			{
				ccMacros.CCLOG(string.Format("  {0} damaged", hitPointsPerc_));
				// The share is scaled onto the frame range. With five frames (last index 4), a
				// share of 0.6 gives round(2.4) = 2. Mathf.RoundToInt sends exact halves to the
				// even number.
				uint	spriteFrameIndex = (uint)Mathf.RoundToInt(hitPointsPerc_ * lastSpriteFrameIndex_);
				var	spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName((string)spriteFrameNames_.objectAtIndex((int)spriteFrameIndex));
				physicsSprite_.setDisplayFrame(spriteFrame);
				
				damageSoundEffect_.play();
			}
		}
		
		accumulatedImpulse_ = 0.0f;
	}
	public void	destroy()
	{
		// Deactivating first makes CanBeDamaged false before the effects and removal run.
		active_ = false;
		
		// Frame 0 is the fully destroyed look.
		var	spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName((string)spriteFrameNames_.objectAtIndex(0));
		physicsSprite_.setDisplayFrame(spriteFrame);
		
		hitPoints_ = 0.0f;
		hitPointsPerc_ = 0.0f;
		accumulatedImpulse_ = 0.0f;
		
		destructionSoundEffect_.play();
		// The destruction effect is shown at the sprite's current position and rotation.
		destructionEffect_.showAtRotation(physicsSprite_.position, physicsSprite_.rotation);
		
		// The object is removed through its parent when it has one, otherwise through the level.
		// dealloc then releases the body registrations and the sprite.
		if (parent_) {
			parent_.removeChild(this);
		} else {
			Level.currentLevel().removeDestructable(this);
		}
		dealloc();
	}
}
