/*
 * Owns a Box2D world and advances it in fixed steps, blending each bound sprite's pose between the
 * last two steps for drawing. update adds frame time to an accumulator and runs at most two fixed
 * steps. Just before the final step it copies body poses into the sprites, then weights current
 * and copied poses by the leftover fraction of a step. Each step resets the contact and
 * destruction listeners, runs pre-step controllers, steps the world, runs post-step controllers,
 * then lets the listeners handle what the step recorded. init must run before any setter that
 * forwards to world_.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Cocos2D;
using Box2D;
using Box2D.Dynamics;
using Box2D.Collision;

[System.Serializable]
public class PhysicsSystem : NSBehaviour {
	
	// Box2D world
	[SerializeField]
	private b2World world_;

	/// <summary>
	/// Time left over after whole fixed steps are taken out; update keeps it below one fixed step.
	/// </summary>
	[SerializeField]
	private float fixedTimestepAccumulator_;
	/// <summary>
	/// Leftover time as a fraction of one fixed step, used in smoothStates as the weight of the
	/// current body pose.
	/// </summary>
	[SerializeField]
	private float fixedTimestepAccumulatorRatio_;
	[SerializeField]
	private bool allowSleep_;
	/// <summary>
	/// Gravity handed to the world in init; both parts are set to zero there, so the world starts
	/// with no gravity.
	/// </summary>
	[SerializeField]
	private float initialGravityX_;
	[SerializeField]
	private float initialGravityY_;
	
	// these can work concurrently, so any number of controllers can act on the world before and after the step.
	[SerializeField]
	private List<PhysicsSystemController> controllerList_ = new List<PhysicsSystemController>();
	[SerializeField]
	private List<PhysicsSystemController> postControllerList_ = new List<PhysicsSystemController>();
	
		// contactlistener, re-use probably more efficient than new-ing up buckets of objets
	[SerializeField]
	private PhysicsSystemContactListener contactListener_;
		// contactfilter, re-use probably more efficient than new-ing up buckets of objets
	[SerializeField]
	private b2ContactFilter contactFilter_;
	/// <summary>
	/// Filter built by useDefaultContactFilter, kept so the ContactFilter setter can tell when a
	/// different filter replaces it.
	/// </summary>
	[SerializeField]
	private b2ContactFilter defaultContactFilter;
		// destructionListener alloc once, re-use probably more efficient than new-ing up buckets of objets
	[SerializeField]
	private PhysicsSystemDestructionListener destructionListener_;
	
		// if has controllers at all, also updates performance where no controllers specified.
	[SerializeField]
	private bool hasControllers_;
	[SerializeField]
	private bool hasPostControllers_;
	
	// ground body
	[SerializeField]
	private b2Body groundBody_;
		
	// sprite sync
	[SerializeField]
	private bool useBodySyncList_;
	/// <summary>
	/// Bodies synced when useBodySyncList_ is set; addBodySync admits only bodies whose binding has
	/// a sprite.
	/// </summary>
	[SerializeField]
	private List<b2Body> bodySyncList_ = new List<b2Body>();
	
	/// <summary>
	/// 32 pixels make one physics unit, so 64 pixels become 2.0.
	/// </summary>
	public static float PIXELS_TO_PHYSICS(float N) {
		return N * 1.0f / 32.0f;
	}
	
	/// <summary>
	/// Inverse of PIXELS_TO_PHYSICS: 2.0 units become 64 pixels.
	/// </summary>
	public static float PHYSICS_TO_PIXELS(float N) {
		return N * 32.0f / 1.0f;
	}
	
	// access elements
	public b2World World {
		get { return world_; }
	}
	
	public PhysicsSystemContactListener ContactListener {
		get { return contactListener_; }
		// Also registers the listener with world_, so init must have run; stepFixed and
		// stepVariable call reset and handleContacts on it around each step.
		set { contactListener_ = value; world_.SetContactListener(contactListener_); }
	}
	public b2ContactFilter ContactFilter {
		get { return contactFilter_; }
		set {
			// When the default filter is active and a different one arrives, the world's filter is
			// cleared and the default dropped, so a later useDefaultContactFilter call builds a
			// new one.
			if (defaultContactFilter != null && defaultContactFilter != value) {
				world_.SetContactFilter(null);
				defaultContactFilter = null;
			}
			contactFilter_ = value; world_.SetContactFilter(contactFilter_); }
	}
	public PhysicsSystemDestructionListener DestructionListener {
		get { return destructionListener_; }
		set { destructionListener_ = value; world_.SetDestructionListener(destructionListener_); }
	}
	
	public b2Body GroundBody {
		get { return groundBody_; }
		set { groundBody_ = value; }
	}
	
	// overrides
	
	protected override void init() {
		
		// quiescent vars

		fixedTimestepAccumulator_ = 0.0f;
		fixedTimestepAccumulatorRatio_ = 0.0f;
		allowSleep_ = true;
		initialGravityX_ = 0.0f;
		initialGravityY_ = 0.0f;
		
		// contact listener option
		contactListener_ = null;
		
		contactFilter_ = null;
		defaultContactFilter = null;
		
		// destruction listener option
		destructionListener_ = null;
		
		// controllers
		hasControllers_ = false;
		hasPostControllers_ = false;
		
		// ground body option
		groundBody_ = null;
		
		// spriate sync
		useBodySyncList_ = false;
	
		// setup physics world
		Vector2 gravity = new Vector2(initialGravityX_, initialGravityY_);
		world_ = new b2World(gravity);
		world_.SetAllowSleeping(allowSleep_);
	}
	public override void dealloc() {
		base.dealloc();
	}
	
	/// <summary>
	/// Builds the default filter only if none is held and routes it through the ContactFilter
	/// setter; repeated calls reuse the same instance.
	/// </summary>
	public void useDefaultContactFilter() {
		if (defaultContactFilter == null) {
			defaultContactFilter = new b2ContactFilter();
		}
		ContactFilter = defaultContactFilter;
	}
	
	/// <summary>
	/// The flag lets each step skip the pre-step loop when nothing is registered; a controller
	/// added twice is stepped twice and needs two removals.
	/// </summary>
	public void addController(PhysicsSystemController controller) {
		controllerList_.Add(controller);
		hasControllers_ = true;
	}
	public void removeController(PhysicsSystemController controller) {
		controllerList_.Remove(controller);
		// The flag clears only once the list is empty.
		if (controllerList_.Count == 0) {
			hasControllers_ = false;
		}
	}
	
	/// <summary>
	/// Post controllers run after world_.Step in each step, pre-step controllers before it.
	/// </summary>
	public void addPostController(PhysicsSystemController controller) {
		postControllerList_.Add(controller);
		hasPostControllers_ = true;
	}
	public void removePostController(PhysicsSystemController controller) {
		postControllerList_.Remove(controller);
		if (postControllerList_.Count == 0) {
			hasPostControllers_ = false;
		}
	}
	
	public void update(float dt) {
		
		fixedTimestepAccumulator_ += dt;
		
		// With fixed step T and an accumulator of 2.5T this gives 2 steps, keeps 0.5T, and sets
		// the ratio to 0.5.
		int fixedTimestepSteps = Mathf.FloorToInt(fixedTimestepAccumulator_ / Constants.PHYSICS_SYSTEM_FIXED_TIMESTEP);
		// At most two steps run per call; because the full step count is subtracted below, time
		// for further steps is dropped, so 3.2T runs two steps and keeps 0.2T.
		int cappedFixedTimestepSteps = Mathf.Min(fixedTimestepSteps, 2);
		
		if (fixedTimestepSteps > 0) {
			fixedTimestepAccumulator_ -= (((float)fixedTimestepSteps) * Constants.PHYSICS_SYSTEM_FIXED_TIMESTEP);
		}
		
		// Lies in [0,1) after the subtraction.
		fixedTimestepAccumulatorRatio_ = fixedTimestepAccumulator_ / Constants.PHYSICS_SYSTEM_FIXED_TIMESTEP;

		for (int i= 1; i<= cappedFixedTimestepSteps; i++) {
			// Copying poses just before the last step makes the stored previous pose the one from
			// before that step, so smoothing spans exactly one step. When no step runs, the copies
			// stay as they were and only the ratio changes.
			if (i == cappedFixedTimestepSteps) {
				resetSmoothStates();
			}
			stepFixed();
		}
		
		// Runs on every call, even with no step, so sprites move smoothly as the ratio grows.
		smoothStates();
		
	}
	
	/// <summary>
	/// One step of PHYSICS_SYSTEM_FIXED_TIMESTEP; listeners are reset first so handleContacts and
	/// handleDestructions see only what this step recorded.
	/// </summary>
	public void stepFixed() {
		if (contactListener_ != null) contactListener_.reset();
		if (destructionListener_ != null) destructionListener_.reset();
		
		if (hasControllers_) {
			foreach(PhysicsSystemController ctrl in controllerList_) {
				ctrl.step(Constants.PHYSICS_SYSTEM_FIXED_TIMESTEP);
			}
		}
		
		// Box2D step with 9 velocity and 3 position iterations.
		world_.Step(Constants.PHYSICS_SYSTEM_FIXED_TIMESTEP, 9, 3);
		
		if (hasPostControllers_) {
			foreach(PhysicsSystemController ctrl in postControllerList_) {
				ctrl.step(Constants.PHYSICS_SYSTEM_FIXED_TIMESTEP);
			}
		}
		
		if (contactListener_ != null) contactListener_.handleContacts();
		if (destructionListener_ != null) destructionListener_.handleDestructions();
		
	}
	
	/// <summary>
	/// Same sequence as stepFixed with a caller-given dt; it leaves the accumulator, ratio and
	/// stored sprite poses untouched.
	/// </summary>
	public void stepVariable(float dt) {
		if (contactListener_ != null) contactListener_.reset();
		if (destructionListener_ != null) destructionListener_.reset();
		
		if (hasControllers_) {
			foreach(PhysicsSystemController ctrl in controllerList_) {
				ctrl.step(dt);
			}
		}
		
		world_.Step(dt, 9, 3);
		
		if (hasPostControllers_) {
			foreach(PhysicsSystemController ctrl in postControllerList_) {
				ctrl.step(dt);
			}
		}
		
		if (contactListener_ != null) contactListener_.handleContacts();
		if (destructionListener_ != null) destructionListener_.handleDestructions();
		
	}
	
	// alpha = fixedTimestepAccumulator_ / FIXED_TIMESTEP;
	// state = currentState * alpha + previousState * ( 1.0 - alpha );
	
	public void smoothStates() {
		// Weight of the stored pose: with ratio 0.25, a body at x=4 whose sprite's previous x was
		// 2 gets 0.25*4 + 0.75*2 = 2.5.
		float smoothRatio = 1.0f - fixedTimestepAccumulatorRatio_;
		
		// The sync list limits work to chosen bodies; otherwise every world body is visited and
		// those without a binding or sprite are skipped.
		if (useBodySyncList_) {
		
			foreach (b2Body body in bodySyncList_) {
				// This branch reads binding and sprite directly, relying on the check addBodySync
				// made when the body was added.
				PhysicsSystemBinding binding = (PhysicsSystemBinding)(body.GetUserData());
				PhysicsSystemSynchronisable gameSprite = binding.gameSprite;
				Vector2 smoothedPosition = fixedTimestepAccumulatorRatio_ * body.GetPosition() + smoothRatio * gameSprite.PreviousPosition;
				float smoothedAngle = fixedTimestepAccumulatorRatio_ * body.GetAngle() + smoothRatio * gameSprite.PreviousAngle;
				gameSprite.setSmoothedPosition(smoothedPosition, smoothedAngle);
				gameSprite.synchroniseSmoothed();
			}
		} else {
		
			// Sync b2 bodies to sprites
			for (b2Body body = world_.GetBodyList(); body != null; body = body.GetNext()) {
				PhysicsSystemBinding binding = (PhysicsSystemBinding)(body.GetUserData());
				if (binding != null && binding.gameSprite != null) {
					PhysicsSystemSynchronisable gameSprite = binding.gameSprite;
					Vector2 smoothedPosition = fixedTimestepAccumulatorRatio_ * body.GetPosition() + smoothRatio * gameSprite.PreviousPosition;
					float smoothedAngle = fixedTimestepAccumulatorRatio_ * body.GetAngle() + smoothRatio * gameSprite.PreviousAngle;

					gameSprite.setSmoothedPosition(smoothedPosition, smoothedAngle);
					gameSprite.synchroniseSmoothed();
				}
			}
		 
		}
	}
	
	/// <summary>
	/// Stores each sprite's current body pose as its previous pose; update calls it just before the
	/// final fixed step of a call.
	/// </summary>
	public void resetSmoothStates() {
		if (useBodySyncList_) {
		
			foreach (b2Body body in bodySyncList_) {
				PhysicsSystemBinding binding = (PhysicsSystemBinding)(body.GetUserData());
				PhysicsSystemSynchronisable gameSprite = binding.gameSprite;
				Vector2 pos = body.GetPosition();
				float rot = body.GetAngle();
				
				gameSprite.setPreviousPosition(pos, rot, pos, rot);
			}
		} else {
		
			// Sync b2 bodies to sprites
			for (b2Body body = world_.GetBodyList(); body != null; body = body.GetNext()) {
				PhysicsSystemBinding binding = (PhysicsSystemBinding)(body.GetUserData());
				if (binding != null && binding.gameSprite != null) {
					PhysicsSystemSynchronisable gameSprite = binding.gameSprite;
					Vector2 pos = body.GetPosition();
					float rot = body.GetAngle();

					gameSprite.setPreviousPosition(pos, rot, pos, rot);
				}
			}
			
		}
	}
	
	/// <summary>
	/// Calls synchronise on each bound sprite with no blending; here the list branch also checks
	/// binding and sprite.
	/// </summary>
	public void applyStates() {
		
		// apply previousPosition states
		
		if (useBodySyncList_) {
		
			foreach (b2Body body in bodySyncList_) {
				PhysicsSystemBinding binding = (PhysicsSystemBinding)(body.GetUserData());
				if (binding != null && binding.gameSprite != null) {
					PhysicsSystemSynchronisable gameSprite = binding.gameSprite;
					gameSprite.synchronise();
				}
			}
		} else {
		
			// Sync b2 bodies to sprites
			for (b2Body body = world_.GetBodyList(); body != null; body = body.GetNext()) {
				PhysicsSystemBinding binding = (PhysicsSystemBinding)(body.GetUserData());
				if (binding != null && binding.gameSprite != null) {
					PhysicsSystemSynchronisable gameSprite = binding.gameSprite;
					gameSprite.synchronise();
				}
			}
		 
		}
	}
	
	public void logInfo() {
		// Listener presence prints as 1 or 0.
		ccMacros.CCLOG("PhysicsSystem info, bodies:%i joints:%i contacts:%i contactListener:%i destructionListener:%i controllerCount:%i postControllerCount:%i",
				world_.GetBodyCount(), world_.GetJointCount(), world_.GetContactCount(),
 (contactListener_ != null ? 1 : 0), (destructionListener_ != null ? 1 : 0),
 controllerList_.Count, postControllerList_.Count);
	}
	
	public b2Body createGroundBody() {
		// Created once at the world origin and cached; later calls return it, or whatever body was
		// set through GroundBody.
		if (groundBody_ == null) {
			b2BodyDef bodyDef = b2BodyDef.Allocate();
			bodyDef.position.Set(0, 0);
			groundBody_ = world_.CreateBody(bodyDef);
		}
		return groundBody_;
	}
	
	public void useBodySync() {
		useBodySyncList_ = true;
	}
	/// <summary>
	/// Clears the list and falls back to walking all world bodies.
	/// </summary>
	public void resetBodySync() {
		bodySyncList_.Clear();
		useBodySyncList_ = false;
	}
	public void addBodySync(b2Body body) {
		// Bodies without a binding or sprite are logged and left out.
		PhysicsSystemBinding binding = (PhysicsSystemBinding)(body.GetUserData());
		if (binding != null && binding.gameSprite != null) {
			bodySyncList_.Add(body);
		} else {
			ccMacros.CCLOGWARN("no body sync added, no binding to gamesprite! bodyId=" + body.m_bodyId);
		}
	}
	public void removeBodySync(b2Body body) {
		bodySyncList_.Remove(body);
	}
	
	/// <summary>
	/// Adds four static (density 0) boxes just outside the rectangle, their positions relative to
	/// the parent body's origin. Without a parent, a new body is created at (left, bottom).
	/// </summary>
	public void createWorldWalls(b2Body parentBody, float left, float bottom, float right, float top, float thickness, bool useOverlap) {
		
		// left and bottom only place a newly created body; walls on a given parent are offset from
		// its origin by width and height alone.
		if (parentBody == null) {
			b2BodyDef bodyDef = b2BodyDef.Allocate();
			bodyDef.position.Set(left, bottom);
			parentBody = world_.CreateBody(bodyDef);
		}
		
		b2PolygonShape polyShape = new b2PolygonShape();
		
		// Example: left 0, bottom 0, right 10, top 6, thickness 2 gives halfThickness 1, halfWidth
		// 5, halfHeight 3; the bottom box is centred at (5,-1), spanning x 0 to 10 and y -2 to 0.
		float halfThickness = 0.5f * thickness;
		
		float width = right - left;
		float height = top - bottom;
		
		float halfWidth = 0.5f * width;
		float halfHeight = 0.5f * height;
		
		// shapes use the local position and rotation from the parent!
		if (useOverlap) {
			// Overlap widens the horizontal walls by thickness at each end: in the example, half
			// width 7 spans x -2 to 12, filling the corners.
			polyShape.SetAsBox(halfWidth + thickness, halfThickness, new Vector2(halfWidth, -halfThickness), 0.0f);
		} else {
			polyShape.SetAsBox(halfWidth, halfThickness, new Vector2(halfWidth, -halfThickness), 0.0f);
		}
		parentBody.CreateFixture(polyShape, 0.0f);
		
		if (useOverlap) {
			polyShape.SetAsBox(halfWidth + thickness, halfThickness, new Vector2(halfWidth, height + halfThickness), 0.0f);
		} else {
			polyShape.SetAsBox(halfWidth, halfThickness, new Vector2(halfWidth, height + halfThickness), 0.0f);
		}
		parentBody.CreateFixture(polyShape, 0.0f);
		
		if (useOverlap) {
			// With overlap the side walls also reach past each end: in the example, half height 5
			// around y 3 spans -2 to 8.
			polyShape.SetAsBox(halfThickness, halfHeight + thickness, new Vector2(-halfThickness, halfHeight), 0.0f);
		} else {
			polyShape.SetAsBox(halfThickness, halfHeight, new Vector2(-halfThickness, halfHeight), 0.0f);
		}
		parentBody.CreateFixture(polyShape, 0.0f);

		if (useOverlap) {
			polyShape.SetAsBox(halfThickness, halfHeight + thickness, new Vector2(width + halfThickness, halfHeight), 0.0f);
		} else {
			polyShape.SetAsBox(halfThickness, halfHeight, new Vector2(width + halfThickness, halfHeight), 0.0f);
		}
		parentBody.CreateFixture(polyShape, 0.0f);
	}
}
