/*
 * Virtual analog stick driven by targeted touches. A touch that starts inside the stick's circle
 * claims the touch and marks the stick active; for a relative stick, the touch must start inside
 * the activation rectangle instead. Each move passes the touch offset from the node origin to
 * updateVelocity. That method turns it into stickPosition, a per-axis velocity between -1 and 1,
 * and an angle in degrees. Touch registration follows entering and leaving the scene, and the
 * radius setters keep squared copies for the distance checks.
 */
using UnityEngine;
using Cocos2D;
using UIKit;
using ApplicationServices;

public class SneakyJoystick : CCNode, CCTargetedTouchDelegate
{
	private const float SJ_PI = 3.1415927f;
	private const float SJ_PI_X_2 = 6.2831855f;
	private const float SJ_RAD2DEG = 57.295776f;
	private const float SJ_DEG2RAD = 0.017453292f;
	
	private bool receivingTouches;
	
	public Vector2 stickPosition {
		get { return stickPosition_; }
		private set { stickPosition_ = value; }
	}
	private Vector2 stickPosition_;
	
	public float degrees;
	
	public Vector2 velocity {
		get { return velocity_; }
		private set { velocity_ = value; }
	}
	private Vector2 velocity_;
	
	public bool autoCenter;
	
	private bool isDPad_;
	public bool isDPad {
		get { return isDPad_; }
		set {
			isDPad_ = value;
			// Turning D-pad mode on also enables a dead zone of radius 10; turning it off leaves
			// the dead-zone settings unchanged.
			if (isDPad) {
				hasDeadzone = true;
				deadRadius = 10.0f;
			}
		}
	}
	public bool hasDeadzone;
	public uint numberOfDirections;
	
	private float joystickRadius_;
	public float joystickRadius {
		get { return joystickRadius_; }
		set {
			joystickRadius_ = value;
			joystickRadiusSq = value * value;
		}
	}
	
	private float thumbRadius_;
	public float thumbRadius {
		get { return thumbRadius_; }
		set {
			thumbRadius_ = value;
			thumbRadiusSq = value * value;
		}
	}
	
	private float deadRadius_;
	public float deadRadius {
		get { return deadRadius_; }
		set {
			deadRadius_ = value;
			deadRadiusSq = value * value;
		}
	}
	
	public bool isRelative;
	public bool isActive;
	
	private Rect activateRect;
	
	public Vector2 relativePosition {
		get { return relativePosition_; }
		private set { relativePosition_ = value; }
	}
	private Vector2 relativePosition_;
	
	/// <summary>
	/// The radius setters keep these in step, and the touch code compares squared distances against
	/// them.
	/// </summary>
	public float joystickRadiusSq;
	public float thumbRadiusSq;
	public float deadRadiusSq;
	
	public static SneakyJoystick node()
	{
		return GameObjectExtension.Instantiate<SneakyJoystick>(false);
	}
	public static SneakyJoystick joystickWithRect(Rect rect)
	{
		SneakyJoystick retVal = SneakyJoystick.node();
		retVal.initWithRect(rect);
		return retVal;
	}
	
	public static SneakyJoystick joystickWithRect(Rect rect, bool isRelativeJoystick, Rect joystickActivateRect)
	{
		SneakyJoystick retVal = SneakyJoystick.node();
		retVal.initWithRect(rect, isRelativeJoystick, joystickActivateRect);
		return retVal;
	}
	
	/// <summary>
	/// The flag prevents a second registration; the stick registers at priority 1 and swallows
	/// touches it claims.
	/// </summary>
	public void StartReceivingTouches()
	{
		if (receivingTouches) {
			return;
		}
        CCDirector.sharedDirector().touchDispatcher().addTargetedDelegate(this, 1, true);
		receivingTouches = true;
	}
	
	public void StopReceivingTouches()
	{
		if (!receivingTouches) {
			return;
		}
        CCDirector.sharedDirector().touchDispatcher().removeDelegate(this);
		receivingTouches = false;
	}
	
	void initWithRect(Rect rect)
	{
		stickPosition = CGGeometry.CGPointZero;
		degrees = 0.0f;
		velocity = CGGeometry.CGPointZero;
		autoCenter = true;
		isDPad = false;
		hasDeadzone = false;
		numberOfDirections = 4;
		// The stick radius is half the rect width, and the node sits at the rect's origin.
		joystickRadius = rect.width * 0.5f;
		thumbRadius = 32.0f;
		deadRadius = 0.0f;
		activateRect = CGGeometry.CGRectZero;
		isActive = false;
		relativePosition = CGGeometry.CGPointMake(rect.x, rect.y);
		position_ = (Vector3)CGGeometry.CGPointMake(rect.x, rect.y);
	}
	
	void initWithRect(Rect rect, bool isRelativeJoystick, Rect joystickActivateRect)
	{
		initWithRect(rect);
		isRelative = isRelativeJoystick;
		// A relative stick is placed at the activation rectangle's origin instead of the given
		// rect.
		if (isRelative) {
			activateRect = joystickActivateRect;
			position_ = (Vector3)CGGeometry.CGPointMake(activateRect.x, activateRect.y);
			relativePosition = (Vector2)position_;
		}
	}
	
