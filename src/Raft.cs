/*
 * Builds a wooden raft from level data: a compound sprite of two mirrored hull halves, a flag and
 * a stretched mast, on a dynamic Box2D body. initWithGameData or initWithType lead to createRaft,
 * which stores position and physics settings in static fields. For the wooden type it then calls
 * createRaftGeneric to build the sprite, body and fixtures. The body is tied by a wheel joint to a
 * helper body, which a revolute joint pins to the ground at the world origin. The body is
 * registered for physics sync, the sprite joins a foreground batch node, and dealloc later
 * releases them.
 */
using UnityEngine;
using ApplicationServices;
using Foundation;
using Cocos2D;
using Box2D;
using Box2D.Dynamics;
using Box2D.Common;

public class Raft : BLGameObject
{
    protected PhysicsSprite physicsSprite_;
    /// <summary>
    /// These fields are static, so every Raft shares them. createRaft fills them just before
    /// createRaftGeneric reads them.
    /// </summary>
    private static GameObjectBasicData initBasic;
    private static GameObjectPhysicsData initPhysics;
    public Raft()
    {
    }

	public PhysicsSprite PhysicsSprite
    {
        get { return physicsSprite_; }	
    }

    protected override void initWithGameData(NSDictionary raftGameData)
	{
		base.initWithGameData(raftGameData);
		
		createRaftWithGameData(raftGameData);
	}
	
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY);

        createRaft(position, rotation, scaleX, scaleY);
	}
	
	/// <summary>
	/// Unlike Projectile, the sprite is removed without cleanup. No gravity controller is touched
	/// because the raft is never added to one.
	/// </summary>
	public override void dealloc()
	{
        if (global::PhysicsSprite.autoDestroyAllBodies())
        {
            BeeLeaderGameLayer.currentPhysicsSystem().removeBodySync(physicsSprite_.body);
        }
        physicsSprite_.removeFromParentAndCleanup(false);

        base.dealloc();
	}
	
	/// <summary>
	/// Reads position, rotation and scale from the dictionary, then takes the same path as
	/// initWithType.
	/// </summary>
	public void createRaftWithGameData(NSDictionary raftGameData)
    {
        GameObjectBasicData gameObjectBasicData = new GameObjectBasicData();

        loadGameObjectSettingsFrom(raftGameData, ref gameObjectBasicData, true);

        createRaft(gameObjectBasicData.position, gameObjectBasicData.rotation, gameObjectBasicData.scaleX, gameObjectBasicData.scaleY);
	}
	
	public void createRaft(Vector2 position, float rotation, float scaleX, float scaleY)
    {
        priority_ = 1;

        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;

        loadPhysicsSettingsFrom(gameObjectData, ref initPhysics, true);

		// Only the wooden type is built; any other type logs a warning and creates nothing.
		switch (type_)
		{
            case BLGameObjectTypes.BLRaftTypeWooden:
                createRaftGeneric();
                break;
            default:
                ccMacros.CCLOGWARN(string.Format("Raft type {0} not supported!", type_));
                break;
		}
	}
	
	public void createRaftGeneric()
    {
        // The flag and mast images fall back to the hull image name plus _flag or _mast, for
        // example raft gives raft_flag and raft_mast.
        string flagImageName = (string)gameObjectData.objectForKey("flag_image_name");
        if (flagImageName == null)
        {
            flagImageName = string.Format("{0}_flag", imageName_);
        }
        string mastImageName = (string)gameObjectData.objectForKey("mast_image_name");
        if (mastImageName == null)
        {
            mastImageName = string.Format("{0}_mast", imageName_);
        }

        CCSprite sprite_right = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        // Both hull halves use the same frame, and the left one is mirrored horizontally.
        CCSprite sprite_left = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        sprite_left.FlipX = true;
        CCSprite sprite_flag = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", flagImageName));
        CCSprite sprite_mast = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", mastImageName));

		// The parent is an empty node given the hull's texture, so the batch node lookup below
		// finds a batch node for that texture.
		physicsSprite_ = global::PhysicsSprite.node();
        physicsSprite_.texture = sprite_right.texture;

		sprite_right.position = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("raft_right_position"));
		sprite_left.position = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("raft_left_position"));
		sprite_flag.position = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("flag_position"));

        // The mast is stretched vertically to mast_height, for example a height of 120 over a
        // 60-pixel texture gives scaleY 2.
        float height = gameObjectData.objectForKey("mast_height").floatValue();
        float textureHeight = sprite_mast.contentSize().height;
        float scaleFactor = height / textureHeight;

        sprite_mast.scaleY = scaleFactor;

        Vector2 pos = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("mast_base_position"));
        // With the default centred anchor, moving the mast up by half its height puts its bottom
        // edge on mast_base_position. For example, a base at (10, 20) with height 120 gives a
        // centre of (10, 80).
        pos = CGPointExtension.ccpAdd(pos, CGPointExtension.ccp(0, 0.5f * height));
        sprite_mast.position = pos;

        physicsSprite_.addChild(sprite_mast);
		physicsSprite_.addChild(sprite_flag);
		physicsSprite_.addChild(sprite_right);
		physicsSprite_.addChild(sprite_left);

        b2BodyDef bodyDef = b2BodyDef.Allocate();
        bodyDef.type = b2BodyType.b2_dynamicBody;
        bodyDef.linearDamping = initPhysics.linearDamping;
        bodyDef.angularDamping = initPhysics.angularDamping;
        bodyDef.gravityScale = initPhysics.gravityScale;
        bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.x), PhysicsSystem.PIXELS_TO_PHYSICS(initBasic.position.y));
        bodyDef.angle = ccMacros.CC_DEGREES_TO_RADIANS(initBasic.rotation);
		
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);
		physicsSprite_.body = body;
        physicsSprite_.physicsSystemBinding.gameObject = this;

        NSArray fixturesData = (NSArray)gameObjectData.objectForKey("fixtures");
        // Fixtures use the raft filter and category bits. Their mask is walls plus the level
        // categories with the raft bit removed.
        PhysicsUtils.parseFixturesForBody(body, fixturesData, null, initPhysics.density, initPhysics.friction, initPhysics.restitution,
            (short)ContactFilterBits.CFB_RAFT, (ushort)ContactCategoryBits.CCB_RAFT, (ushort)(ContactMaskBits.CMB_WALL | (ContactMaskBits.CMB_LEVEL & ~ContactMaskBits.CMB_RAFT)));
		
		// Create wheel
		
        Vector2 localAnchorA = new Vector2(0, 0);
        // Normalising the spawn position gives a unit direction from the world origin, for example
        // (300, 400) becomes (0.6, 0.8). It is passed as the fourth argument of the wheel joint
        // setup.
        Vector2 localAnchorB = new Vector2(initBasic.position.x, initBasic.position.y);
        localAnchorB.Normalize();

        b2BodyDef bodyDefA = b2BodyDef.Allocate();
        bodyDefA.type = b2BodyType.b2_dynamicBody;
        // The helper body keeps the default position and is angled by the spawn point's angle.
        bodyDefA.angle = MathUtils.angleRadsAtPoint(initBasic.position);

		b2Body bodyA = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDefA);

        b2RevoluteJointDef jointDefA = new b2RevoluteJointDef();
        // Pins the helper body to the ground body at the world origin, so it can only rotate about
        // that point.
        jointDefA.Initialize(BeeLeaderGameLayer.currentPhysicsSystem().GroundBody, bodyA, Vector2.zero);

        BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(jointDefA);
		
		b2WheelJointDef jointDef = new b2WheelJointDef();
		jointDef.collideConnected = true;
        jointDef.Initialize(body, bodyA, localAnchorA, localAnchorB);
        // The wheel joint's damping ratio and frequency are read from the level data.
        jointDef.dampingRatio = gameObjectData.objectForKey("wheel_joint_damping_ratio").floatValue();
        jointDef.frequencyHz = gameObjectData.objectForKey("wheel_joint_frequency").floatValue();

		BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(jointDef);
		
        // The binding points to the sprite and to this raft. It is set as the body's user data so
        // that anything holding the body can reach both.
        physicsSprite_.physicsSystemBinding.gameSprite = physicsSprite_;
        body.SetUserData(physicsSprite_.physicsSystemBinding);
        BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);

		physicsSprite_.synchronise();
		
        // The batch node is chosen by the hull texture on the third foreground layer.
        CCSpriteBatchNode batchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(physicsSprite_.texture, BLGameObjectLayer.BLGameObjectLayerForeground3);
		batchNode.addChild(physicsSprite_);
		
		ccMacros.CCLOG(string.Format("Raft type {0} created at {1},{2}", type_, initBasic.position.x, initBasic.position.y));
    }
}
