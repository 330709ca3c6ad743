/*
 * Provides UIKit-style types on top of Unity. The application, device, screen and accelerometer
 * are created on first request and then reused, and the application, window and controllers are
 * built through GameObjectExtension as Unity components. UIViewController reads orientation from
 * Unity's Input and reports a landscape value in every case, and UINavigationController keeps
 * controllers on a stack whose top is the visible one. UIImage loads textures from Resources, and
 * UIFont with UIStringDrawing estimate text size from the point size alone. Many classes only hold
 * data whose properties nothing here sets.
 */
using System.Collections.Generic;
using Foundation;
using UnityEngine;

namespace UIKit
{
	public class UIAcceleration : NSObject
	{
		public float x { get; private set; }

		public float y { get; private set; }

		public float z { get; private set; }
	}

	public class UIAccelerometer : NSObject
	{
		private static UIAccelerometer sharedAccelerometer_;

		/// <summary>
		/// Stored only; nothing here reads it or delivers accelerations.
		/// </summary>
		public double UpdateInterval { get; set; }

		public static UIAccelerometer sharedAccelerometer()
		{
			if (sharedAccelerometer_ == null)
			{
				sharedAccelerometer_ = new UIAccelerometer();
			}
			return sharedAccelerometer_;
		}

		public UIAccelerometerDelegate Delegate { get; set; }
	}

	public class UIActionSheet : UIView
	{
		public UIActionSheetDelegate delegat;
		public int cancelButtonIndex;

		/// <summary>
		/// Nothing here sets it, so it stays 0.
		/// </summary>
		public int numberOfButtons { get; private set; }
	}

	public class UIActivity : NSObject
	{
		public const string TypeAssignToContact = "UIActivityTypeAssignToContact";
	}

	public class UIActivityViewController : UIViewController
	{
		public UIActivityViewControllerCompletionHandler completionHandler;
		public NSArray excludedActivityTypes;

		public delegate void UIActivityViewControllerCompletionHandler(string activityType, bool completed);
	}

	public class UIApplication : UIResponder, UIActionSheetDelegate
	{
		// Fields
		private const string SingletonName = "UI Application";
		private static UIApplication sharedApplication_;
		private UIWindow keyWindow_;
		public bool idleTimerDisabled;
		public UIApplicationDelegate delegat;

		// Properties
		public UIWindow keyWindow
		{
			get
			{
				// The window is created on first read and kept for later reads.
				if (keyWindow_ == null)
				{
					keyWindow_ = GameObjectExtension.Instantiate<UIWindow>(false);
				}
				return keyWindow_;
			}
		}

		// Methods
		public static UIApplication sharedApplication()
		{
			if (sharedApplication_ == null)
			{
				// Made once with SingletonName; later calls return the same instance until Unity
				// destroys it.
				sharedApplication_ = GameObjectExtension.InstantiateAndAddTo<UIApplication>(SingletonName, false);
			}
			return sharedApplication_;
		}

		public static bool UIInterfaceOrientationIsLandscape(UIInterfaceOrientation orientation)
		{
			// Portrait and every other orientation value give false.
			switch (orientation)
			{
			case UIInterfaceOrientation.LandscapeRight:
			case UIInterfaceOrientation.LandscapeLeft:
				return true;
			default:
				return false;
			}
		}
	}

	public class UIColor : NSObject
	{
		private UIColor(float red, float green, float blue, float alpha = 1f)
		{
			// Alpha defaults to fully opaque when omitted.
			Color = new Color(red, green, blue, alpha);
		}

		public Color Color { get; private set; }

		public static UIColor colorWithRedGreenBlueAlpha(float red, float green, float blue, float alpha)
		{
			return new UIColor(red, green, blue, alpha);
		}
	}

	public class UIDevice : NSObject
	{
		private static UIDevice sharedDevice;

		/// <summary>
		/// Never set here, so it holds the enum's default value.
		/// </summary>
		public UIUserInterfaceIdiom userInterfaceIdiom { get; private set; }

		public static UIDevice currentDevice()
		{
			if (sharedDevice == null)
			{
				sharedDevice = new UIDevice();
			}
			return sharedDevice;
		}

		public static UIUserInterfaceIdiom UI_USER_INTERFACE_IDIOM()
		{
			// Reports a pad for every device without reading the device.
			return UIUserInterfaceIdiom.Pad;
		}
	}

	public class UIEvent : NSObject
	{
	}

	/// <summary>
	/// A font of a size. No font files are installed here, so every name gives the same font: text
	/// is measured with a fixed advance of half the point size per character and lines one point
	/// size tall.
	/// </summary>
	public class UIFont : NSObject
	{
		private UIFont(float pointSize)
		{
			this.pointSize = pointSize;
		}

		public float pointSize { get; private set; }

		/// <summary>
		/// Null for an empty name, as no font answers to it.
		/// </summary>
		public static UIFont fontWithName(string fontName, float fontSize)
		{
			if (string.IsNullOrEmpty(fontName))
			{
				return null;
			}
			return new UIFont(fontSize);
		}
	}

	public static class UIGeometry
	{
		public static Vector2 CGPointFromString(string s)
		{
			return ApplicationServices.CGGeometry.CGPointFromString(s);
		}
	}

	public static class UIGraphics
	{
	}

	public class UIImage : NSObject
	{
		public UIImage(Texture2D data)
		{
			CIImage = data;
		}

		public UIImage(string path)
		{
			initWithContentsOfFile(path);
		}

