/*
 * Holds one process-wide debug flag behind a static property. Setting the flag to its current
 * value returns early.
 */
using UnityEngine;

namespace Box2D
{
	public static class b2Debug
	{
		private const string PhysicsDebugKey = "Box2DDebug";
		private static bool debugEnabled;

		static b2Debug()
		{
		}

		public static bool DebugEnabled
		{
			get { return debugEnabled; }
			set
			{
				if(debugEnabled == value)
					return;

				debugEnabled = value;
			}
		}
	}
}
