/*
 * Turns Unity pointer input into touch events and hands them to registered handlers in priority
 * order. Update polls either the first touch or the left mouse button and maps its position into
 * director window coordinates. It then fires a began, moved or ended call on one reused UITouch.
 * touchesWithEvent offers each touch to targeted handlers first, which claim it on began and may
 * swallow it, then passes the rest to standard handlers. During dispatch the dispatcher is locked,
 * so adds, removes and remove-all are queued and applied once it finishes.
 */
using System;
using System.Linq;
using Cocos2D;
using UIKit;
using UnityEngine;
using Foundation;

namespace Cocos2D
{
	/// <summary>
	/// Maps a selector flag to the names of its multi-touch and single-touch handlers; its entry
	/// in handlerHelperData is at the phase index (kCCTouch, 0..3), not at the flag value.
	/// </summary>
	[Serializable]
	class ccTouchHandlerHelperData
	{
		/// <summary>
		/// Only type is read by touchesWithEvent; the selector names are stored but dispatch calls
		/// delegate methods directly.
		/// </summary>
		public string touchesSel;
		public string touchSel;
		public ccTouchSelectorFlag type;

		public ccTouchHandlerHelperData(string touchesSel, string touchSel, ccTouchSelectorFlag type)
		{
			this.touchesSel = touchesSel;
			this.touchSel = touchSel;
			this.type = type;
		}
	};

	public class CCTouchDispatcher : NSBehaviour, CCTouchDelegate
	{
		/// <summary>
		/// Both handler lists stay sorted by ascending priority, and lower values are offered
		/// touches first; forceAddHandler and setPriority keep that order.
		/// </summary>
		[SerializeField] protected NSArray targetedHandlers;
	    
		[SerializeField] protected NSArray standardHandlers;
	    
		/// <summary>
		/// True only inside touchesWithEvent; add and remove calls read it to choose between
		/// changing the lists now and queueing.
		/// </summary>
		[SerializeField] protected bool locked;
		
		//    If YES, a standard handler will be removed if it was added while the 
		// dispatcher is locked (for example if the handler was added in another 
		// handler during the dispatch process).
		// If NO, the handler will be removed after the dispatch.
		[SerializeField] protected bool toAdd;
	    
		//    Determines if standart touch handler or targeted touch handler is under removal  
		// (depends on which one was added while the dispatcher has been locked)
		[SerializeField] protected bool toRemove;
		
		/// <summary>
		/// Holds CCTouchHandler objects, inserted by priority after the dispatch.
		/// </summary>
		[SerializeField] protected NSArray handlersToAdd;

		/// <summary>
		/// Holds bare delegates, not handlers, which is why removeDelegate(object, NSArray) also
		/// compares items directly.
		/// </summary>
		[SerializeField] protected NSArray handlersToRemove;
	    
		//    Determines whether the touch event will be dispatch to the event handlers 
		// or not.
		// Could be used in case of blocking the event dispatcher if the scene is not ready  
		// for the touch event handling
		[SerializeField] protected bool toQuit;

		/// <summary>
		/// When false, the four public touches*WithEvent methods ignore their input, while Update
		/// still tracks the pointer.
		/// </summary>
		[SerializeField] protected bool dispatchEvents;

		/// <summary>
		/// Never assigned in this class, so every generated touch carries a zero delta.
		/// </summary>
		Vector2 deltaPos = Vector2.zero;

		NSSet currTouches;
		/// <summary>
		/// One UITouch object lives from began to ended; null means no touch is in progress.
		/// </summary>
		UITouch currTouch;

		Vector2 currPointerPos;

		/// <summary>
		/// The last reported position, used both to skip frames without movement and as the ended
		/// position, because currPointerPos is zeroed on release.
		/// </summary>
		Vector2 prevPointerPos;

		PointerType currTouchType;

		/// <summary>
		/// Indexed by phase (kCCTouch, 0..3); touchesWithEvent turns its flag into that index.
		/// </summary>
		[SerializeField] ccTouchHandlerHelperData[] handlerHelperData = new ccTouchHandlerHelperData[(int) kCCTouch.Max];