		public ApplicationServices.CGSize size { get; private set; }

		public ApplicationServices.CGImageRef CGImage { get; private set; }

		public Texture2D CIImage { get; private set; }

		private void initWithContentsOfFile(string path)
		{
			// Resources.Load takes paths without extension, so "ui/button.png" loads "ui/button".
			path = Foundation.NSStringExtensions.stringByDeletingPathExtension(path);
			Texture2D texture = (Texture2D)Resources.Load(path, typeof(Texture2D));
			// When no texture exists at the path, texture is null and setting its name throws
			// NullReferenceException.
			texture.name = path;
			// Only CGImage is set for a path-loaded image; size and CIImage keep their defaults.
			CGImage = new ApplicationServices.CGImageRef(texture, path);
		}
	}

	public class UINavigationController : UIViewController
	{
		public bool navigationBarHidden;
		[SerializeField]
		private Stack<UIViewController> viewStack = new Stack<UIViewController>();

		public UIViewController visibleViewController
		{
			get
			{
				// Peek throws InvalidOperationException on an empty stack, which is the state
				// before initWithRootViewController runs.
				return viewStack.Peek();
			}
		}

		public static UINavigationController controllerWithRootViewController(UIViewController rootViewController)
		{
			UINavigationController controller = GameObjectExtension.Instantiate<UINavigationController>(false);
			controller.initWithRootViewController(rootViewController);
			return controller;
		}

		protected void initWithRootViewController(UIViewController rootViewController)
		{
			base.init();
			viewStack.Push(rootViewController);
		}
	}

	public class UIResponder : NSBehaviour
	{
	}

	public class UIScreen : NSObject
	{
		private static UIScreen mainScreen_;
		public Rect bounds;
		public float scale;

		public static UIScreen mainScreen()
		{
			if (mainScreen_ == null)
			{
				mainScreen_ = new UIScreen();
			}
			return mainScreen_;
		}
	}

	/// <summary>
	/// String measuring and drawing with a UIFont.
	/// </summary>
	public static class UIStringDrawing
	{
		/// <summary>
		/// Each '\n' starts a line; with word or char wrapping a line wider than the constraint takes
		/// as many rows as it needs. The result is clipped to the constraint.
		/// </summary>
		public static ApplicationServices.CGSize sizeWithFont(this string s, UIFont font, ApplicationServices.CGSize constrainedSize, NSLineBreakMode lineBreakMode)
		{
			// Example: "hello" at 20 points is 5 × 10 = 50 wide; in a box 30 wide with word wrap
			// it takes ceil(50 / 30) = 2 rows, 40 high, and its width clips to 30.
			float advance = font.pointSize * 0.5f;
			bool wraps = lineBreakMode == NSLineBreakMode.WordWrapping || lineBreakMode == NSLineBreakMode.CharWrapping;
			float width = 0f;
			float height = 0f;
			foreach (string line in s.Split('\n'))
			{
				float lineWidth = line.Length * advance;
				int rows = 1;
				// A zero or negative constraint width turns off row splitting, though the Min
				// below still clips the width to it.
				if (wraps && lineWidth > constrainedSize.width && constrainedSize.width > 0f)
				{
					rows = (int)System.Math.Ceiling(lineWidth / constrainedSize.width);
				}
				width = System.Math.Max(width, System.Math.Min(lineWidth, constrainedSize.width));
				height += rows * font.pointSize;
			}
			return new ApplicationServices.CGSize(width, System.Math.Min(height, constrainedSize.height));
		}

		/// <summary>
		/// There is no graphics context to draw into here (UIGraphics keeps none), so nothing is
		/// drawn.
		/// </summary>
		public static void drawInRect(this string s, Rect rect, UIFont font, NSLineBreakMode lineBreakMode, NSTextAlignment alignment)
		{
		}
	}

	public class UITouch : NSObject
	{
		internal tk2dUITouch touch;

		public UITouch(tk2dUITouch touch)
		{
			this.touch = touch;
		}

		public UIView view { get; private set; }

		public Vector2 locationInView(UIView view)
		{
			// The view argument is not used; the position comes straight from the wrapped touch.
			return touch.position;
		}
	}

	public class UIView : UIResponder
	{
	}

	public class UIViewController : UIResponder
	{
		public bool modalInPopover;
		public UIView view;

		public UIInterfaceOrientation interfaceOrientation
		{
			get
			{
				// Every orientation other than landscape right, including portrait and face up,
				// reports landscape left.
				switch (Input.deviceOrientation)
				{
				case DeviceOrientation.LandscapeLeft:
					return UIInterfaceOrientation.LandscapeLeft;
				case DeviceOrientation.LandscapeRight:
					return UIInterfaceOrientation.LandscapeRight;
				default:
					return UIInterfaceOrientation.LandscapeLeft;
				}
			}
		}
	}

	public class UIWindow : UIView
	{
		private UIViewController rootViewController_;

		public UIViewController rootViewController
		{
			get
			{
				// A controller is made on first read when none is assigned, so assigning null
				// makes the next read create a new one.
				if (rootViewController_ == null)
				{
					rootViewController_ = GameObjectExtension.Instantiate<UIViewController>(false);
				}
				return rootViewController_;
			}
			set
			{
				rootViewController_ = value;
			}
		}

		/// <summary>
		/// Does nothing; the window has no showing step here.
		/// </summary>
		public void makeKeyAndVisible()
		{
		}
	}
}
