/*
 * Shows a loading screen between two scenes: a bee flies onto a faded-in background with a random
 * fact, the old scene's caches are purged, an optional Chartboost interstitial may be shown, and
 * the bee flies off once the next scene is built. sceneTransitionTo starts it by placing a fresh
 * layer in its own scene and storing it in Instance. From there onEnter leads to onEnterDelayed
 * and transitionIn, then to onTransitionInComplete. That path ends in loadNextScene, either after
 * a fixed delay or after the interstitial is dismissed, and then runs transitionOut and
 * runNextScene. The steps share the sprite fields, leftToRight, NextSceneClassName and the
 * isTransitionAdOrCrossPromoOpen flag.
 */
using System;
using ApplicationServices;
using Foundation;
using Cocos2D;
using ObjectAL;
using UnityEngine;

public class BeeLeaderTransitionLayer : CCLayerColor
{
	/// <summary>
	/// Called with no arguments at the start of transitionOut, after the next scene has been built
	/// and before the bee starts to leave.
	/// </summary>
	public Action onLoadComplete;
	
	/// <summary>
	/// Built lazily by getTransitionLayerTextures and handed to the texture cache in cleanUpRDI.
	/// </summary>
	private NSArray transitionLayerTextures;
	
	/// <summary>
	/// Assigned nowhere in the code shown; the scene name that is actually used is kept in
	/// NextSceneClassName.
	/// </summary>
	[SerializeField]
	private string nextSceneClassName_;
	
	/// <summary>
	/// Filled by loadNextScene through reflection and passed to the director in runNextScene.
	/// </summary>
	[SerializeField]
	private CCScene nextScene;
	
	[SerializeField]
	private CGSize screenSize;
	/// <summary>
	/// Width is half the window width. Height is the midpoint between the camera's bottom and top
	/// edges, so layouts follow the camera and not the raw window height.
	/// </summary>
	[SerializeField]
	private CGSize halfScreenSize;
	
	/// <summary>
	/// True when a next level id is set. The bee then enters from the left edge and leaves at the
	/// right, and otherwise the whole bee holder is mirrored and the path is reversed.
	/// </summary>
	[SerializeField]
	private bool leftToRight;
	
	[SerializeField]
	private CCSprite background;
	/// <summary>
	/// Parent node for the bee and its shadow, so moving or mirroring it carries both.
	/// </summary>
	[SerializeField]
	private CCNode beeHolder;
	[SerializeField]
	private CCSprite bee;
	[SerializeField]
	private CCSprite beeShadow;
	/// <summary>
	/// Shared by the bee and its shadow. Frame index 1 is used as the resting pose whenever the
	/// wing loop is stopped.
	/// </summary>
	[SerializeField]
	private CCAnimation beeAnimation;
	[SerializeField]
	private CCLabelBMFont fact;
	[SerializeField]
	private CCLabelBMFont factShadow;
	
	// AdStuffVars
	private bool isTransitionAdOrCrossPromoOpen = false;
	
	// AudioVars
	[SerializeField]
	private ALBuffer interfaceSoundBuffer;
	[SerializeField]
	private ALChannelSource interfaceSoundChannel;
	
	/// <summary>
	/// Incremented on every initWithColor and set back to zero only by resetSessionTransitionCount.
	/// An interstitial is only tried while it is above zero.
	/// </summary>
	private static int sessionTransitionCount = 0;
	
	/// <summary>
	/// Set by sceneTransitionTo and cleared in dealloc, so it refers to the layer of the transition
	/// in progress.
	/// </summary>
	public static BeeLeaderTransitionLayer Instance 
	{ 
		get; 
		private set; 
	}
	
	public static BeeLeaderTransitionLayer node()
	{
		return GameObjectExtension.Instantiate<BeeLeaderTransitionLayer>(false);
	}
	
	/// <summary>
	/// Creates the layer and runs initWithColor on it, which also changes the global game state and
	/// bumps the session count.
	/// </summary>
	public static BeeLeaderTransitionLayer layerWithColor(ccColor4B color)
	{
		BeeLeaderTransitionLayer node = BeeLeaderTransitionLayer.node();
		node.initWithColor(color);
		return node;
	}
	
