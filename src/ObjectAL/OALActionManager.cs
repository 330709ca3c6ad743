/*
 * Drives running OALAction objects forward in time from a repeating NSTimer. Actions arrive
 * through notifyActionStarted and leave through notifyActionStopped, but both calls only queue the
 * action. step applies the queues on its next tick, then adds the time since the previous tick to
 * each action and reports its progress. targets and targetActions are parallel lists, where index
 * i holds one target and the list of its actions, and every method works on them under lock(this).
 */
using System;
using Foundation;
using UnityEngine;

namespace ObjectAL {


	public class OALActionManager  : NSBehaviour {

		private const string SingletonName = "Action Manager (ObjectAL)";

		[SerializeField]
		private NSArray/*<OALActionTarget>*/ targets;
		[SerializeField]
		private NSArray/*<NSMutableArray>*/ targetActions;
		[SerializeField]
		private NSArray/*<OALAction>*/ actionsToAdd;
		[SerializeField]
		private NSArray/*<OALAction>*/ actionsToRemove;
		private NSTimer stepTimer;
		/// <summary>
		/// Zero means no tick has happened since the timer was scheduled, so the first tick
		/// advances actions by nothing.
		/// </summary>
		private float lastTimestamp;

		// Singletone
		private static OALActionManager sharedInstance_;

		public OALActionManager() {
			
		}

		public static OALActionManager sharedInstance() {

			if (sharedInstance_ == null)
				sharedInstance_ = GameObjectExtension.InstantiateAndAddTo<OALActionManager> (SingletonName, true);
			return sharedInstance_;
		}

		
		protected override void init () {
			
			base.init ();
			targets = NSArray.arrayWithCapacity(50);
			targetActions = NSArray.arrayWithCapacity(50);
			actionsToAdd = NSArray.arrayWithCapacity(100);
			actionsToRemove = NSArray.arrayWithCapacity(100);
		}
		
		public void stopAllActions() {

			lock(this) {
				
				foreach(NSArray actionsOfTarget in this.targetActions) {
					foreach( OALAction action in actionsOfTarget) {
						
						action.stopAction();
					}
				}
				foreach(OALAction action in this.actionsToAdd) {
					
					action.stopAction();
				}

			}
		}

		// Called by NSTimer. Perform all needed stepping here.
		private void step(NSTimer timer) {

			lock(this) {
				// Add all actions waiting to be added
				foreach(OALAction action in actionsToAdd)
				{
					if(action.running) {
						// Only actions that are still running are moved in; an action stopped
						// before its first tick is dropped when the queue is cleared.
						int index = this.targets.indexOfObject(action.target);
						if(index == -1) {
							index = this.targets.count();
							this.targets.addObject(action.target);
							this.targetActions.addObject(NSArray.arrayWithCapacity(5));
						}
						NSArray actionsForTarget = (NSArray) this.targetActions.objectAtIndex(index);
						actionsForTarget.addObject(action);
					}
				}
				actionsToAdd.removeAllObjects();


				// Remove all actions waiting to be removed
				foreach(OALAction action in actionsToRemove)
				{
					int index = targets.indexOfObject(action.target);
					if(index != -1 && index != int.MaxValue) {
						NSArray actionsForTarget = (NSArray) this.targetActions.objectAtIndex(index);
						actionsForTarget.removeObject(action);
						// A target with no actions left is removed from both lists at the same
						// index to keep them aligned. When the last target goes, the timer is
						// stopped and the rest of the removal queue is discarded by the clear
						// below.
						if(actionsForTarget.count() == 0) {
							this.targets.removeObjectAtIndex(index);
							this.targetActions.removeObjectAtIndex(index);
							if(this.targets.count() == 0) {
								// Return after destroying the last target/action
								stepTimer.invalidate();
								stepTimer = null;
								break;
							}
						}
					}
				}
					
				actionsToRemove.removeAllObjects();

				// Complete all actions
				float currentTimestamp = Time.time;
				float elapsedTime = 0.0f;
				if(lastTimestamp > 0.0f) {
					elapsedTime = (currentTimestamp - lastTimestamp);
				}
				lastTimestamp = currentTimestamp;

				foreach(NSArray actionsOfTarget in this.targetActions)
				{
					foreach(OALAction action in actionsOfTarget)
					{
						action.elapsed += elapsedTime;
						// duration is above zero here because OALAction.runWithTarget only
						// registers actions with a positive duration. For example, duration 2 with
						// elapsed 1.5 and a 0.5 tick gives 1.0, so the action gets its final
						// update and stops. stopAction queues the action in actionsToRemove
						// instead of changing the list being iterated, and the lock is re-entrant
						// for the same thread, so that call does not block.
						float proportionComplete = (action.elapsed / action.duration);
						if(proportionComplete < 1.0f)
						{
							action.updateCompletion(proportionComplete);
						}
						else
						{
							action.updateCompletion(1.0f);
							action.stopAction();
						}
					}
				}
			}
		}
		
		public void notifyActionStarted(OALAction action) {

			lock(this) {
				// Add to actionsToAdd
				actionsToAdd.addObject(action);
				// A timer is scheduled only when none is currently scheduled.
				if(stepTimer == null) {
					// Schedule stepTimer to step all actions
					stepTimer = NSTimer.scheduledTimerWithTimeInterval(ObjectALConfig.kActionStepInterval,
						this,
						step,
						null,true);
					// Reset with each new timer so the gap while no timer ran is not counted as
					// elapsed time.
					lastTimestamp = 0.0f;
				}
			}
		}
		
		public void notifyActionStopped(OALAction action) {

			lock(this) {
				// Add to actionsToRemove
				actionsToRemove.addObject(action);
			}
		}
	}
}
