/*
 * Builds a cart made of three physics sprites: a deck and two wheels, each with its own dynamic
 * Box2D body. Both init paths end in createCartRotationScaleXScaleY. That method copies placement
 * into static scratch fields, reads the "deck" and "wheels" sub-dictionaries and motor settings
 * from gameObjectData, then dispatches on type_ to createCartGeneric. createCartGeneric places the
 * wheels relative to the deck and joins each wheel to the deck with a motorised revolute joint. It
 * then registers all three bodies with the gravity controller and physics sync and adds the
 * sprites to a batch node. dealloc undoes those registrations and detaches the sprites, so it
 * expects createCartGeneric to have run.
 */
using UnityEngine;
using Foundation;
using ApplicationServices;
using Cocos2D;
using Box2D.Dynamics;
using Box2D.Common;

public class Cart : BLGameObject {
	/// <summary>
	/// The deck body is what getPrimaryBody returns; the two wheel bodies hang off it through
	/// revolute joints.
	/// </summary>
	protected PhysicsSprite physicsSpriteDeck_ = null;
	protected PhysicsSprite physicsSpriteWheel1_ = null;
	protected PhysicsSprite physicsSpriteWheel2_ = null;
	
	// DICTIONARY //
	static NSDictionary deckObjectData = null;
	/// <summary>
	/// Together with deckObjectData, these are static, so every Cart shares them.
	/// createCartRotationScaleXScaleY reassigns both from gameObjectData, and createCartGeneric
	/// reads them, so the two must run in that order within one creation.
	/// </summary>
	static NSDictionary wheelsObjectData = null;
	
	/// <summary>
	/// Placement scratch: filled in createCartRotationScaleXScaleY and read by createCartGeneric
	/// for the deck's position and the angle of all three bodies.
	/// </summary>
	static BLGameObject.GameObjectBasicData initBasic = new BLGameObject.GameObjectBasicData();
	
	/// <summary>
	/// Deck settings come from the "deck" dictionary.
	/// </summary>
	static BLGameObject.GameObjectPhysicsData initPhysicsDeck = new BLGameObject.GameObjectPhysicsData();
	/// <summary>
	/// Wheel settings come from the "wheels" dictionary and are shared by both wheels.
	/// </summary>
	static BLGameObject.GameObjectPhysicsData initPhysicsWheel = new BLGameObject.GameObjectPhysicsData();
	/// <summary>
	/// Motor settings are read from the top level of gameObjectData, not from "wheels", and are
	/// applied to both joints.
	/// </summary>
	static BLGameObject.GameObjectPhysicsMotorData initPhysicsWheelMotor = new BLGameObject.GameObjectPhysicsMotorData();
	
	// getters and setters //
	public PhysicsSprite PhysicsSpriteDeck {get{return physicsSpriteDeck_;}}
	public PhysicsSprite PhysicsSpriteWheel1 {get{return physicsSpriteWheel1_;}}
	public PhysicsSprite PhysicsSpriteWheel2 {get{return physicsSpriteWheel2_;}}
	
	/// <summary>
	/// Base initialisation runs first. The creation path below reads gameObjectData, type_ and
	/// imageName_ without setting them itself.
	/// </summary>
	protected override void initWithGameData(NSDictionary cartGameData) {
		base.initWithGameData(cartGameData);
		createCartWithGameData(cartGameData);
	}
	
