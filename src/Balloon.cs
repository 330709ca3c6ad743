/*
 * Builds a physics balloon assembly: a balloon body pinned to a basket, with a rock hung from the
 * basket either by a rigid wire body on two pivots or by a rope joint drawn through VRope. Both
 * init overrides lead to createBalloonRotationScaleXScaleY, which stores placement, part
 * dictionaries and physics settings in static fields that createBalloonGeneric then reads back, so
 * every Balloon shares them and one build must finish before the next starts. createBalloonGeneric
 * also registers bodies with gravity controllers and body sync, batches the sprites and spawns
 * pickups; dealloc reverses this, and update steps the rope.
 */
using Foundation;
using UnityEngine;
using Cocos2D;
using ApplicationServices;
using UIKit;
using Box2D.Common;
using Box2D.Collision;
using Box2D.Dynamics;

/// <summary>
/// Game object made of four physics sprites (balloon, basket, wire, rock); in rope mode the wire
/// sprite is never created and rope_ holds the rope instead.
/// </summary>
public class Balloon : BLGameObject {

	
	protected PhysicsSprite physicsSpriteBalloon_;
	protected PhysicsSprite physicsSpriteBasket_;
	protected PhysicsSprite physicsSpriteWire_;
	protected PhysicsSprite physicsSpriteRock_;
	
	/// <summary>
	/// True when the game data has a "rope" dictionary; it selects rope or wire handling in
	/// building, teardown and update.
	/// </summary>
	protected bool usesRope_;
	/// <summary>
	/// Set only in rope mode, so update uses its null check to tell the two modes apart.
	/// </summary>
	protected VRope rope_;
	
	public PhysicsSprite PhysicsSpriteBalloon {
		get { return physicsSpriteBalloon_; }
	}
	public PhysicsSprite PhysicsSpriteBasket {
		get { return physicsSpriteBasket_; }
	}
	public PhysicsSprite PhysicsSpriteWire {
		get { return physicsSpriteWire_; }
	}
	public PhysicsSprite PhysicsSpriteRock {
		get { return physicsSpriteRock_; }
	}
	public VRope Rope {
		get { return rope_; }
	}
	
	/// <summary>
	/// Data-driven entry point: the base reads the common settings, then the dictionary is parsed
	/// again for placement before the parts are built.
	/// </summary>
	protected override void initWithGameData(NSDictionary balloonGameData) {
		base.initWithGameData(balloonGameData);
		createBalloonWithGameData(balloonGameData);
	}
	
