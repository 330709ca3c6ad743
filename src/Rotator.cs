/*
 * Builds a rotating game object: a sprite driven by a dynamic Box2D body that is hinged to a
 * target body, or to the physics system's ground body, by a revolute joint. Both init paths reach
 * createRotator. createRotator copies placement into static fields, loads physics and motor
 * settings from gameObjectData, and dispatches on type_ to one of three builders. Each builder
 * creates the sprite, body, fixtures and joint, registers the body with the physics system, and
 * adds the sprite to a foreground batch node. The builders read their inputs only from those
 * static fields, so each creation overwrites them for every Rotator.
 */
using UnityEngine;
using ApplicationServices;
using Box2D.Dynamics;
using Box2D.Collision;
using Box2D.Common;
using Cocos2D;
using Foundation;

/// <summary>
/// A rotator is built once per instance; physicsSprite_ is set only by one of the three builders.
/// </summary>
public class Rotator: BLGameObject
{
	//
	// Instance Variables
	//
    protected PhysicsSprite physicsSprite_;

    //
    // Static Variables
    //
    private static BLGameObject.GameObjectBasicData initBasic;
    /// <summary>
    /// These static structs carry settings from createRotator to the builder it calls. Every
    /// creation overwrites them, so a builder always sees whatever the latest createRotator call
    /// stored.
    /// </summary>
    private static BLGameObject.GameObjectPhysicsData initPhysics;
    private static BLGameObject.GameObjectPhysicsMotorData initPhysicsMotor;

    /// <summary>
    /// This is the joint partner for the body being built. It is reassigned on each createRotator
    /// call, so a target from an earlier creation never carries over.
    /// </summary>
    static b2Body initTargetBody = null;

	//
	// Instance Property Accessor Methods
	//
    public PhysicsSprite PhysicsSprite
    {
        // This stays null for an unsupported type, because the default branch of createRotator
        // builds no sprite.
        get { return physicsSprite_; }
    }

    //
    // New Instance Creation Methods
    //
    protected override void initWithGameData(NSDictionary rotatorGameData)
    {
        // The base runs first because createRotator reads type_, imageName_ and gameObjectData,
        // which this class never assigns itself.
        base.initWithGameData(rotatorGameData);

        // The data path passes no target body, so the joint ends up on the ground body.
        createRotatorWithGameData(rotatorGameData);
    }

    protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody)
    {
        base.initWithType(type, position, rotation, scaleX, scaleY, targetBody);

        // Position and rotation here come from the caller, not from the dictionary, but physics
        // and motor settings are still read from gameObjectData.
        createRotator(position, rotation, scaleX, scaleY, targetBody);
    }

    //
    // Instance methods
    //
	public override void dealloc()
    {
        base.dealloc();
    }

    public void createRotatorWithGameData(NSDictionary rotatorGameData)
    {
        // Only position, rotation and scale are used from the filled struct, and scale is stored
        // but no builder reads it.
        GameObjectBasicData basic = new GameObjectBasicData();
        loadGameObjectSettingsFrom(rotatorGameData, ref basic, true);

        // A null target makes the builder fall back to the ground body.
        createRotator(basic.position, basic.rotation, basic.scaleX, basic.scaleY, null);
    }

    public void createRotator(Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody)
    {
        // g.priority default
        priority_ = 0u;

        // The builders take no arguments, so placement reaches them through these static fields.
        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;

        // This is assigned even when null so the builder's ground-body fallback applies.
        initTargetBody = targetBody;

        // g.physics
        loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);

        // g.physicsMotor
        loadPhysicsMotorSettingsFrom(gameObjectData, ref initPhysicsMotor, true);

        // Both wind turbine types share one builder.
        switch (type_)
        {
            case (int)BLGameObjectType.GameObjectTypeWindTurbine:
            case (int)BLGameObjectType.GameObjectTypeWindTurbineBase:
                createWindTurbineType1();
                break;
            case (int)BLGameObjectType.GameObjectTypeWaterTowerTurbine:
                createWaterTowerTurbine();
                break;
            case (int)BLGameObjectType.GameObjectTypeWoodCross:
                createWoodCross();
                break;

            default:
                // An unsupported type only logs, so no sprite, body or joint is created.
                ccMacros.CCLOGWARN(string.Format("Rotator type {0} not supported!", type_)); 
                break;
        }
    }

    /// <summary>
    /// Draws three blades from one frame: physicsSprite_ itself plus two children rotated by -120
    /// and 120 degrees. It gives the body three copies of the first polygon fixture, 120 degrees
    /// apart, so the physics shape follows the drawn blades.
    /// </summary>
    public void createWindTurbineType1()
    {
        // blade_anchor_position is given in points inside the blade image. It is first used as the
        // children's position in parent space, then normalised to a relative anchor.
        Vector2 anchor = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("blade_anchor_position"));
		
		string image_name = string.Format("{0}.png", this.imageName_);
		CCSpriteFrame spr = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(image_name);
		CGSize workingTextureSize = spr.originalSizeInPixels;
		// Dividing by the content scale factor turns pixels into points to match the anchor's
		// units; a 200x100 pixel frame at factor 2 becomes 100x50 points.
		workingTextureSize.width /= ccMacros.CC_CONTENT_SCALE_FACTOR();
		workingTextureSize.height /= ccMacros.CC_CONTENT_SCALE_FACTOR();
		physicsSprite_ = PhysicsSprite.spriteWithSpriteFrame(spr);
		CCSprite blade_1_spr = CCSprite.spriteWithSpriteFrameName(image_name);
		CCSprite blade_2_spr = CCSprite.spriteWithSpriteFrameName(image_name);
		
		blade_1_spr.position = CGPointExtension.ccp(anchor.x, anchor.y);
		blade_2_spr.position = CGPointExtension.ccp(anchor.x, anchor.y);
		
		// Adjust the relative anchor point (anchor = relative anchor which is used to know where the hinge joint will be created)
		anchor.x /= workingTextureSize.width;
		// For example, an anchor of (50,25) in a 100x50 point frame becomes (0.5,0.5).
		anchor.y /= workingTextureSize.height;
		
		// The parent and both children share one relative anchor, so all three pivot about the
		// same image pixel.
		physicsSprite_.anchorPoint = anchor;
		blade_1_spr.anchorPoint = anchor;
		blade_2_spr.anchorPoint = anchor;
		
		// Adjus rotation
		physicsSprite_.rotationOffset = -90;
		
		// These rotations are relative to the parent, so with the parent this gives three blades
		// spaced 120 degrees apart.
		blade_1_spr.rotation = -120;
		blade_2_spr.rotation = 120;
		physicsSprite_.addChild(blade_1_spr);
		physicsSprite_.addChild(blade_2_spr);
        
        // Reset localPosition relative to parent to make sure the blade is drawn over the anchor (otherwise, if the textures are not powers of two, the blades will be four pixels shifted)
        physicsSprite_.transform.localPosition -= (Vector3)physicsSprite_.anchorPointInPoints;
        blade_1_spr.transform.parent.localPosition = Vector3.zero;
        blade_2_spr.transform.parent.localPosition = Vector3.zero;
		blade_1_spr.transform.localPosition -= (Vector3)blade_1_spr.anchorPointInPoints;
		blade_2_spr.transform.localPosition -= (Vector3)blade_2_spr.anchorPointInPoints;

		// Add Center Overlay Image if available...
		if(gameObjectData.objectForKey("centre_image_name") != null){
			// The centre overlay is optional; its name gets ".png" appended like the blade image.
			string centerImageName = string.Format("{0}.png", gameObjectData.objectForKey("centre_image_name"));
            CCSprite center = CCSprite.spriteWithSpriteFrameName(centerImageName);
            // The raw anchor is read again because the local variable now holds the normalised
            // value, and the overlay needs a position in points.
            Vector2 centerAnchor = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("blade_anchor_position"));
            center.position = centerAnchor;
            physicsSprite_.addChild(center);
            // Depending on parent sprite size use a transformation relative to parent
            center.transform.localPosition -= center.transform.parent.localPosition;
        }
		
        // Create the underlying physics body
        b2BodyDef bodyDef = b2BodyDef.Allocate();
        // The body must be dynamic for the motor joint to turn it.
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
        // The body origin is placed at the object position, the same point later used as the joint
        // anchor, so the body spins about its own origin.
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        
		// Store b2Body in Sprite
		physicsSprite_.body = body;

		// Only the first fixture entry is used; it is repeated once per blade.
		NSArray fixturesData = (NSArray)gameObjectData.objectForKey("fixtures");
        NSDictionary fixtureData = (NSDictionary)fixturesData.objectAtIndex(0);
        int fixtureType = NSValueExtensions.intValue(fixtureData.objectForKey("type"));
        // With any other fixture type, the body gets no fixtures, but the joint, sync and sprite
        // steps still run.
        if(fixtureType != (int)FixtureType.FixtureTypePolygon){
        
			ccMacros.CCLOGWARN(string.Format("GameObject unexpected fixture data type {0} for game object type {1}!", fixtureType, this.type_));
        
		}else{
		
			// One transform is reused; only its rotation changes between blades, and its
			// translation stays at the origin.
			b2Transform bodyFixtureTransform = new b2Transform();
			bodyFixtureTransform.SetIdentity();
			
			// Blade 1
			bodyFixtureTransform.q.Set(ccMacros.CC_DEGREES_TO_RADIANS(90));
			PhysicsUtils.parsePolygonShapeFixtureForBody(body, fixtureData, (b2FixtureDef)null, (b2PolygonShape)null, bodyFixtureTransform, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, 16384, (int)CollisionCategory.CollisionCategoryAll);

			// Blade 2
			bodyFixtureTransform.q.Set(ccMacros.CC_DEGREES_TO_RADIANS(210));
			// The three angles (90, 210, 330) are 120 degrees apart, one per blade.
			PhysicsUtils.parsePolygonShapeFixtureForBody(body, fixtureData, (b2FixtureDef)null, (b2PolygonShape)null, bodyFixtureTransform, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, 16384, (int)CollisionCategory.CollisionCategoryAll);

			// Blade 3
			bodyFixtureTransform.q.Set(ccMacros.CC_DEGREES_TO_RADIANS(330));
			PhysicsUtils.parsePolygonShapeFixtureForBody(body, fixtureData, (b2FixtureDef)null, (b2PolygonShape)null, bodyFixtureTransform, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, 16384, (int)CollisionCategory.CollisionCategoryAll);

		}


		// Add Revolute Joint
		if(initTargetBody == null){
			// This writes the ground body into the shared static field for this creation only,
			// because createRotator resets it next time.
			initTargetBody = BeeLeaderGameLayer.currentPhysicsSystem().GroundBody;
		}
		// If no ground body exists either, no joint is made and the body moves freely.
		if(initTargetBody != null){
			b2RevoluteJointDef revoluteJointDef = new b2RevoluteJointDef();
			
			revoluteJointDef.maxMotorTorque = initPhysicsMotor.maxTorque;
			// The data gives the speed in degrees; Box2D expects radians.
			revoluteJointDef.motorSpeed = ccMacros.CC_DEGREES_TO_RADIANS(initPhysicsMotor.speed);
			revoluteJointDef.enableMotor = (initPhysicsMotor.enabled ? true : false);
			
			// This is the same world point as the body origin, so the hinge lies on the blade
			// anchor.
			Vector2 anchorWorld = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));

			// Initialize computes each body's local anchor from the current positions, so it must
			// come after CreateBody.
			revoluteJointDef.Initialize(initTargetBody, body, anchorWorld);
			
			BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(revoluteJointDef);
		}

		// The body is registered with the physics system only after its fixtures and joint exist.
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		
		physicsSprite_.synchronise();

		// The batch node is chosen by the sprite's texture, so the blade children, which use the
		// same frame, draw from the same batch.
		CCSpriteBatchNode batch = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        batch.addChild(physicsSprite_);

		ccMacros.CCLOG(string.Format("Rotator type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
    }

    /// <summary>
    /// Builds a four-blade turbine: physicsSprite_ plus three children at -90, -180 and -270
    /// degrees, with no rotation offset. It copies the first chain fixture at 0, 90, 180 and 270
    /// degrees, and adds extra fixtures once. Unlike the wind turbine, it has no centre overlay and
    /// no local-position reset.
    /// </summary>
    public void createWaterTowerTurbine()
    {
        Vector2 anchor = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("blade_anchor_position"));
		
		string image_name = string.Format("{0}.png", this.imageName_);
		CCSpriteFrame spr = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(image_name);
		CGSize workingTextureSize = spr.originalSizeInPixels;
		workingTextureSize.width /= ccMacros.CC_CONTENT_SCALE_FACTOR();
		workingTextureSize.height /= ccMacros.CC_CONTENT_SCALE_FACTOR();
		physicsSprite_ = PhysicsSprite.spriteWithSpriteFrame(spr);
		CCSprite blade_1_spr = CCSprite.spriteWithSpriteFrameName(image_name);
		// All blades reuse the same frame name, so only one blade image is needed.
		CCSprite blade_2_spr = CCSprite.spriteWithSpriteFrameName(image_name);
		CCSprite blade_3_spr = CCSprite.spriteWithSpriteFrameName(image_name);
		
		blade_1_spr.position = CGPointExtension.ccp(anchor.x, anchor.y);
		blade_2_spr.position = CGPointExtension.ccp(anchor.x, anchor.y);
		blade_3_spr.position = CGPointExtension.ccp(anchor.x, anchor.y);
		
		// Adjust the relative anchor point (anchor = relative anchor which is used to know where the hinge joint will be created)
		anchor.x /= workingTextureSize.width;
		anchor.y /= workingTextureSize.height;
		
		physicsSprite_.anchorPoint = anchor;
		blade_1_spr.anchorPoint = anchor;
		blade_2_spr.anchorPoint = anchor;
		blade_3_spr.anchorPoint = anchor;
		
		// Adjus rotation
		physicsSprite_.rotationOffset = 0;

		// These are relative to the parent blade, giving four blades in quarter turns.
		blade_1_spr.rotation = -90;
		blade_2_spr.rotation = -180;
		blade_3_spr.rotation = -270;
		physicsSprite_.addChild(blade_1_spr);
		physicsSprite_.addChild(blade_2_spr);
		physicsSprite_.addChild(blade_3_spr);
		
        // Create the underlying physics body
        b2BodyDef bodyDef = b2BodyDef.Allocate();
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        
		// Store b2Body in Sprite
		physicsSprite_.body = body;

		NSArray fixturesData = (NSArray)gameObjectData.objectForKey("fixtures");
        NSDictionary fixtureData = (NSDictionary)fixturesData.objectAtIndex(0);
        int fixtureType = NSValueExtensions.intValue(fixtureData.objectForKey("type"));
        // Only a chain fixture is accepted here; a polygon fixture is logged and skipped.
        if(fixtureType != (int)FixtureType.FixtureTypeChain){
        
			ccMacros.CCLOGWARN(string.Format("GameObject unexpected fixture data type {0} for game object type {1}!", fixtureType, this.type_));
        
		}else{
		
			b2Transform bodyFixtureTransform = new b2Transform();
			bodyFixtureTransform.SetIdentity();
			
			// Blade 1
			bodyFixtureTransform.q.Set(ccMacros.CC_DEGREES_TO_RADIANS(0));
			PhysicsUtils.parseChainShapeFixtureForBody(body, fixtureData, (b2FixtureDef)null, (b2ChainShape)null, bodyFixtureTransform, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, (int)CollisionCategory.CollisionCategoryLevelGeometry, (int)CollisionCategory.CollisionCategoryAll);

			// Blade 2
			bodyFixtureTransform.q.Set(ccMacros.CC_DEGREES_TO_RADIANS(90));
			PhysicsUtils.parseChainShapeFixtureForBody(body, fixtureData, (b2FixtureDef)null, (b2ChainShape)null, bodyFixtureTransform, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, (int)CollisionCategory.CollisionCategoryLevelGeometry, (int)CollisionCategory.CollisionCategoryAll);

			// Blade 3
			bodyFixtureTransform.q.Set(ccMacros.CC_DEGREES_TO_RADIANS(180));
			PhysicsUtils.parseChainShapeFixtureForBody(body, fixtureData, (b2FixtureDef)null, (b2ChainShape)null, bodyFixtureTransform, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, (int)CollisionCategory.CollisionCategoryLevelGeometry, (int)CollisionCategory.CollisionCategoryAll);

			// Blade 4
			bodyFixtureTransform.q.Set(ccMacros.CC_DEGREES_TO_RADIANS(270));
			PhysicsUtils.parseChainShapeFixtureForBody(body, fixtureData, (b2FixtureDef)null, (b2ChainShape)null, bodyFixtureTransform, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, (int)CollisionCategory.CollisionCategoryLevelGeometry, (int)CollisionCategory.CollisionCategoryAll);

		}

		// fixtures_additional is parsed once with no transform, so these shapes stay at their data
		// positions and are not repeated per blade.
		NSArray fixturesData_additional = (NSArray)gameObjectData.objectForKey("fixtures_additional");
		PhysicsUtils.parseFixturesForBody(body, fixturesData_additional, (b2Transform)null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, (int)CollisionCategory.CollisionCategoryLevelGeometry, (int)CollisionCategory.CollisionCategoryAll);

		// Add Revolute Joint
		if(initTargetBody == null){
			// This is the same ground-body fallback as the wind turbine.
			initTargetBody = BeeLeaderGameLayer.currentPhysicsSystem().GroundBody;
		}
		if(initTargetBody != null){
			b2RevoluteJointDef revoluteJointDef = new b2RevoluteJointDef();
			
			revoluteJointDef.maxMotorTorque = initPhysicsMotor.maxTorque;
			// The speed is converted from degrees to radians here too.
			revoluteJointDef.motorSpeed = ccMacros.CC_DEGREES_TO_RADIANS(initPhysicsMotor.speed);
			revoluteJointDef.enableMotor = (initPhysicsMotor.enabled ? true : false);
			
			Vector2 anchorWorld = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));

			revoluteJointDef.Initialize(initTargetBody, body, anchorWorld);
			
			BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(revoluteJointDef);
		}

		// As in the other builders, the body is registered only after its joint exists.
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		
		physicsSprite_.synchronise();

		CCSpriteBatchNode batch = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        batch.addChild(physicsSprite_);

		ccMacros.CCLOG(string.Format("Rotator type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
    }

    /// <summary>
    /// Builds a single-piece cross: one sprite with its default anchor, and one body that takes
    /// every fixture entry as given, with no per-blade copies.
    /// </summary>
    public void createWoodCross()
    {
		physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", this.imageName_));

		// Create the underlying physics body
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
		bodyDef.gravityScale = initPhysics.gravityScale;
		// The body origin is placed at the object position, which is also the joint anchor, so the
		// cross pivots about the sprite position.
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);

		// Store b2Body in Sprite
		physicsSprite_.body = body;
        
		NSArray fixturesData = (NSArray)gameObjectData.objectForKey("fixtures");
        // Unlike the turbines, this parses every fixture entry of any type, not just the first.
        PhysicsUtils.parseFixturesForBody(body, fixturesData, (b2Transform)null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (int)CollisionType.CollisionTypeLevelGeometry, (int)CollisionCategory.CollisionCategoryLevelGeometry, (int)CollisionCategory.CollisionCategoryAll);

		// Add Revolute Joint
		if(initTargetBody == null){
			// This uses the same ground-body fallback, written into the shared static field.
			initTargetBody = BeeLeaderGameLayer.currentPhysicsSystem().GroundBody;
		}
		if(initTargetBody != null){
			b2RevoluteJointDef revoluteJointDef = new b2RevoluteJointDef();
			
			revoluteJointDef.maxMotorTorque = initPhysicsMotor.maxTorque;
			revoluteJointDef.motorSpeed = ccMacros.CC_DEGREES_TO_RADIANS(initPhysicsMotor.speed);
			revoluteJointDef.enableMotor = (initPhysicsMotor.enabled ? true : false);
			
			// The hinge is placed at the body origin, so the cross spins in place.
			Vector2 anchorWorld = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));

			revoluteJointDef.Initialize(initTargetBody, body, anchorWorld);
			
			BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(revoluteJointDef);
		}
		
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);
		
		physicsSprite_.synchronise();
			
		CCSpriteBatchNode batch = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
		// The cross has no children, so the sprite alone joins the foreground batch for its
		// texture.
		batch.addChild(physicsSprite_);

		ccMacros.CCLOG(string.Format("Rotator type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
    }
	
}
