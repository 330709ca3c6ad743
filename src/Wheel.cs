/*
 * Builds a motor-driven wheel from a game data entry: a ring of identical sprite segments, an
 * optional centre sprite, and one dynamic Box2D body pinned to a target body by a revolute joint.
 * createWheel reads the wheel and centre settings into static fields shared by all wheels.
 * createWheelScaleable, the only layout and used for type 1010, then builds the sprites, body,
 * fixtures and joint from them. The sprite is registered for body sync and added to the foreground
 * batch node, and dealloc takes it back out.
 */
using Cocos2D;
using UnityEngine;
using Box2D.Common;
using Box2D.Dynamics;
using Extensions;
using Foundation;

public class Wheel : BLGameObject
{
	protected PhysicsSprite physicsSprite_;
	/// <summary>
	/// These statics hold the settings of the wheel being built. Each createWheel call overwrites
	/// them, so they are only read during creation.
	/// </summary>
	private static NSDictionary wheelObjectData = null;
	private static NSDictionary centreObjectData;
	public PhysicsSprite PhysicsSprite {
		get { return physicsSprite_; }
	}

	protected override void initWithGameData (NSDictionary wheelGameData)
	{
		base.initWithGameData(wheelGameData);
		createWheelWithGameData(wheelGameData);
	}

	private static GameObjectBasicData initBasic;
	private static b2Body initTargetBody;
	private static GameObjectPhysicsData initPhysicsWheel;
	private static GameObjectPhysicsMotorData initPhysicsWheelMotor;
	private static GameObjectPhysicsData initPhysicsCentre;
	protected override void initWithType (int type, UnityEngine.Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody)
	{
		base.initWithType (type, position, rotation, scaleX, scaleY, targetBody);

		createWheel (position, rotation, scaleX, scaleY, targetBody);
	}

	public override void dealloc ()
	{
		// The physics system gets its sync entry removed only when the sprite destroys its bodies
		// on its own, as during play, not at the level's teardown.
		if (PhysicsSprite.autoDestroyAllBodies()) {
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
		}
		// Passing false detaches the sprite without running cleanup on it.
		physicsSprite_.removeFromParentAndCleanup(false);

		base.dealloc ();
	}

	public void createWheelWithGameData (NSDictionary wheelGameData)
	{
		GameObjectBasicData basicGameData = new GameObjectBasicData();
		this.loadGameObjectSettingsFrom(wheelGameData, ref basicGameData, false);

		// This path passes no target body, so createWheelScaleable joins the wheel to the ground
		// body.
		this.createWheel (basicGameData.position, basicGameData.rotation, basicGameData.scaleX, basicGameData.scaleY, null);
	}

	public void createWheel (UnityEngine.Vector2 position, float rotation, float scaleX, float scaleY, b2Body targetBody)
	{
		priority_ = 1;
		
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		initTargetBody = targetBody;

		// Both sub-dictionaries come from gameObjectData. The centre entry is optional, and its
		// physics settings are loaded only when it is present.
		wheelObjectData = (NSDictionary)gameObjectData.objectForKey("wheel");
		centreObjectData = (NSDictionary)gameObjectData.objectForKey("centre");
		
		this.loadPhysicsSettingsFrom(wheelObjectData, ref initPhysicsWheel, true);
		if (centreObjectData != null) {
			this.loadPhysicsSettingsFrom(centreObjectData, ref initPhysicsCentre, true);
		}
		this.loadPhysicsMotorSettingsFrom(wheelObjectData, ref initPhysicsWheelMotor, true);

		switch (type_)
		{
			case 1010:
				this.createWheelScaleable();
				break;
			default:
				ccMacros.CCLOGWARN(string.Format("Wheel type {0} not supported!",type_));
				break;
		}
	}
	
