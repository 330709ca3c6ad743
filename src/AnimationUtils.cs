/*
 * Builds cocos2d frame animations from a settings dictionary, then starts, stops and queries them
 * on sprites. The build method first asks the shared animation cache for the name. On a miss it
 * collects frames named "<base>_<n>.png" from the shared sprite frame cache and stores the result
 * in the animation cache under that name. The play, stop and query methods all work through the
 * one action tag constant. Starting an animation first stops whatever action carries that tag on
 * the sprite.
 */
using Foundation;
using Cocos2D;

public class AnimationUtils : NSObject
{
	/// <summary>
	/// Any other action a sprite runs under this same value would also be stopped or returned by
	/// the methods below.
	/// </summary>
	public const int ANIMATION_UTILS_SIMPLE_ANIMATION_TAG = 1234;
	
	public AnimationUtils ()
	{
	}
	
	/// <summary>
	/// Returns null when the data is null, or when frame_count is missing or below 1; nothing is
	/// cached in those cases. A cached name is returned before the data is read, so a later call
	/// with different data gets the first animation built under that name.
	/// </summary>
	public static CCAnimation createSimpleAnimation_animationData_baseImageName(string animationName, NSDictionary animationData, string baseImageName)
	{		
		if (animationData == null) {
			return null;
		}
				
		CCAnimation animation = CCAnimationCache.sharedAnimationCache().animationByName(animationName);
		if (animation != null) {
			return animation;
		}
	
		// check frame count
		if (animationData.objectForKey("frame_count") == null) {
			return null;
		}
		int frameCount = NSValueExtensions.intValue(animationData.objectForKey("frame_count"));
		if (frameCount < 1) {
			return null;
		}
		
		// base image name
		if (baseImageName == null) {
			baseImageName = (string)(animationData.objectForKey("image_name"));
		}

		// init the animation
		animation = CCAnimation.ccAnimation();
		
		// speed
		float delayPerUnit = 1.0f;
		// The speed keys are checked in order: fps, then frame_time, then a min/max pair; with
		// none of them each frame lasts 1 second. For example, fps 12 gives 1/12 ≈ 0.083 s. With
		// min 0.1, max 0.3 and a random value of 0.5, the delay is 0.2 s; it is drawn once and
		// then shared through the cache.
		if (animationData.objectForKey("fps") != null) {
			delayPerUnit = 1.0f / NSValueExtensions.floatValue(animationData.objectForKey("fps"));
		} else if (animationData.objectForKey("frame_time") != null) {
			delayPerUnit = NSValueExtensions.floatValue(animationData.objectForKey("frame_time"));
		} else if (animationData.objectForKey("frame_time_min") != null && animationData.objectForKey("frame_time_max") != null) {
			float frame_time_min = NSValueExtensions.floatValue(animationData.objectForKey("frame_time_min"));
			float frame_time_max = NSValueExtensions.floatValue(animationData.objectForKey("frame_time_max"));
			delayPerUnit = frame_time_min + MathUtils.MBRANDOM_0_1() * (frame_time_max - frame_time_min);
		}
		animation.delayPerUnit = delayPerUnit;
		
		// A missing mode counts as forwards, giving frames 1..N. A mode not listed here adds no
		// frames.
		string mode = (string)(animationData.objectForKey("mode"));
		if (mode == null || mode == "forwards") {
			for (int index = 1; index <= frameCount; ++index) {				
				string frameName = string.Format("{0}_{1}.png", baseImageName, index);
				CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName);
				animation.addSpriteFrame(frame);
			}
		} else if (mode == "backwards") {
			for (int index = frameCount; index >= 1; --index) {
				string frameName = string.Format("{0}_{1}.png", baseImageName, index);
				CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName);
				animation.addSpriteFrame(frame);
			}
		} else if (mode == "pingpong") {
			for (int index = 1; index <= frameCount; ++index) {
				string frameName = string.Format("{0}_{1}.png", baseImageName, index);
				CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName);
				animation.addSpriteFrame(frame);
			}
			// The return pass skips both end frames so that a loop does not show them twice. For N
			// = 4 the order is 1,2,3,4,3,2, which is 2N−2 frames; for N = 1 only frame 1 is added.
			for (int index = frameCount - 1; index >= 2; --index) {
				string frameName = string.Format("{0}_{1}.png", baseImageName, index);
				CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName);
				animation.addSpriteFrame(frame);
			}
		} else if (mode == "custom") {
			// Entries are frame numbers used as they are, so they can repeat or come in any order.
			// frame_count must still be at least 1 for this path to be reached.
			NSArray frameSequence = (NSArray)(animationData.objectForKey("frame_sequence"));
			for (int index = 0; index < frameSequence.count(); ++index) {
				int frameIndex = (int)(frameSequence[index]);
				string frameName = string.Format("{0}_{1}.png", baseImageName, frameIndex);
				CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(frameName);
				animation.addSpriteFrame(frame);
			}	
		}
		
		// Defaults to true when the key is absent.
		if (animationData.objectForKey("restore_original_frame") != null) {
			animation.restoreOriginalFrame = NSValueExtensions.boolValue(animationData.objectForKey("restore_original_frame"));
		} else {
			animation.restoreOriginalFrame = true;
		}
		
		CCAnimationCache.sharedAnimationCache().addAnimation(animation, animationName);
		
		return animation;		
	}
	
	/// <summary>
	/// Loops by default.
	/// </summary>
	public static void playSimpleAnimationWith_sprite(CCAnimation animation, CCSprite sprite)
	{
		playSimpleAnimationWith_sprite_loop(animation, sprite, true);
	}
	public static void playSimpleAnimationWith_sprite_loop(CCAnimation animation, CCSprite sprite, bool loop)
	{
		// A null animation does nothing and leaves any running tagged action in place.
		if (animation != null) {
			sprite.stopActionByTag(ANIMATION_UTILS_SIMPLE_ANIMATION_TAG);
			// A single frame is shown directly and no action is attached, so hasSimpleAnimation
			// returns false afterwards.
			if (animation.frames.count() == 1) {
				sprite.setDisplayFrame(((CCAnimationFrame)(animation.frames.objectAtIndex(0))).spriteFrame);
			} else if (loop) {
				CCAction action = CCRepeatForever.actionWithAction(CCAnimate.actionWithAnimation(animation));
				action.tag = ANIMATION_UTILS_SIMPLE_ANIMATION_TAG;
				sprite.runAction(action);
			} else {
				CCAction action = CCAnimate.actionWithAnimation(animation);
				action.tag = ANIMATION_UTILS_SIMPLE_ANIMATION_TAG;		
				sprite.runAction(action);
			}
		}
	}
	
	public static void playSimpleAnimationSequenceAnimation2WithSprite(CCAnimation animation1, CCAnimation animation2, CCSprite sprite)
	{
		playSimpleAnimationSequenceAnimation2WithSpriteLoop(animation1, animation2, sprite, true);
	}
	/// <summary>
	/// Plays animation1 once and then animation2. Both must be non-null, or nothing happens. Unlike
	/// the single-animation path, a one-frame animation is not treated specially here.
	/// </summary>
	public static void playSimpleAnimationSequenceAnimation2WithSpriteLoop(CCAnimation animation1, CCAnimation animation2, CCSprite sprite, bool loop)
	{
		if (animation1 != null && animation2 != null) {
			sprite.stopActionByTag(ANIMATION_UTILS_SIMPLE_ANIMATION_TAG);
			if (loop) {
				// CCSequence holds finite-time actions, which CCRepeatForever is not, so the
				// second animation is repeated with CCRepeat and a large count.
				CCAction action = CCSequence.actions(
					CCAnimate.actionWithAnimation(animation1),
					CCRepeat.actionWithAction(CCAnimate.actionWithAnimation(animation2), 999999999)
				);
				action.tag = ANIMATION_UTILS_SIMPLE_ANIMATION_TAG;
				sprite.runAction(action);
			} else {
				CCAction action = CCSequence.actions(
					CCAnimate.actionWithAnimation(animation1),
					CCAnimate.actionWithAnimation(animation2)
				);
				action.tag = ANIMATION_UTILS_SIMPLE_ANIMATION_TAG;				
				sprite.runAction(action);
			}
		}
	}
	
	public static void stopSimpleAnimation(CCSprite sprite)
	{
		sprite.stopActionByTag(ANIMATION_UTILS_SIMPLE_ANIMATION_TAG);
	}
	
	/// <summary>
	/// idleFrame is a zero-based index into the animation's frames. For a forwards animation, 0
	/// shows frame "_1". A negative value leaves the sprite on the frame it showed when the action
	/// stopped.
	/// </summary>
	public static void stopSimpleAnimationAnimationIdleFrame(CCSprite sprite, CCAnimation animation, int idleFrame)
	{
		sprite.stopActionByTag(ANIMATION_UTILS_SIMPLE_ANIMATION_TAG);
		if (idleFrame >= 0) {
			sprite.setDisplayFrame(((CCAnimationFrame)(animation.frames.objectAtIndex(idleFrame))).spriteFrame);
		}
	}
	
	/// <summary>
	/// True only while a tagged action is attached to the sprite.
	/// </summary>
	public static bool hasSimpleAnimation(CCSprite sprite)
	{
		CCAction action = sprite.getActionByTag(ANIMATION_UTILS_SIMPLE_ANIMATION_TAG);
		return action == null ? false : true;
	}
	
	public static CCAnimate getSimpleAnimation(CCSprite sprite)
	{
		return (CCAnimate)(sprite.getActionByTag(ANIMATION_UTILS_SIMPLE_ANIMATION_TAG));
	}
}
