using System;
using Foundation;
using ApplicationServices;
using UnityEngine;

namespace Cocos2D
{	 	 
	/// <summary>
	/// Animation built from frames that each last some number of delay units. Its length in seconds
	/// is totalDelayUnits times delayPerUnit, so the two values together set the timing.
	/// </summary>
	public class CCAnimation : NSObject
	{
		public CCAnimation()
		{
		}
		private static CCAnimation Instantiate()
		{
			return new CCAnimation();
		}
		
		#region Properties
		
		public float totalDelayUnits
		{
			get {return totalDelayUnits_;}
			set {totalDelayUnits_ = value;}
		}
		
		public float delayPerUnit
		{
			get {return delayPerUnit_;}
			set {delayPerUnit_ = value;}
		}
		
		/** gets the duration (delayPerUnit * totalDelayUnits) */
		public float duration
		{
			// Example: 8 frames of 1 unit each with delayPerUnit 0.1 gives a duration of 0.8
			// seconds. A delayPerUnit of 0 gives a duration of 0 whatever the frame count.
			get {return totalDelayUnits_ * delayPerUnit_;}
		}
		
		/** array of AnimationFrames */
		public NSArray frames
		{
			get {return frames_;}
			set
			{
				frames_ = value;
			}
		}
		
		/** whether or not it shall restore the original frame when the animation finishes */
		public bool restoreOriginalFrame
		{
			get {return restoreOriginalFrame_;}
			set {restoreOriginalFrame_ = value;}
		}
		
		/** how many times the animation is going to loop. 0 means animation is not animated. 1, animation is executed one time */
		public uint loops
		{
			get {return loops_;}
			set {loops_ = value;}
		}
		
		[SerializeField] private NSArray frames_;
		
		[SerializeField] private float totalDelayUnits_;			// totalDelayUnits = totalDelay / delayPerUnit;
		[SerializeField] private float delayPerUnit_;
		[SerializeField] private bool restoreOriginalFrame_;		// restore the original frame when the animation is over
		[SerializeField] private uint loops_;							// how many times the animation is going to loop. 0 = infinite
		#endregion Properties
		
		#region Constructors
		public static CCAnimation ccAnimation()
		{
			CCAnimation animation = Instantiate();
			animation.initWithSpriteFrames(null);
			return animation;
		}
		
		/** Creates an animation with a given time between frames, and a whole bunch of frames.
		 *
		 * @param frames array of CCSpriteFrame objects.
		 * @return Object of type CCAnimation
		 */
		public static CCAnimation animationWithSpriteFrames(NSArray frames)
		{
			CCAnimation animation = Instantiate();
			animation.initWithSpriteFrames(frames);
			return animation;
		}
		
		/** Creates an animation with a given time between frames, and a whole bunch of frames.
		 *
		 * @param frames array of CCSpriteFrame objects.
		 * @param delay delay in seconds between frames.
		 * @return Object of type CCAnimation
		 */
		public static CCAnimation animationWithSpriteFrames(NSArray frames, float delay)
		{
			CCAnimation animation = Instantiate();
			animation.initWithSpriteFrames(frames, delay);
			return animation;
		}
		
		/** Initializes an animation with an array of CCAnimationFrame
		 @since 0.99.5
		 */
		public static CCAnimation animationWithAnimationFrames(NSArray arrayOfAnimationFrames, float delayPerUnit, uint loops)
		{
			CCAnimation animation = Instantiate();
			animation.initWithAnimationFrames(arrayOfAnimationFrames, delayPerUnit, loops);
			return animation;
		}
		
		#endregion
		
		#region Initialization
		
		void initWithSpriteFrames(NSArray frames)
		{
			// The delay defaults to 0 here, so the caller must set delayPerUnit before the
			// animation has any duration.
			initWithSpriteFrames(frames, 0.0f);    
		}
		
