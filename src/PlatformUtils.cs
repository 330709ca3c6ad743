using Foundation;
using Cocos2D;
using UnityEngine;

public class PlatformUtils : NSObject
{
    private static PlatformUtils platformUtils = null;
    
    /// <summary>
    /// Only isRetina is measured; the other flags are fixed, with iPad assumed and iPad 2 or 3 told
    /// apart by Retina alone.
    /// </summary>
    public PlatformUtils ()
    {
		isIPhone = false;					// true for iPhone 4(S) and iPod Touch 4G, false otherwise
		isIPad = true;					// true if iPad/2/mini, false otherwise
		// Exactly 2 counts as Retina; a factor of 1 gives isIPad2 true and isIPad3 false.
		isRetina = ccMacros.CC_CONTENT_SCALE_FACTOR() == 2;				// true for iPhone 4(S) and higher, and iPad 3 and higher
		isIPhone5 = false;					// true for iPhone 5+
		isIPad1 = false;					// true for iPad 1
		isIPad2 = isIPad && !isRetina;					// true for iPad 2/mini
		isIPad3 = isIPad && isRetina;					// true for iPad 3+
	
		isIOS = true;						// true only if device is iPhone, iPod Touch, or iPad. (Any device that can run iOS)
		isOSX = false;						// true only if device is a Mac
    }

    /// <summary>
    /// Created on first call and reused afterwards; the flags are set once in the constructor.
    /// </summary>
    public static PlatformUtils sharedInstance()
    {
        if(platformUtils == null)
        {
            platformUtils = new PlatformUtils();
        }
        return platformUtils;
    }

    public void dumpPlatformInfo()
    {
        ccMacros.CCLOG("iPhone?%@, iPhone5?%@, iPad?%@, Retina?%@, iOS?%@, OSX?%@", new object[]{isIPhone ? "YES" : "NO", isIPhone5 ? "YES" : "NO", isIPad ? "YES" : "NO", isRetina ? "YES" : "NO", isIOS ? "YES" : "NO", isOSX ? "YES" : "NO"});
    }

    public bool isIPhone	{ get; private set; }
    public bool isIPad	{ get; private set; }
    public bool isRetina	{ get; private set; }
    public bool isIPhone5	{ get; private set; }
    public bool isIPad1	{ get; private set; }
    public bool isIPad2	{ get; private set; }
    public bool isIPad3	{ get; private set; }
    public bool isIOS { get; private set; }
    public bool isOSX { get; private set; }
}