	/// <summary>
	/// Records the background, fact and every bee animation frame texture on first use. Later calls
	/// return the same list without rebuilding it.
	/// </summary>
	private NSArray getTransitionLayerTextures()
	{
		if(transitionLayerTextures == null)
		{
			transitionLayerTextures = NSArray.array();
			transitionLayerTextures.addObject(background.texture);
			transitionLayerTextures.addObject(fact.texture);
			foreach(CCAnimationFrame value in beeAnimation.frames)
			{
				transitionLayerTextures.addObject(value.spriteFrame.texture);
			}
		}
		return transitionLayerTextures;
	}
	
	/// <summary>
	/// Runs once the bee has arrived. It passes the layer's textures to the texture cache, then
	/// loads the "Blank" level, unloads unused assets and forces a garbage collection while the
	/// screen shows only this layer.
	/// </summary>
	private void cleanUpRDI()
	{
		CCTextureCache.sharedTextureCache().removeAllTextures(getTransitionLayerTextures());
		Application.LoadLevel("Blank");
		Resources.UnloadUnusedAssets();
		GC.Collect();
	}
	
	public string NextSceneClassName { get; set; }

	// static Change Scene method
	public static void sceneTransitionTo(string sceneClassName)
	{
		// An unknown name is logged and ignored, so the current scene stays on screen and no layer
		// is created.
		Type class_ = NSObjCRuntime.NSClassFromString(sceneClassName);
		
		if(class_ == null)
		{
			ccMacros.CCLOG(string.Format("Transition error, requested scene '{0}' does not exist!", sceneClassName), new object[0]);
			return;
		}
		
		CCScene scene = CCScene.node();
		
		BeeLeaderTransitionLayer.Instance = BeeLeaderTransitionLayer.layerWithColor(Constants.TRANSITION_BG_COLOUR);
		BeeLeaderTransitionLayer.Instance.NextSceneClassName = sceneClassName;
		scene.addChild(BeeLeaderTransitionLayer.Instance);
		// Puts the layer on the same render layer as the tk2dExUICamera object so that camera
		// draws it.
		BeeLeaderTransitionLayer.Instance.setLayerRecursive(tk2dExUICamera.Instance.gameObject.layer);
		
		CCDirector.sharedDirector().replaceScene(scene);
	}

	public static void resetSessionTransitionCount()
	{
		sessionTransitionCount = 0;
	}

	/// <summary>
	/// Marks the global game state as Transition and counts this transition for the session.
	/// </summary>
	protected override void initWithColor(ccColor4B color)
	{
		base.initWithColor(color);
		
		ccMacros.CCLOG("Transition init", new object[0]);
		
		BeeLeaderGlobal.sharedInstance().gameState = BeeLeaderGameState.Transition;
		BeeLeaderTransitionLayer.sessionTransitionCount++;
	}

	public override void onEnter()
	{
		ccMacros.CCLOG("Transition onEnter", new object[0]);
		// The build-up is deferred out of onEnter through schedule, so it runs after the layer is
		// already in the scene.
		this.schedule(onEnterDelayed);
		base.onEnter();
	}
	
