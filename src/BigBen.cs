/*
 * Builds a clock from two hand sprites and turns the hands to match the current wall-clock time.
 * Both init paths end in createBigBen with a position, rotation and scale, which stores them in
 * the static initBasic and sets up the calendar fields. The parameterless createBigBen then reads
 * hand images and anchors from gameObjectData, puts both hands under one container sprite and adds
 * it to the level's batch node. Each update re-reads the time and rotates the hands.
 */
using System.Resources;
using UnityEngine;
using Cocos2D;
using ApplicationServices;
using Foundation;
	
public class BigBen : BLGameObject {
	public BigBen ()
	{
	}
	protected CCSprite sprite_;
	
	protected CCSprite bigHandSprite_, smallHandSprite_;
	protected NSCalendar autoupdatingCurrentCalendar_;
	protected NSCalendarUnit unitFlags_;
	public CCSprite Sprite { get { return sprite_; } }
	
	protected override void initWithGameData(NSDictionary bigBenGameData){
		base.initWithGameData(bigBenGameData);
		createBigBenWithGameData(bigBenGameData);
	}
	
	protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY){
		base.initWithType(type, position, rotation, scaleX, scaleY);
		createBigBen(position, rotation, scaleX, scaleY);
	}
	
	public override void dealloc(){
		sprite_.removeFromParentAndCleanup(false);
		base.dealloc();
	}
	

	/// <summary>
	/// Static, so every instance shares it; the parameterless createBigBen reads whatever values
	/// the last createBigBen(position, …) call stored here.
	/// </summary>
	private static GameObjectBasicData initBasic = new GameObjectBasicData();
	
	public void createBigBenWithGameData(NSDictionary bigBenGameData){
		GameObjectBasicData initData = new GameObjectBasicData();
		loadGameObjectSettingsFrom(bigBenGameData,ref initData,false);
		createBigBen(initData.position, initData.rotation, initData.scaleX, initData.scaleY);
		
	}

	public void createBigBen(Vector2 position, float rotation,float scaleX, float scaleY){
		priority_ = 2;
		initBasic.position = position;
		initBasic.rotation = rotation;
		initBasic.scaleX = scaleX;
		initBasic.scaleY = scaleY;
		autoupdatingCurrentCalendar_ = NSCalendar.autoupdatingCurrentCalendar();
		unitFlags_ = NSCalendarUnit.NSYearCalendarUnit | NSCalendarUnit.NSMonthCalendarUnit | NSCalendarUnit.NSDayCalendarUnit | NSCalendarUnit.NSHourCalendarUnit | NSCalendarUnit.NSMinuteCalendarUnit | NSCalendarUnit.NSSecondCalendarUnit;
		createBigBen();	
	}
	
	/// <summary>
	/// Expects initBasic to have been filled first, so call it only after createBigBen(position, …)
	/// has run.
	/// </summary>
	public void createBigBen(){
		string bigHandImageName = (string) gameObjectData.objectForKey("big_hand_image_name");
		string smallHandImageName = (string) gameObjectData.objectForKey("small_hand_image_name");
		Vector2 bigHandAnchorPoint = CGGeometry.CGPointFromString((string) gameObjectData.objectForKey("big_hand_anchor_point"));
		Vector2 smallHandAnchorPoint = CGGeometry.CGPointFromString((string) gameObjectData.objectForKey("small_hand_anchor_point"));
		bigHandSprite_ = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png",bigHandImageName));
		smallHandSprite_ = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png",smallHandImageName));
		// The data gives the anchor in points, and dividing by the content size turns it into a
		// 0–1 anchor; for example, a point of (10,40) on a 20×80 hand gives (0.5,0.5).
		bigHandSprite_.anchorPoint = CGPointExtension.ccp(bigHandAnchorPoint.x/bigHandSprite_.contentSize().width,bigHandAnchorPoint.y/bigHandSprite_.contentSize().height);
		smallHandSprite_.anchorPoint = CGPointExtension.ccp(smallHandAnchorPoint.x/smallHandSprite_.contentSize().width,smallHandAnchorPoint.y/smallHandSprite_.contentSize().height);
		bigHandSprite_.transform.localPosition -= (Vector3)bigHandSprite_.anchorPointInPoints;
		smallHandSprite_.transform.localPosition -= (Vector3)smallHandSprite_.anchorPointInPoints;
		
		sprite_ = CCSprite.node();
		// The container takes the big hand's texture, because the batch node below is looked up by
		// this texture.
		sprite_.texture = bigHandSprite_.texture;
		// The small hand is added first, so the big hand draws on top of it.
		sprite_.addChild(smallHandSprite_);
		sprite_.addChild(bigHandSprite_);
		
		sprite_.position = initBasic.position;
		sprite_.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(initBasic.rotation);
		sprite_.scaleX = initBasic.scaleX;
		sprite_.scaleY = initBasic.scaleY;
		updateClock();
		
		CCSpriteBatchNode batchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(sprite_.texture,SPRITE_LAYER.LAYER_GENERAL_0);
		batchNode.addChild(sprite_);
		
		ccMacros.CCLOG(string.Format("Big Ben type {0} created at {1},{2}, scale:{3},{4}",type_,initBasic.position.x,initBasic.position.y,initBasic.scaleX,initBasic.scaleY));
	}
	
	/// <summary>
	/// Runs every frame, so the hands follow the clock with no timer.
	/// </summary>
	public override void update(float dt){
		base.update(dt);
		updateClock();
		
	}
	
	public void updateClock(){
		var date = NSDate.date();
		var dateComponets = autoupdatingCurrentCalendar_.components(unitFlags_,date);
		var hour = date.Time.Hour;
		var minute = date.Time.Minute;
		var second = date.Time.Second;
		// Each minute of the day moves the hour hand 0.5 degrees; for example, 3:30 gives
		// (180+30)×0.5−90 = 15.
		var hourHandRotation = -90 + (hour*60+minute)*(1f/12/60)*360;
		// Each second moves the minute hand 0.1 degrees; for example, 15 minutes and 0 seconds
		// gives 900×0.1−90 = 0.
		var minuteHandRotation = -90 + (minute*60 + second) * (1f/60/60)*360;
		
		smallHandSprite_.rotation = hourHandRotation;
		bigHandSprite_.rotation = minuteHandRotation;
	}
	
}
