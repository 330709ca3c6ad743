/*
 * Action sheet that also implements UIActionSheetDelegate, so one instance can be its own
 * delegate.
 */
using UnityEngine;
using Foundation;
using UIKit;

public class SHKActionSheet : UIActionSheet, UIActionSheetDelegate
{
  public SHKActionSheet()
	{
	  
	}
}
