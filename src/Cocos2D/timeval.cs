using System;

namespace Cocos2D
{
	/**
	 * Seconds and microseconds of the current time
	 */
	public struct timeval
	{
		public long tv_sec;
		public long tv_usec;

		public static int gettimeofday(ref timeval val)
		{
			long ticks = DateTime.UtcNow.Ticks;
			val.tv_sec = ticks / TimeSpan.TicksPerSecond;
			// Ticks are 100 ns each, so the sub-second remainder divided by 10 gives microseconds
			// in the range 0 to 999999.
			val.tv_usec = (ticks % TimeSpan.TicksPerSecond) / 10;
			// Always returns 0, success.
			return 0;
		}
	}
}
