/*
 * Provides one lazily created, shared configuration object that reports device limits, here a
 * fixed maximum texture size.
 */
using Foundation;
using UnityEngine;
using Cocos2D;

public class CCConfiguration : NSObject
{
	#region Singleton Constructor
	
	static CCConfiguration sharedConfiguration_ = null;
	
	public static CCConfiguration sharedConfiguration()
	{
		if (sharedConfiguration_ == null)
		{
			sharedConfiguration_ = new CCConfiguration();
		}
		
		return sharedConfiguration_;
	}
	#endregion
	
	public int maxTextureSize
	{
		get
		{
			return 4096;
		}
		// Assignments are discarded, so reads always return 4096.
		set
		{
			
		}
	}
	
	public CCiOSVersion OSVersion;				// supported OS version
}
