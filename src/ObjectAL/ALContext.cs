/*
 * Owns one ALListener, created in the constructor with a back reference to this context.
 */
using Foundation;

namespace ObjectAL
{
	public class ALContext : NSObject
	{
		public ALContext()
		{
			listener = new ALListener(this);
		}

		public ALListener listener { get; private set; }
	}
}