		/// <summary>
		/// Static, so it gates every dispatcher at once; when false, Update returns before reading
		/// input, and a touch in progress gets no ended call until input resumes.
		/// </summary>
		public static bool ReceiveInput = true;

		private enum PointerType
		{
			None = 0,
			Mouse = 1,
			Touch = 2,
		}

		void Update()
		{
			if (!ReceiveInput)
				return;
			Input.simulateMouseWithTouches = true;

				// The pointer type is sticky: while the mouse is held, touches are ignored, and
				// the reverse. With neither held, type and position reset, which is what produces
				// the ended event.
				if (currTouchType != PointerType.Mouse && Input.touchCount > 0)
				{
				currTouchType = PointerType.Touch;
					currPointerPos = Input.GetTouch(0).position;
				}
				else if (currTouchType != PointerType.Touch && Input.mousePresent && Input.GetMouseButton(0))
				{
					currTouchType = PointerType.Mouse;
				currPointerPos = Input.mousePosition;
				}
				else
				{
					currTouchType = PointerType.None;
					currPointerPos = Vector2.zero;
				}
			
			// Start was not called, then quit
			if (currTouch == null && currTouchType == PointerType.None)
				return;
			
			// Mapping happens only after the idle exit above.
			currPointerPos = screenToWorld(currPointerPos);
			
			// Process touches			
			if (currTouch == null)
			{
				// A new touch is created only here, on the first frame the pointer is down.
				tk2dUITouch tk2dTouch = new tk2dUITouch(TouchPhase.Began, 0, currPointerPos, deltaPos, Time.deltaTime);
				currTouch = new UITouch(tk2dTouch);
				
				currTouches = setWithTouches(currTouch);
				
				touchesBeganWithEvent(currTouches, new UIKit.UIEvent());
				
				prevPointerPos = currPointerPos;
			}
			else if (currTouch != null && currTouchType == PointerType.None)
			{
				// Ended is reported at the last tracked position, since currPointerPos was reset
				// to zero.
				tk2dUITouch tk2dTouch = new tk2dUITouch(TouchPhase.Ended, 0, prevPointerPos, deltaPos, Time.deltaTime);
				currTouch.touch = tk2dTouch;
				
				touchesEndedWithEvent(currTouches, new UIKit.UIEvent());
				
				// prepare objects for new touches
				currTouches.removeAllObjects();
				// Clearing the set and the touch lets the next press start a fresh began sequence.
				currTouch = null;
			}
			else if (currTouch != null && currPointerPos != prevPointerPos)
			{
				// Moved fires only when the mapped position changed, so holding still sends
				// nothing.
				tk2dUITouch tk2dTouch = new tk2dUITouch(TouchPhase.Moved, 0, currPointerPos, deltaPos, Time.deltaTime);
				currTouch.touch = tk2dTouch;
				
				touchesMovedWithEvent(currTouches, new UIKit.UIEvent());
				
				prevPointerPos = currPointerPos;
			}
		}
	    
		private static NSSet setWithTouches(params UITouch[] touches)
		{
			NSSet set = NSSet.setWithCapacity(touches.Length);
			foreach (UITouch t in touches)
			{
				set.addObject(t);
			}
			return set;
		}
		
		private bool isPointInScreen(Vector2 position)
		{
			// Accepts x in [0, width) and y in [0, height) of the director window.
			if (position.x < 0 || position.x >= CCDirector.sharedDirector().winSize().width)
			{
				return false;
			}
			
			if (position.y < 0 || position.y >= CCDirector.sharedDirector().winSize().height)
			{
				return false;
			}
			return true;
		}
		
		private static Vector2 screenToWorld(Vector2 position)
		{
			// x scales linearly, e.g. 540 on a 1080-pixel screen with a 320-point window gives
			// 160. y scales too, then shifts by BottomEdge*2 times its distance from mid-screen.
			// Mid-screen gets no shift, the top maps to height - BottomEdge and the bottom to
			// BottomEdge.
			float screenYFraction = position.y / Screen.height;
			
			float yRelativeToBottom = screenYFraction - 0.5f;
			
			return new Vector2( position.x * CCDirector.sharedDirector().winSize().width / Screen.width,
			            			screenYFraction * CCDirector.sharedDirector().winSize().height - tk2dCameraSetupForCc2d.BottomEdge * 2 * yRelativeToBottom);
		}

