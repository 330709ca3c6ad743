using System.Collections.Generic;
using Cocos2D;
using Foundation;
using ApplicationServices;
using UnityEngine;

/// <summary>
/// A tower owns its parts as child game objects and removes itself once the last part has been
/// removed.
/// </summary>
public class Tower : BLGameObject, GameObjectProtocol, StructureProtocol
{
	protected List<BLGameObject> children;

	protected override void initWithGameData (NSDictionary towerGameData)
	{
		base.initWithGameData(towerGameData);

		createTowerWithGameData(towerGameData);
	}

	/// <summary>
	/// Shared by every tower; it holds the placement only while a tower is being built, so building
	/// two towers at once would mix their placements.
	/// </summary>
	private static GameObjectBasicData initBasic;
	protected override void initWithType (int type, UnityEngine.Vector2 position, float rotation, float scaleX, float scaleY)
	{
		base.initWithType (type);

		createTower(position, rotation, scaleX, scaleY);
	}

	public override void dealloc ()
	{
		children = null;

		base.dealloc ();
	}
	
	public void createTowerWithGameData (NSDictionary towerGameData)
	{
		GameObjectBasicData basicGameData = new GameObjectBasicData();
		// The true argument is passed here while Wheel passes false for the same loader.
		this.loadGameObjectSettingsFrom(towerGameData, ref basicGameData, true);

		this.createTower (basicGameData.position, basicGameData.rotation, basicGameData.scaleX, basicGameData.scaleY);
	}

	public void createTower(Vector2 position, float rotation, float scaleX, float scaleY)
	{
		// Set before building so the parts are created after the tower's priority is known.
		priority_ = 1;

		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;

		// Only type 650 builds anything; any other type logs a warning and leaves children null,
		// so removeChild would then throw.
		switch (type_)
		{
			case 650:
				createTowerType1();
				break;
			default:
				ccMacros.CCLOGWARN("Tower type %i not supported!", type_);
				break;
		}
	}

	/// <summary>
	/// Builds nine breakable parts from offsets relative to the tower origin, rotated by the
	/// tower's rotation and then joined into one frame.
	/// </summary>
	public void createTowerType1()
	{
		// Used only as the list capacity; it must match the nine parts added below.
		const int towerSegmentCount = 9;

		children = new List<BLGameObject>(towerSegmentCount);

		Vector2 wheel1Loc = localToGlobalPosition(CGPointExtension.ccp(0.0f, 48.0f), initBasic.position, initBasic.rotation);
		float wheel1Rot = localToGlobalRotation(-45.0f, initBasic.rotation);

		// Parts 1 and 2 share a centre at height 48 and are crossed at -45 and +45 degrees to form
		// an X.
		Vector2 wheel2Loc = wheel1Loc;
		float wheel2Rot = localToGlobalRotation(45.0f, initBasic.rotation);

		Vector2 wheel3Loc = localToGlobalPosition(CGPointExtension.ccp(0.0f, 144.0f), initBasic.position, initBasic.rotation);
		float wheel3Rot = localToGlobalRotation(-45.0f, initBasic.rotation);

		// Parts 3 and 4 form a second X at height 144, one storey above the first.
		Vector2 wheel4Loc = wheel3Loc;
		float wheel4Rot = localToGlobalRotation(45.0f, initBasic.rotation);

		// Parts 5 to 8 are upright at x = -40 and x = 40 on both storeys; part 9 lies across the
		// top at height 200, turned 90 degrees.
		Vector2 wheel5Loc = localToGlobalPosition(CGPointExtension.ccp(-40.0f, 48.0f), initBasic.position, initBasic.rotation);
		float wheel5Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 wheel6Loc = localToGlobalPosition(CGPointExtension.ccp(-40.0f, 144.0f), initBasic.position, initBasic.rotation);
		float wheel6Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 wheel7Loc = localToGlobalPosition(CGPointExtension.ccp(40.0f, 48.0f), initBasic.position, initBasic.rotation);
		float wheel7Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 wheel8Loc = localToGlobalPosition(CGPointExtension.ccp(40.0f, 144.0f), initBasic.position, initBasic.rotation);
		float wheel8Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 wheel9Loc = localToGlobalPosition(CGPointExtension.ccp(0.0f, 200.0f), initBasic.position, initBasic.rotation);
		float wheel9Rot = localToGlobalRotation(90.0f, initBasic.rotation);

		Destructable wheel1 = BLGameObject.InstantiateWithType<Destructable>(456, wheel1Loc, wheel1Rot, 1.0f, 1.0f);
		Destructable wheel2 = BLGameObject.InstantiateWithType<Destructable>(456, wheel2Loc, wheel2Rot, 1.0f, 1.0f);
		Destructable wheel3 = BLGameObject.InstantiateWithType<Destructable>(456, wheel3Loc, wheel3Rot, 1.0f, 1.0f);
		Destructable wheel4 = BLGameObject.InstantiateWithType<Destructable>(456, wheel4Loc, wheel4Rot, 1.0f, 1.0f);
		
		Destructable wheel5 = BLGameObject.InstantiateWithType<Destructable>(452, wheel5Loc, wheel5Rot, 1.0f, 1.0f);
		Destructable wheel6 = BLGameObject.InstantiateWithType<Destructable>(452, wheel6Loc, wheel6Rot, 1.0f, 1.0f);
		Destructable wheel7 = BLGameObject.InstantiateWithType<Destructable>(452, wheel7Loc, wheel7Rot, 1.0f, 1.0f);
		Destructable wheel8 = BLGameObject.InstantiateWithType<Destructable>(452, wheel8Loc, wheel8Rot, 1.0f, 1.0f);
		Destructable wheel9 = BLGameObject.InstantiateWithType<Destructable>(452, wheel9Loc, wheel9Rot, 1.0f, 1.0f);

		// Each X brace is pinned by revolute joints to the uprights on both sides near its ends,
		// so the frame can flex at those points.
		joinRevoluteBodyWithBodyAtPosition(wheel5.PhysicsSprite.body, wheel1.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 8.25f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(wheel5.PhysicsSprite.body, wheel2.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 87.5f), initBasic.position, initBasic.rotation));

