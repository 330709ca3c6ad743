using System;
using UnityEngine;
using ApplicationServices;
using Cocos2D;

/// <summary>
/// Menu item over sprites that the layer has already placed (by their lower left corner) in its own
/// nodes. The images stay where they are, also when swapped (CCMenuItemSprite would take them in as
/// its children and anchor them at their corner). The touch area is the normal image's box in its
/// parent, grown on each side by the size offsets; a negative offset shrinks that side, so the area
/// can also be moved. For example, a 40x60 image at (100,200) with offsets top -30, right 0,
/// bottom 30, left 0 is touched from (100,170) to (140,230).
/// </summary>
public class FLMenuItem : CCMenuItemSprite
{
	float sizeOffsetTop_;
	float sizeOffsetRight_;
	float sizeOffsetBottom_;
	float sizeOffsetLeft_;

	public static new FLMenuItem itemWithNormalSprite(CCRGBAProtocol normalSprite, CCRGBAProtocol selectedSprite, object target, Action<object> selector)
	{
		FLMenuItem item = GameObjectExtension.Instantiate<FLMenuItem>(false);
		item.initWithNormalSprite(normalSprite, selectedSprite, null, target, selector);
		return item;
	}

	public override CCRGBAProtocol normalImage
	{
		get { return normalImage_; }
		set
		{
			normalImage_ = value;
			setContentSize(normalImage_.contentSize());
			updateImages();
		}
	}

	public override CCRGBAProtocol selectedImage
	{
		get { return selectedImage_; }
		set
		{
			selectedImage_ = value;
			updateImages();
		}
	}

	/// <summary>
	/// Grows the touch area by x on the left and right and by y at the top and bottom.
	/// </summary>
	public Vector2 sizeOffset
	{
		set { setSizeOffsets(value.y, value.x, value.y, value.x); }
	}

	public void setSizeOffsets(float top, float right, float bottom, float left)
	{
		sizeOffsetTop_ = top;
		sizeOffsetRight_ = right;
		sizeOffsetBottom_ = bottom;
		sizeOffsetLeft_ = left;
	}

	/// <summary>
	/// The touch area in the space of the normal image's parent.
	/// </summary>
	public Rect touchRect()
	{
		CCNode image = (CCNode)normalImage_;
		CGSize size = image.contentSize();
		return CGGeometry.CGRectMake(image.position.x - sizeOffsetLeft_, image.position.y - sizeOffsetBottom_,
			size.width + sizeOffsetLeft_ + sizeOffsetRight_, size.height + sizeOffsetBottom_ + sizeOffsetTop_);
	}

	public bool containsTouchLocation(Vector2 location)
	{
		CCNode image = (CCNode)normalImage_;
		if (image.parent != null)
			location = image.parent.convertToNodeSpace(location);
		return CGGeometry.CGRectContainsPoint(touchRect(), location);
	}

	/// <summary>
	/// Shows the normal image, or the disabled one for a disabled item that has one.
	/// </summary>
	void updateImages()
	{
		bool showDisabled = !enabled && disabledImage_ != null;
		if (normalImage_ != null)
			normalImage_.setVisible(!showDisabled);
		if (selectedImage_ != null)
			selectedImage_.setVisible(false);
		if (disabledImage_ != null)
			disabledImage_.setVisible(showDisabled);
	}
}