	/// <summary>
	/// Direct entry point: placement comes from the arguments rather than from a dictionary.
	/// </summary>
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY) {
		base.initWithType(type, position, rotation, scaleX, scaleY);
		createBalloonRotationScaleXScaleY(position, rotation, scaleX, scaleY);
	}
    
    /// <summary>
    /// Body teardown runs only when PhysicsSprite reports automatic body destruction; the sprites
    /// are detached either way.
    /// </summary>
    public override void dealloc()
    {
        if (PhysicsSprite.autoDestroyAllBodies()) {
            BeeLeaderGameLayer.currentGameLayer().antiGravityController.removeBody(physicsSpriteBalloon_.body);
            // Basket and rock were added to the gravity controller and the balloon to the
            // anti-gravity one, so each is removed from the matching controller; the wire was
            // never added to either.
            BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSpriteBasket_.body);
            BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSpriteRock_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteBalloon_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteBasket_.body);
            if (!usesRope_) {
				BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteWire_.body);
			}
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteRock_.body);
			
        }
		physicsSpriteBalloon_.removeFromParentAndCleanup(false);
		physicsSpriteBasket_.removeFromParentAndCleanup(false);
		// In rope mode no wire sprite exists, so there is nothing to detach here.
		if (usesRope_) {
			
		} else {
			physicsSpriteWire_.removeFromParentAndCleanup(false);
		}
		physicsSpriteRock_.removeFromParentAndCleanup(false);
        
        base.dealloc();
        return;
    }
	/// <summary>
	/// Fills a fresh GameObjectBasicData from the dictionary, then hands its position, rotation and
	/// scales to the shared builder.
	/// </summary>
	public void createBalloonWithGameData(NSDictionary balloonGameData) {
		GameObjectBasicData myInitBasic = new GameObjectBasicData();
		loadGameObjectSettingsFrom(balloonGameData, ref myInitBasic, true);
		
		createBalloonRotationScaleXScaleY(myInitBasic.position, myInitBasic.rotation, myInitBasic.scaleX, myInitBasic.scaleY);
	}
	/// <summary>
	/// Stores placement and part settings in the static fields, then builds by type_; only type
	/// 1005 builds anything, and any other type just logs a warning, leaving every sprite field
	/// null.
	/// </summary>
	public void createBalloonRotationScaleXScaleY(Vector2 position, float rotation, float scaleX, float scaleY) {
		
		// may be changed by children
		priority_ = 1;
		
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		
		balloonObjectData = (NSDictionary)gameObjectData.objectForKey("balloon");
		basketObjectData = (NSDictionary)gameObjectData.objectForKey("basket");
		rockObjectData = (NSDictionary)gameObjectData.objectForKey("rock");
		ropeObjectData = (NSDictionary)gameObjectData.objectForKey("rope");
		// The presence of a "rope" dictionary alone chooses rope mode; the "wire" dictionary is
		// then not read at all.
		usesRope_ = ropeObjectData != null;
		if (!usesRope_) {
			wireObjectData = (NSDictionary)gameObjectData.objectForKey("wire");
		}
		
		if (usesRope_) {
			// render above wire
			priority_ = 2;
		}
		
		// Physics settings are loaded in the same order the parts are later created, and the wire
		// settings only when a wire body will exist.
		loadPhysicsSettingsFrom(balloonObjectData, ref initPhysicsBalloon, true);
		loadPhysicsSettingsFrom(basketObjectData, ref initPhysicsBasket, true);
		if (!usesRope_) {
			loadPhysicsSettingsFrom(wireObjectData, ref initPhysicsWire, true);
		}
		loadPhysicsSettingsFrom(rockObjectData, ref initPhysicsRock, true);
		
		switch (type_) {
		case 1005:
			createBalloonGeneric();
			break;
			
		default:
			ccMacros.CCLOGWARN("Balloon type %i not supported!", new object[]{type_});
			break;
		}
	}
	/// <summary>
	/// Static scratch state filled by createBalloonRotationScaleXScaleY and read by
	/// createBalloonGeneric; being static, it is shared by all instances and overwritten by each
	/// build.
	/// </summary>
	private static NSDictionary balloonObjectData = null;
    private static NSDictionary basketObjectData;
    private static NSDictionary wireObjectData;
    private static NSDictionary ropeObjectData;
    private static NSDictionary rockObjectData;
    private static GameObjectBasicData initBasic;
    private static GameObjectPhysicsData initPhysicsBalloon;
    private static GameObjectPhysicsData initPhysicsBasket;
    private static GameObjectPhysicsData initPhysicsWire;
    private static GameObjectPhysicsData initPhysicsRock;
	/// <summary>
	/// Converts the data's local layout into world positions, creates the sprites, bodies, fixtures
	/// and joints, registers everything with the game layer, then spawns the basket's pickups.
	/// </summary>
	public void createBalloonGeneric() {
		Vector2 basketPos, balloonAnchor, wireAnchor, rockPos, rockWireAnchor;
		
		basketPos = CGGeometry.CGPointFromString((string)basketObjectData.objectForKey("position"));
		balloonAnchor = CGGeometry.CGPointFromString((string)basketObjectData.objectForKey("balloon_anchor_position"));
		wireAnchor = CGGeometry.CGPointFromString((string)basketObjectData.objectForKey("wire_rope_anchor_position"));
		rockPos = CGGeometry.CGPointFromString((string)rockObjectData.objectForKey("position"));
		rockWireAnchor = CGGeometry.CGPointFromString((string)rockObjectData.objectForKey("wire_rope_anchor_position"));
		
		// Anchors in the data are offsets from their part's position, so they are shifted into the
		// object's local space before the world transform.
		balloonAnchor = CGPointExtension.ccpAdd(basketPos, balloonAnchor);
		// In rope mode the wire anchors stay as raw part-relative offsets, because they later
		// become the rope joint's body-local anchors.
		if (!usesRope_) {
			wireAnchor = CGPointExtension.ccpAdd(basketPos, wireAnchor);
			rockWireAnchor = CGPointExtension.ccpAdd(rockPos, rockWireAnchor);
		}
		
		Vector2 position = initBasic.position;
		float rotation = initBasic.rotation;
		
		// ignore scaling for now
		basketPos = localToGlobalPosition(basketPos, position, rotation);
		balloonAnchor = localToGlobalPosition(balloonAnchor, position, rotation);
		if (!usesRope_) {
			wireAnchor = localToGlobalPosition(wireAnchor, position, rotation);
			rockWireAnchor = localToGlobalPosition(rockWireAnchor, position, rotation);
		}
		rockPos = localToGlobalPosition(rockPos, position, rotation);
		
		string balloonImageName = (string)balloonObjectData.objectForKey("image_name");
		// A missing image name falls back to the object's base image name plus a suffix, e.g. base
		// "red" gives "red_half" for the balloon.
		if (balloonImageName == null) {
			balloonImageName = string.Format("{0}_half", imageName_);
		}
		
		string basketImageName = (string)basketObjectData.objectForKey("image_name");
		if (basketImageName == null) {
			basketImageName = string.Format("{0}_basket", imageName_);
		}
		
		string rockImageName = (string)rockObjectData.objectForKey("image_name");
		if (rockImageName == null) {
			rockImageName = string.Format("{0}_rock", imageName_);
		}
		string wireImageName = null;
		string ropeImageName = null;
		if (!usesRope_) {
			wireImageName = (string)wireObjectData.objectForKey("image_name");
			if (wireImageName == null) {
				wireImageName = string.Format("{0}_wire", imageName_);
			}
		} else {
			ropeImageName = (string)ropeObjectData.objectForKey("image_name");
			if (ropeImageName == null) {
				ropeImageName = string.Format("{0}_rope", imageName_);
			}
		}
	
		// basket must be set up first so that its texture can be used as the balloon batch node
		physicsSpriteBasket_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", basketImageName));
		physicsSpriteRock_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", rockImageName));
		
		CCSpriteBatchNode ropeSpriteBatchNode = null;
		if (!usesRope_) {
			physicsSpriteWire_ = PhysicsSprite.spriteWithSpriteFrameName(string.Format("{0}.png", wireImageName));
		} else {
			string ropeTextureName = string.Format("{0}.png", ropeImageName);
			// The rope texture is loaded through the shared cache, and an existing foreground
			// batch node for it is reused; only when none exists is a new node made and attached
			// to the foreground layer.
			CCTexture2D ropeTexture = CCTextureCache.sharedTextureCache().addImage(ropeTextureName);
			ropeSpriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(ropeTexture, SpriteLayer.GameWorld_Foreground);
			if (ropeSpriteBatchNode == null) {
				ropeSpriteBatchNode = CCSpriteBatchNode.batchNodeWithTexture(ropeTexture);
				CCNode spriteLayerNode = Level.currentLevel().getSpriteLayerNode(SpriteLayer.GameWorld_Foreground);
				spriteLayerNode.addChild(ropeSpriteBatchNode);
			}
		}
				
		physicsSpriteBalloon_ = PhysicsSprite.node();
		// batch node same as basket
		physicsSpriteBalloon_.texture = physicsSpriteBasket_.texture;
	
		CCSprite balloonHalfSprite, balloonMirroredSprite;
		balloonHalfSprite = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", balloonImageName));
		balloonMirroredSprite = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", balloonImageName));
		// The two halves are anchored at their inner edges, one extending right and the flipped
		// copy extending left, so together they form one symmetric balloon centred on the parent.
		balloonHalfSprite.anchorPoint = CGPointExtension.ccp(0f, 0.5f);
		balloonMirroredSprite.anchorPoint = CGPointExtension.ccp(1f, 0.5f);
		balloonMirroredSprite.FlipX = true;
		balloonMirroredSprite.transform.localPosition -= (Vector3)balloonMirroredSprite.anchorPointInPoints;
		balloonHalfSprite.transform.localPosition -= (Vector3)balloonHalfSprite.anchorPointInPoints;
		
		/// only need mirror sprite for now, half is just for debugging
		physicsSpriteBalloon_.addChild(balloonMirroredSprite);
		physicsSpriteBalloon_.addChild(balloonHalfSprite);

		
		// add the body for the balloon
		b2BodyDef balloonDef = b2BodyDef.Allocate();
		balloonDef.type = b2BodyType.b2_dynamicBody;
		balloonDef.linearDamping = initPhysicsBalloon.linearDamping;
		balloonDef.angularDamping = initPhysicsBalloon.angularDamping;
		balloonDef.gravityScale = initPhysicsBalloon.gravityScale;
		
		// Pixel positions are converted to physics units and degrees to radians; the balloon body
		// sits at the object's own position, the other parts at their transformed positions.
		balloonDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(position.x), PhysicsSystem.PIXELS_TO_PHYSICS(position.y));
		balloonDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(rotation);
		
		// Create the balloon body
		b2Body balloonBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(balloonDef);
		physicsSpriteBalloon_.body = balloonBody;
		
		NSArray balloonFixtures = (NSArray)balloonObjectData.objectForKey("fixtures");
		// Balloon fixtures take density, friction and restitution from its loaded physics
		// settings, with the level contact mask.
		PhysicsUtils.parseFixturesForBody(balloonBody, balloonFixtures, null, initPhysicsBalloon.density, initPhysicsBalloon.friction, initPhysicsBalloon.restitution, 0, 1, (ushort)ContactMaskBits.CMB_LEVEL);

		// add the body for the basket
		b2BodyDef basketDef = b2BodyDef.Allocate();
		basketDef.type = b2BodyType.b2_dynamicBody;
		basketDef.linearDamping = initPhysicsBasket.linearDamping;
		basketDef.angularDamping = initPhysicsBasket.angularDamping;
		basketDef.gravityScale = initPhysicsBasket.gravityScale;
		
		basketDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(basketPos.x), PhysicsSystem.PIXELS_TO_PHYSICS(basketPos.y));
		basketDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(rotation);
		
		// Create the basket body
		b2Body basketBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(basketDef);
		physicsSpriteBasket_.body = basketBody;
		
		NSArray basketFixtures = (NSArray)basketObjectData.objectForKey("fixtures");
		PhysicsUtils.parseFixturesForBody(basketBody, basketFixtures, null, initPhysicsBasket.density, initPhysicsBasket.friction, initPhysicsBasket.restitution, 0, 1, (ushort)ContactMaskBits.CMB_LEVEL);
		// Every sensor fixture on the basket is tagged with the hide sensor's binding, so contact
		// code reading fixture user data treats it as that sensor; solid fixtures keep their own
		// data.
		b2Fixture fixture = basketBody.GetFixtureList();
		while (fixture != null) {
			if (fixture.IsSensor()) {
				fixture.SetUserData(BeeLeaderGameLayer.currentGameLayer().hideSensor.PhysicsSystemBinding);
			}
			fixture = fixture.GetNext();
		}
		
		// add the body for the rock
		b2BodyDef rockDef = b2BodyDef.Allocate();
		rockDef.type = b2BodyType.b2_dynamicBody;
		rockDef.linearDamping = initPhysicsRock.linearDamping;
		rockDef.angularDamping = initPhysicsRock.angularDamping;
		rockDef.gravityScale = initPhysicsRock.gravityScale;
		
		rockDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(rockPos.x), PhysicsSystem.PIXELS_TO_PHYSICS(rockPos.y));
		rockDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(rotation);
		
		// Create the rock body
		b2Body rockBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(rockDef);
		physicsSpriteRock_.body = rockBody;
		
		NSArray rockFixtures = (NSArray)rockObjectData.objectForKey("fixtures");
		PhysicsUtils.parseFixturesForBody(rockBody, rockFixtures, null, initPhysicsRock.density, initPhysicsRock.friction, initPhysicsRock.restitution, 0, 1, (ushort)ContactMaskBits.CMB_LEVEL);
		
		// add the body for the wire
		b2Body wireBody = null;
		if (!usesRope_) {
			// The wire body sits midway between the basket's wire anchor and the rock's position,
			// its length is that distance, and the sprite is stretched to match: anchor (100,200)
			// and rock (100,100) give centre (100,150), length 100, fixtureWidth 50, and with a
			// 25-point sprite height scaleY = 2*50/25 = 4.
			Vector2 temp = CGPointExtension.ccp(0.5f * (wireAnchor.x + rockPos.x), 0.5f * (wireAnchor.y + rockPos.y));
			Vector2 diff = CGPointExtension.ccpSub(wireAnchor, rockPos);
			// The 90 degree offset turns the direction of diff into the wire's body angle.
			float angle = MathUtils.angleDegsAtPoint(diff) - 90f;
			float fixtureScale = 1f;
			float fixtureWidth = 0.5f * CGPointExtension.ccpLength(diff);
			
			physicsSpriteWire_.scaleY = 2f * fixtureWidth / physicsSpriteWire_.contentSize().height;
			
			b2BodyDef wireDef = b2BodyDef.Allocate();
			wireDef.type = b2BodyType.b2_dynamicBody;
			wireDef.linearDamping = initPhysicsWire.linearDamping; 
			wireDef.angularDamping = initPhysicsWire.angularDamping;
			wireDef.gravityScale = initPhysicsWire.gravityScale;
			
			wireDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(temp.x), PhysicsSystem.PIXELS_TO_PHYSICS(temp.y));
			wireDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(angle);
			
			// Create the body
			wireBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(wireDef);
			// Mass, centre of mass and rotational inertia come straight from the wire data and are
			// set after the fixtures are added.
			b2MassData massData = new b2MassData();
			// Box2D recomputes mass whenever fixtures with density are created, which is why this
			// data is only applied after parseFixturesForBody below.
			massData.mass = NSValueExtensions.floatValue(wireObjectData.objectForKey("mass"));
			temp = CGGeometry.CGPointFromString((string)wireObjectData.objectForKey("centre_of_mass"));
			// The centre of mass is used as given, with no pixel-to-physics conversion.
			massData.center.Set(temp.x, temp.y);
			massData.I = NSValueExtensions.floatValue(wireObjectData.objectForKey("rotational_inertia"));
			physicsSpriteWire_.body = wireBody;
			
			NSArray wireFixtures = (NSArray)wireObjectData.objectForKey("fixtures");
			PhysicsUtils.parseFixturesForBody(wireBody, wireFixtures, null, fixtureScale, fixtureWidth, initPhysicsWire.density, initPhysicsWire.friction, initPhysicsWire.restitution, 0, 1, (ushort)ContactMaskBits.CMB_LEVEL);
			wireBody.SetMassData(massData);
		}
		
		// link balloon to basket
		b2RevoluteJointDef linkJointDef = new b2RevoluteJointDef();
		Vector2 anchor = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(balloonAnchor.x), PhysicsSystem.PIXELS_TO_PHYSICS(balloonAnchor.y));
		// Initialize takes a world anchor and derives each body's local anchor from its current
		// pose, so both bodies must already be in place; this pins the balloon to the basket at
		// the balloon anchor.
		linkJointDef.Initialize(basketBody, balloonBody, anchor);
		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(linkJointDef);
		
		// link basket to wire, and wire to rock
		// or:
		//
		// link basket to rock with a rope
		//
		if (!usesRope_) {
			b2RevoluteJointDef wireJointDef = new b2RevoluteJointDef();
			Vector2 wireWorldAnchor = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(wireAnchor.x), PhysicsSystem.PIXELS_TO_PHYSICS(wireAnchor.y));
			// Two revolute joints hang the rock from the basket through the wire, so the wire can
			// swing at each end.
			wireJointDef.Initialize(wireBody, basketBody, wireWorldAnchor);
			BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(wireJointDef);
			
			
			wireJointDef = new b2RevoluteJointDef();
			wireWorldAnchor = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(rockWireAnchor.x), PhysicsSystem.PIXELS_TO_PHYSICS(rockWireAnchor.y));
			wireJointDef.Initialize(wireBody, rockBody, wireWorldAnchor);
			BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(wireJointDef);
		} else {
			b2RopeJointDef ropeJointDef = new b2RopeJointDef();
			// collideConnected lets the basket and rock still hit each other while joined.
			ropeJointDef.collideConnected = true;
			ropeJointDef.bodyA = basketBody;
			ropeJointDef.bodyB = rockBody;
			ropeJointDef.localAnchorA.Set(PhysicsSystem.PIXELS_TO_PHYSICS(wireAnchor.x), PhysicsSystem.PIXELS_TO_PHYSICS(wireAnchor.y));
			ropeJointDef.localAnchorB.Set(PhysicsSystem.PIXELS_TO_PHYSICS(rockWireAnchor.x), PhysicsSystem.PIXELS_TO_PHYSICS(rockWireAnchor.y));
			Vector2 ropePointA = basketBody.GetWorldPoint(ropeJointDef.localAnchorA);
			Vector2 ropePointB = rockBody.GetWorldPoint(ropeJointDef.localAnchorB);
			// The maximum length is the current distance between the two world anchor points, so
			// the rope starts exactly taut and can slacken but never stretch further.
			ropeJointDef.maxLength = (ropePointA-ropePointB).magnitude;
			b2RopeJoint ropeJoint = (b2RopeJoint)BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(ropeJointDef);
			// VRope draws its segments into the rope batch node chosen earlier.
			rope_ = new VRope(ropeJoint, ropeSpriteBatchNode);
		}
		
        PhysicsSpriteBalloon.physicsSystemBinding.gameSprite = PhysicsSpriteBalloon;
		
		
        // Only the balloon body receives a sprite binding here; the balloon alone goes to the
        // anti-gravity controller while basket and rock go to normal gravity, giving the lift that
        // holds up the rock.
        balloonBody.SetUserData(PhysicsSpriteBalloon.physicsSystemBinding);
        BeeLeaderGameLayer.currentGameLayer().antiGravityController.addBody(balloonBody);
		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(basketBody);
		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(rockBody);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(balloonBody);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(basketBody);
		if (!usesRope_) {
			BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(wireBody);
		}
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(rockBody);
		
		// Synchronising moves each sprite to its body's starting pose before the first frame.
		physicsSpriteBalloon_.synchronise();
		physicsSpriteBasket_.synchronise();
		if (!usesRope_) {
			physicsSpriteWire_.synchronise();
		}
		physicsSpriteRock_.synchronise();
		
		// Looked up through the balloon texture, which equals the basket texture, so all four
		// sprites join one node in draw order wire, basket, balloon, rock.
		CCSpriteBatchNode spriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSpriteBalloon_.texture, SpriteLayer.GameWorld_Foreground);

		if (!usesRope_) {
			spriteBatchNode.addChild(physicsSpriteWire_);
		}
		spriteBatchNode.addChild(physicsSpriteBasket_);
		spriteBatchNode.addChild(physicsSpriteBalloon_);
		spriteBatchNode.addChild(physicsSpriteRock_);
		
		
		// basketPos was changed to world space above, so the raw local value is read again: pickup
		// offsets are relative to the basket and pass through the same object transform.
		basketPos = CGGeometry.CGPointFromString((string)basketObjectData.objectForKey("position"));
		NSArray honeyJars = (NSArray)basketObjectData.objectForKey("honey_jars");

		foreach (string honeyJar in honeyJars) {
			Vector2 honeyJarPos = UIGeometry.CGPointFromString(honeyJar);
			honeyJarPos = CGPointExtension.ccpAdd(honeyJarPos, basketPos);
			honeyJarPos = localToGlobalPosition(honeyJarPos, position, rotation);
			
			// Honey jar pickups are made with type 100 and the object's rotation, then handed to
			// the level.
			Pickup pickup = BLGameObject.InstantiateWithType<Pickup>(100, honeyJarPos, rotation, 1.0f, 1.0f);
			Level.currentLevel().addPickup(pickup);
		}

		NSArray timeBonuses = (NSArray)basketObjectData.objectForKey("time_bonuses");
		foreach (string timeBonus in timeBonuses) {
			Vector2 timeBonusPos = UIGeometry.CGPointFromString(timeBonus);
			timeBonusPos = CGPointExtension.ccpAdd(timeBonusPos, basketPos);
			timeBonusPos = localToGlobalPosition(timeBonusPos, position, rotation);
			
			// Time bonus pickups follow the same placement, with type 105.
			Pickup pickup = BLGameObject.InstantiateWithType<Pickup>(105, timeBonusPos, rotation, 1.0f, 1.0f);
			Level.currentLevel().addPickup(pickup);
		}

		ccMacros.CCLOG("Balloon type %i created at %.2f,%.2f", new object[]{type_, initBasic.position.x, initBasic.position.y});
	}
	
	/// <summary>
	/// Per frame, after the base update, the rope mode steps the rope's own simulation with the
	/// elapsed time and then repositions its segment sprites.
	/// </summary>
	public override void update(float dt) {
		base.update(dt);
		
		if (rope_ != null) {
			rope_.updateWithPreIntegratedOriginGravity(dt);
			rope_.updateSprites();
		}
	}

}
