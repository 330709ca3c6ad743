/*
 * Builds a physics crane from level data: a holder that slides along one axis, a wire hanging from
 * it, a hook at the wire's end and a platform swinging from the hook. Both init paths end in
 * createCrane. createCrane stores the placement and the per-part physics settings in static
 * fields, then calls createCraneGeneric, so those statics hold only the latest crane's values and
 * must be filled before the builder runs. The builder reads part offsets in crane-local space and
 * moves them into the world by the crane's position and rotation. It then creates four dynamic
 * bodies joined by one prismatic and three revolute joints, and registers them with the physics
 * system and gravity controller. dealloc undoes that registration and detaches the four sprites.
 */
using UnityEngine;
using System;
using Box2D.Common;
using Box2D.Dynamics;
using Box2D.Collision;
using ApplicationServices;
using Cocos2D;
using Foundation;




/// <summary>
/// Owns one physics sprite per crane part, and each body is stored on its sprite. The sprites are
/// therefore the only handles dealloc has to the bodies.
/// </summary>
public class Crane : BLGameObject
{
	protected PhysicsSprite	physicsSpriteHolder_;
	protected PhysicsSprite	physicsSpriteWire_;
	protected PhysicsSprite	physicsSpriteHook_;
	protected PhysicsSprite	physicsSpritePlatform_;
	
	
	/// <summary>
	/// Part sub-dictionaries of gameObjectData, shared by every crane and reassigned by each
	/// createCrane call. createCraneGeneric reads them directly instead of taking them as
	/// arguments.
	/// </summary>
	private static NSDictionary	wireObjectData = null;
	private static NSDictionary	hookObjectData = null;
	private static NSDictionary	platformObjectData = null;
	
	
	//! these variables are used during initialization so the physics settings can be fetched and parsed automatically
	private static GameObjectBasicData initBasic;
	/// <summary>
	/// Damping, gravity scale, density, friction and restitution for each part, parsed in
	/// createCrane and applied when the matching body is built.
	/// </summary>
	private static GameObjectPhysicsData initPhysicsHolder;
	private static GameObjectPhysicsData initPhysicsWire;
	private static GameObjectPhysicsData initPhysicsHook;
	private static GameObjectPhysicsData initPhysicsPlatform;
	
	
	public PhysicsSprite PhysicsSpriteHolder {
		get { return physicsSpriteHolder_; }
	}
	public PhysicsSprite PhysicsSpriteWire {
		get { return physicsSpriteWire_; }
	}
	public PhysicsSprite PhysicsSpriteHook {
		get { return physicsSpriteHook_; }
	}
	public PhysicsSprite PhysicsSpritePlatform {
		get { return physicsSpritePlatform_; }
	}
	
