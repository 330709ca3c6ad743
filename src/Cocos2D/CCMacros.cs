using UnityEngine;
using ApplicationServices;

// cocos2d debug
namespace Cocos2D {
	static public class ccMacros {
		
		
		
		/// <summary>
		/// 0 means not yet computed; CC_CONTENT_SCALE_FACTOR fills it on first use.
		/// </summary>
		private static float cachedScaleFactor = 0;
		
		

		//Non-standard macros for forcing low res when we have limited VRAM, e.g., old iPads, iPhone 4, etc.
		public static bool FORCE_LOWREZ_MENU() {
			
			// FORCE_LOWREZ_MENU is true only on a scale-2 screen whose maximum texture size is
			// below 4096.
			bool tooOldDevice = SystemInfo.maxTextureSize < 4096;
			
			return 
				tooOldDevice && 
				CC_CONTENT_SCALE_FACTOR() == 2;
		}
		

		/// <summary>
		/// Overrides the detected scale factor. Passing 0 makes the next call detect it from the
		/// screen width again.
		/// </summary>
		public static void HACK_SetCachedScaleFactor(float newValue) {
			
			cachedScaleFactor = newValue;
		}
	
		
		/// <summary>
		/// Only s is logged and the extra arguments are not formatted into it, so pass a finished
		/// string.
		/// </summary>
		public static void CCLOG ( string s, params object[] strings ) {
			Debug.Log( s );
		}
		
		public static void CCLOGWARN ( string s, params object[] strings ) {
			
			Debug.LogWarning ( s );
		}
		
		public static void CC_SWAP<T>( ref T o1, ref T o2) {
			
			T tmp = o1;
			o1 = o2;
			o2 = tmp;
		}
		
		//ignore casts for now
		
		public static float CC_DEGREES_TO_RADIANS(float __ANGLE__) {
			return ((__ANGLE__) * 0.01745329252f); // PI / 180 
		}
		public static float CC_RADIANS_TO_DEGREES(float __ANGLE__) {
			
			return ((__ANGLE__) * 57.29577951f); // 180 / PI
		}
		
		public static float CC_CONTENT_SCALE_FACTOR (  ) {
			
			//no unity equiv of utsname.machine as of Unity 4 apparently, so just using screen width for now
			if ( cachedScaleFactor == 0 ) {
				
				// A 1024-pixel-wide screen gives 2, and an 800-pixel-wide one gives 1. The value
				// is read once and kept, so later changes to the screen width do not affect it
				// until it is reset.
				cachedScaleFactor = Screen.width > 800 ? 2.0f : 1.0f;
			}
			
			
			return cachedScaleFactor;
		}
		
		
		
		//Our Rect is strongly typed, which is different from the original
		public static Rect CC_RECT_PIXELS_TO_POINTS ( Rect __rect_in_pixels__) { 
			
			// Divides every component by the scale factor. With factor 2, pixels (10, 20, 100, 50)
			// become points (5, 10, 50, 25).
			return ApplicationServices.CGGeometry.CGRectMake(
				__rect_in_pixels__.x / CC_CONTENT_SCALE_FACTOR(),
				__rect_in_pixels__.y / CC_CONTENT_SCALE_FACTOR(),
				__rect_in_pixels__.width / CC_CONTENT_SCALE_FACTOR(),
				__rect_in_pixels__.height / CC_CONTENT_SCALE_FACTOR()
				);
		}
		
		//Our Rect is strongly typed, which is different from the original
		public static Rect CC_RECT_POINTS_TO_PIXELS ( Rect __rect_in_points_points__) {
			
			return ApplicationServices.CGGeometry.CGRectMake(
				__rect_in_points_points__.x * CC_CONTENT_SCALE_FACTOR(),
				__rect_in_points_points__.y * CC_CONTENT_SCALE_FACTOR(),
				__rect_in_points_points__.width * CC_CONTENT_SCALE_FACTOR(),
				__rect_in_points_points__.height * CC_CONTENT_SCALE_FACTOR()
				);			
		}
		
		public static Vector2 CC_POINT_PIXELS_TO_POINTS ( Vector2 __pixels__) {
			
			return ApplicationServices.CGGeometry.CGPointMake(__pixels__.x / CC_CONTENT_SCALE_FACTOR(),__pixels__.y / CC_CONTENT_SCALE_FACTOR());
		}

		public static Vector2 CC_POINT_POINTS_TO_PIXELS ( Vector2 __points__) {
			
			return ApplicationServices.CGGeometry.CGPointMake(__points__.x * CC_CONTENT_SCALE_FACTOR(),__points__.y * CC_CONTENT_SCALE_FACTOR());
		}

		public static CGSize CC_SIZE_PIXELS_TO_POINTS ( CGSize __size_in_pixels__) {

			return ApplicationServices.CGGeometry.CGSizeMake(__size_in_pixels__.width / CC_CONTENT_SCALE_FACTOR(),__size_in_pixels__.height / CC_CONTENT_SCALE_FACTOR());
		}
		
		public static CGSize CC_SIZE_POINTS_TO_PIXELS ( CGSize __size_in_points__) {
			
			return ApplicationServices.CGGeometry.CGSizeMake(__size_in_points__.width * CC_CONTENT_SCALE_FACTOR(),__size_in_points__.height * CC_CONTENT_SCALE_FACTOR());
		}
		
	}
}