	public void onEnterDelayed()
	{
		// Adding 10000 to the layer's order of arrival keeps it drawn above any sibling in its
		// parent.
		parent.reorderChild(this, (int)orderOfArrival + 10000);
		
		// Memory cleanup	
		ccMacros.CCLOG("Transition *** MEMORY CLEANUP ***", new object[0]);
		// Clears every running action in the director, including any left from the previous scene.
		// The layer's own actions are started only after this point.
		CCDirector.sharedDirector().ActionManager.removeAllActions();
		CCAnimationCache.purgeSharedAnimationCache();
		CCSpriteFrameCache.purgeSharedSpriteFrameCache();
		CCDirector.sharedDirector().purgeCachedData();
		BeeLeaderAudio.sharedInstance().purgeCachedBuffers();
		
		screenSize = CCDirector.sharedDirector().winSize();
		halfScreenSize = CGGeometry.CGSizeMake(screenSize.width / 2f, tk2dCameraSetupForCc2d.BottomEdge + (tk2dCameraSetupForCc2d.TopEdge - tk2dCameraSetupForCc2d.BottomEdge) / 2f);
		
		// A pending level id means the player is heading into gameplay, which picks the
		// left-to-right direction.
		leftToRight = !(BeeLeaderGlobal.sharedInstance().nextLevelId == null);
		
		// Asset Loader Setup
		setupAssetLoader();
		
		createBeeAnimation();
		string newFact = generateFact();

		beeHolder = CCNode.node();
		
		if(PlatformUtils.sharedInstance().isIPhone)
		{
			background = CCSprite.spriteWithFile("transition_bg.png");
			if(PlatformUtils.sharedInstance().isIPhone5)
			{
				// Stretches the background to the wider screen, assuming a 480-point base. For
				// example, a width of 568 gives a scale of about 1.18.
				background.scale = screenSize.width / 480f;
			}
			
			// Starts on frame index 1, the same resting frame that stopAnimatingBee restores.
			bee = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)beeAnimation.frames.objectAtIndex(1)).spriteFrame);
			beeShadow = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)beeAnimation.frames.objectAtIndex(1)).spriteFrame);
			
			fact = CCLabelBMFont.labelWithString(newFact, "FuturaBeeFacts.fnt", 400f, CCTextAlignment.Left);		
			factShadow = CCLabelBMFont.labelWithString(newFact, "FuturaBeeFacts.fnt", 400f, CCTextAlignment.Left);		
		}
		else
		{
			background = CCSprite.spriteWithFile("transition_bg.png");
			
			if(PlatformUtils.sharedInstance().isOSX)
			{
				background.scale = screenSize.width / BeeLeader.BEELEADER_OSX_ORIGINAL_LAYOUT_WIDTH;
			}
			else
				background.scale = ((screenSize.width / screenSize.height) > 1.334f)? 1.07f : 1.2f;
			
			bee = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)beeAnimation.frames.objectAtIndex(1)).spriteFrame);
			beeShadow = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)beeAnimation.frames.objectAtIndex(1)).spriteFrame);
			
			fact = CCLabelBMFont.labelWithString(newFact, "FuturaBeeFacts.fnt", 800f, CCTextAlignment.Left);		
			factShadow = CCLabelBMFont.labelWithString(newFact, "FuturaBeeFacts.fnt", 800f, CCTextAlignment.Left);		
		}
		
		// Positioning
		background.position = CGPointExtension.ccp(halfScreenSize.width, halfScreenSize.height);
		
		// Bottom-centre anchor, with content sized to the bee, so the holder's position marks
		// where the bee stands.
		beeHolder.anchorPoint = CGPointExtension.ccp(0.5f, 0f);
		beeHolder.setContentSize(bee.contentSize());
		
		bee.position = CGPointExtension.ccp(bee.contentSize().width / 2f, bee.contentSize().height / 2f);
		
		// Top-centre anchor, so a fact with extra lines grows downward from its position.
		fact.anchorPoint = CGPointExtension.ccp(0.5f, 1f);
		factShadow.anchorPoint = CGPointExtension.ccp(0.5f, 1f);
		
		beeShadow.color = ccColor3B.ccBLACK;
		beeShadow.opacity = 64;
		
		factShadow.color = ccColor3B.ccBLACK;
		factShadow.opacity = 64;
		
		if(PlatformUtils.sharedInstance().isIPhone)
		{
			beeHolder.position = CGPointExtension.ccp(
				leftToRight ? (0f - bee.contentSize().width) : screenSize.width + bee.contentSize().width, halfScreenSize.height + 20f);
			beeShadow.position = CGPointExtension.ccpAdd(bee.position, Constants.BEELEADER_TRANSITION_SHADOW_OFFSET_IPHONE);
			
			fact.position = CGPointExtension.ccp(halfScreenSize.width, halfScreenSize.height);		
			factShadow.position = CGPointExtension.ccpAdd(fact.position, Constants.BEELEADER_TRANSITION_SHADOW_OFFSET_IPHONE);						
		}
		else
		{
			float beeStartX = leftToRight ? (0f - bee.contentSize().width) : screenSize.width + bee.contentSize().width;
			beeHolder.position = CGPointExtension.ccp(beeStartX, halfScreenSize.height + 40f);
			beeShadow.position = CGPointExtension.ccpAdd(bee.position, Constants.BEELEADER_TRANSITION_SHADOW_OFFSET_IPAD);
			
			// Offsets the fact by half its width and its full height from the centre point on this
			// branch.
			fact.position = CGPointExtension.ccp(halfScreenSize.width - fact.contentSize().width / 2f, halfScreenSize.height - fact.contentSize().height);		
			factShadow.position = CGPointExtension.ccpAdd(fact.position, Constants.BEELEADER_TRANSITION_SHADOW_OFFSET_IPAD);			
		}
		
		animateBee();

		addChild(background);
		addChild(beeHolder);
		beeHolder.addChild(beeShadow);
		beeHolder.addChild(bee);
		addChild(factShadow);
		addChild(fact);
		
		if(!leftToRight)
		{
			// Mirrors the bee and shadow together, so a bee flying right to left faces its
			// direction of travel.
			beeHolder.scaleX = -1f;
		}

		// Ensure correct ordering for 2nd iteration of transition layer - have to wait until the factShadow is re-ordered
		reorderChild(fact, (int)factShadow.orderOfArrival + 10);

		restoreAssetLoader();
		
		transitionIn();
		
		// The dismissal handler is subscribed here and unsubscribed in onExit, so it only listens
		// while the layer is on stage.
		initChartboost();
		initAudio();
	}
	
	public override void onExit()
	{
		ccMacros.CCLOG("Transition onExit", new object[0]);
		cleanupChartboost();
		cleanupAudio();
		base.onExit();
	}
	
	public override void dealloc()
	{
		ccMacros.CCLOG("Transition dealloc", new object[0]);
		// The textures are read before the sprites are removed, so they can still be evicted from
		// the texture cache afterwards.
		CCTexture2D backgroundTexture = background.texture;
		CCTexture2D factTexture = fact.texture;
		background.removeFromParentAndCleanup(true);
		fact.removeFromParentAndCleanup(true);
		factShadow.removeFromParentAndCleanup(true);
		bee.removeFromParentAndCleanup(true);
		beeShadow.removeFromParentAndCleanup(true);
		beeHolder.removeFromParentAndCleanup(true);
		destroyBeeAnimation();
		CCTextureCache.sharedTextureCache().removeTexture(backgroundTexture);
		CCTextureCache.sharedTextureCache().removeTexture(factTexture);
		
		// Clears the static reference so later code does not reach a torn-down layer.
		BeeLeaderTransitionLayer.Instance = null;

		base.dealloc();
	}
	
	public void setupAssetLoader()
	{
		// Not relevant for unity (setting dynamic asset loader delegate on cocos2d sprite frame cache object)
	}
	
	public void restoreAssetLoader()
	{
		// Not relevant for unity (setting dynamic asset loader delegate on cocos2d sprite frame cache object)
	}

	/// <summary>
	/// The background and fact fade to full opacity over 0.3 s, and the fact shadow fades only to
	/// 64 so it stays translucent. The bee eases in over 0.5 s and then calls
	/// onTransitionInComplete.
	/// </summary>
	public void transitionIn()
	{
		ccMacros.CCLOG("Transition transitionIn", new object[0]);
		
		background.opacity = 0;
		CCAction action = CCFadeIn.actionWithDuration(0.3f);
		background.runAction(action);
		
		fact.opacity = 0;
		CCAction action2 = CCFadeIn.actionWithDuration(0.3f);
		fact.runAction(action2);

		factShadow.opacity = 0;
		CCAction action3 = CCFadeTo.actionWithDuration(0.3f, 64);
		factShadow.runAction(action3);
		
		// Slide the bee onto his destination...
		float xPos = halfScreenSize.width - bee.contentSize().width / 2f * ((!leftToRight)? -1 : 1);
		CCMoveTo moveTo = CCMoveTo.actionWithDuration(0.5f, CGPointExtension.ccp(xPos, beeHolder.position.y));
		CCEaseOut easeOut = CCEaseOut.actionWithAction(moveTo, 3f);
		
		CCCallFunc callFunc = CCCallFunc.actionWithTarget(onTransitionInComplete);
		
		CCSequence sequence = CCSequence.actions(easeOut, callFunc);
		beeHolder.runAction(sequence);
	}
	
	public void onTransitionInComplete()
	{
		ccMacros.CCLOG("Transition onTransitionInComplete", new object[0]);
		
		stopAnimatingBee();
		
		cleanUpRDI();
		
		ccMacros.CCLOG("Transition to game (left to right)? %@", new object[] {((leftToRight)? "YES" : "NO")});
		ccMacros.CCLOG("Transition count for session: %i", new object[] { sessionTransitionCount });
		
		// With no interstitial shown, the next scene loads after 2 s. Otherwise loading waits for
		// the dismissal event.
		bool shownAdOrCrossPromo = false;
		if (sessionTransitionCount <= 0)
		{
			ccMacros.CCLOG("Transition skipping ad or crosspromo!", new object[0]);
		}
		else
		{
			ccMacros.CCLOG("Transition allowed to show ad or crosspromo...", new object[0]);
			shownAdOrCrossPromo = showTransitionAdOrCrossPromo();
		}
		
		if (!shownAdOrCrossPromo)
		{
			performSelector(loadNextScene, 2f);
		}
	}
	
	/// <summary>
	/// Resets the global arrival counter before the new scene's nodes are made, then builds the
	/// scene by calling the public static "scene" method of the named class. Transition out is
	/// skipped while an interstitial is still marked open.
	/// </summary>
	public void loadNextScene()
	{
		ccMacros.CCLOG(string.Format("Transition loading requested scene '{0}'", NextSceneClassName), new object[0]);
		
		CCNode.resetGlobalOrderOfArrival();
		
		Type type = NSObjCRuntime.NSClassFromString(NextSceneClassName);
		System.Reflection.MethodInfo method = type.GetMethod("scene", System.Reflection.BindingFlags.Static | 
			System.Reflection.BindingFlags.Public);
		nextScene = (CCScene)method.Invoke(null, null);	

		if(!isTransitionAdOrCrossPromoOpen)
		{
			transitionOutAfterDelay();
		}
	}
	
	private void transitionOutAfterDelay()
	{
		// Waits 0.1 s before sending the bee off, after the next scene has been built.
		scheduleOnce(transitionOut, 0.1f);		
	}

	/// <summary>
	/// Eases the bee out to one bee width past the far edge over 0.5 s, with the wing loop running
	/// again, and then calls onTransitionOutComplete.
	/// </summary>
	public void transitionOut()
	{
		if(onLoadComplete != null) 
		{
			onLoadComplete();
		}

		ccMacros.CCLOG("Transition transitionOut", new object[0]);
		
		// Slide the bee onto his destination...
		CCMoveTo moveTo = CCMoveTo.actionWithDuration(0.5f, CGPointExtension.ccp(leftToRight ? screenSize.width + bee.contentSize().width : 0f - bee.contentSize().width, beeHolder.position.y));
		CCEaseIn easeIn = CCEaseIn.actionWithAction(moveTo, 3f);
		
		CCCallFunc callFunc = CCCallFunc.actionWithTarget(onTransitionOutComplete);
		
		CCSequence sequence = CCSequence.actions(easeIn, callFunc);
		
		animateBee();
		
		// run the transition out		
		beeHolder.runAction(sequence);
	}
	
	public void onTransitionOutComplete()
	{
		ccMacros.CCLOG("Transition onTransitionOutComplete", new object[0]);
		
		stopAnimatingBee();
		
		runNextScene();
	}
	
	/// <summary>
	/// Swaps the director to the scene built in loadNextScene and starts its update callback.
	/// </summary>
	public void runNextScene()
	{
		ccMacros.CCLOG(string.Format("Transition running requested scene '{0}'", NextSceneClassName), new object[0]);
		CCDirector.sharedDirector().replaceScene(nextScene);
		nextScene.scheduleUpdate();
	}
	
	/// <summary>
	/// Adds frames 1, 2 and 3 and then frame 2 again, making a four-frame back-and-forth wing
	/// cycle. At 1/45 s per frame, one cycle lasts about 0.089 s.
	/// </summary>
	public void createBeeAnimation()
	{
		beeAnimation = CCAnimation.ccAnimation();
		string sheetName = "transition_bee";
		beeAnimation.delayPerUnit = 1f / 45f;
		
		int beeFrames = 3;
		
		// 1 – 3
		for(int i = 1; i <= beeFrames; i++)
		{
			string str = string.Format("{0}_{1}.png", sheetName, i);
			beeAnimation.addSpriteFrameWithFilename(str);
		}

		for(int i = beeFrames - 1; i >= 2; i--)
		{
			string str = string.Format("{0}_{1}.png", sheetName, i);
			beeAnimation.addSpriteFrameWithFilename(str);	
		}
	}
	
	/// <summary>
	/// Drops the animation and evicts the three frame textures from the cache under their file
	/// names.
	/// </summary>
	public void destroyBeeAnimation()
	{
		beeAnimation = null;
		string sheetName = "transition_bee";
		int beeFrames = 3;
		
		// 1 – 3
		for(int i = 1; i <= beeFrames; i++)
		{
			string str = string.Format("{0}_{1}.png", sheetName, i);
			CCTextureCache.sharedTextureCache().removeTextureForKey(str);
		}
	}
	
	/// <summary>
	/// Starts separate endless loops on the bee and its shadow, both tagged 1234, so
	/// stopAnimatingBee can stop exactly these actions.
	/// </summary>
	public void animateBee()
	{
		CCActionInterval action = CCAnimate.actionWithAnimation(beeAnimation);
		
		CCAction action2 = CCRepeatForever.actionWithAction(action);
		action2.tag = 1234;
		
		bee.runAction(action2);
		
		CCAnimate action3 = CCAnimate.actionWithAnimation(beeAnimation);
		CCAction action4 = CCRepeatForever.actionWithAction(action3);
		action4.tag = 1234;
		
		beeShadow.runAction(action4);
	}
	
	public void stopAnimatingBee()
	{
		bee.stopActionByTag(1234);
		bee.setDisplayFrame(((CCAnimationFrame)beeAnimation.frames.objectAtIndex(1)).spriteFrame);
		
		beeShadow.stopActionByTag(1234);
		beeShadow.setDisplayFrame(((CCAnimationFrame)beeAnimation.frames.objectAtIndex(1)).spriteFrame);
	}
	
	/// <summary>
	/// Chooses one message at random from a fixed list. The upper bound passed to
	/// MathUtils.MBRANDOM_0_N is the list count minus one.
	/// </summary>
	public string generateFact()
	{
		NSArray array = NSArray.arrayWithObjects("HONEY BEES POLLINATE\nEVERY THIRD BITE OF\nTHE FOOD WE EAT.",
                                      "IF BEES DIE OUT,\nMAN MAY ONLY HAVE\nFOUR YEARS OF LIFE\nLEFT ON EARTH.",
                                      "HONEY IS THE ONLY FOOD\nTHAT INCLUDES ALL THE\nSUBSTANCES NECESSARY TO\nSUSTAIN LIFE.",
                                      "HONEY BEES ARE THE\nONLY INSECT TO PRODUCE\nFOOD WE EAT.",
		                              "A HONEY BEE'S WINGS BEAT\nAT AROUND 200 BEATS\nPER SECOND.",
                                      "HONEY BEES COMMUNICATE\nWITH EACH OTHER\nBY DANCING.",
                                      "HONEY BEES CAN VISIT\nUP TO 100 FLOWERS\nDURING A COLLECTION TRIP.",
                                      "THERE ARE ABOUT 25,000\nDIFFERENT SPECIES OF BEES\nIN THE WORLD.",
                                      "THERE ARE THREE TYPES\nOF BEE IN EACH COLONY.\nA QUEEN, A WORKER,\nAND A DRONE.",                                                                   
                                      "BEES CAN SEE EVERY\nCOLOUR EXCEPT RED.\nTHEY CAN ALSO SEE\nULTRA-VIOLET COLOURS.",
                                      "HONEY BEES ARE COLD-BLOODED.\nTHEY CAN MAKE HEAT BY\nVIBRATING THEIR BODIES.",
                                      "A QUEEN HONEY BEE\nCAN LIVE FOR 3-4 YEARS.",
		                              "HONEY BEE WORKERS CAN LIVE\nFOR 6-7 WEEKS DURING\nSPRING OR SUMMER.",
                                      "HONEY BEE WORKERS CAN LIVE\nFOR 4-6 MONTHS DURING\nAUTUMN OR WINTER.",
                                      "HONEY BEE DRONES CAN LIVE\nFOR UP TO 4 MONTHS,\nBUT MAY ONLY SURVIVE FOR\nA FEW WEEKS.",
                                      "A HONEY BEE COLONY\nCAN CONTAIN AROUND\n60,000 BEES.",
                                      "HONEY BEE POPULATIONS\nARE IN DECLINE.",
		                              "TIP:\nRETURN NECTAR TO YOUR HIVE\nQUICKLY FOR BONUS HONEY.",
                                      "TIP:\nMORE BEE BUDDIES MEANS\nMORE NECTAR.",
                                      "TIP:\nFIND ALL OF YOUR BEE BUDDIES\nFOR BONUS HONEY.",
                                      "TIP:\nVISIT EVERY FLOWER\nFOR BONUS HONEY.",
                                      "TIP:\nWATCH OUT FOR HORNETS.\nTHEY ARE PESKY!",
                                      "TIP:\nFLY AWAY FROM HORNETS FAST!",
                                      "TIP:\nFIND CLOCKS TO GIVE\nYOU MORE TIME.",
                                      "TIP:\nFILL YOUR HIVES TO\nGAIN HIGHER RANKS.",
                                      "TIP:\nSMASH STUFF OPEN TO\nFIND BONUS HONEY.",                                                                   
                                      "TIP:\nTHERE ARE ALL SORTS OF\nPLACES TO HIDE FROM\nFLYING ENEMIES.",
                                      "TIP:\nFLUFFY WHITE CLOUDS\nARE FRIENDLY AND\nYOU CAN HIDE IN THEM.",
                                      "TIP:\nYOU CAN CONTROL BEE LEADER\nUSING A JOYSTICK, TOUCH\nOR TILT.",
		                              "HELP THE BEES:\nPLANT BEE-FRIENDLY FLOWERS\nAND PLANTS IN YOUR GARDEN.",
                                      "HELP THE BEES:\nAVOID USING CHEMICALS AND\nPESTICIDES IN YOUR GARDEN.",
                                      "HELP THE BEES:\nBUY LOCAL RAW HONEY FROM\nBEEKEEPERS WHO CARE.",
                                      "HELP THE BEES:\nBUY LOCAL ORGANIC FOOD.",
                                      "HELP THE BEES:\nSPREAD THE WORD ABOUT\nTHE PLIGHT OF BEES.",
		                              "SHARE YOUR RANK ONLINE\nFROM THE FLIGHT LOG.\n \nUSE FACEBOOK, TWITTER OR EMAIL!",
                                      "PLEASE TELL YOUR FRIENDS\nABOUT BEE LEADER.\n \nTHANKS :)",
                                      "HONEY TASTES GOOD!",
                                      "HONEY IS SWEET!",
		                              "HAVE A SWEET TIME!",
                                      "HONEY ON TOAST IS YUMMY!",
                                      "HONEY = SWEET AS!",
                                      "BE FRIENDLY TO BEES!",
                                      "HOME IS WHERE YOUR HONEY IS :)",
                                      "BZZZ BZZZZZ BZZZ, BZZ BZZZZ!",
                                      "BE ALL YOU CAN, BEE!",
		                              "LET US KNOW WHAT YOU THINK!\n \nWWW.FACEBOOK.COM/HIVECRAFTGAMES\nTWITTER: @HIVECRAFTGAMES",
		                              "LET US KNOW WHAT YOU THINK!\n \nTWITTER: @HIVECRAFTGAMES\nWWW.FACEBOOK.COM/HIVECRAFTGAMES",
		                              "CONTACT HIVECRAFT:\n \nWWW.HIVECRAFT.EXAMPLE\nEMAIL: GAME@HIVECRAFT.EXAMPLE",
		                              "CONTACT HIVECRAFT:\n \nEMAIL: GAME@HIVECRAFT.EXAMPLE\nWWW.HIVECRAFT.EXAMPLE",
		                              "MUCH LOVE TO A\nBUSY LITTLE BEE,\nMAYA ROSE PARKER :)",
		                              "MUCH LOVE TO A\nBUSY LITTLE BEE,\nLEO SAM BROOKS :)");
		
		return (string)array.objectAtIndex((int)MathUtils.MBRANDOM_0_N((uint)(array.count() - 1)));	
	}
	
	private void initChartboost()
	{
		Chartboost.didFinishInterstitialEvent += onTransitionAdOrCrossPromoDismissed;
	}
	
	private void cleanupChartboost()
	{
		Chartboost.didFinishInterstitialEvent -= onTransitionAdOrCrossPromoDismissed;
	}
	
	/// <summary>
	/// The cross promo takes priority. A paid ad is tried only when it is missing and the
	/// preferences allow public ads.
	/// </summary>
	private bool showTransitionAdOrCrossPromo()
	{
		if (showTransitionCrossPromo()) 
		{
			ccMacros.CCLOG("Transition showing crosspromo!", new object[0]);
			return true;
		}
		else if (ApplicationPreferences.sharedInstance().showPublicAds && showTransitionAd()) 
		{
			ccMacros.CCLOG("Transition showing ad!", new object[0]);
			return true;
		}
		return false;
	}
	
	private bool showTransitionCrossPromo()
	{
		// A promo that is ready is shown and marked open. Otherwise one is requested for caching
		// and false is returned, so this transition carries on without it.
		if(ChartboostHelper.sharedInstance().isTransitionCrossPromoAvailable)
		{
			isTransitionAdOrCrossPromoOpen = true;

			Chartboost.showInterstitial("transition crosspromo");
			return true;
		}
		else
		{
			ChartboostHelper.sharedInstance().cacheTransitionCrossPromo();
			return false;
		}
	}
	
	private bool showTransitionAd()
	{
		if(ChartboostHelper.sharedInstance().isTransitionAdAvailable)
		{
			isTransitionAdOrCrossPromoOpen = true;

			Chartboost.showInterstitial("transition ad");
			return true;
		}
		else
		{
			// Requests an ad for caching so a later transition can show one.
			Chartboost.cacheInterstitial("transition ad");
			return false;
		}
	}
	
	/// <summary>
	/// Events with any reason other than "dismiss" are ignored and leave the flag set. A dismissal
	/// clears the flag and restarts loading through the scheduler.
	/// </summary>
	void onTransitionAdOrCrossPromoDismissed (string reason) 
	{
		if(reason != "dismiss")
		{
			return;
		}

		isTransitionAdOrCrossPromoOpen = false;
		this.schedule(loadNextSceneAfterTransitionAdOrCrossPromo);
	}
	
	private void loadNextSceneAfterTransitionAdOrCrossPromo()
	{
		// Waits 2 s before building the next scene, the same pause used when no interstitial is
		// shown.
		scheduleOnce(loadNextScene, 2f);		
	}

	private void initAudio()
	{
		// Preloads the interface effect into a buffer and reuses the shared interface channel from
		// BeeLeaderAudio rather than creating a new one.
		string fullPath = CCFileUtils.sharedFileUtils().fullPathFromRelativePath("interface.wav");

		interfaceSoundBuffer = BeeLeaderAudio.sharedInstance().simpleAudio.preloadEffect(fullPath);
		interfaceSoundChannel = BeeLeaderAudio.sharedInstance().interfaceChannel;
	}
	
	private void playInterfaceSound()
	{
		// Plays the preloaded effect once at full volume and normal pitch, centred. The panned
		// variant below only changes the pan.
		interfaceSoundChannel.play(interfaceSoundBuffer, 1f, 1f, 0f, false);
	}

	private void playInterfaceSoundPanned(float pan)
	{
		interfaceSoundChannel.play(interfaceSoundBuffer, 1f, 1f, pan, false);
	}

	private void cleanupAudio()
	{
	}
}