	/// <summary>
	/// Holder sub-dictionary. Besides physics settings it supplies the holder fixtures and the
	/// prismatic joint settings.
	/// </summary>
	static NSDictionary	holderObjectData = null;
	
	
	protected override void initWithGameData(NSDictionary craneGameData)
	{
		base.initWithGameData(craneGameData);
		
		createCraneWithGameData(craneGameData);
	}
	protected override void initWithType(int type, Vector2 position,float rotation,float scaleX,float scaleY)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY);
		
		createCrane(position, rotation, scaleX, scaleY);
	}
	
	
	public Crane()
	{
	}
	/// <summary>
	/// Bodies leave the gravity controller and body sync only when
	/// PhysicsSprite.autoDestroyAllBodies() is true. Only the hook and platform come out of the
	/// gravity controller, matching the two bodies createCraneGeneric adds to it. The four sprites
	/// are detached in every case.
	/// </summary>
	public override void	dealloc()
	{
		if (PhysicsSprite.autoDestroyAllBodies()) {
			BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSpriteHook_.body);
			BeeLeaderGameLayer.currentGameLayer().gravityController.removeBody(physicsSpritePlatform_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteHolder_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteWire_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpriteHook_.body);
			BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSpritePlatform_.body);
		}
		
		physicsSpriteHolder_.removeFromParentAndCleanup(false);
		physicsSpriteWire_.removeFromParentAndCleanup(false);
		physicsSpriteHook_.removeFromParentAndCleanup(false);
		physicsSpritePlatform_.removeFromParentAndCleanup(false);
		
		base.dealloc();
	}
	
	
	public void	createCraneWithGameData(NSDictionary craneGameData)
	{
		var	basicData = new GameObjectBasicData();
		
		// Only position, rotation and scale from the parsed basic data are passed on; createCrane
		// reads the part data from gameObjectData itself.
		loadGameObjectSettingsFrom(craneGameData, ref basicData, true);
		createCrane(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY);
	}
	
	
	// ================================================================================ 
	// !BLGameObject methods 
	// ================================================================================ 
	
	
	public void	createCrane(Vector2 position, float rotation, float scaleX, float scaleY)
	{
		priority_ = 1;
		
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		// These lookups must come before createCraneGeneric, which reads the static dictionaries
		// for positions, image names, fixtures and joint settings.
		holderObjectData = (NSDictionary)gameObjectData.objectForKey("holder");
		wireObjectData = (NSDictionary)gameObjectData.objectForKey("wire");
		hookObjectData = (NSDictionary)gameObjectData.objectForKey("hook");
		platformObjectData = (NSDictionary)gameObjectData.objectForKey("platform");
		
		loadPhysicsSettingsFrom(holderObjectData, ref initPhysicsHolder, true);
		loadPhysicsSettingsFrom(wireObjectData, ref initPhysicsWire, true);
		loadPhysicsSettingsFrom(hookObjectData, ref initPhysicsHook, true);
		loadPhysicsSettingsFrom(platformObjectData, ref initPhysicsPlatform, true);
		
		// Only Crane_Type_Default builds anything. Any other type logs a warning and leaves all
		// four sprites unset.
		switch (type_) {
			case GameObjectType.Crane_Type_Default:
				createCraneGeneric();
				break;
				
			default:
				ccMacros.CCLOGWARN(string.Format("Crane type {0} not supported!", type_));
				break;
		}
	}
	
	public void	createCraneGeneric()
	{
		// All points here start in crane-local pixels. The hook point and platform anchor are
		// shifted by the hook position, while the holder point is used as is because the holder
		// body sits at the crane origin.
		Vector2	hookPosition = CGGeometry.CGPointFromString((string)hookObjectData.objectForKey("position"));
		// position of platform
		Vector2	platformPosition = CGGeometry.CGPointFromString((string)platformObjectData.objectForKey("position"));
		// attchment point for where one end of the wire will go on the holder
		Vector2	wireHolderOffset = CGGeometry.CGPointFromString((string)wireObjectData.objectForKey("holder_offset"));
		// attchment point for where one end of the wire will go on the hook
		Vector2	wireHookOffset = CGGeometry.CGPointFromString((string)wireObjectData.objectForKey("hook_offset"));
		// top wire attachment point on holder
		Vector2	holderPoint = wireHolderOffset;
		// top wire attachment point on hook
		Vector2	hookPoint = hookPosition.ccpAdd(wireHookOffset);
		// attachment point for where the platform is hooked to the hook
		Vector2	platformPoint = CGGeometry.CGPointFromString((string)hookObjectData.objectForKey("platform_anchor_point"));
		platformPoint = hookPosition.ccpAdd(platformPoint);
		
		// attachment points for the platform for the wires
		Vector2	platformWirePoint1 = CGGeometry.CGPointFromString((string)platformObjectData.objectForKey("wire_1_position"));
		Vector2	platformWirePoint2 = CGGeometry.CGPointFromString((string)platformObjectData.objectForKey("wire_2_position"));
		
		// displacement between platform position (bottom point on platform) and platform top point
		Vector2	platformDisplacement = platformPoint.ccpSub(platformPosition);
		
		
		// Local points become world points using the crane's position and rotation.
		// platformDisplacement and the platform wire points stay local because they place child
		// sprites inside the platform node.
		hookPosition = localToGlobalPosition(hookPosition, initBasic.position, initBasic.rotation);
		platformPosition = localToGlobalPosition(platformPosition, initBasic.position, initBasic.rotation);
		holderPoint = localToGlobalPosition(holderPoint, initBasic.position, initBasic.rotation);
		hookPoint = localToGlobalPosition(hookPoint, initBasic.position, initBasic.rotation);
		platformPoint = localToGlobalPosition(platformPoint, initBasic.position, initBasic.rotation);
		
		// Each missing image name falls back to a name built from imageName_.
		string	imageNameHolder = (string)holderObjectData.objectForKey("image_name");
		if (imageNameHolder == null)
		{
			imageNameHolder = string.Format("{0}_holder", imageName_);
		}
		string	imageNameWire = (string)wireObjectData.objectForKey("image_name");
		if (imageNameWire == null)
			imageNameWire = string.Format("{0}_wire", imageName_);
		string	imageNameHook = (string)hookObjectData.objectForKey("image_name");
		if (imageNameHook == null)
			imageNameHook = string.Format("{0}_hook", imageName_);
		string	imageNamePlatform = (string)platformObjectData.objectForKey("image_name");
		if (imageNamePlatform == null)
			imageNamePlatform = string.Format("{0}_platform", imageName_);
		string	imageNamePlatformWire = (string)platformObjectData.objectForKey("wire_image_name");
		if (imageNamePlatformWire == null)
			imageNamePlatformWire = string.Format("{0}_wire", imageName_);
		
		physicsSpriteHolder_ = PhysicsSprite.spriteWithSpriteFrameName(String.Format("{0}.png", imageNameHolder));
		physicsSpriteWire_ = PhysicsSprite.spriteWithSpriteFrameName(String.Format("{0}.png", imageNameWire));
		physicsSpriteHook_ = PhysicsSprite.spriteWithSpriteFrameName(String.Format("{0}.png", imageNameHook));
		// The platform is an empty physics node given the hook's texture, so it can share a batch
		// node with the other parts. Its visible pieces are the child sprites added below.
		physicsSpritePlatform_ = PhysicsSprite.node();
		physicsSpritePlatform_.texture = (physicsSpriteHook_.texture);
		CCSprite	spritePlatform = CCSprite.spriteWithSpriteFrameName(String.Format("{0}.png", imageNamePlatform));
		CCSprite	spritePlatformWire1 = CCSprite.spriteWithSpriteFrameName(String.Format("{0}.png", imageNamePlatformWire));
		CCSprite	spritePlatformWire2 = CCSprite.spriteWithSpriteFrameName(String.Format("{0}.png", imageNamePlatformWire));
		
		// The wires are added before the platform sprite, so the platform is drawn over their
		// ends.
		physicsSpritePlatform_.addChild(spritePlatformWire1);
		physicsSpritePlatform_.addChild(spritePlatformWire2);
		physicsSpritePlatform_.addChild(spritePlatform);
		
		
		// The holder body sits at the crane origin with the crane's rotation. The hook and
		// platform bodies use the same angle but their own transformed positions.
		var	holderBodyDef = b2BodyDef.Allocate();
		holderBodyDef.type = b2BodyType.b2_dynamicBody;
		holderBodyDef.linearDamping = initPhysicsHolder.linearDamping;
		holderBodyDef.angularDamping = initPhysicsHolder.angularDamping;
		holderBodyDef.gravityScale = initPhysicsHolder.gravityScale;
		holderBodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x),
								   PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		holderBodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body	holderBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(holderBodyDef);
		physicsSpriteHolder_.body = (holderBody);
		NSArray	fixturesHolder = (NSArray)holderObjectData.objectForKey("fixtures");
		// Holder and hook fixtures are parsed without scale factors, unlike the platform and wire
		// fixtures further down.
		PhysicsUtils.parseFixturesForBody(holderBody,
			                              fixturesHolder,
			                              null,
			                              initPhysicsHolder.density,
			                              initPhysicsHolder.friction,
			                              initPhysicsHolder.restitution,
			                              0,
			                              1,
			                              (ushort)ContactMaskBits.CMB_LEVEL);
		
		var hookBodyDef = b2BodyDef.Allocate();
		hookBodyDef.type = b2BodyType.b2_dynamicBody;
		hookBodyDef.linearDamping = initPhysicsHook.linearDamping;
		hookBodyDef.angularDamping = initPhysicsHook.angularDamping;
		hookBodyDef.gravityScale = initPhysicsHook.gravityScale;
		hookBodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(hookPosition.x),
								 PhysicsSystem.PIXELS_TO_PHYSICS(hookPosition.y));
		hookBodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body	hookBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(hookBodyDef);
		physicsSpriteHook_.body = (hookBody);
		NSArray	fixturesHook = (NSArray)hookObjectData.objectForKey("fixtures");
		PhysicsUtils.parseFixturesForBody(hookBody,
			                              fixturesHook,
			                              null,
			                              initPhysicsHook.density,
			                              initPhysicsHook.friction,
			                              initPhysicsHook.restitution,
			                              0,
			                              1,
			                              (ushort)ContactMaskBits.CMB_LEVEL);
		
		// scales tex coords -> logic size
		CGSize platformSize = CGGeometry.CGSizeFromString((string)platformObjectData.objectForKey("size"));
		// Example: a size width of 200 over a 100-pixel frame gives a horizontal scale of 2. The
		// same factors are passed to the platform fixtures so the collision shape matches the
		// drawn sprite.
		float GameScaleWorldH = platformSize.width / spritePlatform.contentSize().width;
		float GameScaleWorldV = platformSize.height / spritePlatform.contentSize().height;
		spritePlatform.scaleX = GameScaleWorldH;
		spritePlatform.scaleY = GameScaleWorldV;
		// attachment point for where one end of the platform wire will go on the platform
		Vector2	platformWireStartPoint1 = new Vector2(0.5f*(platformWirePoint1.x + platformDisplacement.x),
			                                          0.5f*(platformWirePoint1.y + platformDisplacement.y));
		Vector2	platformWireStartPoint2 = new Vector2(0.5f*(platformWirePoint2.x + platformDisplacement.x),
			                                          0.5f*(platformWirePoint2.y + platformDisplacement.y));

		// Each platform wire runs from its wire point to platformDisplacement and is centred at
		// the midpoint of the two. Example: wire point (-20,0) and displacement (0,40) give centre
		// (-10,20) and a displacement of (20,40), about 44.7 long.
		Vector2	wirePlatformDisplacement1 = platformDisplacement.ccpSub(platformWirePoint1);
		Vector2	wirePlatformDisplacement2 = platformDisplacement.ccpSub(platformWirePoint2);
		
		// The 90-degree offset pairs the direction angle with a sprite stretched along its height,
		// which the scaleY lines below rely on.
		float	wirePlatformAngle1 = MathUtils.angleDegsAtPoint(wirePlatformDisplacement1) - 90.0f;
		float	wirePlatformAngle2 = MathUtils.angleDegsAtPoint(wirePlatformDisplacement2) - 90.0f;
		// Length divided by the sprite height stretches it end to end; e.g. 60 over a 30-pixel
		// frame gives 2.
		float	wirePlatformScaleY1 = wirePlatformDisplacement1.ccpLength() / (spritePlatformWire1.contentSize().height);
		float	wirePlatformScaleY2 = wirePlatformDisplacement2.ccpLength() / (spritePlatformWire2.contentSize().height);
		spritePlatformWire1.scaleY = wirePlatformScaleY1;
		spritePlatformWire2.scaleY = wirePlatformScaleY2;
		spritePlatformWire1.position = platformWireStartPoint1;
		spritePlatformWire2.position = platformWireStartPoint2;
		spritePlatformWire1.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(wirePlatformAngle1);
		spritePlatformWire2.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(wirePlatformAngle2);
		
		// === platform ===
		var	bodyDefFloor = b2BodyDef.Allocate();
		// The platform body goes at the transformed platform position, not at the hook anchor. The
		// revolute joint below ties the two together.
		bodyDefFloor.type = b2BodyType.b2_dynamicBody;
		bodyDefFloor.linearDamping = initPhysicsPlatform.linearDamping;
		bodyDefFloor.angularDamping = initPhysicsPlatform.angularDamping;
		bodyDefFloor.gravityScale = initPhysicsPlatform.gravityScale;
		bodyDefFloor.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(platformPosition.x),
								  PhysicsSystem.PIXELS_TO_PHYSICS(platformPosition.y));
		bodyDefFloor.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		b2Body	platformBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDefFloor);
		physicsSpritePlatform_.body = (platformBody);
		NSArray	fixturesPlatform = (NSArray)platformObjectData.objectForKey("fixtures");
		PhysicsUtils.parseFixturesForBody(platformBody,
			                              fixturesPlatform,
			                              null,
			                              GameScaleWorldH,
			                              GameScaleWorldV,
			                              initPhysicsPlatform.density,
			                              initPhysicsPlatform.friction,
			                              initPhysicsPlatform.restitution,
			                              0,
			                              1,
			                              (ushort)ContactMaskBits.CMB_LEVEL);
		
		// === wire ===
		Vector2	wireStartPoint = new Vector2(0.5f*(holderPoint.x + hookPoint.x),
			                                 0.5f*(holderPoint.y + hookPoint.y));
		// The wire body is centred between the holder and hook anchors. Example: holder (0,0) and
		// hook (0,-100) give centre (0,-50), length 100 and wireScaleY 50. The sprite scaleY
		// becomes 100 over the frame height, while the fixtures get the half length 50 as their
		// vertical scale.
		Vector2	wireDisplacement = hookPoint.ccpSub(holderPoint);
		float	wireAngle = MathUtils.angleDegsAtPoint(wireDisplacement) - 90.0f;
		float	wireScaleX = 1.0f;
		float	wireScaleY = 0.5f * wireDisplacement.ccpLength();
		physicsSpriteWire_.scaleY = (2.0f * wireScaleY) / physicsSpriteWire_.contentSize().height;
		
		var	bodyDefWire = b2BodyDef.Allocate();
		bodyDefWire.type = b2BodyType.b2_dynamicBody;
		bodyDefWire.linearDamping = initPhysicsWire.linearDamping;
		bodyDefWire.angularDamping = initPhysicsWire.angularDamping;
		bodyDefWire.gravityScale = initPhysicsWire.gravityScale;
		bodyDefWire.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(wireStartPoint.x),
			                     PhysicsSystem.PIXELS_TO_PHYSICS(wireStartPoint.y));
		// Unlike the other three bodies, the wire's angle follows the wire direction instead of
		// the crane rotation.
		bodyDefWire.angle = ccMacros.CC_DEGREES_TO_RADIANS(wireAngle);
		b2Body	wireBody = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDefWire);
		// Mass, centre and inertia come straight from the data and replace what the fixtures would
		// give, so they are set after the fixtures are added.
		var	massData = new b2MassData();
		massData.mass = wireObjectData.objectForKey("mass").floatValue();
		Vector2	com = (CGGeometry.CGPointFromString((string)wireObjectData.objectForKey("centre_of_mass")));
		massData.center.Set(com.x, com.y);
		massData.I = wireObjectData.objectForKey("rotational_inertia").floatValue();
		physicsSpriteWire_.body = (wireBody);
		NSArray	fixturesWire = (NSArray)wireObjectData.objectForKey("fixtures");
		PhysicsUtils.parseFixturesForBody(wireBody,
			                              fixturesWire,
			                              null,
			                              wireScaleX,
			                              wireScaleY,
			                              initPhysicsWire.density,
			                              initPhysicsWire.friction,
			                              initPhysicsWire.restitution,
			                              0,
			                              1,
			                              (ushort)ContactMaskBits.CMB_LEVEL);
		wireBody.SetMassData(massData);
		
		
		// === now add joints ===
		
		// prismatic joint to holder to allow it to move to left and right
		
		var	pjData = new GameObjectPhysicsPrismaticJointData();
		// Limits, motor speed and motor force all come from the holder's prismatic_joint entry.
		loadPhysicsPrismaticJointSettingsFrom((NSDictionary)holderObjectData.objectForKey("prismatic_joint"), ref pjData, true);
		
		var	prismaticJointDef = new b2PrismaticJointDef();
		Vector2	worldAnchor = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
		Vector2	localAxis = new Vector2(1.0f, 0.0f);
		// The slide axis is the x axis turned by the holder's angle, so a rotated crane slides
		// along its own tilted horizontal.
		localAxis = MathUtils.rotateVec2ByAngle(localAxis, holderBody.GetAngle());
		// The joint ties the holder to the physics system's ground body, anchored at the crane
		// origin in physics units.
		prismaticJointDef.Initialize(BeeLeaderGameLayer.currentPhysicsSystem().GroundBody, holderBody, worldAnchor, localAxis);
		prismaticJointDef.lowerTranslation = pjData.lowerTranslation;
		prismaticJointDef.upperTranslation = pjData.upperTranslation;
		prismaticJointDef.enableLimit = pjData.enableLimit;
		prismaticJointDef.maxMotorForce = pjData.maxMotorForce;
		prismaticJointDef.motorSpeed = pjData.motorSpeed;
		prismaticJointDef.enableMotor = pjData.enableMotor;
		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(prismaticJointDef);
		
		// hook wire from holder
		var	revoluteJointWireHolderDef = new b2RevoluteJointDef();
		Vector2	holderAnchor = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(holderPoint.x), PhysicsSystem.PIXELS_TO_PHYSICS(holderPoint.y));
		// The wire is pinned to the holder at the world holder point and to the hook at the world
		// hook point, so it pivots at both ends.
		revoluteJointWireHolderDef.Initialize(wireBody, holderBody, holderAnchor);
		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(revoluteJointWireHolderDef);
		
		// hook wire on hook
		var	revoluteJointWireHook = new b2RevoluteJointDef();
		Vector2	hookAnchor = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(hookPoint.x), PhysicsSystem.PIXELS_TO_PHYSICS(hookPoint.y));
		revoluteJointWireHook.Initialize(wireBody, hookBody, hookAnchor);
		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(revoluteJointWireHook);
		
		// platform attached to hook
		var	revoluteJointPlatformHook = new b2RevoluteJointDef();
		Vector2	platformAnchor = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(platformPoint.x), PhysicsSystem.PIXELS_TO_PHYSICS(platformPoint.y));
		// The platform pivots about the hook's platform anchor point, which was moved into world
		// space earlier.
		revoluteJointPlatformHook.Initialize(platformBody, hookBody, platformAnchor);
		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(revoluteJointPlatformHook);
		
		// hook
		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(hookBody);
		// platform
		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(platformBody);
		// special for platform, override PhysicsSystemBinding
		physicsSpritePlatform_.physicsSystemBinding.gameSprite = physicsSpritePlatform_;
		platformBody.SetUserData(physicsSpritePlatform_.physicsSystemBinding);
		
		// All four bodies are added to body sync, and every sprite is synchronised once right
		// after creation.
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(holderBody);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(wireBody);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(hookBody);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(platformBody);
		
		physicsSpriteHolder_.synchronise();
		physicsSpriteWire_.synchronise();
		physicsSpriteHook_.synchronise();
		physicsSpritePlatform_.synchronise();
		
		// The batch node is chosen by the holder texture, so the wire, hook and platform sprites
		// must use that same texture. The add order sets the drawing order, with the hook drawn
		// last.
		var	spriteSheet = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSpriteHolder_.texture, SpriteLayer.GameWorld_Background);
		
		spriteSheet.addChild(physicsSpriteWire_);
		spriteSheet.addChild(physicsSpritePlatform_);
		spriteSheet.addChild(physicsSpriteHolder_);
		spriteSheet.addChild(physicsSpriteHook_);
		
		ccMacros.CCLOG(string.Format("Crane type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
	}
}
