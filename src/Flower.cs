/*
 * Models a nectar-bearing flower whose head is a dynamic Box2D circle body drawn by a
 * PhysicsSprite, which can be pinned by a revolute joint to a target or ground body. Both init
 * paths end in createFlower, which reads the type's settings, builds or reuses a cached per-type
 * animation, places the head and joint, and registers the body with the physics system and a
 * sprite batch. The droplet count is the shared state. consumeDroplets lowers it, update regrows
 * it, and each change goes through showFrameForDroplets to pick the matching animation frame.
 * Sleeping shows a dedicated extra frame and stops both regrowth and consumption.
 */
using System;
using System.Linq;
using Cocos2D;
using Box2D;
using Box2D.Collision;
using Box2D.Dynamics;
using Foundation;
using ApplicationServices;
using UnityEngine;

public class Flower : BLGameObject, GameObjectProtocol, FlowerProtocol {
	protected float headRadius_;
	/// <summary>
	/// Current nectar in droplet units, kept between 0 and maxDroplets_; each writer here clamps it
	/// and then refreshes the displayed frame.
	/// </summary>
	protected uint droplets_;
	/// <summary>
	/// Capacity from the type's "nectar" setting converted to droplets; a new flower starts full.
	/// </summary>
	protected uint maxDroplets_;
	/// <summary>
	/// Droplets regained per second of update time, also converted from nectar units.
	/// </summary>
	protected float regrowDropletsRate_;
	protected float playerAttraction_;
	
	protected PhysicsSprite physicsSprite_;
	
	/// <summary>
	/// Number of fill-level frames, at least 1; the animation holds them at indices 0 to
	/// frameCount-1, with the sleep frame at index frameCount.
	/// </summary>
	protected int frameCount;
	/// <summary>
	/// frameNumber is the frame currently shown and nextFrameNumber the one wanted; frameNumber
	/// starts at -1 so the first showFrameForDroplets always sets a frame.
	/// </summary>
	protected int frameNumber, nextFrameNumber;
	
	/// <summary>
	/// Looked up by typeName_ in the shared animation cache, so every flower of one type uses the
	/// same frame list.
	/// </summary>
	private CCAnimation blAnimation;
	
	protected CCSpriteFrame frame;
	
	protected CCTexture2D particleTexture_;
	protected CCParticleSystemQuad particlesFlowerLoseNectar_;
	protected CCParticleSystemQuad particlesBeeLeaderCollectNectar_;
	
	protected bool isSleeping_;
	protected bool hasBeenVisited_;
	/// <summary>
	/// Set by consumeDroplets and cleared at the end of every update, so it only blocks regrowth
	/// for the update following a consume.
	/// </summary>
	protected bool isBeingConsumed_;
	
	/// <summary>
	/// Recomputes the sprite's local position from content size, anchor and drawOffset; it is rerun
	/// after frame changes because the displayed frame can change the content size.
	/// </summary>
	private void OffsetByHeadPos(){
		physicsSprite_.transform.localPosition = new Vector3(physicsSprite_.contentSize().width/2 - physicsSprite_.anchorPointInPoints.x
																		+ physicsSprite_.drawOffset.x, physicsSprite_.contentSize().height/2 
																		- physicsSprite_.anchorPointInPoints.y
																		+ physicsSprite_.drawOffset.y);
	}
	
	/// <summary>
	/// Index of the fullest fill-level frame, the last one before the sleep frame.
	/// </summary>
	private uint FLOWER_FULL_FRAME
	{
		get{ return (uint)(frameCount - 1); }
	}
	
	/// <summary>
	/// Index of the sleep frame, appended after the fill-level frames; for a single-image flower it
	/// is the duplicated second entry.
	/// </summary>
	private uint FLOWER_SLEEP_FRAME
	{
		get{ return (uint)frameCount;}	
	}
	
	public float HeadRadius
	{
		get{ return headRadius_; }
	}
	
	/// <summary>
	/// Converts between droplets and nectar with BeeLeader helpers; setting goes through Droplets,
	/// so the value is clamped to capacity and the frame is updated.
	/// </summary>
	public float Nectar
	{
		get{ return BeeLeader.DROPLETS_TO_NECTAR(droplets_); }
		set{ this.Droplets = (uint)BeeLeader.NECTAR_TO_DROPLETS(value); }
	}
	