		public bool DispatchEvents {
			get {
				return dispatchEvents;
			}
			set {
				dispatchEvents = value;
			}
		}



		// inits correctly CCTouchDelegate stuff
		protected override void init()
		{
			// Base init
			base.init();

			// Dispatch is on by default; the lists and queues created next must exist before any
			// add or remove call.
			dispatchEvents = true;

			// free those on dealloc
			targetedHandlers = NSArray.arrayWithCapacity(8);
			standardHandlers = NSArray.arrayWithCapacity(4);
			// free those on dealloc
			handlersToAdd = NSArray.arrayWithCapacity(8);
			handlersToRemove = NSArray.arrayWithCapacity(8);

			toRemove = false;
			toAdd = false;
			toQuit = false;

			locked = false;

			// Each entry sits at its phase index; touchesWithEvent finds it by the bit position of
			// its flag.
			handlerHelperData[(int) kCCTouch.Began] = new ccTouchHandlerHelperData("ccTouchesBeganWithEvent", "ccTouchBeganWithEvent", ccTouchSelectorFlag.BeganBit);
			handlerHelperData[(int) kCCTouch.Moved] = new ccTouchHandlerHelperData("ccTouchesMovedWithEvent", "ccTouchMovedWithEvent", ccTouchSelectorFlag.MovedBit);
			handlerHelperData[(int) kCCTouch.Ended] = new ccTouchHandlerHelperData("ccTouchesEndedWithEvent", "ccTouchEndedWithEvent", ccTouchSelectorFlag.EndedBit);
			handlerHelperData[(int) kCCTouch.Cancelled] = new ccTouchHandlerHelperData("ccTouchesCancelledWithEvent", "ccTouchCancelledWithEvent", ccTouchSelectorFlag.CancelledBit);
		}

	    
		// Different behaviour here, we only remove 1 object, passing several could be problematic
		private bool removeDelegate(object delegat, NSArray queue)
		{
			// Items may be handlers (handlersToAdd) or bare delegates (handlersToRemove), so both
			// forms are matched. Only the first match is removed, and the result says whether one
			// was found.
			object foundObj = null;
			foreach (var d in queue)
			{
				if (d is CCTouchHandler)
				{
					CCTouchHandler p = d as CCTouchHandler;
					if (delegat == p.Delegate)
					{
						foundObj = d;
						break;
					}
				}
				else
				{
					if (delegat == d)
					{
						foundObj = d;
						break;
					}
				}
			}
			
			if (foundObj != null)
			{
				queue.removeObject(foundObj);
				return true;
			}
			return false;
		}
	    
		private void forceAddHandler(CCTouchHandler handler, NSArray array)
		{
			int index = 0;
			// Since the list is ascending, counting the lower priorities gives the slot after them
			// and before any equal ones. With -1, 0, 0, 5 a new handler at 0 goes to index 1,
			// ahead of the existing zeros.
			foreach (CCTouchHandler h in array)
			{
				if (h.priority < handler.priority)
				{
					++index;
				}
			}
			array.insertObject(handler, index);
		}
	    
		public void addStandardDelegate(CCStandardTouchDelegate delegat, int priority)
		{
			CCTouchHandler handler = CCTouchHandler.handlerWithDelegatePriority(delegat, priority);

			if (!locked)
			{
				forceAddHandler(handler, standardHandlers);
			}
			else
			{
				// If handler is dirty then do not perform operations on it
				// it will not bring anything, only crashes
				// so that is why we nullify the issue right freaking now!
				if (!removeDelegate(delegat, handlersToRemove))
				{
					// If this delegate has a pending removal, that removal is cancelled and this
					// handler is not queued, so the existing registration and its priority remain.
					handlersToAdd.addObject(handler);
					toAdd = true;
				}
			}
		}
	    