	public void createWheelScaleable()
	{
	   string wheelObjectImageName = (string)wheelObjectData.objectForKey("image_name");
	   if (wheelObjectImageName == null) {
		  // When the data gives no image name, the object's image name is used with a _wheel or
		  // _centre suffix.
		  wheelObjectImageName = string.Format("{0}_wheel", imageName_);
	   }
	   bool hasCentre = centreObjectData !=  null;
	   string centreObjectImageName = hasCentre? (string)centreObjectData.objectForKey("image_name") : null;
	   if (hasCentre && centreObjectImageName == null) {
		  centreObjectImageName = string.Format("{0}_centre", imageName_);
	   }

	   CCSprite centreObjectSprite = null;
	   if (hasCentre)
	   {
		  centreObjectSprite = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", centreObjectImageName));
	   }
	   CCSpriteFrame wheelObjectSpriteFrame =
		  CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(string.Format("{0}.png", wheelObjectImageName));
	
	   physicsSprite_ = PhysicsSprite.node();
	   physicsSprite_.texture = wheelObjectSpriteFrame.texture;
   
	   // doubles as number of fixtures used to build physics object
	   int wheelObjectSegmentCount = NSValueExtensions.intValue(wheelObjectData.objectForKey("segment_count"));

	   // offset all segment sprites from pivot point
	   Vector2 segmentPosition = ApplicationServices.CGGeometry.CGPointFromString((string)wheelObjectData.objectForKey("segment_anchor_point"));
	
	   // One sprite is made per segment, each turned a further 360 / count degrees. With 6
	   // segments the rotations are 0, 60, 120, 180, 240 and 300.
	   for (int p = 0; p < wheelObjectSegmentCount; p++)
	   {
		  CCSprite wheelObjectSegmentSprite = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", wheelObjectImageName));
		  wheelObjectSegmentSprite.anchorPoint = segmentPosition;
		  wheelObjectSegmentSprite.rotation = p * (360f / wheelObjectSegmentCount);

		  wheelObjectSegmentSprite.transform.localPosition -= (Vector3)wheelObjectSegmentSprite.anchorPointInPoints;
		  physicsSprite_.addChild(wheelObjectSegmentSprite);
	   }

	   if (hasCentre)
	   {
		  physicsSprite_.addChild(centreObjectSprite);
	   }
	
	   // the physics object
	   b2BodyDef modelBodyDef = b2BodyDef.Allocate();
	   modelBodyDef.type = b2BodyType.b2_dynamicBody;
	   
	   modelBodyDef.linearDamping = initPhysicsWheel.linearDamping;
	   modelBodyDef.angularDamping = initPhysicsWheel.angularDamping;
	   modelBodyDef.gravityScale = initPhysicsWheel.gravityScale;

	   // The pixel placement is converted to physics units, and degrees to radians, before the
	   // body is created.
	   modelBodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
	   modelBodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
	   // Sleep is disabled so the body stays awake, since a sleeping Box2D body is not simulated.
	   modelBodyDef.allowSleep = false;
	   b2Body wheelObjectBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(modelBodyDef);
	   physicsSprite_.body = wheelObjectBody;
	
	   NSArray wheelObjectFixtures = (NSArray)wheelObjectData.objectForKey("fixtures");
	   b2Transform angleModifier = new b2Transform();
	   for (int p = 0; p < wheelObjectSegmentCount; p++)
	   {
		  angleModifier.SetIdentity();
		  // The fixture set is parsed once per segment, rotated by that segment's angle. The angle
		  // is negated because cocos2d sprite rotation runs clockwise while Box2D angles run
		  // counter-clockwise, so each copy of the fixtures lines up with its sprite.
		  angleModifier.q.Set(-ccMacros.CC_DEGREES_TO_RADIANS(p * (360f / wheelObjectSegmentCount)));
		  PhysicsUtils.parseFixturesForBody(wheelObjectBody, wheelObjectFixtures, angleModifier, initBasic.scaleX, initBasic.scaleY,
					 initPhysicsWheel.density, initPhysicsWheel.friction, initPhysicsWheel.restitution, 0, 4096, (ushort)ContactMaskBits.CMB_LEVEL);
	   }
      
		// change display sensors
		for (b2Fixture tFixture = wheelObjectBody.GetFixtureList(); tFixture != null; tFixture = tFixture.GetNext()) {
			// Sensor fixtures carry the hide sensor's binding as user data, so the contact
			// listener treats a player touching them as touching that binding.
			if (tFixture.IsSensor()) {
				tFixture.SetUserData(BeeLeaderGameLayer.currentGameLayer().hideSensor.PhysicsSystemBinding);
			}
		}

	   if (initTargetBody == null) {
		  initTargetBody = BeeLeaderGameLayer.currentPhysicsSystem().GroundBody;
	   }
	   
	   b2RevoluteJointDef jointDef = new b2RevoluteJointDef();
	   jointDef.maxMotorTorque = initPhysicsWheelMotor.maxTorque;
	   jointDef.motorSpeed = initPhysicsWheelMotor.speed;
	   jointDef.enableMotor = initPhysicsWheelMotor.enabled?true:false;
	   // The joint is anchored at the wheel's centre, so the wheel spins in place on the target
	   // body, driven by the motor when it is enabled.
	   jointDef.Initialize(initTargetBody, wheelObjectBody, wheelObjectBody.GetPosition());
	
	   BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(jointDef);
	
	   // The binding is pointed at the sprite and stored as the body's user data, where the
	   // contact listener reads it. The body is then registered with the physics system's body
	   // sync.
	   physicsSprite_.physicsSystemBinding.gameSprite = physicsSprite_;
	   physicsSprite_.body.SetUserData(physicsSprite_.physicsSystemBinding);
	   BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(physicsSprite_.body);

	   physicsSprite_.synchronise();
	
	   // The batch node is chosen by texture, which is why the sprite's texture is set from the
	   // wheel frame earlier.
	   CCSpriteBatchNode batchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture,
		  SpriteLayer.GameWorld_Foreground);
	   batchNode.addChild(physicsSprite_);
	
	   ccMacros.CCLOG(string.Format("Wheel type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
	}
	
	public override b2Body getPrimaryBody () {
		return physicsSprite_.body;
	}
}
