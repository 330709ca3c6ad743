/*
 * Navigation controller used for sharing. Its factory builds an instance through
 * GameObjectExtension.Instantiate rather than new, then sets its root view controller.
 */
using UnityEngine;
using Foundation;
using UIKit;

public class SHKSharer : UINavigationController
{
	public SHKSharer ()
	{
		
	}

	public static SHKSharer BLNavigationControllerWithRootViewController (UIViewController rootViewController)
	{
		// Construction and root setup must happen in this order, since the root is set on the new
		// instance.
		SHKSharer navController = GameObjectExtension.Instantiate<SHKSharer> (false);
		navController.initWithRootViewController (rootViewController);
		return navController;
	}
}