		public void addTargetedDelegate(CCTargetedTouchDelegate delegat, int priority, bool swallowsTouches)
		{
			// Same queueing rules as addStandardDelegate; being a CCTargetedTouchHandler sends it
			// to targetedHandlers when the queue is applied.
			CCTouchHandler handler = CCTargetedTouchHandler.handlerWithDelegatePrioritySwallowsTouches(delegat, priority, swallowsTouches);
			if (!locked)
			{
				forceAddHandler(handler, targetedHandlers);
			}
			else
			{
				// If handler is dirty then do not perform operations on it
				// it will not bring anything, only crashes
				// so that is why we nullify the issue right freaking now!
				if (!removeDelegate(delegat, handlersToRemove))
				{
					handlersToAdd.addObject(handler);
					toAdd = true;
				}
			}
		}

		void forceRemoveDelegate(object Delegate)
		{
			// remove handler from targetedHandlers
			foreach (CCTouchHandler delegateHandler in targetedHandlers)
			{
				// Only the first handler for the delegate in each list is removed, and the loop
				// ends right after removing it.
				if (delegateHandler.Delegate == Delegate)
				{				
					targetedHandlers.removeObject(delegateHandler);								
					break;
				}
			}
			
			// remove handler from standardHandlers
			foreach (CCTouchHandler delegateHandler in standardHandlers)
			{
				if (delegateHandler.Delegate == Delegate)
				{
					standardHandlers.removeObject(delegateHandler);								
					break;
				}
			}
		}

		public void removeDelegate(object delegat)
		{
			if (delegat == null)
				return;
			
			if (!locked)
			{
				forceRemoveDelegate(delegat);
			}
			else
			{
				// If handler is dirty then do not perform operations on it
				// it will not bring anything, only crashes
				// so that is why we nullify the issue right freaking now!
				if (!removeDelegate(delegat, handlersToAdd))
				{
					// While locked, a queued add for the same delegate is cancelled instead;
					// otherwise the delegate waits in handlersToRemove until dispatch ends.
					handlersToRemove.addObject(delegat);
					toRemove = true;
				}
			}
		}

		void forceRemoveAllDelegates()
		{
			standardHandlers.removeAllObjects();
			targetedHandlers.removeAllObjects();
		}
	    
		public void removeAllDelegates()
		{
			if (!locked)
			{
				forceRemoveAllDelegates();
			}
			else
			{
				// toQuit is applied after queued adds and removes, so handlers added during the
				// same dispatch are cleared too.
				toQuit = true;
			}
		}

		CCTouchHandler findHandler(object delegat)
		{
			foreach (CCTouchHandler targetedHandler in targetedHandlers)
			{
				if (targetedHandler.Delegate == delegat)
				{					
					return targetedHandler;
				}
			}
			
			foreach (CCTouchHandler standardHandler in standardHandlers)
			{
				if (standardHandler.Delegate == delegat)
				{
					return standardHandler;
				}
			}
			
			// Queued adds are searched only while an add is pending, so setPriority can reach a
			// handler registered during dispatch.
			if (toAdd)
			{
				foreach (CCTouchHandler handler in handlersToAdd)
				{
					if (handler.Delegate == delegat)
					{
						return handler;
					}
				}
			}

			return null;
		}
	    
		/// <summary>
		/// Orders by ascending priority; anything that is not a handler compares equal.
		/// </summary>
		private static int sortByPriority(object first, object second)
		{
			CCTouchHandler f = first as CCTouchHandler;
			if (f == null)
				return 0;

			CCTouchHandler s = second as CCTouchHandler;
			if (s == null)
				return 0;

			if (f.priority < s.priority)
				return -1;
			if (f.priority > s.priority)
				return 1;

			return 0;
		}

		void rearrangeHandlers(NSArray array)
		{
			array.sortUsingFunction(sortByPriority);
		}
		
		public void setPriority(int priority, object delegat)
		{
			CCTouchHandler handler = null;
			
			handler = findHandler(delegat);
			
			// delegat must be registered or queued, since findHandler returns null otherwise. Both
			// lists are re-sorted to restore the ascending order forceAddHandler counts on.
			handler.priority = priority;
			
			rearrangeHandlers(targetedHandlers);
			rearrangeHandlers(standardHandlers);
		}
		
