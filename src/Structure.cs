/*
 * Spawns compound level pieces made of other game objects, chosen by type_: a pot with a flower, a
 * tree with flowers, a base carrying cargo, or an object hung from a rope. Settings come from
 * gameObjectData, and createStructure copies the transform into the static initBasic, which every
 * create method reads, so it must be filled before dispatch. Child positions are given in the
 * structure's local space, scaled per axis, then converted to world space with
 * localToGlobalPosition. Spawned objects are added to the current level; only the rope stays with
 * the structure and is stepped in update.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml.Linq;

using Foundation;
using Cocos2D;
using System;

using ApplicationServices;

using Box2D.Common;
using Box2D.Collision;
using Box2D.Dynamics;

public class Structure : BLGameObject, GameObjectProtocol, StructureProtocol
{
    /// <summary>
    /// When removeChild empties this list the structure destroys itself; onDayIsOver forwards to
    /// each entry.
    /// </summary>
    protected List<BLGameObject> children;
    /// <summary>
    /// Set only by createRopedBarrel when its ray cast hits something; update steps it when
    /// non-null.
    /// </summary>
    protected VRope rope_;

    override protected void initWithGameData(NSDictionary structureGameData)
    {
        base.initWithGameData(structureGameData);

        this.createStructureWithGameData(structureGameData);
    }

    override protected void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)
    {
        base.initWithType(type, position, rotation, scaleX, scaleY);

        this.createStructure(position, rotation, scaleX, scaleY);
    }

    public override void dealloc()
    {
        this.children = null;

        base.dealloc();
    }

    /// <summary>
    /// Shared by every Structure and overwritten on each createStructure call.
    /// </summary>
    private static GameObjectBasicData initBasic = new GameObjectBasicData();
    public void createStructureWithGameData(NSDictionary structureGameData)
    {
        GameObjectBasicData basicData = new GameObjectBasicData();
        this.loadGameObjectSettingsFrom(structureGameData, ref basicData, true);

        this.createStructure(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY);
    }

    public void createStructure(Vector2 position, float rotation, float scaleX, float scaleY)
    {
        // createRopedBarrel raises this to 2 once a rope is made.
        priority_ = 0;

        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;

        // Types 600 to 606 share the potted flower builder, 620 to 622 the cargo builder and 630
        // and 631 the roped barrel; any other type only logs a warning.
        switch (this.type_)
        {
            case 600:
            case 601:
            case 602:
            case 603:
            case 604:
            case 605:
            case 606:
                this.createPottedFlower();
                break;

            case 610:
                this.createTree();
                break;

            case 620:
            case 621:
            case 622:
                this.createBaseWithCargo();
                break;

            case 630:
            case 631:
                this.createRopedBarrel();
                break;

            default:
                ccMacros.CCLOGWARN(string.Format("Structure type {0} not supported!", this.type_));
                break;
        }
    }

    public void createPottedFlower()
    {
        // pot parameters.
        int potType = NSValueExtensions.intValue(gameObjectData.objectForKey("pot_type"));

        // flower parameters.
        int flowerType = NSValueExtensions.intValue(gameObjectData.objectForKey("flower_type"));
        Vector2 flowerOffset = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("flower_offset"));
        // Offsets are scaled per axis before rotation; an offset of (0, 40) with scaleX 1 and
        // scaleY 0.5 becomes (0, 20).
        flowerOffset = CGPointExtension.ccp(initBasic.scaleX * flowerOffset.x, initBasic.scaleY * flowerOffset.y);
        Vector2 flowerPosition = this.localToGlobalPosition(flowerOffset, initBasic.position, initBasic.rotation);

        Dynamic pot = InstantiateWithType<Dynamic>(potType, initBasic.position, initBasic.rotation, initBasic.scaleX, initBasic.scaleY);
        // The flower is created against the pot's body so it stays attached to the pot.
        Flower flower = InstantiateWithType_TargetBody<Flower>(flowerType, flowerPosition, initBasic.rotation, initBasic.scaleX, initBasic.scaleY, pot.PhysicsSprite.body);

        // make potted plant move above bees.
        CCNode potParent = pot.PhysicsSprite.parent;
        // When pot and flower share a parent, removing the pot without cleanup and adding it back
        // puts it at the end of that parent's child list, so it draws over siblings added before
        // it.
        if (potParent == flower.PhysicsSprite.parent)
        {
            pot.PhysicsSprite.removeFromParentAndCleanup(false);
            potParent.addChild(pot.PhysicsSprite);
        }

        // add game objects.
        Level.currentLevel().addGameObject(flower);
        Level.currentLevel().addGameObject(pot);
    }

    public void createTree()
    {
        int treeType = NSValueExtensions.intValue(gameObjectData.objectForKey("tree_type"));

        // The tree body is created first because each flower is attached to it.
        Dynamic tree = InstantiateWithType<Dynamic>(treeType, initBasic.position, initBasic.rotation, initBasic.scaleX, initBasic.scaleY);
        Level.currentLevel().addGameObject(tree);

        NSArray flowers = (NSArray)gameObjectData.objectForKey("flowers");
        foreach (NSDictionary flowerData in flowers)
        {
            int flowerType = NSValueExtensions.intValue(flowerData.objectForKey("flower_type"));
            
            Vector2 flowerOffset = CGGeometry.CGPointFromString((string)flowerData.objectForKey("flower_offset"));
            flowerOffset = CGPointExtension.ccp(initBasic.scaleX * flowerOffset.x, initBasic.scaleY * flowerOffset.y);
            Vector2 flowerPosition = this.localToGlobalPosition(flowerOffset, initBasic.position, initBasic.rotation);

            // Each flower uses its own type and offset but the tree's rotation and scale.
            Flower flower = InstantiateWithType_TargetBody<Flower>(flowerType, flowerPosition, initBasic.rotation, initBasic.scaleX, initBasic.scaleY, tree.PhysicsSprite.body);

            Level.currentLevel().addGameObject(flower);
        }
    }

    public void createBaseWithCargo()
    {
        // base.
        int baseType = NSValueExtensions.intValue(gameObjectData.objectForKey("base_type"));
        
        // Builds game data for the base so it can be made by GameObjectFactory from type_name,
        // type and the structure's transform.
        NSDictionary baseData = new NSDictionary();
        baseData.setObject(typeName_, "type_name");
        baseData.setObject(baseType, "type");
        baseData.setObject(initBasic.position, "position");
        baseData.setObject(initBasic.rotation, "rotation");
        baseData.setObject(initBasic.scaleX, "scale_x");
        baseData.setObject(initBasic.scaleY, "scale_y");

        BLGameObject gameObject = GameObjectFactory.gameObjectWithGameData(baseData);
        Level.currentLevel().addGameObject(gameObject);

        // Joined cargo is attached to this primary body.
        b2Body body = gameObject.getPrimaryBody();

        // cargo.
        NSArray cargo = (NSArray)gameObjectData.objectForKey("cargo");
        foreach (NSDictionary cargoItem in cargo)
        {
            int cargoType = NSValueExtensions.intValue(cargoItem.objectForKey("type"));

            Vector2 cargoPosition = CGGeometry.CGPointFromString((string)cargoItem.objectForKey("position"));
            cargoPosition = CGPointExtension.ccp(initBasic.scaleX * cargoPosition.x, initBasic.scaleY * cargoPosition.y);
            cargoPosition = this.localToGlobalPosition(cargoPosition, initBasic.position, initBasic.rotation);

            float cargoRotation = NSValueExtensions.floatValue(cargoItem.objectForKey("rotation"));
            // Cargo rotation is given relative to the structure and turned into a world rotation.
            cargoRotation = this.localToGlobalRotation(cargoRotation, initBasic.rotation);

            // A true invert_x turns the X scale negative to mirror the item; a missing or false
            // value keeps it at 1.
            float invertX = cargoItem.objectForKey("invert_x") == null ? 1.0f : (NSValueExtensions.boolValue(cargoItem.objectForKey("invert_x")) ? -1.0f : 1.0f);

            // Joined cargo handles enemies, flowers and pickups; any other joined type is skipped.
            bool joinParent = cargoItem.objectForKey("join_to_parent") != null ? NSValueExtensions.boolValue(cargoItem.objectForKey("join_to_parent")) : false;
            if (joinParent)
            {
                if (GameObjects.IS_ENEMY(cargoType))
                {
                    // The enemy is created with no path data and tied to the base body.
                    GroundEnemy enemy = InstantiateWithType_PathData_TargetBody<GroundEnemy>(cargoType, cargoPosition, cargoRotation, initBasic.scaleX * invertX, initBasic.scaleY, null, body);
                    Level.currentLevel().addGameObject(enemy);
                }
                else if (GameObjects.IS_FLOWER(cargoType))
                {
                    Flower flower = InstantiateWithType_TargetBody<Flower>(cargoType, cargoPosition, cargoRotation, initBasic.scaleX * invertX, initBasic.scaleY, body);
                    Level.currentLevel().addGameObject(flower);
                }
                else if (GameObjects.IS_PICKUP(cargoType))
                {
                    Pickup pickup = InstantiateWithType<Pickup>(cargoType, cargoPosition, cargoRotation, initBasic.scaleX * invertX, initBasic.scaleY);
                    Level.currentLevel().addGameObject(pickup);

                    b2Body pickupBody = pickup.getPrimaryBody();
                    // A pickup without gravity is made dynamic with a very small mass and inertia,
                    // so it can hang on the weld with little effect on the base, and is registered
                    // for body syncing.
                    if (pickup.UsesGravity == false) {
                        pickupBody.SetType(b2BodyType.b2_dynamicBody);

                        b2MassData massData;
                        massData = new b2MassData();
                        massData.mass = 0.0001f;
                        massData.center = Vector2.zero;
                        massData.I = 0.0001f;
                        pickupBody.SetMassData(massData);

                        BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(pickupBody);
                    }
                    else {
                        // A pickup that uses gravity is taken out of the gravity controller before
                        // being welded.
                        var controller = BeeLeaderGameLayer.currentGameLayer().gravityController;
                        controller.removeBody(pickupBody);
                    }

                    // The weld point is the pickup's centre of mass, converted from physics units
                    // to pixels.
                    Vector2 pickupBodyCenter = pickupBody.GetWorldCenter();
                    Vector2 pickupOffset = CGPointExtension.ccp(PhysicsSystem.PHYSICS_TO_PIXELS(pickupBodyCenter.x), PhysicsSystem.PHYSICS_TO_PIXELS(pickupBodyCenter.y));
                    gameObject.joinWeldBodyWithBodyAtPosition(body, pickupBody, pickupOffset);

                    // Pickups of type 109 add one to the level's TotalBuddies count.
                    if (pickup.Type == 109) {
                        Level.currentLevel().TotalBuddies += 1;
                    }
                    
                }
            }
            else if (GameObjects.IS_PICKUP(cargoType))
            {
                // Unjoined cargo is created free-standing; only pickups, destructables and
                // dynamics are handled, and any other type is skipped.
                Pickup pickup = InstantiateWithType<Pickup>(cargoType, cargoPosition, cargoRotation, initBasic.scaleX * invertX, initBasic.scaleY);
                Level.currentLevel().addGameObject(pickup);
            }
            else if (GameObjects.IS_DESTRUCTABLE(cargoType))
            {
                Destructable destructable = InstantiateWithType<Destructable>(cargoType, cargoPosition, cargoRotation, initBasic.scaleX * invertX, initBasic.scaleY);
                Level.currentLevel().addGameObject(destructable);
            }
            else if (GameObjects.IS_DYNAMIC(cargoType))
            {
                Dynamic dynamic = InstantiateWithType<Dynamic>(cargoType, cargoPosition, cargoRotation, initBasic.scaleX * invertX, initBasic.scaleY);
                Level.currentLevel().addGameObject(dynamic);
            }
        }
    }

    public void createRopedBarrel()
    {
        // object parameters.
        int objectType = NSValueExtensions.intValue(gameObjectData.objectForKey("object_type"));
        Vector2 objectAnchor = CGGeometry.CGPointFromString((string)gameObjectData.objectForKey("object_anchor_position"));
        float targetSlop = NSValueExtensions.floatValue(gameObjectData.objectForKey("target_anchor_slop"));
        string ropeImageName = (string)gameObjectData.objectForKey("rope_image_name");
        // The anchor is placed in world space using the structure's position and rotation, without
        // the per-axis scaling used for flowers and cargo.
        Vector2 objectAnchorPoint = this.localToGlobalPosition(objectAnchor, initBasic.position, initBasic.rotation);

        string textureName = string.Format("{0}.png", ropeImageName);
        CCTexture2D ropeTexture = CCTextureCache.sharedTextureCache().addImage(textureName);
        CCSpriteBatchNode batchParent = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(ropeTexture, SpriteLayer.GameWorld_Foreground);
        // When no foreground batch node exists for the rope texture, one is created and added to
        // the foreground sprite layer.
        if (batchParent == null)
        {
            batchParent = CCSpriteBatchNode.batchNodeWithTexture(ropeTexture);
            var spriteLayerNode = Level.currentLevel().getSpriteLayerNode(SpriteLayer.GameWorld_Foreground);
            spriteLayerNode.addChild(batchParent);
        }

        LevelRayCastClosest rayCastCallback = new LevelRayCastClosest();

        // The ray starts at the anchor point, converted to physics units.
        rayCastCallback.m_start.Set(PhysicsSystem.PIXELS_TO_PHYSICS(objectAnchorPoint.x), PhysicsSystem.PIXELS_TO_PHYSICS(objectAnchorPoint.y));
        Vector2 upVector = MathUtils.upAtAngleDegs(initBasic.rotation + 90.0f);
        Vector2 rayCastVector = new Vector2(upVector.x, upVector.y);
        // The ray reaches 100 physics units from the anchor in the direction upAtAngleDegs gives
        // for the rotation plus 90 degrees.
        rayCastVector *= 100.0f;
        rayCastCallback.m_end = rayCastCallback.m_start + rayCastVector;

        BeeLeaderGameLayer.currentPhysicsWorld().RayCast(rayCastCallback, rayCastCallback.m_start, rayCastCallback.m_end);

        // With nothing hit, the object is spawned as a plain pickup with no rope and the structure
        // stays at priority 0.
        if (rayCastCallback.m_fixture == null)
        {
            ccMacros.CCLOG("Structure roped barrel could not find an endpoint for the rope!");
            Pickup objectAlt = InstantiateWithType<Pickup>(objectType, initBasic.position, initBasic.rotation, initBasic.scaleX, initBasic.scaleY);
            Level.currentLevel().addGameObject(objectAlt);
            return;
        }

        this.priority_ = 2; // enemy here to take care of sprite sheet hierarchy. 

        Pickup roped = InstantiateWithType<Pickup>(objectType, initBasic.position, initBasic.rotation, initBasic.scaleX, initBasic.scaleY);
        Level.currentLevel().addGameObject(roped);

        b2Body otherBody = rayCastCallback.m_fixture.GetBody();
        Vector2 targetOffset = rayCastVector;
        targetOffset.Normalize();
        targetOffset *= PhysicsSystem.PIXELS_TO_PHYSICS(targetSlop);
        // Anchor A sits past the hit point along the ray by target_anchor_slop pixels, converted
        // to physics units.
        Vector2 anchorAWorld = rayCastCallback.m_point + targetOffset;
        Vector2 anchorA = otherBody.GetLocalPoint(anchorAWorld);

        b2RopeJointDef jointDef = new b2RopeJointDef();
        jointDef.collideConnected = true;
        jointDef.bodyA = otherBody;
        jointDef.bodyB = roped.PhysicsSprite.body;
        jointDef.localAnchorA = anchorA;
        jointDef.localAnchorB.Set(PhysicsSystem.PIXELS_TO_PHYSICS(objectAnchor.x), PhysicsSystem.PIXELS_TO_PHYSICS(objectAnchor.y));
        Vector2 worldAnchorB = jointDef.bodyB.GetWorldPoint(jointDef.localAnchorB);
        // The maximum length equals the anchors' distance at creation, so the object starts at the
        // full rope length.
        jointDef.maxLength = (anchorAWorld - worldAnchorB).magnitude;
        b2RopeJoint joint = (b2RopeJoint)BeeLeaderGameLayer.currentPhysicsWorld().CreateJoint(jointDef);
        // The rope keeps the joint and draws its segments into the batch node found or made above.
        this.rope_ = new VRope(joint, batchParent);
    }

    override public void update(float dt)
    {
        base.update(dt);


        if (this.rope_ != null)
        {
            // The rope is stepped first, then its sprites follow the new segment positions.
            this.rope_.updateWithPreIntegratedOriginGravity(dt);
            this.rope_.updateSprites();
        }
    }

    override public void onDayIsOver()
    {
        if (this.children != null)
        {
            foreach (BLGameObject child in this.children)
            {
                child.onDayIsOver();
            }
        }
    }

    override public void removeChild(BLGameObject child)
    {
        // When the last child is removed the structure destroys itself.
        this.children.Remove(child);
        if (this.children.Count == 0)
        {
            this.destroy();
        }
    }

    public void destroy()
    {
        // Removes itself through its parent if it has one, otherwise from the level, and
        // deallocates last.
        if (this.parent_)
        {
            this.parent_.removeChild(this);
        }
        else
        {
            Level.currentLevel().removeGameObject(this);
        }

        this.dealloc();
    }
}