	public override void onEnterTransitionDidFinish()
	{
		this.StartReceivingTouches();
	}
	
	public override void onExit()
	{
		this.StopReceivingTouches();
	}
	
	/// <summary>
	/// point is an offset from the stick centre. Inside the dead zone the thumb still moves, but
	/// velocity and angle are zero.
	/// </summary>
	void updateVelocity(Vector2 point)
	{
        float x = point.x;
        float y = point.y;
		float distanceSq = x * x + y * y;
		
		if (distanceSq <= deadRadiusSq) {
			velocity = CGGeometry.CGPointZero;
			degrees = 0.0f;
			stickPosition = point;
			return;
		}
		
		float angle = MathUtils.atan2f(y, x);

		if (angle < 0.0f) {
			angle += SJ_PI_X_2;
		}
		
		// Snaps the angle to the nearest of numberOfDirections sectors: with 4 directions a sector
		// is 90 degrees, so 50 becomes 90 and 350 becomes 360.
		if (isDPad) {
			float anglePerSector = 360.0f / (float)numberOfDirections * SJ_DEG2RAD;
			angle = Mathf.Round(angle / anglePerSector) * anglePerSector;
		}
		
		float cosAngle = MathUtils.cosf(angle);
		float sinAngle = MathUtils.sinf(angle);
		
		// Beyond the radius, or always in D-pad mode, the offset is moved onto the rim, so
		// velocity has length 1 there.
		if (distanceSq > joystickRadiusSq || isDPad) {
            x = cosAngle * joystickRadius;
            y = sinAngle * joystickRadius;
		}

		velocity = CGGeometry.CGPointMake(x / joystickRadius, y / joystickRadius);
		degrees = angle * SJ_RAD2DEG;
		stickPosition = new Vector2(x, y);
	}
	
    public bool ccTouchBegan(UITouch touch, UIEvent ev)
    {
		// A relative stick accepts only one touch at a time.
		if (isRelative && isActive) {
			return false;
		}
		
		Vector2 touchPoint = CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view));
		
		// The activation rect is tested in GL coordinates; the stick then centres on the touch
		// with zero velocity.
		if (isRelative) {
			if (touchPoint.x < activateRect.x || touchPoint.x > activateRect.x + activateRect.width ||
				touchPoint.y < activateRect.y || touchPoint.y > activateRect.y + activateRect.height) {
				return false;	
			}
			isActive = true;
			relativePosition = touchPoint;
			updateVelocity(CGGeometry.CGPointZero);
			return true;
		}
		
		touchPoint = convertToNodeSpace(touchPoint);
		
		// A cheap square test rejects distant touches before the circle test.
		if (touchPoint.x < -joystickRadius || touchPoint.x > joystickRadius ||
			touchPoint.y < -joystickRadius || touchPoint.y > joystickRadius)
		{
			return false;
		}
		
		float distanceSq = touchPoint.x * touchPoint.x + touchPoint.y * touchPoint.y;
		if (joystickRadiusSq > distanceSq) {
			isActive = true;
			updateVelocity(touchPoint);
			return true;
		}
		return false;
    }
	
    public void ccTouchMoved(UITouch touch, UIEvent ev)
    {
		Vector2 touchPoint = CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view));
		touchPoint = convertToNodeSpace(touchPoint);
		
		// Past the radius on an axis, the parent node moves by the overshoot, truncated to whole
		// units, and the touch point is pulled back by the same amount. With radius 50 and x = 70,
		// the parent shifts 20 and the stick sees 50.
		if (isRelative) {
			int x = 0;
			int y = 0;
			if (touchPoint.x < -joystickRadius) {
				x = (int)(touchPoint.x + joystickRadius);
			} else if (touchPoint.x > joystickRadius) {
				x = (int)(touchPoint.x - joystickRadius);
			}
			
			if (touchPoint.y < -joystickRadius) {
				y = (int)(touchPoint.y + joystickRadius);
			} else if (touchPoint.y > joystickRadius) {
				y = (int)(touchPoint.y - joystickRadius);
			}
			
			parent.position = CGPointExtension.ccpAdd(parent.position, CGPointExtension.ccp(x, y));
			touchPoint = CGPointExtension.ccp(touchPoint.x - x, touchPoint.y - y);
		}
		updateVelocity(touchPoint);
    }
	
    public void ccTouchEnded(UITouch touch, UIEvent ev)
    {
		Vector2 point = CGGeometry.CGPointZero;
		
		// With autoCenter off, the stick keeps its position where the finger lifted.
		if (!autoCenter) {
			point = CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view));
			point = convertToNodeSpace(point);
		}
		
		updateVelocity(point);
		isActive = false;
    }
	
    public void ccTouchCancelled(UITouch touch, UIEvent ev)
    {
		ccTouchEnded(touch, ev);
    }
}
