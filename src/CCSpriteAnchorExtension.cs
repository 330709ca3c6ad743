using UnityEngine;
using ApplicationServices;
using Cocos2D;

/// <summary>
/// anchorTo pins a sprite to an edge or corner of the screen as the main camera shows it (from
/// BottomEdge to TopEdge in height): the sprite's anchor point becomes the matching point of its
/// box, placed on that point of the screen and moved by the offset. For example, MiddleLeft on a
/// 1024x768 screen puts the middle of the sprite's left side at (0, 384); LowerRight with offset
/// (-8, 8) puts its lower right corner at (1016, 8). The parent is taken to lie at the screen's
/// origin.
/// </summary>
public static class CCSpriteAnchorExtension
{
	public static void anchorTo(this CCSprite sprite, tk2dBaseSprite.Anchor anchor)
	{
		anchorTo(sprite, anchor, 0, 0);
	}

	public static void anchorTo(this CCSprite sprite, tk2dBaseSprite.Anchor anchor, float offsetX, float offsetY)
	{
		// The anchors run lower, middle, upper rows of left, centre, right.
		float x = ((int)anchor % 3) * 0.5f;
		float y = ((int)anchor / 3) * 0.5f;
		float bottom = tk2dCameraSetupForCc2d.BottomEdge;
		float top = tk2dCameraSetupForCc2d.TopEdge;
		CGSize winSize = CCDirector.sharedDirector().winSize();

		sprite.anchorPoint = CGPointExtension.ccp(x, y);
		sprite.position = CGPointExtension.ccp(x * winSize.width + offsetX, bottom + y * (top - bottom) + offsetY);
	}
}
