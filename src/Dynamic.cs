/*
 * Builds a physics-driven sprite for a game object. Both initialisation paths end in
 * createDynamic, which copies the transform into static fields, loads physics settings from
 * gameObjectData and picks a creation routine by type_. Each routine makes a Box2D dynamic body
 * from that shared static state, attaches fixtures and registers the body with the gravity
 * controller and physics system. It then adds the sprite to the level's foreground batch node.
 * dealloc undoes the registration and detaches the sprite before the base teardown.
 */
using System.Linq;
using Box2D.Dynamics;
using ApplicationServices;
using Cocos2D;
using UnityEngine;
using Box2D.Common;
using Foundation;

public class Dynamic : BLGameObject {
    protected PhysicsSprite physicsSprite_;
    /// <summary>
    /// Static, so shared by every Dynamic, and it holds the values of the latest createDynamic
    /// call. The two creation routines read it, so they must run only after createDynamic has
    /// filled it.
    /// </summary>
    private static BLGameObject.GameObjectBasicData initBasic;
    /// <summary>
    /// Filled by loadPhysicsSettingsFrom in createDynamic and read for the damping, gravity scale,
    /// density, friction and restitution of the next body built.
    /// </summary>
    private static BLGameObject.GameObjectPhysicsData initPhysics;
    
    public Dynamic() {}
    
    public PhysicsSprite PhysicsSprite {
        get {
            return physicsSprite_;
        }
    }
    
    protected override void initWithGameData(NSDictionary dynamicGameData) {
        base.initWithGameData(dynamicGameData);
        createDynamicWithGameData(dynamicGameData);
    }
    
    protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)  {
        base.initWithType(type, position, rotation, scaleX, scaleY);
        createDynamic(position, rotation, scaleX, scaleY);
    }
    
    public override void dealloc()  {
        // The body is unhooked only when autoDestroyAllBodies() returns true; these two calls
        // mirror the addBody and addBodySync calls made at creation.
        if(physicsSprite_ != null && PhysicsSprite.autoDestroyAllBodies()) {
            BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSprite_.body);
            BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
        }
        
        if(physicsSprite_ != null) {
            physicsSprite_.removeFromParentAndCleanup(false);
        }
        base.dealloc();
    }
    
    public void createDynamicWithGameData(NSDictionary dynamicGameData) {
        BLGameObject.GameObjectBasicData basic = new BLGameObject.GameObjectBasicData();
        // Only the basic transform is read here, and it then goes through the same createDynamic
        // path that initWithType uses.
        loadGameObjectSettingsFrom(dynamicGameData, ref basic, false);
        
        createDynamic(basic.position, basic.rotation, basic.scaleX, basic.scaleY);
    }
    
    public void createDynamic(Vector2 position, float rotation, float scaleX, float scaleY) {
        priority_ = 1;
        
        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;
        
        
        
        // Settings come from the gameObjectData field rather than a passed dictionary, so base
        // initialisation must have set that field first.
        loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);
        //Load generic physics properties
        
        switch(type_) {
            //Scaleable types
            case 500:
            case 501:
            case 502:
            case 503:
            case 504:
            case 505:
            case 506:
            case 507:
            case 508:
            case 509:
            case 510:
            case 511:
            case 512:
            case 513:
                createDynamicScaleable();
                break;
            //Generic types
            case 550:
            case 551:
            case 552:
            case 553:
            case 554:
            case 555:
            case 556:
                createDynamicGeneric();
                break;
            //Unsupported
            default:                
                // An unsupported type gets a warning and is left with no sprite and no body.
                // PhysicsSprite stays null, and dealloc then skips it.
                ccMacros.CCLOGWARN(string.Format("Dynamic type {0} not supported!", type_));
                break;
        }
    }
    
    public void createDynamicGeneric() {
        // No scale is applied to this sprite, and the fixtures below are parsed without scale
        // factors, so scaleX and scaleY have no effect for generic types.
        physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        
        b2BodyDef bodyDef = b2BodyDef.Allocate();
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
        // Box2D works in physics units, so the pixel position is converted; rotation is given in
        // degrees and becomes radians, e.g. 90 gives about 1.5708.
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        
        b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        
        physicsSprite_.body = body;
        
        NSArray fixtures = (NSArray)gameObjectData.objectForKey("fixtures");
        // Turns the game data's fixtures array into shapes on the body with the loaded material
        // values; the scaleable path passes the same three trailing numbers.
        PhysicsUtils.parseFixturesForBody(body, fixtures, null, initPhysics.density, initPhysics.friction, initPhysics.restitution, (short)7, (ushort)4096, (ushort)30611);
        
        BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);
        BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);

        physicsSprite_.synchronise();
        
        CCSpriteBatchNode levelBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        levelBatchNode.addChild(physicsSprite_);
    }
    
    public void createDynamicScaleable() {
        physicsSprite_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        // Scale goes on the sprite and is also passed to the fixture parser, so a scaleX of 2
        // widens both the drawn image and the collision shapes.
        physicsSprite_.scaleX = initBasic.scaleX;
        physicsSprite_.scaleY = initBasic.scaleY;
        
        b2BodyDef bodyDef = b2BodyDef.Allocate();
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
        
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
        
        b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
        
        physicsSprite_.body = body;
        
        //Create fixtures from settings in game object data
        NSArray fixtures = (NSArray)gameObjectData.objectForKey("fixtures");
        PhysicsUtils.parseFixturesForBody(body, fixtures, null, initBasic.scaleX, initBasic.scaleY, initPhysics.density, initPhysics.friction, initPhysics.restitution, (short)7, (ushort)4096, (ushort)30611);
        
        BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);
        BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);

        physicsSprite_.synchronise();
        
        CCSpriteBatchNode levelBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, SpriteLayer.GameWorld_Foreground);
        levelBatchNode.addChild(physicsSprite_);
    }
}
