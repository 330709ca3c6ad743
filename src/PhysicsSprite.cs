/*
 * Ties a cocos sprite to a Box2D body and keeps the two in step. The sprite stores a previous and
 * a smoothed position and angle in physics units. synchronise copies the body's pose onto the
 * sprite, synchroniseSmoothed copies the smoothed pose instead, and synchroniseBody writes the
 * sprite's pose back into the body. Attaching a body stores the PhysicsSystemBinding as the body's
 * user data, and that binding points back to this sprite.
 */
using Cocos2D;
using Box2D;
using Box2D.Dynamics;
using UnityEngine;

public class PhysicsSprite : CCSprite, PhysicsSystemSynchronisable {
	/// <summary>
	/// Class-wide switch read in dealloc together with each sprite's own autoDestroyBody_; dealloc
	/// destroys the body only if both are true.
	/// </summary>
	private static bool PhysicsSpriteAutoDestroyAllBodies = false;
	
	public static new PhysicsSprite node()
	{
		return GameObjectExtension.Instantiate <PhysicsSprite>(false);
	}

	public static PhysicsSprite spriteWithSpriteFrame(CCSpriteFrame spriteFrame)
	{
		PhysicsSprite p = node();
		p.initWithSpriteFrame(spriteFrame);
		
		return p;
	}

	public static PhysicsSprite spriteWithSpriteFrameName(string spriteFrameName)
	{
		PhysicsSprite p = node();
		p.initWithSpriteFrameName(spriteFrameName);
		return p;
	}
	[SerializeField]
	protected Vector2 previousPosition_;

	public Vector2 PreviousPosition {
		get {
			return previousPosition_;
		}
		set {
			previousPosition_ = value;
		}
	}

	[SerializeField]
	protected Vector2 smoothedPosition_;

	public Vector2 SmoothedPosition {
		get {
			return smoothedPosition_;
		}
		set {
			smoothedPosition_ = value;
		}
	}

	[SerializeField]
	protected float previousAngle_;

	public float PreviousAngle {
		get {
			return previousAngle_;
		}
		set {
			previousAngle_ = value;
		}
	}

	[SerializeField]
	protected float smoothedAngle_;

	public float SmoothedAngle {
		get {
			return smoothedAngle_;
		}
		set {
			smoothedAngle_ = value;
		}
	}

	[SerializeField]
	protected b2Body body_;

	[SerializeField]
	protected bool autoDestroyBody_;

	[SerializeField]
	protected float rotationOffset_;

	public float rotationOffset {
		get {
			return rotationOffset_;
		}
		set {
			rotationOffset_ = value;
		}
	}

	[SerializeField]
	protected PhysicsSystemBinding physicsSystemBinding_ = new PhysicsSystemBinding();

	public PhysicsSystemBinding physicsSystemBinding {
		get {
			return physicsSystemBinding_;
		}
	}

	public static void setAutoDestroyAllBodies(bool shouldAutoDestroyAllBodies)
	{
		PhysicsSpriteAutoDestroyAllBodies = shouldAutoDestroyAllBodies;
	}

	public static bool autoDestroyAllBodies()
	{
		return PhysicsSpriteAutoDestroyAllBodies;
	}

	/// <summary>
	/// Runs for every sprite set up from a texture: it binds the sprite and zeroes its poses. The
	/// chained assignment sets both autoDestroyBody_ and the class-wide flag to true.
	/// </summary>
	protected override void initWithTexture(CCTexture2D texture, Rect rect)
	{
		base.initWithTexture(texture, rect);
		initPhysicsSystemSynchronisable();
		body_ = null;
		autoDestroyBody_ = PhysicsSpriteAutoDestroyAllBodies = true;
		rotationOffset_ = 0f;
	}
	
	public override void dealloc()
	{
		// Destroys the body through its own world, then nulls the field so the sprite no longer
		// refers to it.
		if(PhysicsSpriteAutoDestroyAllBodies && body_ != null && autoDestroyBody_) {
			body_.GetWorld().DestroyBody(body_);
			body_ = null;
		}

		base.dealloc();
	}

	public b2Body body {
		get {
			return body_;
		}
		set {
			// Clearing the old body's user data first stops it from still pointing at this
			// sprite's binding.
			if(this.body_ != null) {
				this.body_.SetUserData(null);
			}
			
			this.body_ = value;
			
			if(this.body_ != null) {
				value.SetUserData(physicsSystemBinding_);
				// Previous and smoothed both take the new body's pose, so smoothing starts from
				// where the body actually is.
				previousPosition_ = smoothedPosition_ = this.body_.GetPosition();
				previousAngle_ = smoothedAngle_ = this.body_.GetAngle();
			}
		}
	}

	public bool AutoDestroyBody {
		get {
			return autoDestroyBody_;
		}
		set {
			autoDestroyBody_ = value;
		}
	}

