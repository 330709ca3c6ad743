using System;
using Foundation;
using UnityEngine;

namespace Cocos2D
{
	/// <summary>
	/// Base of the actions a node runs through CCNode.runAction. The action manager calls
	/// startWithTarget, then step(dt) each frame until isDone, then stop.
	/// </summary>
	public class CCAction : NSObject
	{
		public const int kCCActionTagInvalid = -1;

		protected CCNode target_;
		public CCNode target { get { return target_; } }

		private int tag_ = kCCActionTagInvalid;
		public int tag { get { return tag_; } set { tag_ = value; } }

		public virtual void startWithTarget(CCNode target)	{ target_ = target; }
		public virtual void stop()							{ target_ = null; }
		public virtual bool isDone()						{ return true; }
		public virtual void step(float dt)					{ }
		/// <summary>t runs from 0 (start) to 1 (end).</summary>
		public virtual void update(float t)					{ }
	}

	public class CCFiniteTimeAction : CCAction
	{
		protected float duration_;
		public float duration { get { return duration_; } set { duration_ = value; } }
	}

	/// <summary>
	/// An action spread over duration seconds. The first step after a start shows t = 0 and
	/// counts no time. On its own (actionWithDuration) it does nothing, so it serves as a delay.
	/// </summary>
	public class CCActionInterval : CCFiniteTimeAction
	{
		protected const float FLT_EPSILON = 1.192092896e-07f;

		protected float elapsed_;
		private bool firstTick_;
		public float elapsed { get { return elapsed_; } }

		public static CCActionInterval actionWithDuration(float d)
		{
			CCActionInterval action = new CCActionInterval();
			action.initWithDuration(d);
			return action;
		}

		protected void initWithDuration(float d)
		{
			// A zero duration would divide by zero in step.
			duration_ = d == 0 ? FLT_EPSILON : d;
			elapsed_ = 0;
			firstTick_ = true;
		}

		public override bool isDone() { return elapsed_ >= duration_; }

		public override void step(float dt)
		{
			if (firstTick_)
			{
				firstTick_ = false;
				elapsed_ = 0;
			}
			else
				elapsed_ += dt;

			update(Math.Max(0, Math.Min(1, elapsed_ / Math.Max(duration_, FLT_EPSILON))));
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			elapsed_ = 0;
			firstTick_ = true;
		}
	}

	/// <summary>An action done in one step.</summary>
	public class CCActionInstant : CCFiniteTimeAction
	{
		public override void step(float dt) { update(1); }
	}

	/// <summary>Calls a method on the node's behalf when the action runs.</summary>
	public class CCCallFunc : CCActionInstant
	{
		private Action selector_;

		public static CCCallFunc actionWithTarget(Action selector)
		{
			CCCallFunc action = new CCCallFunc();
			action.selector_ = selector;
			return action;
		}

		public override void update(float t) { execute(); }
		protected virtual void execute() { selector_(); }
	}

	/// <summary>Calls a method with the object given when the action was made.</summary>
	public class CCCallFunc<T> : CCCallFunc
	{
		private Action<T> selector_;
		private T object_;

		public static CCCallFunc<T> actionWithTarget(Action<T> selector, T anObject)
		{
			CCCallFunc<T> action = new CCCallFunc<T>();
			action.selector_ = selector;
			action.object_ = anObject;
			return action;
		}

		protected override void execute() { selector_(object_); }
	}

	/// <summary>
	/// Runs one action after the other. actions() nests pairs, so a list of n actions becomes n-1
	/// sequences; it needs at least two.
	/// </summary>
	public class CCSequence : CCActionInterval
	{
		private CCFiniteTimeAction[] actions_;
		private float split_;			// share of the duration that is the first action's
		private int last_;				// the action that ran last: -1 none yet, 0 or 1

		public static CCSequence actionOne(CCFiniteTimeAction one, CCFiniteTimeAction two)
		{
			CCSequence sequence = new CCSequence();
			sequence.initWithDuration(one.duration + two.duration);
			sequence.actions_ = new CCFiniteTimeAction[] { one, two };
			return sequence;
		}

		public static CCSequence actions(params CCFiniteTimeAction[] actions)
		{
			CCSequence sequence = actionOne(actions[0], actions[1]);
			for (int i = 2; i < actions.Length; i++)
				sequence = actionOne(sequence, actions[i]);
			return sequence;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			split_ = actions_[0].duration / Math.Max(duration_, FLT_EPSILON);
			last_ = -1;
		}

		public override void stop()
		{
			if (last_ != -1)
				actions_[last_].stop();
			base.stop();
		}

		public override void update(float t)
		{
			int found = t < split_ ? 0 : 1;
			float new_t;
			if (found == 0)
				new_t = split_ != 0 ? t / split_ : 1;
			else
				new_t = split_ == 1 ? 1 : (t - split_) / (1 - split_);

			// Entering the second action finishes the first, starting it first if a long step
			// skipped it.
			if (found == 1 && last_ != 1)
			{
				if (last_ == -1)
					actions_[0].startWithTarget(target_);
				actions_[0].update(1);
				actions_[0].stop();
			}

			if (found == last_ && actions_[found].isDone())
				return;
			if (found != last_)
				actions_[found].startWithTarget(target_);
			actions_[found].update(new_t);
			last_ = found;
		}
	}