		/* Initializes a CCAnimation with an array of CCSpriteFrames and a delay between frames in seconds.
		 The frames will be added with one "delay unit".
 		 */
		void initWithSpriteFrames(NSArray array, float delay)
		{
			// The sprite-frame path always sets loops to 1, while initWithAnimationFrames takes
			// loops from the caller.
			loops_ = 1;
			delayPerUnit_ = delay;
			
			// sprite name, sprite frame (frames)
			if (array == null)
			{
				// A null input leaves an empty array rather than null, so addSpriteFrame can still
				// append to it later.
				frames = NSArray.array();
			}
			else
			{
				frames = NSArray.arrayWithCapacity(array.count());
				
				// for bug #594, the NSMutableArray (array) might be reordered as CCSpriteFrames are being added
				foreach (NSObject item in array)
				{
					// Every element must be a CCSpriteFrame, or this cast throws
					// InvalidCastException.
					CCSpriteFrame frame = (CCSpriteFrame)item;
					CCAnimationFrame animFrame = new CCAnimationFrame();
					animFrame.initWithSpriteFrame(frame, 1, null);
					frames.addObject(animFrame); 
					
					// Each frame adds one unit, so on a new instance totalDelayUnits ends up equal
					// to the frame count.
					totalDelayUnits_++;
				}
			}
		}
		
		/** Initializes a CCAnimation with an array of CCAnimationFrame
		 @since 0.99.5
		 */
		void initWithAnimationFrames(NSArray arrayOfAnimationFrames, float delayPerUnit, uint loops)
		{
			delayPerUnit_ = delayPerUnit;
			loops_ = loops;
			
			// Array of AnimationFrames (AnimationFrame)
			frames = NSArray.arrayWithArray(arrayOfAnimationFrames);
			
			// Sums each frame's own delayUnits. For example, frames of 1, 2 and 1 units give 4.
			foreach (CCAnimationFrame frame in frames_)
			{
				totalDelayUnits_ += frame.delayUnits;
			}
		}

	
		public override void dealloc()
		{	 	
			ccMacros.CCLOG(string.Format("cocos2d: deallocing {0}", this));
			frames_ = null;
	 		base.dealloc();
		}
		
		#endregion Initialization
		
		#region Adding Frames
		
		/** Adds a CCSpriteFrame to a CCAnimation. The frame will be added with one "delay unit".
		 * @since v0.99.5
		 */
		public void addSpriteFrame(CCSpriteFrame spriteFrame)
		{
			CCAnimationFrame animFrame = new CCAnimationFrame();
			animFrame.initWithSpriteFrame(spriteFrame, 1, null);
			
			// Requires frames_ to be non-null. Every factory here sets it, but dealloc clears it.
			frames_.addObject(animFrame);
			
			// update duration
			totalDelayUnits_++;
		}
		
		/** Adds a frame with an image file name.
		 * The image is loaded through the texture cache and used whole.
		 * @since v0.99.5
		 */
		public void addSpriteFrameWithFilename(string spriteImageName)
		{
			CCTexture2D tex = CCTextureCache.sharedTextureCache().addImage(spriteImageName);
			// The rect starts at the zero origin and then takes the texture's full content size,
			// so the frame covers the whole image.
			Rect rect = CGGeometry.CGRectZero;
			rect.width = tex.contentSize().width;
            rect.height = tex.contentSize().height;
			CCSpriteFrame frame = CCSpriteFrame.frameWithTexture(tex, rect);
			addSpriteFrame(frame);
		}

		/** Adds a frame with a texture and a rect. The texture will be retained automatically.
		* The rect will be assigned to the texture.
		* @since v0.99.5
		*/
		public void addSpriteFrameWithTexture(CCTexture2D texture, Rect rect)
		{			
			CCSpriteFrame frame = CCSpriteFrame.frameWithTexture(texture, rect);
			addSpriteFrame(frame);
		}
		#endregion	
	}
}
