/*
 * Full-window layer node that can receive touch and accelerometer input. init sizes the node to
 * the director's window. Two flags decide whether the layer is hooked to the touch dispatcher and
 * to the shared accelerometer. The property setters change those hooks at once only while the node
 * is running; otherwise onEnter and onEnterTransitionDidFinish attach them and onExit detaches
 * them, so the flags persist when the layer leaves and re-enters a scene.
 */
using System;
using Cocos2D;
using UIKit;
using Foundation;
using ApplicationServices;
using UnityEngine;

/** CCLayer is a subclass of CCNode that implements the TouchEventsDelegate protocol.
 
 All features from CCNode are valid, plus the following new features:
 - It can receive iPhone Touches
 - It can receive accelerometer input
 */

public class CCLayer : CCNode, UIAccelerometerDelegate, CCTargetedTouchDelegate, CCStandardTouchDelegate
{
	private bool isTouchEnabled_;
	private bool isAccelerometerEnabled_;
	
	public CCLayer()
	{
	}
	
	public static CCLayer node()
	{
		return GameObjectExtension.Instantiate<CCLayer>(false);
	}
	
	protected override void init()
	{
		base.init();
		
		CGSize s = CCDirector.sharedDirector().winSize();
		
		anchorPoint = new Vector2(0.5f, 0.5f);
		setContentSize(s);
		
		ignoreAnchorPointForPosition = true;
		isTouchEnabled_ = false;
		isAccelerometerEnabled_ = false;
	}
	
	public override void dealloc()
	{
		base.dealloc();
	}
	
	/// <summary>
	/// Registers as a standard multi-touch delegate at priority 0, so the ccTouches* callbacks are
	/// the ones used; a subclass can override this to register differently.
	/// </summary>
	protected virtual void registerWithTouchDispatcher()
	{
		CCDirectorIOS pDirect = CCDirector.sharedDirector();
		pDirect.touchDispatcher().addStandardDelegate(this, 0);
	}
	
	// property isAccelerometerEnabled
	protected bool isAccelerometerEnabled
	{
		get
		{
			return isAccelerometerEnabled_;
		}
		
		set
		{
			// Setting the current value again does nothing, so the accelerometer delegate is never
			// attached or cleared twice.
			if (value != isAccelerometerEnabled_)
			{
				isAccelerometerEnabled_ = value;
				// While the node is not running, only the flag is stored, and
				// onEnterTransitionDidFinish applies it later.
				if (isRunning_)
				{
					if (value)
					{
						UIAccelerometer.sharedAccelerometer().Delegate = this;
					}
					else
					{
						UIAccelerometer.sharedAccelerometer().Delegate = null;
					}
				}
			}
		}
	}
	
	// property ishTouchEnabled
	public bool isTouchEnabled
	{
		get
		{
			return isTouchEnabled_;
		}
		
		set
		{
			if (isTouchEnabled_ != value)
			{
				isTouchEnabled_ = value;
				// The same rule holds as for the accelerometer: a change made while the node is
				// off stage is applied by onEnter.
				if (isRunning_)
				{
					if (value)
					{
						registerWithTouchDispatcher();
					}
					else
					{
						CCDirectorIOS pDirect = CCDirector.sharedDirector();
						pDirect.touchDispatcher().removeDelegate(this);
					}
				}
			}
		}
	}
	
	public override void onEnter()
	{
		if (isTouchEnabled_)
		{
			registerWithTouchDispatcher();
		}
		
		base.onEnter();
	}
	
	public override void onEnterTransitionDidFinish()
	{
		// The accelerometer is attached only once the entry transition has finished, later than
		// touch registration in onEnter.
		if (isAccelerometerEnabled_)
		{
			UIAccelerometer.sharedAccelerometer().Delegate = this;
		}

		base.onEnterTransitionDidFinish();
	}
	
	// CCNode override
	public override void onExit()
	{
		CCDirectorIOS pDirect = CCDirector.sharedDirector();
		
		if (isTouchEnabled_)
		{
			pDirect.touchDispatcher().removeDelegate(this);
		}
		
		if (isAccelerometerEnabled_)
		{
			UIAccelerometer.sharedAccelerometer().Delegate = null;
		}
		
		base.onExit();
	}

	//
	// Callbacks
	//
	public virtual void ccTouchesBegan(NSSet touches, UIEvent Event)
	{
	}
	
	// optional
	public virtual void ccTouchesMoved(NSSet touches, UIEvent Event)
	{
	}

	// optional
	public virtual void ccTouchesEnded(NSSet touches, UIEvent Event)
	{
	}
	
	// optional
	public virtual void ccTouchesCancelled(NSSet touches, UIEvent Event)
	{
	}
	
	public virtual bool ccTouchBegan(UITouch touch, UIEvent Event)
	{
		// Returns true for every touch; subclasses override this to decide per touch.
		return true;
	}
	
	public virtual void ccTouchMoved(UITouch touch, UIEvent Event)
	{
	}

	public virtual void ccTouchEnded(UITouch touch, UIEvent Event)
	{
	}
	
	public virtual void ccTouchCancelled(UITouch touch, UIEvent Event)
	{
	}
}
