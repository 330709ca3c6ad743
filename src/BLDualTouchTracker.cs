/*
 * Plain holder for a two-touch tracker: an enabled flag, the menu layer in delegat, and three
 * callbacks that each receive the tracker.
 */
using UnityEngine;
using System;
using AppKit;
using Cocos2D;

public class BLDualTouchTracker
{
		public bool isEnabled;
		public BeeLeaderMenuLayer delegat;
		public Action<BLDualTouchTracker> beginTrackingAction;
		public Action <BLDualTouchTracker> updateTrackingAction;
		public Action<BLDualTouchTracker> endTrackingAction;
}