	/// <summary>
	/// Fill ratio from 0 to 1, the same value as DropletsPerc.
	/// </summary>
	public float NectarPerc
	{
		get{ return (float)droplets_ / (float)maxDroplets_; }
	}
	
	public uint Droplets
	{
		get{ return droplets_; }
		set{ droplets_ = (uint)Mathf.Min(value, maxDroplets_); showFrameForDroplets(); }
	}
	
	public uint MaxDroplets 
	{
		get { return maxDroplets_; }
	}
	
	public float DropletsPerc
	{
		get{ return (float)droplets_ / (float)maxDroplets_; }
	}
	
	public float RegrowDropletsRate
	{
		get{ return regrowDropletsRate_; }
	}
	
	public float PlayerAttraction
	{
		get{ return playerAttraction_; }
	}
	
	public CCTexture2D ParticleTexture{
		get{ return particleTexture_; }
		set{ particleTexture_ = value; }
	}
	
	public CCParticleSystemQuad ParticlesFlowerLoseNectar {
		get{ return particlesFlowerLoseNectar_; }
		set{ particlesFlowerLoseNectar_ = value; }
	}
	
	public CCParticleSystemQuad ParticlesBeeLeaderCollectNectar {
		get{ return particlesBeeLeaderCollectNectar_; }
		set{ particlesBeeLeaderCollectNectar_ = value; }
	}
	
	public PhysicsSprite PhysicsSprite
	{
		get { return physicsSprite_; }
	}
	
	public bool IsSleeping
	{
		get{ return isSleeping_; }
		// Setting the current value again is ignored. Going to sleep sets both frame numbers to
		// the sleep index, so on waking showFrameForDroplets sees a different index and restores a
		// fill-level frame.
		set{ if(value == isSleeping_) return; isSleeping_ = value;
			if(isSleeping_){
				this.nextFrameNumber = this.frameNumber = (int)FLOWER_SLEEP_FRAME;
				physicsSprite_.setDisplayFrame(((CCAnimationFrame)blAnimation.frames.objectAtIndex((int)FLOWER_SLEEP_FRAME)).spriteFrame);
				OffsetByHeadPos();
			}else{
				showFrameForDroplets();
			}
		}
	}
	
	public bool HasBeenVisited
	{
		get{ return hasBeenVisited_; }
		set{ hasBeenVisited_ = value; }
	}
	
	public bool IsBeingConsumed
	{
		get{ return isBeingConsumed_; }
		set{ isBeingConsumed_ = value; }
	}
	
	protected override void initWithGameData(NSDictionary flowerGameData)
	{
		base.initWithGameData(flowerGameData);
		createFlowerWithGameData(flowerGameData);
	}
	