	/// <summary>
	/// Same ordering as initWithGameData: base first, then the shared build path with the explicit
	/// placement.
	/// </summary>
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY) {
		base.initWithType(type, position, rotation, scaleX, scaleY);
		createCartRotationScaleXScaleY(position, rotation, scaleX, scaleY);
	}
	
	public override void dealloc() {
		// Bodies are detached from the gravity controller and physics sync only when
		// autoDestroyAllBodies reports true. The sprites below are removed in every case.
		if(PhysicsSprite.autoDestroyAllBodies()) {
			BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSpriteDeck_.body);
			BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSpriteWheel1_.body);
			BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSpriteWheel2_.body);
			
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteDeck_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteWheel1_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteWheel2_.body);
		}
		// Cleanup is false here, so the sprites are removed from their parent without the cleanup
		// step.
		physicsSpriteDeck_.removeFromParentAndCleanup(false);
		physicsSpriteWheel1_.removeFromParentAndCleanup(false);
		physicsSpriteWheel2_.removeFromParentAndCleanup(false);
		base.dealloc();
	}
	
	/// <summary>
	/// Parses placement from the level data into a local struct, then joins the same path
	/// initWithType uses.
	/// </summary>
	public void createCartWithGameData(NSDictionary cartGameData) {
		BLGameObject.GameObjectBasicData basic = new BLGameObject.GameObjectBasicData();
		loadGameObjectSettingsFrom(cartGameData, ref basic, true);
		createCartRotationScaleXScaleY(basic.position, basic.rotation, basic.scaleX, basic.scaleY);
	}
	
	public void createCartRotationScaleXScaleY(Vector2 position, float rotation, float scaleX, float scaleY) {
		priority_ = 1;
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		// Both sub-dictionaries are expected to exist; the loads below and createCartGeneric read
		// from them without null checks.
		deckObjectData = (NSDictionary)gameObjectData.objectForKey("deck");
		wheelsObjectData = (NSDictionary)gameObjectData.objectForKey("wheels");
		loadPhysicsSettingsFrom(deckObjectData, ref initPhysicsDeck, true);
		loadPhysicsSettingsFrom(wheelsObjectData, ref initPhysicsWheel, true);
		loadPhysicsMotorSettingsFrom(gameObjectData, ref initPhysicsWheelMotor, true);
		
		// All four listed types build the same generic cart. Any other type only logs a warning
		// and leaves the sprites null.
		switch(type_) {
			case 1008:
			case 1009:
			case 1002:
				createCartGeneric();
				break;
			case 1052:
				createCartGeneric();
				break;
			default:
				ccMacros.CCLOGWARN(string.Format("Cart type {0} not supported!", type_));
				break;
		}
	}
	
	public void createCartGeneric() {
		// The wheel positions are point strings in pixels, given as offsets in the deck's local
		// frame; they are converted to world points after the deck body exists.
		Vector2 frontWheelDelta = CGGeometry.CGPointFromString((string)wheelsObjectData.objectForKey("wheel1_position"));
		Vector2 rearWheelDelta = CGGeometry.CGPointFromString((string)wheelsObjectData.objectForKey("wheel2_position"));
		string wheelImageName = (string)wheelsObjectData.objectForKey("image_name");
		// When no wheel image is given, the name is derived from the deck's: imageName_ "cart"
		// gives "cart_wheel", loaded below as frame "cart_wheel.png".
		if(wheelImageName == null) {
			wheelImageName = string.Format("{0}_wheel", imageName_);
		}
		physicsSpriteDeck_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
		physicsSpriteWheel1_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", wheelImageName));
		physicsSpriteWheel2_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", wheelImageName));
		
		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = initPhysicsDeck.linearDamping;
		bodyDef.angularDamping = initPhysicsDeck.angularDamping;
		bodyDef.gravityScale = initPhysicsDeck.gravityScale;
		// The stored position is in pixels and the rotation in degrees; Box2D needs physics units
		// and radians.
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		// BODY
		b2Body cartBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSpriteDeck_.body = cartBody;
		// FIXTURES
		NSArray cartFixtures = (NSArray)deckObjectData.objectForKey("fixtures");
		PhysicsUtils.parseFixturesForBody(cartBody, cartFixtures, null, initPhysicsDeck.density, initPhysicsDeck.friction, initPhysicsDeck.restitution, (short)(0), (ushort)(1), (ushort)ContactMaskBits.CMB_LEVEL);
		Vector2 frontWheelPosition = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(frontWheelDelta.x), PhysicsSystem.PIXELS_TO_PHYSICS(frontWheelDelta.y));
		// GetWorldPoint applies the deck's position and angle, so the wheels follow the deck's
		// rotation. With the deck at angle 90°, a local offset of (1,0) lands at (0,1) from the
		// deck's origin.
		frontWheelPosition = cartBody.GetWorldPoint(frontWheelPosition);
		Vector2 rearWheelPosition = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(rearWheelDelta.x), PhysicsSystem.PIXELS_TO_PHYSICS(rearWheelDelta.y));
		rearWheelPosition = cartBody.GetWorldPoint(rearWheelPosition);
		
		// A fresh definition is allocated for the wheels. Both wheels share it, and only position
		// changes between the two CreateBody calls.
		bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = initPhysicsWheel.linearDamping;
		bodyDef.angularDamping = initPhysicsWheel.angularDamping;
		bodyDef.gravityScale = initPhysicsWheel.gravityScale;
		bodyDef.position = frontWheelPosition;
		bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		// FRONT WHEEL
		b2Body wheel1Body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSpriteWheel1_.body = wheel1Body;
		// REAR WHEEL
		bodyDef.position = rearWheelPosition;
		b2Body wheel2Body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSpriteWheel2_.body = wheel2Body;
		
		// The same fixture array is parsed once per wheel, so both wheels get identical shapes.
		NSArray wheelFixtures = (NSArray)wheelsObjectData.objectForKey("fixtures");
		// FRONT WHEEL FIXTURE
		PhysicsUtils.parseFixturesForBody(wheel1Body, wheelFixtures, null, initPhysicsWheel.density, initPhysicsWheel.friction, initPhysicsWheel.restitution, (short)(0), (ushort)(1), (ushort)ContactMaskBits.CMB_LEVEL);
		// REAR WHEEL FIXTURE
		PhysicsUtils.parseFixturesForBody(wheel2Body, wheelFixtures, null, initPhysicsWheel.density, initPhysicsWheel.friction, initPhysicsWheel.restitution, (short)(0), (ushort)(1), (ushort)ContactMaskBits.CMB_LEVEL);
		
		// One joint definition serves both wheels. Initialize sets the bodies and the world anchor
		// each time, while the motor fields set here carry over. The anchor is the wheel's centre,
		// so each wheel spins about itself.
		b2RevoluteJointDef jointDef = new b2RevoluteJointDef();
		jointDef.maxMotorTorque = initPhysicsWheelMotor.maxTorque;
		jointDef.motorSpeed = initPhysicsWheelMotor.speed;
		jointDef.enableMotor = initPhysicsWheelMotor.enabled?true:false;
		// FRONT WHEEL
		jointDef.Initialize(wheel1Body, cartBody, frontWheelPosition);
		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(jointDef);
		// REAR WHEEL
		jointDef.Initialize(wheel2Body, cartBody, rearWheelPosition);
		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(jointDef);
		
		// These six registrations are mirrored by the removals in dealloc.
		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(cartBody);
		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(wheel1Body);
		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(wheel2Body);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(cartBody);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(wheel1Body);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(wheel2Body);
		
		// The sprites are synchronised with their new bodies before being added to the scene.
		physicsSpriteDeck_.synchronise();
		physicsSpriteWheel1_.synchronise();
		physicsSpriteWheel2_.synchronise();
		
		// The batch node is chosen by the deck's texture, and the wheels are added to the same
		// node. In cocos2d a batch node's children must share its texture, so the wheel frames
		// must sit in the deck's atlas.
		CCSpriteBatchNode spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSpriteDeck_.texture, SpriteLayer.GameWorld_Foreground);
		// Children added later are drawn over earlier ones. When "on_top" is true the wheels are
		// added after the deck and cover it; otherwise the deck covers the wheels.
		bool wheelsOnTop = NSValueExtensions.boolValue(wheelsObjectData.objectForKey("on_top"));
		if(wheelsOnTop == true) {
			spriteBatchNode.addChild(physicsSpriteDeck_);
			spriteBatchNode.addChild(physicsSpriteWheel1_);
			spriteBatchNode.addChild(physicsSpriteWheel2_);
		}
		else {
			spriteBatchNode.addChild(physicsSpriteWheel1_);
			spriteBatchNode.addChild(physicsSpriteWheel2_);
			spriteBatchNode.addChild(physicsSpriteDeck_);
		}
		
		ccMacros.CCLOG(string.Format("Cart type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
	}
	
	/// <summary>
	/// Returns the deck body; null until createCartGeneric has run.
	/// </summary>
	public override b2Body getPrimaryBody() {
		return physicsSpriteDeck_.body;
	}
}
