using UnityEngine;
using Foundation;
using UIKit;
using Cocos2D;

/// <summary>
/// Menu of FLMenuItems: a touch picks the first visible, enabled item whose touch area holds it,
/// whatever the items' own position and size.
/// </summary>
public class FLMenu : CCMenu
{
	public static new FLMenu menuWithItems(params CCMenuItem[] items)
	{
		return menuWithArray(NSArray.arrayWithObjects(items));
	}

	public static new FLMenu menuWithArray(NSArray arrayOfItems)
	{
		FLMenu menu = GameObjectExtension.Instantiate<FLMenu>(false);
		menu.initWithArray(arrayOfItems);
		return menu;
	}

	protected override CCMenuItem itemForTouch(UITouch touch)
	{
		Vector2 touchLocation = CCDirector.sharedDirector().convertToGL(touch.locationInView(touch.view));

		foreach (FLMenuItem item in this.children)
		{
			if (item.visible() && item.enabled && item.containsTouchLocation(touchLocation))
				return item;
		}
		return null;
	}
}