	/// <summary>
	/// Explicit-type path passes offsetToBase false, so position is used as the joint point as
	/// given, together with an optional target body.
	/// </summary>
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY, targetBody);
		createFlower(position, rotation, scaleX, scaleY, targetBody, false);
	}
	
	/// <summary>
	/// Stops both particle systems and clears their user data. When bodies are auto-destroyed, it
	/// removes the head body from the anti-gravity controller and physics system before detaching
	/// the sprite.
	/// </summary>
	public override void dealloc(){
		if(particlesBeeLeaderCollectNectar_ != null){
			particlesBeeLeaderCollectNectar_.stopSystem();
			particlesBeeLeaderCollectNectar_.userData = null;
			
			particlesFlowerLoseNectar_.stopSystem();
			particlesFlowerLoseNectar_.userData = null;
		}
		if(PhysicsSprite.autoDestroyAllBodies() && physicsSprite_.body != null){
			BeeLeaderGameLayer.currentGameLayer().antiGravityController.removeBody(physicsSprite_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
		}
		physicsSprite_.removeFromParentAndCleanup(false);
		base.dealloc();	
	}
	
	public void createFlowerWithGameData(NSDictionary flowerGameData)
	{
		BLGameObject.GameObjectBasicData basicData = new BLGameObject.GameObjectBasicData();
		// Fills position, rotation and scale from level data, then builds with offsetToBase true
		// and no target body.
		loadGameObjectSettingsFrom(flowerGameData, ref basicData, false);
		
		createFlower(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY, null, true);
	}
	
	public void createFlower(Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody, bool offsetToBase)
	{
		priority_ = 2;
		
		// frame_count values of 0 or less are raised to 1, which selects the single-image
		// animation path below.
		frameCount = gameObjectData.objectForKey("frame_count").intValue();
		if(frameCount <= 1){
			frameCount = 1;
		}
		
		particleTexture_ = CCTextureCache.sharedTextureCache().addImage((string)gameObjectData.objectForKey("particle_image"));
		
		frameNumber = -1;
		nextFrameNumber = 0;
		frame = null;
		maxDroplets_ = (uint)BeeLeader.NECTAR_TO_DROPLETS(gameObjectData.objectForKey("nectar").floatValue());
		droplets_ = maxDroplets_;
		regrowDropletsRate_ = BeeLeader.NECTAR_TO_DROPLETS(gameObjectData.objectForKey("regrow_rate").floatValue());
		
		Vector2 headAnchor = ApplicationServices.CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("head_anchor_position"));
		Vector2 jointAnchor = ApplicationServices.CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("joint_anchor_position"));
		
		// Optional flags: join_to_ground defaults to false, while collide_with_ground and
		// use_gravity default to true.
		bool joinToGround = gameObjectData.objectForKey("join_to_ground") != null ? gameObjectData.objectForKey("join_to_ground").boolValue() : false;
		bool collideWithGround = gameObjectData.objectForKey("collide_with_ground") != null ? gameObjectData.objectForKey("collide_with_ground").boolValue() : true;
		bool useGravity = gameObjectData.objectForKey("use_gravity") != null ? gameObjectData.objectForKey("use_gravity").boolValue() : true;
		
		playerAttraction_ = gameObjectData.objectForKey("player_attraction").floatValue();
		headRadius_ = gameObjectData.objectForKey("head_radius").floatValue();
		// The head radius scales with the mean absolute scale unless both scales are near zero;
		// e.g. radius 20 with scaleX -2 and scaleY 1 becomes 20 * 0.5 * 3 = 30.
		float absScaleX = Mathf.Abs(scaleX);
		float absScaleY = Mathf.Abs(scaleY);
		if(absScaleX > 1e-5f || absScaleY > 1e-5f){
			headRadius_ *= 0.5f * (absScaleX + absScaleY);
		}
		
		GameObjectPhysicsData gameObjectPhysicsData = new GameObjectPhysicsData();
		loadPhysicsSettingsFrom(gameObjectData, ref gameObjectPhysicsData, true);
		
		isSleeping_ = false;
		hasBeenVisited_ = false;
		isBeingConsumed_ = false;
		
		physicsSprite_ = PhysicsSprite.node();
		
		blAnimation = CCAnimationCache.sharedAnimationCache().animationByName(typeName_);
		CCSpriteFrame animationFrame;
		
		if(blAnimation == null)
		{
			ccMacros.CCLOG("Flower creating animation for " + typeName_ + " (type " + type_ + ")");
			
			blAnimation = CCAnimation.ccAnimation();
			// A single-image type gets the same frame twice so that index 1, the sleep frame,
			// exists. A multi-frame type loads imageName_1 to imageName_N and then
			// imageName_sleep.
			if(frameCount <= 1){
				string frameStr = imageName_ + ".png";
				animationFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameStr);
				blAnimation.addSpriteFrame(animationFrame);
				blAnimation.addSpriteFrame(animationFrame);
			}else{
				string frameStr = null;
				for(int i = 1; i <= frameCount; i++){
					frameStr = imageName_ + "_" + i + ".png";
					animationFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameStr);
					blAnimation.addSpriteFrame(animationFrame);
				}
				frameStr = imageName_ + "_sleep.png";
				animationFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameStr);
				blAnimation.addSpriteFrame(animationFrame);
			}
			
			CCAnimationCache.sharedAnimationCache().addAnimation(blAnimation, typeName_);
		}
		
		// Size comes from the full frame in pixels, divided by the content scale factor to give
		// points for the anchor math below.
		animationFrame = ((CCAnimationFrame)blAnimation.frames.objectAtIndex((int)FLOWER_FULL_FRAME)).spriteFrame;
		
		CGSize flowerSize = animationFrame.originalSizeInPixels;
		flowerSize.width /= ccMacros.CC_CONTENT_SCALE_FACTOR();
		flowerSize.height /= ccMacros.CC_CONTENT_SCALE_FACTOR();
		
		// With offsetToBase, position is taken as the frame centre and moved to the joint anchor.
		// The anchor's offset from the centre is scaled, rotated by rotation and added.
		if(offsetToBase){	
			Vector2 anchorPointOffset = CGPointExtension.ccp(scaleX * (jointAnchor.x - 0.5f * flowerSize.width), scaleY * (jointAnchor.y - 0.5f * flowerSize.height));
			anchorPointOffset = CGPointExtension.ccpRotateByAngle(anchorPointOffset, CGPointExtension.ccp(0,0), ccMacros.CC_DEGREES_TO_RADIANS(rotation));
			
			position = CGPointExtension.ccpAdd(position, anchorPointOffset);
		}
		
		// Head position is the joint position plus the scaled, rotated head-minus-joint offset;
		// e.g. joint (50,10) and head (50,90) at scale 1 and rotation 0 put the head 80 pixels
		// above the joint.
		Vector2 baseHeadOffset = CGPointExtension.ccp(scaleX * (headAnchor.x - jointAnchor.x), scaleY * (headAnchor.y - jointAnchor.y));
		baseHeadOffset = CGPointExtension.ccpRotateByAngle(baseHeadOffset, CGPointExtension.ccp(0,0), ccMacros.CC_DEGREES_TO_RADIANS(rotation));
		baseHeadOffset = CGPointExtension.ccpAdd(position, baseHeadOffset);
		
		// The head anchor becomes a fraction of the frame size, e.g. (50,80) in a 100x100 frame
		// gives (0.5,0.8), so the sprite pivots around the head body.
		headAnchor.x /= flowerSize.width;
		headAnchor.y /= flowerSize.height;
		
		physicsSprite_.scaleX = scaleX;
		physicsSprite_.scaleY = scaleY;
		physicsSprite_.anchorPoint = headAnchor;
		
		// Runs before any body exists; it only touches the sprite.
		showFrameForDroplets();
		
		// A supplied target body takes precedence; the ground body is used only when none is given
		// and join_to_ground is set.
		if(targetBody == null && joinToGround){
			targetBody = BeeLeaderGameLayer.currentPhysicsSystem().GroundBody;
		}
		
		b2BodyDef headDef = b2BodyDef.Allocate();
		headDef.type = b2BodyType.b2_dynamicBody;
		headDef.linearDamping = gameObjectPhysicsData.linearDamping;
		headDef.angularDamping = gameObjectPhysicsData.angularDamping;
		headDef.gravityScale = gameObjectPhysicsData.gravityScale;
		// Body is placed at the head in physics units with rotation in radians; the circle fixture
		// below uses the scaled head radius.
		headDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(baseHeadOffset.x), PhysicsSystem.PIXELS_TO_PHYSICS(baseHeadOffset.y));
		headDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(rotation);
		
		b2Body headBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(headDef);
		physicsSprite_.body = headBody;
		
		physicsSprite_.physicsSystemBinding.type = 4;
		physicsSprite_.physicsSystemBinding.gameObject = this;
		
		b2CircleShape headShape = new b2CircleShape();
		headShape.m_radius = PhysicsSystem.PIXELS_TO_PHYSICS(headRadius_);
		b2FixtureDef headFixtureDef = new b2FixtureDef();
		headFixtureDef.shape = headShape;
		headFixtureDef.density = gameObjectPhysicsData.density;
		headFixtureDef.friction = gameObjectPhysicsData.friction;
		headFixtureDef.restitution = gameObjectPhysicsData.restitution;
		headFixtureDef.filter.groupIndex = 4;
		headFixtureDef.filter.categoryBits = 256;
		headFixtureDef.filter.maskBits = 30491;
		headBody.CreateFixture(headFixtureDef);
		
		// A revolute joint at the base position lets the head swing relative to the target body;
		// collideConnected decides whether the two bodies collide.
		if(targetBody != null){
			b2RevoluteJointDef headGlueJointDef = new b2RevoluteJointDef();
			headGlueJointDef.collideConnected = collideWithGround;
			Vector2 jointAnchorCoords = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(position.x), PhysicsSystem.PIXELS_TO_PHYSICS(position.y));
			headGlueJointDef.Initialize(targetBody, headBody, jointAnchorCoords);
			BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(headGlueJointDef);
		}
		
		if(useGravity){
			BeeLeaderGameLayer.currentGameLayer().antiGravityController.addBody(headBody);
		}
		
		// The binding carries sprite and flower as the body's user data, so physics code can find
		// this object; the body is registered for syncing and the sprite matched to it at once.
		physicsSprite_.physicsSystemBinding.gameSprite = physicsSprite_;
		
		headBody.SetUserData(physicsSprite_.physicsSystemBinding);
		
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(headBody);
		
		physicsSprite_.synchronise();
		
		// If no foreground batch node exists for the texture, a warning is logged and the sprite
		// is not added to the scene.
		CCSpriteBatchNode flowerSpritebatch = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
		if(flowerSpritebatch == null){
			ccMacros.CCLOGWARN("Flower foreground spritebatchnode not found for flower type " + type_ + "!");
		}else{
			flowerSpritebatch.addChild(physicsSprite_);
			ccMacros.CCLOG("Flower type " + type_ + " created at " + position.x + ',' + position.y);
		}
	}
	
	public override void update(float dt)
	{
		base.update(dt);
		
		// Regrows only when awake, not consumed since the last update, and below capacity. The
		// increment is truncated to whole droplets and clamped, e.g. dt 0.1 at rate 25 adds 2.
		if(!isSleeping_ && !isBeingConsumed_ && droplets_ < maxDroplets_)
		{
			droplets_ = (uint)Mathf.Min(droplets_+(uint)(dt * regrowDropletsRate_), maxDroplets_);
			showFrameForDroplets();
		}
		// Cleared on every update, so consumeDroplets must be called again each frame to keep
		// regrowth paused.
		isBeingConsumed_ = false;
	}

	public override void onDayIsOver ()
	{
		IsSleeping = true;
	}
	
	/// <summary>
	/// Removes up to amount droplets and returns how many were taken; e.g. 5 left and 8 asked
	/// returns 5 and leaves 0. A sleeping flower gives 0 and is not marked visited or consumed.
	/// </summary>
	public int consumeDroplets(int amount)
	{
		if(isSleeping_){
			isBeingConsumed_ = false;
			return 0;
		}
		
		if(amount >= droplets_)
		{
			amount = (int)droplets_;
			droplets_ = 0;
		}else{
			droplets_ -= (uint)amount; 
		}
		showFrameForDroplets();
		
		isBeingConsumed_ = true;
		hasBeenVisited_ = true;
		
		return amount;
	}
	
	/// <summary>
	/// Maps the fill ratio to floor(ratio * frameCount), capped at frameCount-1, with empty always
	/// frame 0. With 4 frames, 50 of 100 droplets gives 2 and full gives 4, capped to 3. The sprite
	/// frame is swapped only on change, but the offset is reapplied every call.
	/// </summary>
	public void showFrameForDroplets(){
		if(droplets_ == 0){
			nextFrameNumber = 0;
		}else{
			float perc = (float)droplets_/maxDroplets_;
			nextFrameNumber = Math.Min(frameCount-1, Mathf.FloorToInt(perc*frameCount));
		}
		if(frameNumber != nextFrameNumber)
		{
			frameNumber = nextFrameNumber;
			physicsSprite_.setDisplayFrame(((CCAnimationFrame)blAnimation.frames.objectAtIndex(frameNumber)).spriteFrame);
		}
		
		OffsetByHeadPos();
	}
	
	/// <summary>
	/// Converts the pixel target to physics units and applies a force of the given magnitude along
	/// the unit direction at the centre of mass. A non-positive force does nothing.
	/// </summary>
	public void pushTowardsPositionForce(Vector2 position, float force)
	{
		if(force > 0)
		{
			Vector2 positionVector = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(position.x), PhysicsSystem.PIXELS_TO_PHYSICS(position.y));
			Vector2 direction = positionVector - physicsSprite_.body.GetPosition();
			direction.Normalize();
			direction *= force;
			physicsSprite_.body.ApplyForce(direction, physicsSprite_.body.GetWorldCenter());
		}
	}

	/// <summary>
	/// Same as pushTowardsPositionForce, but the target is already in physics-world units.
	/// </summary>
	public void pushTowardsWorldPositionForce(Vector2 worldPosition, float force){
		if(force > 0){
			Vector2 direction = worldPosition - physicsSprite_.body.GetPosition();
			direction.Normalize();
			direction *= force;
			physicsSprite_.body.ApplyForce(direction, physicsSprite_.body.GetWorldCenter());
		}
	}
}
