namespace UIKit
{
	// Marker interfaces: nothing is called through them.

	public interface UIActionSheetDelegate
	{
	}

	public interface UIAccelerometerDelegate
	{
	}

	public interface UIApplicationDelegate
	{
	}
}
