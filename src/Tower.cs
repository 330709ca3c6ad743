/*
 * Builds a tower out of nine Destructable pieces joined by physics joints, then acts as their
 * parent. Creation goes through initWithGameData or initWithType into createTower, which stores
 * the placement in a static shared by all towers and picks a layout by type; only type 650 has
 * one. Each piece gets this tower as its Parent, and the tower forwards onDayIsOver to them. Once
 * the last piece is removed, the tower removes itself from its own parent or the level and
 * deallocates.
 */
using System.Collections.Generic;
using Cocos2D;
using Foundation;
using ApplicationServices;
using UnityEngine;

public class Tower : BLGameObject, GameObjectProtocol, StructureProtocol
{
	protected List<BLGameObject> children;

	protected override void initWithGameData (NSDictionary towerGameData)
	{
		base.initWithGameData(towerGameData);

		createTowerWithGameData(towerGameData);
	}

	/// <summary>
	/// Static scratch copy of the placement being built. It is shared by every Tower and
	/// overwritten by each createTower call, so it always describes the most recent tower built.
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
		this.loadGameObjectSettingsFrom(towerGameData, ref basicGameData, true);

		this.createTower (basicGameData.position, basicGameData.rotation, basicGameData.scaleX, basicGameData.scaleY);
	}

	public void createTower(Vector2 position, float rotation, float scaleX, float scaleY)
	{
		priority_ = 1;

		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;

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

	public void createTowerType1()
	{
		const int towerSegmentCount = 9;

		children = new List<BLGameObject>(towerSegmentCount);

		// All offsets are in tower-local units and are turned into world positions and angles
		// using the tower's placement, so the whole frame moves and turns with it.
		Vector2 part1Loc = localToGlobalPosition(CGPointExtension.ccp(0.0f, 48.0f), initBasic.position, initBasic.rotation);
		float part1Rot = localToGlobalRotation(-45.0f, initBasic.rotation);

		// Parts 1 and 2 share a centre at local (0, 48) with angles of -45 and 45 degrees, forming
		// a cross. Parts 3 and 4 form a second cross at (0, 144).
		Vector2 part2Loc = part1Loc;
		float part2Rot = localToGlobalRotation(45.0f, initBasic.rotation);

		Vector2 part3Loc = localToGlobalPosition(CGPointExtension.ccp(0.0f, 144.0f), initBasic.position, initBasic.rotation);
		float part3Rot = localToGlobalRotation(-45.0f, initBasic.rotation);

		Vector2 part4Loc = part3Loc;
		float part4Rot = localToGlobalRotation(45.0f, initBasic.rotation);

		// Parts 5 to 8 are upright pieces 40 units either side of the centre line at the two cross
		// heights. Part 9 sits on top at (0, 200), turned 90 degrees.
		Vector2 part5Loc = localToGlobalPosition(CGPointExtension.ccp(-40.0f, 48.0f), initBasic.position, initBasic.rotation);
		float part5Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 part6Loc = localToGlobalPosition(CGPointExtension.ccp(-40.0f, 144.0f), initBasic.position, initBasic.rotation);
		float part6Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 part7Loc = localToGlobalPosition(CGPointExtension.ccp(40.0f, 48.0f), initBasic.position, initBasic.rotation);
		float part7Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 part8Loc = localToGlobalPosition(CGPointExtension.ccp(40.0f, 144.0f), initBasic.position, initBasic.rotation);
		float part8Rot = localToGlobalRotation(0.0f, initBasic.rotation);

		Vector2 part9Loc = localToGlobalPosition(CGPointExtension.ccp(0.0f, 200.0f), initBasic.position, initBasic.rotation);
		float part9Rot = localToGlobalRotation(90.0f, initBasic.rotation);

		// The diagonal pieces use Destructable type 456, and the upright and top pieces use type
		// 452. All are at unit scale regardless of the tower's own scale values.
		Destructable part1 = BLGameObject.InstantiateWithType<Destructable>(456, part1Loc, part1Rot, 1.0f, 1.0f);
		Destructable part2 = BLGameObject.InstantiateWithType<Destructable>(456, part2Loc, part2Rot, 1.0f, 1.0f);
		Destructable part3 = BLGameObject.InstantiateWithType<Destructable>(456, part3Loc, part3Rot, 1.0f, 1.0f);
		Destructable part4 = BLGameObject.InstantiateWithType<Destructable>(456, part4Loc, part4Rot, 1.0f, 1.0f);
		
		Destructable part5 = BLGameObject.InstantiateWithType<Destructable>(452, part5Loc, part5Rot, 1.0f, 1.0f);
		Destructable part6 = BLGameObject.InstantiateWithType<Destructable>(452, part6Loc, part6Rot, 1.0f, 1.0f);
		Destructable part7 = BLGameObject.InstantiateWithType<Destructable>(452, part7Loc, part7Rot, 1.0f, 1.0f);
		Destructable part8 = BLGameObject.InstantiateWithType<Destructable>(452, part8Loc, part8Rot, 1.0f, 1.0f);
		Destructable part9 = BLGameObject.InstantiateWithType<Destructable>(452, part9Loc, part9Rot, 1.0f, 1.0f);

		// Each upright is pinned to the ends of the two cross pieces beside it. For part 5,
		// centred at y 48, the pins sit at 8.25 and 87.5, about 40 units below and above its
		// centre.
		joinRevoluteBodyWithBodyAtPosition(part5.PhysicsSprite.body, part1.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 8.25f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(part5.PhysicsSprite.body, part2.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 87.5f), initBasic.position, initBasic.rotation));

		joinRevoluteBodyWithBodyAtPosition(part6.PhysicsSprite.body, part3.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 104.0f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(part6.PhysicsSprite.body, part4.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(-40.0f, 184.0f), initBasic.position, initBasic.rotation));

		joinRevoluteBodyWithBodyAtPosition(part7.PhysicsSprite.body, part1.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 88.0f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(part7.PhysicsSprite.body, part2.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 8.25f), initBasic.position, initBasic.rotation));

		joinRevoluteBodyWithBodyAtPosition(part8.PhysicsSprite.body, part3.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 184.0f), initBasic.position, initBasic.rotation));
		joinRevoluteBodyWithBodyAtPosition(part8.PhysicsSprite.body, part4.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(40.0f, 104.0f), initBasic.position, initBasic.rotation));

		// Each cross is welded at its own centre so its two diagonals stay fixed relative to each
		// other. Part 9 gets no joint in this method.
		joinWeldBodyWithBodyAtPosition(part1.PhysicsSprite.body, part2.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(0.0f, 48.0f), initBasic.position, initBasic.rotation));
		joinWeldBodyWithBodyAtPosition(part3.PhysicsSprite.body, part4.PhysicsSprite.body,
			localToGlobalPosition(CGPointExtension.ccp(0.0f, 144.0f), initBasic.position, initBasic.rotation));

		// children keeps the pieces in creation order, and its count is what removeChild checks
		// before destroying the tower.
		children.Add(part1);
		children.Add(part2);
		children.Add(part3);
		children.Add(part4);
		children.Add(part5);
		children.Add(part6);
		children.Add(part7);
		children.Add(part8);
		children.Add(part9);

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

	public override void removeChild(BLGameObject child)
	{
		children.Remove(child);
		if (children.Count == 0) {
			destroy();
		}
	}

	public void destroy()
	{
		// A tower with a parent asks that parent to remove it; otherwise the current level removes
		// it. dealloc then clears children.
		if (parent_) {
			parent_.removeChild(this);
		} else {
			Level.currentLevel().removeGameObject(this);
		}

		dealloc();
	}
}
