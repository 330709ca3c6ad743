/*
 * Shows a hive made of three sprites: an inner background, a honey sprite as its child, and an
 * outer foreground, with the two outer ones placed in the foreground batch node. Each frame,
 * update scales the honey vertically by the player's hive honey over the level's reference honey,
 * clamped to 0 to 1, so it grows upward from its bottom edge. The position property reports a
 * point along the hive's rotated up direction at the honey's current top, and setTint colours all
 * three sprites.
 */
using System;
using UnityEngine;
using Foundation;
using Box2D.Common;
using Box2D.Dynamics;

using Cocos2D;
using ApplicationServices;

/*
 doc: Hive
 type: <CLASS>
 parent: BLGameObject
 interfaces: GameMessagePositionProtocol
 
 doc: initialise
 type: <USAGE>
 initialisers: 

 - name: initWithGameData:
 synopsis: >
 - main initialiser called for GameObjects instantiated from a level definition (via Level.createAll)
 
 - name: initWithType:position:rotation:scaleX:scaleY:
 synopsis: >
 - main initialiser called for GameObjects instantiated from another GameObject via instantiateWithType:position:rotation:scaleX:scaleY:
*/

public class Hive : BLGameObject, GameMessagePositionProtocol
{
	public CCParticleSystemQuad ParticlesBeeLeaderTransferNectar { 
		get { return this.particlesBeeLeaderTransferNectar_; }
		set { this.particlesBeeLeaderTransferNectar_ = value; }
	}
	
	protected override void initWithGameData(Foundation.NSDictionary hiveGameData)
	{
		base.initWithGameData(hiveGameData);
		
		this.createHiveWithGameData(hiveGameData);
	}
	
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)
	{
		base.initWithType(type, position, rotation, scaleX, scaleY);
		
		this.createHive(position, rotation, scaleX, scaleY);
	}
	
	public override void dealloc()
	{
		// Stops the nectar transfer particles and clears their user data if they were assigned.
		// The sprites are removed without cleanup.
		if (this.particlesBeeLeaderTransferNectar_ != null) { this.particlesBeeLeaderTransferNectar_.stopSystem(); this.particlesBeeLeaderTransferNectar_.userData = null; }
		
		this.bg.removeFromParentAndCleanup(false);
		this.honey.removeFromParentAndCleanup(false);
		this.fg.removeFromParentAndCleanup(false);
		
		base.dealloc();
	}
	
	
	public void createHiveWithGameData(NSDictionary hiveGameData)
	{
		GameObjectBasicData basicData = new GameObjectBasicData();
		this.loadGameObjectSettingsFrom(hiveGameData, ref basicData, true);
		
		this.createHive(basicData.position, basicData.rotation, basicData.scaleX, basicData.scaleY);
	}
	
	public void createHive(Vector2 position, float rotation, float scaleX, float scaleY)
	{
		this.priority_ = 2;
		
		// Honey amount that fills the hive, used as the divisor in update.
		this.referenceHoney_ = (float)Level.currentLevel().ReferenceHoney;
		
		this.bg = CCSprite.spriteWithSpriteFrameName("hive_inner.png");
		this.honey = CCSprite.spriteWithSpriteFrameName("hive_honey.png");
		this.fg = CCSprite.spriteWithSpriteFrameName("hive_outer.png");
		
		this.bg.position = position;
		this.bg.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(rotation);
		
		this.fg.position = position;
		this.fg.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(rotation);
		
		// A bottom-left anchor makes scaleY grow the honey upward from its base.
		this.honey.anchorPoint = CGPointExtension.ccp(0, 0);
		this.bg.addChild(this.honey);
		
		CCSpriteBatchNode containerSpriteBatchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(fg.texture, SpriteLayer.GameWorld_Foreground);
		// Without a batch node, only a warning is logged and the sprites are never added to a
		// parent.
		if (containerSpriteBatchNode == null) {
			ccMacros.CCLOGWARN(String.Format("Hive foreground spritebatchnode not found type {0}!", type_));
		} else {
			containerSpriteBatchNode.addChild(bg);
			containerSpriteBatchNode.addChild(fg);

			ccMacros.CCLOG(String.Format("Hive type {0} created at {1},{2}", type_, position.x, position.y));
		}	
		
		// Offsets the honey's corner by half its size in both negative directions. For example, a
		// 40x60 image sits at (-20,-30).
		this.honey.position = new Vector2(-this.honey.contentSize().width / 2, -this.honey.contentSize().height / 2);
	}
	
	public override void update(float dt)
	{
		base.update(dt);
		
		// Runs on the first frame where the honey's parent transform has a non-zero z. It moves
		// the honey back by that z plus 1, then never runs again.
		if (!this.initHiveHack) {
			if (this.honey.transform.parent.localPosition.z != 0) {
				this.honey.transform.localPosition = this.honey.transform.localPosition - new Vector3(0, 0, this.honey.transform.parent.localPosition.z + 1);
				this.initHiveHack = true;
			}
		}
		
		// For example, 30 honey against a reference of 120 gives 0.25. Amounts above the reference
		// clamp to 1 and negative ones to 0.
		this.honey.scaleY = Mathf.Max(0,  Mathf.Min(Player.currentPlayer().HiveHoney / this.referenceHoney_, 1));
	}
	
	//MARK: GameMessagePositionProtocol methods
	public Vector2 position
	{
		get { 
			// The up direction comes from bg's rotation. The point moves from bg's position by
			// (scaleY - 0.5) times the honey height, for example scaleY 1 with a height of 60
			// gives 30.
			Vector2 rotatedUp  = MathUtils.upAtAngleDegs(BeeLeader.NODE_TO_WORLD_ROTATION(this.bg.rotation - 90));
			Vector2 honeyOffset = CGPointExtension.ccpMult(rotatedUp, (-0.5f + this.honey.scaleY) * this.honey.contentSize().height);
			return CGPointExtension.ccpAdd(this.bg.position, honeyOffset);
		}
	}
	
	public void setTint(ccColor3B colour)
	{
		this.bg.color = colour;
		this.honey.color = colour;
		this.fg.color = colour;
	}
	
	/// <summary>
	/// Set once update has applied the one-time z correction.
	/// </summary>
	private bool initHiveHack;
	protected CCSprite bg;
	public CCSprite honey;
	protected CCSprite fg;
	protected float referenceHoney_;
	protected CCParticleSystemQuad particlesBeeLeaderTransferNectar_;
}
