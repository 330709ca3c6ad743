/*
 * Provides string-to-geometry helpers and an iOS-style director built on CCDirector. CCDirectorIOS
 * ends each Update with drawScene, which only switches to a pending next scene. It creates a
 * CCTouchDispatcher in init, clears its delegates in end, and converts points by flipping y
 * against the window height in points. CCDirectorDisplayLink adds starting and stopping a
 * CADisplayLink and derives each frame's delta time from its timestamps.
 */
using Cocos2D;
using UnityEngine;
using ApplicationServices;
using UIKit;

namespace Cocos2D
{
	
	public static class CCNS
	{
		public static Rect CCRectFromString(string __r__)
		{
			return CGGeometry.CGRectFromString(__r__);
		}

		public static Vector2 CCPointFromString(string __r__)
		{
			return CGGeometry.CGPointFromString(__r__);
		}

		public static CGSize CCSizeFromString(string __r__)
		{
			return CGGeometry.CGSizeFromString(__r__);
		}
	}


	public class CCDirectorIOS : CCDirector
{
	protected bool isContentScaleSupported_;
	protected CCTouchDispatcher touchDispatcher_;

    protected override void Update()
    {
        base.Update();

		// Final render
		drawScene();
    }

	protected override void init()
	{
		base.init();

		isContentScaleSupported_ = false;

		// Touch Dispatcher
		touchDispatcher_ = GameObjectExtension.Instantiate<CCTouchDispatcher>(true);
	}

	// Draw the Scene
	public override void drawScene()
	{
		// Override the scene to be shown next
		if (nextScene_) {
			setNextScene();
		}
	}

	public override void runWithScene(CCScene scene)
	{
		// runWithScene does exactly what pushScene does here.
		pushScene(scene);
	}

	public CCTouchDispatcher touchDispatcher()
	{
		return touchDispatcher_;
	}

	private void setTouchDispatcher(CCTouchDispatcher touchDispatcher)
	{
		if (touchDispatcher != touchDispatcher_) {		
			touchDispatcher_ = touchDispatcher;
		}
	}

	public override Vector2 convertToGL(Vector2 uiPoint)
	{
		// No flip here: the point is copied as is, unlike in convertTouchToGL and convertToUI.
		return CGPointExtension.ccp(uiPoint.x, uiPoint.y);
	}

	private Vector2 convertTouchToGL(UITouch touch)
	{
		Vector2 uiPoint = touch.locationInView(touch.view);

		CGSize winSize = winSizeInPoints_; //size of the window
		// UI y runs down from the top and GL y up from the bottom: in a window 480 points high, y
		// 100 becomes 380.
		float newY = winSize.height - uiPoint.y;

		return CGPointExtension.ccp(uiPoint.x, newY);
	}

	public override Vector2 convertToUI(Vector2 glPoint)
	{
		CGSize winSize = winSizeInPoints_;
		// The int cast truncates: 480 - 100.6 = 379.4 gives 379.
		int oppositeY = (int)(winSize.height - glPoint.y);
		return CGPointExtension.ccp(glPoint.x, oppositeY);
	}

	public override void end()
	{
		touchDispatcher_.removeAllDelegates();
		base.end();
	}

}
    public class CCDirectorDisplayLink : CCDirectorIOS
{
		protected QuartzCore.CADisplayLink displayLink_;
		protected double lastDisplayTime_;

	public override double AnimationInterval {
		get {
			return base.AnimationInterval;
		}
		set {
			this.animationInterval_ = value;
			// Changing the interval while the link exists restarts animation so the new frame
			// interval applies; otherwise the value is only stored.
			if (displayLink_ != null)
			{
				this.stopAnimation();
				this.startAnimation();
			}
		}
	}

	public override void startAnimation()
	{
		if (isAnimating_)
			return;

		timeval.gettimeofday(ref lastUpdate_);

		// approximate frame rate
		// assumes device refreshes at 60 fps
		int frameInterval = Mathf.FloorToInt((float) animationInterval_ * 60.0f);

		// An interval of 0.05 s gives floor(3.0) = 3 frames, logged as 20.
		ccMacros.CCLOG(string.Format("cocos2d: animation started with frame interval: {0}", 60.0f / frameInterval));

		// One frame is drawn at once, before the display link is created.
		mainLoop(this);
		displayLink_ = new QuartzCore.CADisplayLink();
		displayLink_.FrameInterval = frameInterval;
		isAnimating_ = true;
	}

	void mainLoop(object sender)
	{
		drawScene();
	}

	public override void stopAnimation()
	{
		if (!isAnimating_)
			return;

		ccMacros.CCLOG("cocos2d: animation stopped");

		displayLink_.invalidate();
		displayLink_ = null;

		isAnimating_ = false;
	}

	public override void calculateDeltaTime()
	{
		// Delta is zero on the first frame (lastDisplayTime_ still 0) or when a reset was
		// requested, and the request flag is consumed.
		if (nextDeltaTimeZero_ || lastDisplayTime_ == 0)
		{
			dt = 0;
			nextDeltaTimeZero_ = false;
		}
		else
		{
			dt = (float) (displayLink_.timestamp - lastDisplayTime_);
			// The clamp turns a backward timestamp into 0 instead of negative time.
			dt = Mathf.Max(0, dt);
		}

		lastDisplayTime_ = displayLink_.timestamp;

		// needed for FPS calculation
		if (displayStats_)
		{
			timeval.gettimeofday(ref lastUpdate_);
		}
	}
}
}