		/// <summary>
		/// flag selects the phase and must be a ccTouchSelectorFlag value.
		/// </summary>
		void touchesWithEvent(NSSet touches, UIEvent Event, int flag)
		{
			// Standard handlers receive this copy, from which swallowed touches are dropped;
			// targeted handlers iterate the original set.
			NSSet copiedTouches = NSSet.setWithSet(touches);
			
			// From here until the unlock, add and remove calls are queued instead of changing the
			// lists being iterated.
			locked = true;
			
			int targetedHandlersCount = targetedHandlers.count();
			int standardHandlersCount = standardHandlers.count();
			// Swallowed touches are dropped from the copy only when standard handlers exist, since
			// otherwise nothing reads it.
			bool bothExist = targetedHandlersCount > 0 && standardHandlersCount > 0;
			
			// Log2 of a single-bit flag is its bit position, e.g. 4 gives 2. That index selects
			// the helper entry, whose type picks the standard callback.
			ccTouchHandlerHelperData data = handlerHelperData[System.Numerics.BitOperations.Log2((uint) flag)];
			
			// iterate over delegates
			if (targetedHandlersCount > 0)
			{
				foreach (UITouch touch in touches)
				{
					// For each touch, targeted handlers are visited in ascending priority.
					foreach (CCTargetedTouchHandler handler in targetedHandlers)
					{
						if (!(handler.Delegate is CCTargetedTouchDelegate))
						{
							continue;
						}

						CCTargetedTouchDelegate delegat = (CCTargetedTouchDelegate) handler.Delegate;

						bool isClaimed = false;
						
						// On began the delegate decides whether to claim the touch. Only claimed
						// touches later get moved, ended or cancelled, and ended or cancelled
						// release the claim.
						if (flag == (int) ccTouchSelectorFlag.BeganBit)
						{
							isClaimed = delegat.ccTouchBegan(touch, Event);				
							if (isClaimed)
							{
								handler.ClaimedTouches.addObject(touch);
							}
						}
						else if (handler.ClaimedTouches.containsObject(touch))
						{
							switch (flag)
							{
							case (int) ccTouchSelectorFlag.MovedBit:
								isClaimed = true;
								delegat.ccTouchMoved(touch, Event);
								break;

							case (int) ccTouchSelectorFlag.CancelledBit:
								isClaimed = true;
								delegat.ccTouchCancelled(touch, Event);
								handler.ClaimedTouches.removeObject(touch);	
								break; 

							case (int) ccTouchSelectorFlag.EndedBit:
								isClaimed = true;
								delegat.ccTouchEnded(touch, Event);
								handler.ClaimedTouches.removeObject(touch);
								break;
							}
						}

						// A swallowing handler that handled the touch stops lower-priority
						// targeted handlers from seeing it; dropping it from the copy also hides
						// it from standard handlers.
						if (isClaimed && handler.SwallowsTouches)
						{
							// if this was a targeted handler, remove it
							if (bothExist)
							{
								copiedTouches.removeObject(touch);
							}
							break;
						}
					}
				}			
			}

			// Every standard handler receives the same remaining set once per phase, and the pass
			// is skipped when all touches were swallowed.
			if (standardHandlersCount > 0 && copiedTouches.count() > 0)
			{
				foreach (CCTouchHandler handler in standardHandlers)
				{					
					if (!(handler.Delegate is CCStandardTouchDelegate))
					{
						continue;
					}
					
					CCStandardTouchDelegate delegat = (CCStandardTouchDelegate) handler.Delegate;
					
					switch (data.type)
					{
					case ccTouchSelectorFlag.BeganBit:						
						delegat.ccTouchesBegan(copiedTouches, Event);				
						break;
					
					case ccTouchSelectorFlag.MovedBit:
						delegat.ccTouchesMoved(copiedTouches, Event);				
						break;
					
					case ccTouchSelectorFlag.CancelledBit:
						delegat.ccTouchesCancelled(copiedTouches, Event);				
						break;
					
					case ccTouchSelectorFlag.EndedBit:
						delegat.ccTouchesEnded(copiedTouches, Event);				
						break;
					}				
				}			
			}
						
			// Unlocked before the queues are applied, so the force methods change the lists
			// directly.
			locked = false;
			
			if (toAdd)
			{
				toAdd = false;
				
				System.Type targetedHandlerType = typeof(CCTargetedTouchHandler);
				
				foreach (CCTouchHandler handler in handlersToAdd)
				{
					// Only the exact CCTargetedTouchHandler type goes to targetedHandlers; any
					// other handler, including a subclass, goes to the standard list.
					if (handler.GetType() == targetedHandlerType)
					{
						forceAddHandler(handler, targetedHandlers);
					}
					else
					{
						forceAddHandler(handler, standardHandlers);
					}
				}

				handlersToAdd.removeAllObjects();
			}
			
			if (toRemove)
			{
				toRemove = false;
				foreach (object obj in handlersToRemove)
				{
					forceRemoveDelegate(obj);
				}

				handlersToRemove.removeAllObjects();
			}
			
			// Remove-all runs last, clearing everything, including handlers just added from the
			// queue.
			if (toQuit)
			{
				toQuit = false;
				forceRemoveAllDelegates();
			}
		}
	    
