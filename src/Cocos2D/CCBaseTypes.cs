using UIKit;

// The small cocos2d types the port refers to: texture, text and device enums, blend and director
// hooks. Enum orders follow cocos2d's.
namespace Cocos2D
{
	public enum CCTexture2DPixelFormat { RGBA8888, RGB888, RGB565, A8, I8, AI88, RGBA4444, RGB5A1, PVRTC4, PVRTC2 }

	/// <summary>The device class a file's suffix (-hd, -ipad, -ipadhd) was chosen for.</summary>
	public enum ccResolutionType { Unknown, iPhone, iPhoneRetinaDisplay, iPad, iPadRetinaDisplay }

	public enum CCTextAlignment { Left, Center, Right }
	public enum CCVerticalTextAlignment { Top, Center, Bottom }
	public enum CCLineBreakMode { WordWrap }

	/// <summary>Supported OS version; no version is read here.</summary>
	public enum CCiOSVersion { }

	/// <summary>Source and destination blend factors (GL enums).</summary>
	public struct ccBlendFunc
	{
		public uint src;
		public uint dst;
	}

	/// <summary>Marks nodes that blend when drawn; Unity's materials do the blending.</summary>
	public interface CCBlendProtocol { }

	/// <summary>The director's projection delegate; only a "custom" projection would use it.</summary>
	public interface CCDirectorDelegate { }

	public delegate void CCDirectorIOSScreenshotTakenHandler(UIImage screenshot);
}
