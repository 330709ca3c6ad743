/*
 * Holds a notification name string and two static hooks, one for the offline queue and one for the
 * root view controller.
 */
using UnityEngine;
using Foundation;
using UIKit;

public class SHK : NSObject
{
  /// <summary>
  /// Observers must use this exact string to match the notification.
  /// </summary>
  public const string HideCurrentViewFinishedNotification = "SHKHideCurrentViewFinished";
  
  public SHK () {}
  
  internal static void flushOfflineQueue()
  {
  }

  internal static void setRootViewController(UIViewController rootViewController)
  {
  }
}