		public void touchesBeganWithEvent(NSSet touches, UIEvent Event)
		{
			// While dispatchEvents is false the event is dropped, not queued.
			if (dispatchEvents)
				touchesWithEvent(touches, Event, (int) ccTouchSelectorFlag.BeganBit);
		}
	    
		public void touchesMovedWithEvent(NSSet touches, UIEvent Event)
		{
			if (dispatchEvents)
				touchesWithEvent(touches, Event, (int) ccTouchSelectorFlag.MovedBit);
		}

		public void touchesEndedWithEvent(NSSet touches, UIEvent Event)
		{
			if (dispatchEvents)
				touchesWithEvent(touches, Event, (int) ccTouchSelectorFlag.EndedBit);
		}
	    
		public void touchesCancelledWithEvent(NSSet touches, UIEvent Event)
		{
			if (dispatchEvents)
				touchesWithEvent(touches, Event, (int) ccTouchSelectorFlag.CancelledBit);
		}
	}

	/// <summary>
	/// Pairs a delegate with a priority; the dispatcher sorts these by priority and finds them by
	/// comparing Delegate with ==.
	/// </summary>
	public class CCTouchHandler
	{
		public CCTouchHandler(object aDelegate, int aPriority)
		{
			Delegate = aDelegate;
			priority = aPriority;
		}

		public object Delegate { get; set; }
		public int priority { get; set; }

		ccTouchSelectorFlag EnabledSelectors { get; set; }

		public static CCTouchHandler handlerWithDelegatePriority(object aDelegate, int aPriority)
		{
			return new CCTouchHandler(aDelegate, aPriority);
		}

		protected virtual void dealloc()
		{
			ccMacros.CCLOG("cocos2d: deallocing %@", this);
		}
	}

	public class CCStandardTouchHandler : CCTouchHandler
	{
		public CCStandardTouchHandler(CCStandardTouchDelegate del, int pri)
			: base(del, pri)
		{
		}
	}	
	
	public class CCTargetedTouchHandler : CCTouchHandler
	{
		public CCTargetedTouchHandler(CCTargetedTouchDelegate aDelegate, int aPriority, bool swallow)
			: base(aDelegate, aPriority)
		{
			// Claims are kept per handler, so each targeted handler sees later phases only for
			// touches it claimed itself.
			ClaimedTouches = NSSet.setWithCapacity(2);
			SwallowsTouches = swallow;
		}

		public bool SwallowsTouches { get; set; }

		public NSSet ClaimedTouches { get; private set; }

		public static CCTargetedTouchHandler handlerWithDelegatePrioritySwallowsTouches(CCTargetedTouchDelegate aDelegate,
		                                                                                int priority, bool swallow)
		{
			return new CCTargetedTouchHandler(aDelegate, priority, swallow);
		}

		protected override void dealloc()
		{
			base.dealloc();
		}
	}
	}
