/*
 * Holds a full file path paired with a resolution type, both settable after construction, and adds
 * no behaviour beyond that storage.
 */
using Cocos2D;
using UnityEngine;
using UIKit;
using Foundation;

namespace Cocos2D
{
	public class CCCacheValue : NSObject
	{
		protected string fullpath_;
		protected ccResolutionType resolutionType_;

		public CCCacheValue(string path, ccResolutionType resolutionType)
		{
			fullpath_ = path;
			resolutionType_ = resolutionType;
		}

		public string Fullpath {
			get {
				return fullpath_;
			}
			set {
				fullpath_ = value;
			}
		}

		public ccResolutionType ResolutionType {
			get {
				return resolutionType_;
			}
			set {
				resolutionType_ = value;
			}
		}
	}
}