		joinRevoluteBodyWithBodyAtPosition(wheel6.PhysicsSprite.body, wheel3.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 104.0f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(wheel6.PhysicsSprite.body, wheel4.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 184.0f), initBasic.position, initBasic.rotation));

		joinRevoluteBodyWithBodyAtPosition(wheel7.PhysicsSprite.body, wheel1.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 88.0f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(wheel7.PhysicsSprite.body, wheel2.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 8.25f), initBasic.position, initBasic.rotation));

		joinRevoluteBodyWithBodyAtPosition(wheel8.PhysicsSprite.body, wheel3.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 184.0f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(wheel8.PhysicsSprite.body, wheel4.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 104.0f), initBasic.position, initBasic.rotation));

		// The two halves of each X are welded at their crossing so the X acts as one rigid brace.
		joinWeldBodyWithBodyAtPosition(wheel1.PhysicsSprite.body, wheel2.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(0.0f, 48.0f), initBasic.position, initBasic.rotation));
		joinWeldBodyWithBodyAtPosition(wheel3.PhysicsSprite.body, wheel4.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(0.0f, 144.0f), initBasic.position, initBasic.rotation));

		children.Add(wheel1);
		children.Add(wheel2);
		children.Add(wheel3);
		children.Add(wheel4);
		children.Add(wheel5);
		children.Add(wheel6);
		children.Add(wheel7);
		children.Add(wheel8);
		children.Add(wheel9);

		// Parts report back through Parent, so it must be set before any part can call
		// removeChild.
		foreach (BLGameObject child in children)
		{
			child.Parent = this;
		}

		ccMacros.CCLOG("Tower type %i created at %.2f,%.2f", type_, initBasic.position.x, initBasic.position.y);
	}

	public override void onDayIsOver ()
	{
		if (children != null)
		{
			foreach (BLGameObject child in children)
			{
				child.onDayIsOver();
			}
		}
	}

	/// <summary>
	/// Called by a part when it is gone; removing the last part destroys the tower.
	/// </summary>
	public override void removeChild(BLGameObject child)
	{
		children.Remove(child);
		if (children.Count == 0) {
			destroy();
		}
	}

	/// <summary>
	/// Detaches from the parent if there is one, otherwise from the level, and then releases the
	/// children list.
	/// </summary>
	public void destroy()
	{
		if (parent_) {
			parent_.removeChild(this);
		} else {
			Level.currentLevel().removeGameObject(this);
		}

		dealloc();
	}
}
