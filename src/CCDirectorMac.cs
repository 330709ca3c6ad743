/*
 * CCDirector subclass that adds only an empty constructor and no behaviour of its own.
 */
using UnityEngine;
using AppKit;
using Cocos2D;

public class CCDirectorMac : CCDirector
{
	public CCDirectorMac ()
	{
	}
}
