/*
 * Holds a display link's frame interval and timestamp; invalidate does nothing.
 */
namespace QuartzCore
{
	public class CADisplayLink : Foundation.NSObject
	{
		public int FrameInterval;
		public double timestamp;

		internal void invalidate()
		{
		}
	}
}
