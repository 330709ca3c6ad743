using System.Collections.Generic;
using UnityEngine;

namespace Cocos2D
{
	/// <summary>
	/// Runs the nodes' actions: each frame every action of every target that is not paused takes a
	/// step of Time.deltaTime, and an action that is done is stopped and removed. Nothing runs while
	/// the director is paused. It lives on the persistent "Action Manager (Cocos2D)" object that
	/// CCDirector creates; nodes reach it through CCNode.runAction and its neighbours.
	/// </summary>
	public class CCActionManager : NSBehaviour
	{
		class tHashElement
		{
			public readonly List<CCAction> actions = new List<CCAction>();
			public bool paused;
		}

		// A target is listed only while it has actions, so its paused state goes with the last one.
		readonly Dictionary<CCNode, tHashElement> targets_ = new Dictionary<CCNode, tHashElement>();

		/// <summary>
		/// The action starts at once; paused only applies to a target that has no actions yet.
		/// </summary>
		public void addAction(CCAction action, CCNode target, bool paused)
		{
			tHashElement element;
			if (!targets_.TryGetValue(target, out element))
			{
				element = new tHashElement();
				element.paused = paused;
				targets_.Add(target, element);
			}
			element.actions.Add(action);
			action.startWithTarget(target);
		}

		/// <summary>Removing an action does not stop it.</summary>
		public void removeAction(CCAction action)
		{
			foreach (KeyValuePair<CCNode, tHashElement> pair in targets_)
			{
				if (pair.Value.actions.Remove(action))
				{
					if (pair.Value.actions.Count == 0)
						targets_.Remove(pair.Key);
					return;
				}
			}
		}

		public void removeAllActionsFromTarget(CCNode target)
		{
			tHashElement element;
			if (targets_.TryGetValue(target, out element))
			{
				element.actions.Clear();
				targets_.Remove(target);
			}
		}

		public void removeAllActions()
		{
			foreach (tHashElement element in targets_.Values)
				element.actions.Clear();
			targets_.Clear();
		}

		/// <summary>Removes the first action of target with that tag.</summary>
		public void removeActionByTagTarget(int aTag, CCNode target)
		{
			CCAction action = getAction(aTag, target);
			if (action != null)
				removeAction(action);
		}

		public CCAction getAction(int aTag, CCNode target)
		{
			tHashElement element;
			return targets_.TryGetValue(target, out element) ? element.actions.Find(a => a.tag == aTag) : null;
		}

		public int numberOfRunningActionsInTarget(CCNode target)
		{
			tHashElement element;
			return targets_.TryGetValue(target, out element) ? element.actions.Count : 0;
		}

		public void pauseTarget(CCNode target)
		{
			tHashElement element;
			if (targets_.TryGetValue(target, out element))
				element.paused = true;
		}

		public void resumeTarget(CCNode target)
		{
			tHashElement element;
			if (targets_.TryGetValue(target, out element))
				element.paused = false;
		}

		void Update()
		{
			if (CCDirector.sharedDirector().IsPaused)
				return;

			float dt = Time.deltaTime;
			// Actions may add or remove actions while they step, so copies are walked and each
			// action is checked to be still listed before it steps.
			foreach (KeyValuePair<CCNode, tHashElement> pair in new List<KeyValuePair<CCNode, tHashElement>>(targets_))
			{
				// A target destroyed without cleanup takes its actions with it.
				if (pair.Key == null)
				{
					removeAllActionsFromTarget(pair.Key);
					continue;
				}
				if (pair.Value.paused)
					continue;

				foreach (CCAction action in pair.Value.actions.ToArray())
				{
					if (!pair.Value.actions.Contains(action))
						continue;
					action.step(dt);
					if (action.isDone() && pair.Value.actions.Contains(action))
					{
						action.stop();
						removeAction(action);
					}
				}
			}
		}
	}
}