	/// <summary>
	/// These properties and the setBody methods below need a body to be attached. Each of them
	/// keeps whatever part of the pose it does not change, and resets previous and smoothed to the
	/// result.
	/// </summary>
	public float BodyX {
		get {
			return body_.GetPosition().x;
		}
		set {
			Vector2 pos = body_.GetPosition();
			
			body_.SetTransform(new Vector2(value, pos.y), body_.GetAngle());
			previousPosition_ = smoothedPosition_ = body_.GetPosition();
		}
	}

	public float BodyY {
		get {
			return body_.GetPosition().y;
		}
		set {
			Vector2 pos = body_.GetPosition();
			
			body_.SetTransform(new Vector2(pos.x, value), body_.GetAngle());
			previousPosition_ = smoothedPosition_ = body_.GetPosition();
		}
	}

	public float BodyAngle {
		get {
			return body_.GetAngle();
		}
		set {
			body_.SetTransform(body_.GetPosition(), value);
			previousAngle_ = smoothedAngle_ = value;
		}
	}
	
	public void setBodyXY(float xx, float yy)
	{
		Vector2 pos = new Vector2(xx, yy);
		body_.SetTransform(pos, body_.GetAngle());
		previousPosition_ = smoothedPosition_ = pos;
	}
	
	public void setBodyXYAngle(float xx, float yy, float angle)
	{
		Vector2 pos = new Vector2(xx, yy);
		
		body_.SetTransform(pos, angle);
		previousPosition_ = smoothedPosition_ = pos;
		previousAngle_ = smoothedAngle_ = angle;
	}
	
	public void setBodyPositionAngle(Vector2 position, float angle)
	{
		Vector2 pos = new Vector2(position.x, position.y);
		
		body_.SetTransform (pos, angle);
		previousPosition_ = smoothedPosition_ = pos;
		previousAngle_ = smoothedAngle_ = angle;
	}

	/// <summary>
	/// Unlike dealloc, this destroys the body whatever the auto-destroy flags say.
	/// </summary>
	public void destroyBody()
	{
		if(body_ != null) {
			body_.GetWorld().DestroyBody(body_);
			body_ = null;
		}
	}

	#region PhysicsSystemSynchronisable implementation

	public void initPhysicsSystemSynchronisable()
	{
		// Lets code that holds only the binding, such as the body's user data, reach this sprite.
		physicsSystemBinding_.gameSprite = this;
		previousPosition_.Set(0, 0);
		previousAngle_ = 0;
		smoothedPosition_ = previousPosition_;
		smoothedAngle_ = previousAngle_;
	}

	public void setPreviousPosition(Vector2 previousPosition, float previousAngle)
	{
		previousPosition_ = previousPosition;
		previousAngle_ = previousAngle;
	}

	public void setSmoothedPosition(Vector2 smoothedPosition, float smoothedAngle)
	{
		smoothedPosition_ = smoothedPosition;
		smoothedAngle_ = smoothedAngle;
	}

	public void setPreviousPosition(Vector2 previousPosition, float previousAngle , Vector2 smoothedPosition, float smoothedAngle)
	{
		previousPosition_ = previousPosition;
		previousAngle_ = previousAngle;
		smoothedPosition_ = smoothedPosition;
		smoothedAngle_ = smoothedAngle;
	}

	public void synchronise()
	{
		Vector2 physPos = body_.GetPosition();
		position = CGPointExtension.ccp(PhysicsSystem.PHYSICS_TO_PIXELS(physPos.x), 
		                                PhysicsSystem.PHYSICS_TO_PIXELS(physPos.y));
		// Body angles are radians; the sprite takes degrees with the sign flipped, plus
		// rotationOffset_. A body angle of pi/2 with offset 0 gives rotation -90.
		rotation = -ccMacros.CC_RADIANS_TO_DEGREES(body_.GetAngle()) + rotationOffset_;
	}

	public void synchroniseSmoothed()
	{
		// Same conversion as synchronise, but from the stored smoothed pose, so the body is not
		// read.
		position = CGPointExtension.ccp(PhysicsSystem.PHYSICS_TO_PIXELS(smoothedPosition_.x),
		                                PhysicsSystem.PHYSICS_TO_PIXELS(smoothedPosition_.y));
		rotation = -ccMacros.CC_RADIANS_TO_DEGREES(smoothedAngle_) + rotationOffset_;
	}

	public void synchroniseBody()
	{
		Vector2 pos = position;
		// Inverse of synchronise: pixels go back to physics units, and angle = -(rotation -
		// offset) in radians. For example, rotation 100 with offset 10 gives -pi/2. Previous and
		// smoothed are reset to this pose before it is written to the body.
		previousPosition_.Set(PhysicsSystem.PIXELS_TO_PHYSICS(pos.x), PhysicsSystem.PIXELS_TO_PHYSICS(pos.y));
		smoothedPosition_ = previousPosition_;
		previousAngle_ = smoothedAngle_ = -ccMacros.CC_DEGREES_TO_RADIANS(rotation - rotationOffset_);
		body_.SetTransform(smoothedPosition_, smoothedAngle_);
	}
	#endregion
}
