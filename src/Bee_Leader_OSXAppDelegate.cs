/*
 * Application delegate type with only an empty constructor; it holds no state of its own.
 */
using UnityEngine;
using Foundation;
using AppKit;
using Cocos2D;

public class Bee_Leader_OSXAppDelegate : NSObject
{
	public Bee_Leader_OSXAppDelegate ()
	{
	}
}