	/// <summary>Runs an action times times in a row.</summary>
	public class CCRepeat : CCActionInterval
	{
		private CCFiniteTimeAction innerAction_;
		private uint times_;
		private uint total_;			// runs completed

		public static CCRepeat actionWithAction(CCFiniteTimeAction action, uint times)
		{
			CCRepeat repeat = new CCRepeat();
			repeat.initWithDuration(action.duration * times);
			repeat.innerAction_ = action;
			repeat.times_ = times;
			return repeat;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			total_ = 0;
			innerAction_.startWithTarget(target);
		}

		public override void stop()
		{
			innerAction_.stop();
			base.stop();
		}

		public override bool isDone() { return total_ == times_; }

		public override void update(float t)
		{
			// Each run passed since the last update is finished and the next one started.
			double runs = (double) t * times_;
			while (total_ < times_ && total_ + 1 <= runs)
			{
				innerAction_.update(1);
				innerAction_.stop();
				if (++total_ < times_)
					innerAction_.startWithTarget(target_);
			}
			if (total_ < times_)
				innerAction_.update((float) (runs - total_));
		}
	}

	/// <summary>Runs an action again and again; it is never done.</summary>
	public class CCRepeatForever : CCActionInterval
	{
		private CCActionInterval innerAction_;

		public static CCRepeatForever actionWithAction(CCActionInterval action)
		{
			CCRepeatForever repeat = new CCRepeatForever();
			repeat.innerAction_ = action;
			return repeat;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			innerAction_.startWithTarget(target);
		}

		public override void stop()
		{
			innerAction_.stop();
			base.stop();
		}

		public override bool isDone() { return false; }

		public override void step(float dt)
		{
			innerAction_.step(dt);
			if (innerAction_.isDone())
			{
				// The time past the end carries into the next run.
				float diff = innerAction_.elapsed - innerAction_.duration;
				innerAction_.startWithTarget(target_);
				innerAction_.step(0);
				innerAction_.step(diff);
			}
		}
	}

	/// <summary>
	/// Shows a CCAnimation's frames on a sprite, each at its share of the delay units, for the
	/// animation's loops.
	/// </summary>
	public class CCAnimate : CCActionInterval
	{
		private CCAnimation animation_;
		private float[] splitTimes_;	// where each frame starts, 0..1 of one loop
		private int nextFrame_;
		private uint executedLoops_;
		private CCSpriteFrame origFrame_;

		public CCAnimation animation { get { return animation_; } }

		public static CCAnimate actionWithAnimation(CCAnimation animation)
		{
			CCAnimate animate = new CCAnimate();
			animate.initWithDuration(animation.duration * animation.loops);
			animate.animation_ = animation;

			NSArray frames = animation.frames;
			animate.splitTimes_ = new float[frames.count()];
			float accumUnits = 0;
			for (int i = 0; i < frames.count(); i++)
			{
				animate.splitTimes_[i] = accumUnits / animation.totalDelayUnits;
				accumUnits += ((CCAnimationFrame) frames.objectAtIndex(i)).delayUnits;
			}
			return animate;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			if (animation_.restoreOriginalFrame)
				origFrame_ = ((CCSprite) target).displayFrame();
			nextFrame_ = 0;
			executedLoops_ = 0;
		}

		public override void stop()
		{
			if (animation_.restoreOriginalFrame && target_ != null)
				((CCSprite) target_).setDisplayFrame(origFrame_);
			base.stop();
		}

		public override void update(float t)
		{
			// Before the end, t is turned into the place within the current loop.
			if (t < 1.0f)
			{
				t *= animation_.loops;
				uint loopNumber = (uint) t;
				if (loopNumber > executedLoops_)
				{
					nextFrame_ = 0;
					executedLoops_++;
				}
				t = t % 1.0f;
			}

			for (int i = nextFrame_; i < splitTimes_.Length && splitTimes_[i] <= t; i++)
			{
				((CCSprite) target_).setDisplayFrame(((CCAnimationFrame) animation_.frames.objectAtIndex(i)).spriteFrame);
				nextFrame_ = i + 1;
			}
		}
	}

	public class CCMoveTo : CCActionInterval
	{
		private Vector2 endPosition_, startPosition_, delta_;

		public static CCMoveTo actionWithDuration(float d, Vector2 position)
		{
			CCMoveTo action = new CCMoveTo();
			action.initWithDuration(d);
			action.endPosition_ = position;
			return action;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			startPosition_ = target.position;
			delta_ = CGPointExtension.ccpSub(endPosition_, startPosition_);
		}

		public override void update(float t)
		{
			target_.position = CGPointExtension.ccpAdd(startPosition_, CGPointExtension.ccpMult(delta_, t));
		}
	}

	public class CCScaleTo : CCActionInterval
	{
		private float startScaleX_, startScaleY_, endScaleX_, endScaleY_;

