using Foundation;
using UnityEngine;
  
namespace ObjectAL {
/**
 * This is the abstract class for OpenAL actions that can be run by
 * an OALActionManager.
 *
 * To create a new timed action type, subclass this class and overload
 * prepareWithTarget() and updateCompletion().
 *
 * NOTE: Do not create OALAction objects directly. Instead, use one of its
 * subclasses.
 *
 * When a concrete subclass of OALAction is run by an OALActionManager, it should run
 * through its stages 1 and 3 exactly once, and its stage 2 repeatedly until
 * its duration has elapsed. Note that the OALActionManager assumes that all
 * subclasses also call their super's methods.
 *
 * Stage 1: Preparation<br />
 * prepareWithTarget(OALActionTarget target)
 *
 * Stage 2: Completion<br />
 * updateCompletion(float proportionComplete)
 * This is where the magic happens. This method should perform the timed
 * action.
 *
 * Stage 3: Cleanup<br />
 * stopAction()
 */
public class OALAction : NSObject {
	// ======================================================================
	// - MARK: Properties
	
	/** [READ ONLY] The target of this action. Will be null before prepareWithTarget. */
	public OALActionTarget target {get; private set;}
	
	/** The duration of this action. */
	public float duration { get; protected set; }
	
	/** The amount of time that has elapsed since the action was started. */
	public float elapsed {get; set;}
	
	/** [READ ONLY] YES if the action has been started. */
	public bool running {get; private set;}
	
	
	/** [READ ONLY] YES if the action is running inside an OALActionManager. */
	public bool runningInManager {get; private set;}

	// ======================================================================
	#region Public Methods
	// ===================================================================
	
	protected void initWithDuration( float duration ) {
		
		this.duration = duration;
	}
	
	/**
	 * Run this action against the specified target.
	 *
	 * @param target The target to run against.
	 */
	public void runWithTarget(OALActionTarget target) {
		// Order matters here. The target is set before startAction resets elapsed, and the
		// proportion-0 update puts the property at its start value before the manager steps it.
		prepareWithTarget(target);
		
		startAction();
		updateCompletion(0f);
		// A duration of zero or less is not registered with the manager; the action stops right
		// after the proportion-0 update.
		if (this.duration > 0f) {
			OALActionManager.sharedInstance().notifyActionStarted(this);
			// Set after registering so that stopAction knows to queue the removal.
			this.runningInManager = true;
		} else {
			stopAction();
		}
	}
	#endregion	

	// ======================================================================
	#region Stage 1: Preparation
	
	/**
	 * This is called the first time an OALAction is run.
	 * Subclasses should perform any initialization that is specific to their
	 * target type in this method.
	 *
	 * IMPORTANT: You must call your super's method first, before performing
	 * your own initialization.
	 *
	 * @param target The target for this action.
	 */
	public virtual void prepareWithTarget(OALActionTarget target) {
		this.target = target;
	}
	
	#endregion
	
	// ======================================================================
	#region Stage 2: Completion
	
	/**
	 * Subclasses should implement this method to perform the actual timed
	 * action.
	 *
	 * @param proportionComplete Indicates how much of the action should be
	 *        complete already. This will range between 0.0 and 1.0 throughout
	 *        the action's duration.
	 */
	public virtual void updateCompletion(float proportionComplete) {
		// Subclasses handle this
	}

	#endregion
	
	// ======================================================================
	#region Stage 3: Cleanup
	
	/**
	 * This is called when the OALAction stops.
	 *
	 * IMPORTANT: You must call your super's method after performing your
	 * cleaning.
	 */
	public virtual void stopAction() {
		// Only a managed action is reported. The manager drops it from its lists on its next step,
		// not here.
		this.running = false;
		if(this.runningInManager) {
			OALActionManager.sharedInstance().notifyActionStopped(this);
			this.runningInManager = false;
		}
	}

	#endregion
	
	// ======================================================================
	#region Private Methods
	// ===================================================================
	
	/**
	 * This is called when an OALAction is started.
	 */
	public virtual void startAction() {
		// elapsed is reset so that a rerun starts again from proportion 0. The manager adds each
		// step's time to it.
		this.running = true;
		this.elapsed = 0;
	}

	#endregion

}
}
