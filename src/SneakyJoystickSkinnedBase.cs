/*
 * Sprite that draws a SneakyJoystick as three children: the background at z-order 0, the thumb at
 * 1 and the joystick node at 2. Each setter detaches the previous child and copies sprite widths
 * into the joystick's radii, so the pieces can be assigned in any order. updatePositions, once
 * scheduled by initWithSelfUpdate, moves the thumb to the stick position every frame.
 */
using UnityEngine;
using Cocos2D;
using ApplicationServices;

public class SneakyJoystickSkinnedBase : CCSprite
{
	public CCSprite backgroundSprite {
		get { return backgroundSprite_; }
		set {
			if (backgroundSprite != null && (bool)backgroundSprite.parent) {
				backgroundSprite.parent.removeChild(backgroundSprite, true);
			}
			backgroundSprite_ = value;
			if (value != null) {
                addChild(backgroundSprite, 0);
                setContentSize(backgroundSprite.contentSize());
                if (joystick != null) {
                    joystick.joystickRadius = backgroundSprite.contentSize().width * 0.5f;
                }
			}
		}
	}
	CCSprite backgroundSprite_;
	
	public CCSprite thumbSprite {
		get { return thumbSprite_; }
		set {
			if (thumbSprite != null && (bool)thumbSprite.parent) {
				thumbSprite.parent.removeChild(thumbSprite, true);
			}
			thumbSprite_ = value;
			if (value != null) {
                addChild(thumbSprite, 1);
                if (joystick != null) {
                    joystick.thumbRadius = thumbSprite.contentSize().width / 2f;
                }
			}
		}
	}
	CCSprite thumbSprite_;
	
	public SneakyJoystick joystick {
		get { return joystick_; }
		set {
			if (joystick != null && joystick.parent != null) {
				joystick.parent.removeChild(joystick, true);
			}
			joystick_ = value;
            if (value != null) {
                addChild(joystick, 2);
                if (thumbSprite != null) {
                    joystick.thumbRadius = thumbSprite.contentSize().width * 0.5f;
                } else {
                    joystick.thumbRadius = 0.0f;
                }
                if (backgroundSprite != null) {
                    joystick.joystickRadius = backgroundSprite.contentSize().width * 0.5f;
                }
            }
		}
	}
	SneakyJoystick joystick_;
	
	/// <summary>
	/// Also resizes the background and resets the stick radius to half the new width; the
	/// background sprite has to be set first.
	/// </summary>
	public override void setContentSize(CGSize value)
    {
        contentSize_ = value;
		backgroundSprite.setContentSize(value);
        if (joystick != null) {
            joystick.joystickRadius = value.width * 0.5f;
        }
    }
	
	protected override void init()
	{
		base.init();
		
		// Assigning null through the setters starts with nothing attached, since each setter
		// removes only a non-null previous value.
		backgroundSprite = null;
		thumbSprite = null;
		joystick = null;
	}
	
	protected void initWithSelfUpdate()
	{
		schedule(updatePositions);
	}
	
	public void updatePositions()
	{
		if (joystick != null) {
			// A relative stick is hidden while idle. When it becomes active again, it reappears at
			// the point where the touch began.
			if (joystick.isRelative && !joystick.isActive) {
				setVisible(false, true);
			} else {
				if (joystick.isRelative && !visible()) {
					position = joystick.relativePosition;
					setVisible(true, true);
				}
				thumbSprite.position = joystick.stickPosition;
			}
		}
	}
}