		public static CCScaleTo actionWithDuration(float d, float sx, float sy)
		{
			CCScaleTo action = new CCScaleTo();
			action.initWithDuration(d);
			action.endScaleX_ = sx;
			action.endScaleY_ = sy;
			return action;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			startScaleX_ = target.scaleX;
			startScaleY_ = target.scaleY;
		}

		public override void update(float t)
		{
			target_.scaleX = startScaleX_ + (endScaleX_ - startScaleX_) * t;
			target_.scaleY = startScaleY_ + (endScaleY_ - startScaleY_) * t;
		}
	}

	/// <summary>Fades a CCRGBAProtocol node from transparent to opaque.</summary>
	public class CCFadeIn : CCActionInterval
	{
		public new static CCFadeIn actionWithDuration(float d)
		{
			CCFadeIn action = new CCFadeIn();
			action.initWithDuration(d);
			return action;
		}

		public override void update(float t) { ((CCRGBAProtocol) target_).opacity = (byte) (255 * t); }
	}

	/// <summary>Fades a CCRGBAProtocol node from its opacity to the one given.</summary>
	public class CCFadeTo : CCActionInterval
	{
		private byte fromOpacity_, toOpacity_;

		public static CCFadeTo actionWithDuration(float d, byte opacity)
		{
			CCFadeTo action = new CCFadeTo();
			action.initWithDuration(d);
			action.toOpacity_ = opacity;
			return action;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			fromOpacity_ = ((CCRGBAProtocol) target).opacity;
		}

		public override void update(float t)
		{
			((CCRGBAProtocol) target_).opacity = (byte) (fromOpacity_ + (toOpacity_ - fromOpacity_) * t);
		}
	}

	/// <summary>Tints a CCRGBAProtocol node from its colour to the one given.</summary>
	public class CCTintTo : CCActionInterval
	{
		private ccColor3B from_, to_;

		public static CCTintTo actionWithDuration(float d, byte red, byte green, byte blue)
		{
			CCTintTo action = new CCTintTo();
			action.initWithDuration(d);
			action.to_ = ccColor3B.ccc3(red, green, blue);
			return action;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			from_ = ((CCRGBAProtocol) target).color;
		}

		public override void update(float t) { ((CCRGBAProtocol) target_).color = lerp(from_, to_, t); }

		internal static ccColor3B lerp(ccColor3B from, ccColor3B to, float t)
		{
			return ccColor3B.ccc3((byte) (from.r + (to.r - from.r) * t), (byte) (from.g + (to.g - from.g) * t), (byte) (from.b + (to.b - from.b) * t));
		}
	}

	/// <summary>Tints a CCLayerGradient's start and end colours together to the ones given.</summary>
	public class CCTintLayerGradientTo : CCActionInterval
	{
		private ccColor3B fromStart_, fromEnd_, toStart_, toEnd_;

		public static CCTintLayerGradientTo actionWithDuration(float d, byte startRed, byte startGreen, byte startBlue, byte endRed, byte endGreen, byte endBlue)
		{
			CCTintLayerGradientTo action = new CCTintLayerGradientTo();
			action.initWithDuration(d);
			action.toStart_ = ccColor3B.ccc3(startRed, startGreen, startBlue);
			action.toEnd_ = ccColor3B.ccc3(endRed, endGreen, endBlue);
			return action;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			fromStart_ = ((CCLayerGradient) target).startColor;
			fromEnd_ = ((CCLayerGradient) target).endColor;
		}

		public override void update(float t)
		{
			CCLayerGradient layer = (CCLayerGradient) target_;
			layer.startColor = CCTintTo.lerp(fromStart_, toStart_, t);
			layer.endColor = CCTintTo.lerp(fromEnd_, toEnd_, t);
		}
	}

	/// <summary>Runs an inner action with its time bent by rate: t^rate for CCEaseIn, t^(1/rate) for CCEaseOut.</summary>
	public class CCEaseRateAction : CCActionInterval
	{
		protected CCActionInterval other_;
		protected float rate_;

		protected void initWithAction(CCActionInterval action, float rate)
		{
			initWithDuration(action.duration);
			other_ = action;
			rate_ = rate;
		}

		public override void startWithTarget(CCNode target)
		{
			base.startWithTarget(target);
			other_.startWithTarget(target);
		}

		public override void stop()
		{
			other_.stop();
			base.stop();
		}
	}

	/// <summary>Starts slowly and speeds up.</summary>
	public class CCEaseIn : CCEaseRateAction
	{
		public static CCEaseIn actionWithAction(CCActionInterval action, float rate)
		{
			CCEaseIn ease = new CCEaseIn();
			ease.initWithAction(action, rate);
			return ease;
		}

		public override void update(float t) { other_.update((float) Math.Pow(t, rate_)); }
	}

	/// <summary>Starts fast and slows down.</summary>
	public class CCEaseOut : CCEaseRateAction
	{
		public static CCEaseOut actionWithAction(CCActionInterval action, float rate)
		{
			CCEaseOut ease = new CCEaseOut();
			ease.initWithAction(action, rate);
			return ease;
		}

		public override void update(float t) { other_.update((float) Math.Pow(t, 1 / rate_)); }
	}
}
