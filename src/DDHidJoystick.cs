/*
 * Joystick data: product name, a primary usage carrying its name text, and a static list of all
 * joysticks.
 */
using UnityEngine;
using Foundation;

public class DDHidJoystick : NSObject
{
		public class Usage
		{
				public string usageNameWithIds;
		}

		public string productName;
		public Usage primaryUsage;
		public static NSArray allJoysticks;
}
