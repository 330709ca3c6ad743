/*
 * Runs a list of actions one after another as a single action whose duration is their sum.
 * prepareWithTarget records each action's share of that total. updateCompletion turns the overall
 * progress into progress for the current action, finishing and starting actions as their shares
 * are used up.
 */
using System;
using Foundation;

namespace ObjectAL
{
	public class OALSequentialActions : OALAction
	{
		public OALSequentialActions()
		{
		}
		
		public NSArray actionsArray { get { return actions_; } set { actions_ = value; } }
		
		// Factory method
		public static OALSequentialActions actions(params OALAction[] actions)
		{
			var instance = new OALSequentialActions();
			instance.initWithActions(NSArray.arrayWithObjects(actions));
			return instance;
		}
		
		private void initWithActions(NSArray actions)
		{
			initWithDuration(0);
			actionsArray = actions;
			pDurations = NSArray.arrayWithCapacity(actions.count());
		}
		
		public override void prepareWithTarget (OALActionTarget target)
		{
			duration = 0;
			foreach (OALAction action in actions_)
			{
				action.prepareWithTarget(target);
				duration += action.duration;
			}
			
			pDurations.removeAllObjects();
			if(duration == 0)
			{
				// Avoid possible divide by 0 errors.
				foreach(OALAction action in actions_)
					pDurations.addObject(0);
			}
			else
			{
				foreach(OALAction action in actions_)
					pDurations.addObject(action.duration/duration);
			}

			if (actions_.count() > 0) {
				currentAction = (OALAction)actions_.objectAtIndex(0);
				pCurrentActionDuration_ = pDurations.objectAtIndex(0).floatValue();
			} else {
				currentAction = null;
				pCurrentActionDuration_ = 0;
			}
			// Step state is reset before the base prepare, so each prepare restarts from the first
			// action.
			actionIndex_ = 0;
			pLastComplete_ = 0;
			pCurrentActionComplete_ = 0;
			
			base.prepareWithTarget(target);
		}

		public override void startAction ()
		{
			if (currentAction != null) {
				currentAction.startAction();
			}
			base.startAction();
		}
		
		public override void stopAction ()
		{
			if (currentAction != null) {
				currentAction.stopAction();
			}
			base.stopAction();
		}
		
		public override void updateCompletion (float pComplete)
		{
			// Generate seconds since last complete.
			float elapsed = pComplete - pLastComplete_;
			// Example with shares 0.25 and 0.75 at pComplete 0.5: elapsed 0.5 covers the first
			// share, so the first action is finished. elapsed then drops to 0.25 and the second
			// action starts. The loop ends because 0.25 is less than 0.75.
			while (pCurrentActionComplete_+elapsed >= pCurrentActionDuration_) {
				// An action with zero duration is stopped without a final completion update.
				if (currentAction.duration > 0) {
					currentAction.updateCompletion(1);
				}
				currentAction.stopAction();
				
				elapsed -= pCurrentActionDuration_-pCurrentActionComplete_;
				actionIndex_ ++;
				var count = (uint)actions_.count();
				if (actionIndex_ >= count) {
					// We've finished.
					return;
				}
				currentAction = (OALAction)actions_.objectAtIndex((int)actionIndex_);
				pCurrentActionDuration_ = pDurations.objectAtIndex((int)actionIndex_).floatValue();
				pCurrentActionComplete_ = 0;
				currentAction.startAction();
			}
			
			// At 1, the current action gets a final full update and is stopped, whatever rounding
			// the shares carry.
			if(pComplete >= 1) {
				// We've finished all our actions, but we may have missed rounding errors,
				// so just perform a final update with 100% complete.
				currentAction.updateCompletion(1);
				currentAction.stopAction();
			} else {
				// Feed in the correct completion value for the current action
				pCurrentActionComplete_ += elapsed;
				// Continuing the example: 0.25 / 0.75 gives the second action a completion of
				// about 0.33.
				currentAction.updateCompletion(pCurrentActionComplete_/pCurrentActionDuration_);
			}
			pLastComplete_ = pComplete;
		}
		
		private NSArray pDurations { get; set; } // Array<NSNumber>

		private NSArray actions_;
		private uint actionIndex_;
		private float pLastComplete_;
		private float pCurrentActionDuration_;
		private float pCurrentActionComplete_;
		private OALAction currentAction { get; set; }
	}
}
