using System.Collections.Generic;
using Foundation;

namespace Cocos2D
{
	/// <summary>
	/// One frame of a CCAnimation: a sprite frame shown for delayUnits units of the animation's
	/// delayPerUnit.
	/// </summary>
	public class CCAnimationFrame : NSObject
	{
		public CCSpriteFrame spriteFrame { get; set; }
		public float delayUnits { get; set; }
		public NSDictionary userInfo { get; set; }

		public void initWithSpriteFrame(CCSpriteFrame spriteFrame, float delayUnits, NSDictionary userInfo)
		{
			this.spriteFrame = spriteFrame;
			this.delayUnits = delayUnits;
			this.userInfo = userInfo;
		}
	}

	/// <summary>
	/// Shared store of animations by name. purgeSharedAnimationCache drops the store, so the next
	/// sharedAnimationCache starts empty.
	/// </summary>
	public class CCAnimationCache : NSObject
	{
		static CCAnimationCache sharedAnimationCache_;
		readonly Dictionary<string, CCAnimation> animations_ = new Dictionary<string, CCAnimation>();

		public static CCAnimationCache sharedAnimationCache()
		{
			if (sharedAnimationCache_ == null)
				sharedAnimationCache_ = new CCAnimationCache();
			return sharedAnimationCache_;
		}

		public static void purgeSharedAnimationCache()
		{
			sharedAnimationCache_ = null;
		}

		/// <summary>A name already in use is replaced.</summary>
		public void addAnimation(CCAnimation animation, string name)
		{
			animations_[name] = animation;
		}

		/// <summary>Null when no animation has that name.</summary>
		public CCAnimation animationByName(string name)
		{
			CCAnimation animation;
			animations_.TryGetValue(name, out animation);
			return animation;
		}
	}
}
