/*
 * Draws a fading trail behind a moving node by feeding the node's positions into a child ribbon.
 * Every physics step while running, update offsets the ribbon and adds a point once the node has
 * moved far enough.
 */
using UnityEngine;
using Cocos2D;

public class CCMotionStreakLocal : CCNode, CCBlendProtocol, CCTextureProtocol
{	
	private CCRibbonFade ribbon_;
	private float segThreshold_;
	private float width_;
	private Vector2 lastLocation_;

	public CCMotionStreakLocal()
	{}

	/// <summary>
	/// Time.deltaTime inside FixedUpdate returns the fixed timestep.
	/// </summary>
	void FixedUpdate()
	{
		if(isRunning)
        {
			update(Time.deltaTime);
        }
	}
	
	// Node Method
	public static CCMotionStreakLocal node()
	{
		return GameObjectExtension.Instantiate<CCMotionStreakLocal>();
	}
	
	// "public" Method
	
	// Create and Init method
	public static CCMotionStreakLocal streakWithFade(float fade, float seg, string path, float width, float length, ccColor4B color)
	{
		CCMotionStreakLocal streak = node();
		streak.initWithFade(fade, seg, path, width, length, color);

		return streak;
	}
	
	// Overridden init method
	private void initWithFade(float fade, float seg, string path, float width, float length, ccColor4B color)
	{
		base.init();

		segThreshold_ = seg;
		width_ = width;
		
		lastLocation_ = Vector2.zero;
		
		ribbon_ = CCRibbonFade.ribbonWithWidth(width_, path, length, color, fade);
		addChild(ribbon_);
	}
	
	public void update(float delta)
	{
		var currentLocation = this.position;
		// The negated node position cancels the node's movement for this child, so the added
		// points land in the parent's space.
		ribbon_.position = CGPointExtension.ccp(-1*currentLocation.x, -1 * currentLocation.y);

		float distance = CGPointExtension.ccpLength(CGPointExtension.ccpSub(lastLocation_, currentLocation));
		
		// A move from (0,0) to (3,4) with seg 5 is exactly 5 and adds nothing. lastLocation_
		// starts at zero, so the first point waits until the node passes seg from the origin.
		if (distance > segThreshold_)
		{
			ribbon_.addPointAt(currentLocation, width_);
			lastLocation_ = currentLocation;
		}
		// The ribbon advances its own time in its FixedUpdate, so it is only redrawn here.
		ribbon_.draw();
	}
	
	public CCTexture2D texture
	{
		get 
		{
			return ribbon_.texture;
		} 
		set 
		{ 
			ribbon_.texture = value;
		}
	}
}
