using UnityEngine;
using Cocos2D;
using UIKit;
using System.Collections;

public class FLDirectorDisplayLink : CCDirectorDisplayLink
{
  public FLDirectorDisplayLink()
	{
    //empty
	}

  /// <summary>
  /// Must run as a coroutine. Waiting for end of frame lets rendering finish before ReadPixels
  /// copies the screen.
  /// </summary>
  public IEnumerator takeScreenshot(CCDirectorIOSScreenshotTakenHandler screenshotCompletionHandler)
	{
    // We should only grab the screen after it has finished rendering
    yield return new WaitForEndOfFrame();
    
    // Here's where we should grab a UIImage from
    Texture2D tex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
    tex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);
    if (screenshotCompletionHandler!= null)
    {
      screenshotCompletionHandler(new UIImage(tex));
    }
  }
}
