/*
 * NSObject holding a device name and a static sharedInstance field, which stays null until
 * assigned.
 */
using UnityEngine;

public class BLHidMapper : Foundation.NSObject
{
		public string deviceName;
		public static BLHidMapper sharedInstance;
}
