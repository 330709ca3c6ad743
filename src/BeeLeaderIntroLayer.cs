/*
 * Shows a fullscreen launch-image splash, then hands off to the menu scene. scene() wraps a new
 * layer in a CCScene. init picks the image by device type and centres it. onEnter schedules
 * loadMenu, which replaces the running scene. dealloc drops the splash texture from both caches.
 */
using System.Collections.Generic;
using Cocos2D;
using UIKit;
using ApplicationServices;
using UnityEngine;

public class BeeLeaderIntroLayer : CCLayer 
{
	protected CCSprite background_;
	
	public CCSprite Background
	{
		get { return background_; }
		set { background_ = value; }
	}
	
	public static new BeeLeaderIntroLayer node()
	{
		return GameObjectExtension.Instantiate<BeeLeaderIntroLayer>(false);
	}

	public static new CCScene scene()
	{
		CCScene scene = CCScene.node();
		
		BeeLeaderIntroLayer layer = BeeLeaderIntroLayer.node();
		scene.addChild(layer);
		
		return scene;
	}
		
	protected override void init ()
	{
		base.init();

		CGSize winSize = CCDirector.sharedDirector().winSize();
		
		if (UIDevice.UI_USER_INTERFACE_IDIOM() == UIUserInterfaceIdiom.Phone)
		{
			// load portrait mode splash screen and rotate by 90 degrees
			if (PlatformUtils.sharedInstance().isIPhone5) // iPhone 5 or up
			{
				Background = CCSprite.spriteWithFile("Default-568h@2x.png");
			}
			else // iPhone 4 - Classic
			{
				Background = CCSprite.spriteWithFile("Default~iphone.png");
			}
			
			// Only the phone images get this turn, so a portrait file can fill the landscape
			// window; the iPad file is used as it is.
			background_.rotation = -90;
		}
		else // iPad
		{
			// iPad mode landscape
			Background = CCSprite.spriteWithFile("Default-Landscape.png");
		}
		
		background_.position = CGPointExtension.ccp(winSize.width / 2, winSize.height / 2);
		
		// splash artwork is a fullscreen image so put it behind everything
		Vector3 pos = background_.transform.position;
		pos.z = 100;
		background_.transform.position = pos;
		
		addChild(background_);
	}
	
	public override void onEnter ()
	{
		base.onEnter();
		// Zero delay defers the scene swap to the next scheduler run, so replaceScene is not
		// called from inside this layer's own onEnter.
		scheduleOnce(loadMenu, 0);
	}
	
	void loadMenu()
	{
		// load menu
		ccMacros.CCLOG("BeeLeaderIntroLayer load menu");
		CCDirector.sharedDirector().replaceScene(BeeLeaderMenuLayer.scene());
	}
	
	public override void dealloc ()
	{
		// Read the texture first, since once Background is set to null, background_ can no longer
		// give it.
		CCTexture2D texture = background_.texture;
		
		Background = null;
		CCTextureCache.sharedTextureCache().removeTexture(texture);
		tk2dSpriteDataCache.Instance.Remove(texture);

		base.dealloc ();
	}
}
