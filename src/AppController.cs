using Foundation;
using UIKit;
using Cocos2D;

/// <summary>
/// Starts the game once EntryPoint has made the camera: the director with its display link, the
/// texture format, preferences, globals, audio, the object factory, sharing and the window, then the
/// intro scene. Lives on no scene object, so EntryPoint destroying itself leaves it running.
/// </summary>
public class AppController : NSObject
{
	public static void Run()
	{
		// Created first: it reads the tk2d camera that EntryPoint made and owns the touch dispatcher
		// and the action manager.
		CCDirectorIOS director = CCDirector.sharedDirector();

		// Default texture format; the game layer switches it while it loads its atlases.
		CCTexture2D.setDefaultAlphaPixelFormat(CCTexture2DPixelFormat.RGBA8888);

		ApplicationPreferences.sharedInstance();
		BeeLeaderGlobal.sharedInstance();
		BeeLeaderAudio.sharedInstance();
		GameObjectFactory.setupFactory();
		SHKConfiguration.sharedInstanceWithConfigurator(new BeeLeaderSHKConfigurator());

		// The director's view controller sits under a navigation controller that the share sheets
		// present from.
		UINavigationController navController = SHKSharer.BLNavigationControllerWithRootViewController(director);
		UIApplication.sharedApplication().keyWindow.rootViewController = navController;
		SHK.setRootViewController(navController);

		director.runWithScene(BeeLeaderIntroLayer.scene());
		director.startAnimation();
	}
}
