/*
 * Builds and runs the game's main menu as a ring of screens placed around a circular world, and a
 * spring-driven camera rotates the world so one screen faces the viewer. init sizes the ring from
 * the number of available level groups and builds five fixed screens plus one per level group,
 * each stored as a BeeLeaderMenuScreenData in screenData. Arrow buttons, keys, the mouse wheel and
 * touch drags set a destination angle. update then advances currentAngle toward it, and
 * onTransitionComplete animates the level hives' honey fill. The flight log screen also drives a
 * screenshot-and-share flow that pauses the director until sharing completes.
 */
using System.Collections;
using Foundation;
using UnityEngine;
using ObjectAL;
using Cocos2D;
using static Cocos2D.CGPointExtension;
using UIKit;
using GameKit;

using System;
using ApplicationServices;

public class BeeLeaderMenuLayer : CCLayer, GameKitHelperProtocol, UIActionSheetDelegate
{
	/// <summary>
	/// Set in init and cleared in dealloc, so currentMenuLayer returns null while no menu layer is
	/// alive.
	/// </summary>
	private static BeeLeaderMenuLayer sharedInstanceMenuLayer_ = null;
		
	/// <summary>
	/// World width of one screen slice when the screen is 480 points wide; createMainMenu and
	/// createScreen scale it by screenSize.width / 480.
	/// </summary>
	protected const float BEELEADER_MENU_SCREEN_SLICE_WIDTH = 512.0f;
	/// <summary>
	/// Base y position of the share button, divided by the screen-node scale in OnWindowResize so
	/// the button keeps the same on-screen offset.
	/// </summary>
	const int ShareButtonOffset = 50;

	CCSprite shareButtonSprite;
	CCSprite shareButtonSpriteSelected;

	/// <summary>
	/// Fixed step of the menu tick. It also caps dt in update, and updateDrag uses it to turn one
	/// move's distance into a per-second velocity.
	/// </summary>
	const float MenuUpdateInterval = 1.0f / 60.0f;
	/// <summary>
	/// Fixed-step driver fed with Unity's frame time in Update; it calls updateMenuAction once per
	/// 1/60 s step.
	/// </summary>
	CustomFixedUpdate m_Update;

	[SerializeField] CGSize screenSize;
	[SerializeField] CGSize halfScreenSize;
	[SerializeField] Levels levels;
	[SerializeField] Stats stats;
	[SerializeField] Rank rank;
	[SerializeField] BLCamera blCamera;
	[SerializeField] float cameraRadius;
	[SerializeField] float cameraTangentAngle;
	[SerializeField] float cameraZoom;
	[SerializeField] Vector2 cameraTargetPosition;
	[SerializeField] Vector2 cameraVelocity;
	[SerializeField] float worldCircumference;
	[SerializeField] float worldRadius;
	[SerializeField] int screenCount;
	[SerializeField] float screenAngleSize;
	/// <summary>
	/// One BeeLeaderMenuScreenData per screen, in ring order: credits, settings, flight_log, title,
	/// instructions, then the level groups in LevelGroupOrder.
	/// </summary>
	[SerializeField] NSArray screenData;
	[SerializeField] int currentScreenIndex;
	[SerializeField] float screenRadius;
	/// <summary>
	/// Angle in degrees that the camera currently faces; transitions and drags change it and
	/// updateCamera follows it.
	/// </summary>
	[SerializeField] float currentAngle;
	[SerializeField] float destinationAngle;
	/// <summary>
	/// Signed degrees per second; the sign picks the direction of travel toward destinationAngle.
	/// </summary>
	[SerializeField] float transitionSpeed;
	[SerializeField] bool isTransitioning;
	/// <summary>
	/// True only for the first move after the menu opens, which uses a slower speed and delays the
	/// background tint by one second.
	/// </summary>
	[SerializeField] bool isInitialTransition;
	[SerializeField] bool isDragging;
	/// <summary>
	/// The one touch being tracked for a drag; touches in moved and ended events are matched to it
	/// by reference.
	/// </summary>
	UITouch dragTouch;
	[SerializeField] Vector2 prevDragLocation;
	/// <summary>
	/// Horizontal drag speed in points per second, taken from the last move only; endDrag uses it
	/// to project where the drag would coast to.
	/// </summary>
	[SerializeField] float dragVelocity;
	[SerializeField] FLMenuItem shareMenuItem;
	[SerializeField] CCSprite rankBee;
	[SerializeField] CCSprite rankBeeShadow;
	[SerializeField] CCAnimation rankBeeAnimation;
	[SerializeField] CCSprite rankBeeBlinkSprite;
	[SerializeField] Stamina rankBeeBlinkStamina;
	[SerializeField] bool rankBeeBlinkPaused;
	[SerializeField] CCSprite flightLogFooter;
	[SerializeField] CCSprite rankStarGlow;
	[SerializeField] FLMenuItem gameControlsMenuItem;
	[SerializeField] NSArray gameControlTypes;
	[SerializeField] CCSprite gameControlsSprite;
	[SerializeField] CCSprite gameControlsSelectedSprite;
	[SerializeField] CCSprite gameCenterLeaderboardSprite;
	[SerializeField] CCSprite gameCenterLeaderboardSelectedSprite;
	[SerializeField] CCSprite gameCenterAchievementsSprite;
	[SerializeField] CCSprite gameCenterAchievementsSelectedSprite;
	[SerializeField] CCNode centreHolder;
	[SerializeField] CCLayerGradient gradientBackground;
	[SerializeField] CCNode worldHolder;
	[SerializeField] CCDonut sky;
	[SerializeField] CCSpriteBatchNode navMenuSpriteBatchNode;
	[SerializeField] CCSprite leftArrow;
	[SerializeField] CCSprite rightArrow;
	[SerializeField] CCSprite leftArrowSelected;
	[SerializeField] CCSprite rightArrowSelected;
	/// <summary>
	/// Honey fill sprites of every hive that createLevelMenuItemSlotHolderNode builds; fillHives,
	/// drainHives and stopHivesFillingOrDraining walk this list.
	/// </summary>
	[SerializeField] NSArray hivesHoney;
	[SerializeField] int currentInstructionsPage;
	[SerializeField] CCSprite instructionsText;
	[SerializeField] CCSprite instructionsImages;
	[SerializeField] CCSprite instructionsIndicators;
	[SerializeField] bool isSharing;
	[SerializeField] int shareDelayFrame;
	[SerializeField] bool isMoreAppsOpen;
	[SerializeField] bool shouldLogRatingEvent;
	[SerializeField] bool shouldPromptForRatingIfConditionsSatisified;
	[SerializeField] ALBuffer interfaceSoundBuffer;
	[SerializeField] ALChannelSource interfaceSoundChannel;
	[SerializeField] SimpleSoundEffect bonusSoundEffect;
	[SerializeField] bool playBonusSoundEffect;
	/// <summary>
	/// CentreNode of every screen that was built; OnWindowResize rescales these together.
	/// </summary>
	NSArray screenNodes = NSArray.array();

	protected override void Awake ()
	{
		base.Awake();
		// Created here instead of in init, so the fixed-step driver exists before the first Unity
		// Update reaches it.
		m_Update = new CustomFixedUpdate(MenuUpdateInterval, updateMenuAction);
	}

	void updateMenuAction()
	{
		// The fixed-step driver can fire before the layer enters or after it exits; the menu tick
		// only runs while the node is running.
		if (isRunning) {
			update(MenuUpdateInterval);
		} 
	}

	void Update()
	{
		// Input is read once per Unity frame, before the fixed steps, so a key press is handled
		// even on a frame that runs no menu tick.
		handleTempKeyboardMouseInput();
		m_Update.Update(Time.deltaTime);
	}

	float mouseWheelDelta;
	void handleTempKeyboardMouseInput()
	{
		// While node input is globally off, keys and the wheel are ignored, just as touches would
		// be.
		if (!CCNode.ReceiveInput)
		{
			return;
		}

		// mouseWheelDelta is a field, so when no mouse is present it keeps its last value, which
		// starts at zero.
		if (Input.mousePresent) {
			mouseWheelDelta = Input.GetAxis("Mouse ScrollWheel");
		}

		// Wheel up maps to the left button and wheel down to the right. The else makes one frame
		// move at most one screen, and onLeftPressed and onRightPressed themselves ignore input
		// while IsBusy.
		if ( Input.GetKeyDown(KeyCode.LeftArrow) || 
		     Input.GetKeyDown(KeyCode.A) ||
		    mouseWheelDelta > 0f) {
			onLeftPressed(null);
		} else {
			if ( Input.GetKeyDown(KeyCode.RightArrow) || 
			    Input.GetKeyDown(KeyCode.D) ||
			    mouseWheelDelta < 0f) {
				onRightPressed(null);
			}
		}


		// Debug builds only: holding Left Control and pressing End unlocks every level and reloads
		// this menu scene, so the hives and locks are rebuilt from the new state.
		if (Debug.isDebugBuild && Input.GetKey(KeyCode.LeftControl) && Input.GetKeyDown(KeyCode.End))
		{
			Levels.sharedInstance().unlockAllLevels(true);
			// Setting isTransitioning first makes IsBusy true, so no further input is handled
			// during the scene change.
			isTransitioning = true;

			BeeLeaderAudio.sharedInstance().fadeTrackAndStop();
			BeeLeaderTransitionLayer.sceneTransitionTo("BeeLeaderMenuLayer");
		}
	}

	// this is a desktop only, window resize method
	void OnWindowResize(int newWidth, int newHeight, float newAspectRatio)
	{
		// The original aspect ratio is taken from the director's pixel size, and every adjustment
		// below scales with the difference from it.
		var size = CCDirector.sharedDirector().winSizeInPixels();
		float origAspectRatio = size.width / CCDirector.sharedDirector().winSizeInPixels().height;

		// Each terrain donut is lifted by 70 points and widened by 1/25 for each unit of
		// aspect-ratio change. For example, a difference of 0.24 gives a y offset of 16.8 and a
		// scaleX of about 1.0096.
		centreHolder.forEachRecursive<CCDonut>((donut) =>
		{
			// gradients
			donut.transform.parent.localPosition = new Vector3
				(
					0,
					(newAspectRatio - origAspectRatio) * 70f,
					0
				);

			donut.scaleX = (newAspectRatio - origAspectRatio) / 25 + 1;
		});

		var scaleRate = newAspectRatio - origAspectRatio;

		// Screens shrink as the window gets wider than the original ratio: a difference of 0.24
		// gives a scale of 1 - 0.24/2.4 = 0.9.
		float adjusterZ = 1 - scaleRate/2.4f;
		
		foreach (CCNode screenNode in screenNodes)
		{
			screenNode.scale = adjusterZ;
		}
		
		// Dividing by the screen scale keeps the button's visual offset: with scale 0.9 the y
		// becomes 50 / 0.9, about 55.6.
		float offsetY = ShareButtonOffset * (1.0f / adjusterZ);
		
		// The share sprites exist only after createFlightLog has run, so a resize before that
		// point skips this step.
		if (shareButtonSprite != null && shareButtonSpriteSelected != null)
		{
			shareButtonSprite.position = new Vector2(shareButtonSprite.position.x, offsetY);
			shareButtonSpriteSelected.position = shareButtonSprite.position;
		}
	}

	/// <summary>
	/// Adds a purchase button to the given screen. Its sprites sit in ScreenNode, while its menu
	/// goes into BaseNode so touch handling sits outside the sprite batch node.
	/// </summary>
	void SetupTrialModeUI(BeeLeaderMenuScreenData screen, string levelGroupId)
	{
		Debug.Log("Setting up trial mode UI");

		var buyNowSprite = CCSprite.spriteWithSpriteFrameName("menu_purchase_full_button.png");
		var buyNowSelectedSprite = CCSprite.spriteWithSpriteFrameName("menu_purchase_full_button_selected.png");
		
		screen.ScreenNode.addChild(buyNowSprite);
		screen.ScreenNode.addChild(buyNowSelectedSprite);
		
		buyNowSprite.anchorPoint = CGGeometry.CGPointZero;
		buyNowSelectedSprite.anchorPoint = CGGeometry.CGPointZero;
		
		if (PlatformUtils.sharedInstance().isIPhone)
		{
			// iPhone and desktop layouts use separate coordinates, each passed through the
			// matching layout-adjust helper on x.
			buyNowSprite.position = ccp(BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(138), 25);
		}
		else
		{
			buyNowSprite.position = ccp(BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(307), 80);
		}
		
		buyNowSelectedSprite.position = buyNowSprite.position;
		
		// The group's index in LevelGroupOrder is looked up, and the id read back from that index
		// is stored as the item's userData.
		var levelGroup = levels.LevelGroupOrder.indexOfObject(levelGroupId);

		// Pressing the button runs OnTrialModeUnlock with this item.
		var menuItem = FLMenuItem.itemWithNormalSprite(buyNowSprite, buyNowSelectedSprite, this, OnTrialModeUnlock);
		menuItem.userData = levels.LevelGroupOrder.objectAtIndex(levelGroup);
		menuItem.sizeOffset = ccp(16, 16);
		
		var shareMenu = FLMenu.menuWithItems(new CCMenuItem[] {menuItem});
		shareMenu.ignoreAnchorPointForPosition = false;
		shareMenu.anchorPoint = ccp(0, 0);
		shareMenu.position = ccp(0, 0);
		screen.BaseNode.addChild(shareMenu);
	}
	
	void OnTrialModeUnlock(object menuItem)
	{
		Debug.Log("Attempting to unlock trial mode");
		
		playInterfaceSound();
		// The purchase result is not handled here; OnFullGamePurchased is the entry point that
		// rebuilds the menu afterwards.
		TrialUtility.PurchaseFullGame();
	}

	public void OnFullGamePurchased()
	{
		ReloadMenuOnTrialModeUnlock();
	}

	private void ReloadMenuOnTrialModeUnlock()
	{
		Debug.Log("Reloading menu on trial mode unlock");
		
		// Skipped while a scene change or screen move is already in progress, so the reload is
		// never started twice.
		if (isTransitioning) {
			return;
		}
		// Touch is disabled and isTransitioning is set before the scene change, so the old menu
		// takes no more input while it fades out.
		isTouchEnabled = false;
		isTransitioning = true;
		
		BeeLeaderAudio.sharedInstance().fadeTrackAndStop();
		// Transitioning to this same layer's scene rebuilds every screen, so the trial UI and
		// locks match the purchased state.
		BeeLeaderTransitionLayer.sceneTransitionTo("BeeLeaderMenuLayer");
	}

	public bool IsBusy
	{
		get
		{
			// Any of these states blocks the arrow, level, share, settings and instructions
			// buttons, and blocks new drags.
			return isTransitioning || isDragging || isSharing || isMoreAppsOpen;
		}
	}

	/// Class method to create a BeeLeaderMeuLayer object inside of a scene
	public static CCScene scene ()
	{
		// Wraps a new menu layer in a new scene so the transition layer can present it by name.
		CCScene s = CCScene.node ();
		BeeLeaderMenuLayer l = node();
		s.addChild (l);
		return s;
	}
	
	public static BeeLeaderMenuLayer currentMenuLayer ()
	{
		return sharedInstanceMenuLayer_;
	}
	
	/// CCLayer static constructor
	public static new BeeLeaderMenuLayer node ()
	{
		return GameObjectExtension.Instantiate<BeeLeaderMenuLayer>(false);
	}

	
	/// Constructor, intializes everything for the main menu UI
	protected override void init ()
	{
		// Runs the base initialisation first so the node exists before children are added.
		base.init ();

		// Member var init
		sharedInstanceMenuLayer_ = this;
		
		ccMacros.CCLOG ("Menu init", new object[0]);

		BeeLeaderGlobal.sharedInstance ().gameState = BeeLeaderGameState.Menu;
		
		screenSize = CCDirector.sharedDirector ().winSize ();
		halfScreenSize = CGGeometry.CGSizeMake (screenSize.width / 2, screenSize.height / 2);
		ccMacros.CCLOG (System.String.Format ("Menu screen {0}w x {1}h points", screenSize.width, screenSize.height), new object[0]);
		
		// Setup asset loader
		setupAssetLoader ();
		
		// Levels
		levels = Levels.sharedInstance ();
		ccMacros.CCLOG (System.String.Format ("Menu all levels fill perc = {0}", levels.getGlobalFillPerc ()), new object[0]);
		
		// Stats
		stats = Stats.sharedInstance ();

		// Rank
		rank = Rank.sharedInstance ();

		// Application
		updateApplication ();
		
		// Audio
		initAudio ();
		
		// Main menu
		createMainMenu ();

		// Enable touch enabled
		isTouchEnabled = true;
		
		// Restore asset loader
		restoreAssetLoader ();
		
		ccMacros.CCLOG ("Menu init done!", new object[0]);

		// Window resize listener
		CCDirector.sharedDirector().AddWinResizeListener(new CCDirector.OnWindowResize(OnWindowResize));
		CCDirector.sharedDirector().ForceWindowSizeUpdate();

		ApplicationPreferences.sharedInstance ().ResetScreenSleepTimeout ();
	}
	
	public override void onEnter ()
	{
		ccMacros.CCLOG ("Menu onEnter", new object[0]);
		
		// Enter
		var trackFile = "";
		// The track depends on whether a previous level id is set, so the menu music differs
		// between a fresh launch and a return from a game.
		if (BeeLeaderGlobal.sharedInstance ().LastLevelId != null) {
			trackFile = "BeeLeaderLite.mp3";
		} else {
			trackFile = "BeeLeader.mp3";
		}
		BeeLeaderAudio.sharedInstance ().playTrack (CCFileUtils.sharedFileUtils ().fullPathFromRelativePath (trackFile), true, false, -1, 1.0f);
		updateGameCenter ();

		// Offline share items are flushed on each entry, before the share notification observers
		// are registered.
		SHK.flushOfflineQueue ();

		initSharekitNotifications ();
		
		// Chartboost
		initChartboost ();
		
		// Call update once immediately on entry
		update (0);
		
		// Schedule update
		scheduleUpdate ();

		base.onEnter();

		// The layer's own schedule is kept only when the running scene's first child carries a
		// BeeLeaderIntroLayer; otherwise ticks come only from the fixed-step driver in Update,
		// which calls update while the node is running.
		if (((CCLayer)CCDirector.sharedDirector().RunningScene.children[0]).gameObject.GetComponent<BeeLeaderIntroLayer>() == null) {
			unscheduleUpdate();
		}
	}
	
	public override void onExit ()
	{
		ccMacros.CCLOG ("Menu onExit", new object[0]);
		
		// Cleanup chartboost
		cleanupChartboost ();
		
		// Cleanup sharekit
		cleanupSharekitNotifications ();
		
		// Cleanup GameKit
		if (ApplicationPreferences.sharedInstance ().useGameCenter) {
			ccMacros.CCLOG ("Menu not using GameKitHelper", new object[0]);
			var gameKitHelper = GameKitHelper.sharedInstance ();
			if (gameKitHelper.Delegate == (GameKitHelperProtocol)this) {
				gameKitHelper.Delegate = null;
			}
		}
		
		base.onExit ();
	}
	
	public override void dealloc ()
	{
		ccMacros.CCLOG ("Menu dealloc", new object[0]);
		
		// Cleanup audio
		cleanupAudio ();
		
		// Cleanup main menu
		destroyMainMenu ();
		
		// Member var cleanup
		sharedInstanceMenuLayer_ = null;

		// Unlisten to window resize
		CCDirector.sharedDirector().RemoveWinSizeListener(new CCDirector.OnWindowResize(OnWindowResize));
		
		base.dealloc ();
	}
	
	void updateApplication ()
	{
		var prefs = ApplicationPreferences.sharedInstance ();
		ccMacros.CCLOG (System.String.Format ("Menu application requires update (version '{0}' to '{1}')? {2}", prefs.oldVersion, prefs.version, prefs.updateRequired ? "YES" : "NO"), new object[0]);
		// On an app update the current rank is saved before the flag is cleared, so this runs once
		// per update.
		if (prefs.updateRequired) {
			rank.saveCurrentRank ();
			prefs.updateRequired = false;
		}
	}
	
	void setupAssetLoader ()
	{
		// Switches the iPad asset suffix to "-hd" while the menu loads its art.
		CCFileUtils.sharedFileUtils ().iPadSuffix = "-hd";
	}
	
	void restoreAssetLoader ()
	{
		// Puts the iPad suffix back to "-ipad" for whatever loads after the menu.
		CCFileUtils.sharedFileUtils ().iPadSuffix = "-ipad";
	}
	
	void createMainMenu ()
	{
		// Add our menu sprite frames
		CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile("menu.plist");
		
		// Sizes
		screenCount = levels.LevelGroupAvailableCount + 5;		// one for each screen
		screenAngleSize = 360.0f / screenCount;
		
		// With a 480-wide screen the slice is 512, and the resolution scale is 1 (0.5 off iPhone).
		// Eight screens give a circumference of 4096 and a world radius of 4096 / 2π, about 651.9.
		var worldScreenSliceSize = Mathf.Round(screenSize.width * (BEELEADER_MENU_SCREEN_SLICE_WIDTH / 480.0f));
		var resolutionScale = worldScreenSliceSize / BEELEADER_MENU_SCREEN_SLICE_WIDTH;	// Since we normalise every screen element to be within 512px at 1x scale, iPad needs scale factor
		if (!PlatformUtils.sharedInstance().isIPhone) {
			resolutionScale *= 0.5f;
		}
		worldCircumference = screenCount * worldScreenSliceSize;
		worldRadius = worldCircumference / (Mathf.PI * 2);
		
		// Screen radius is the radius plus half the height of the screen
		var asteroidDistOffset = resolutionScale * ((PlatformUtils.sharedInstance().isIPhone) ? BEELEADER_MENU_SCREEN_SLICE_WIDTH/4.0f : BEELEADER_MENU_SCREEN_SLICE_WIDTH/2.0f);
		var extraSpaceOnTopOfSlice = (PlatformUtils.sharedInstance().isIPhone) ? 16 : 1;
		// Continuing the example on an iPhone 320 points high: the offset is 128, so the screen
		// radius is floor(651.9 - 64 + 160 + 16) = 763. Each screen's centre sits this far from
		// the world centre.
		screenRadius = Mathf.Floor(worldRadius - (0.5f * asteroidDistOffset) + halfScreenSize.height + extraSpaceOnTopOfSlice);
		
		// Screen data
		screenData = NSArray.arrayWithCapacity(screenCount);
		
		// World
		createWorld ();
		
		// Screens
		screenNodes.addObject(createCredits());
		screenNodes.addObject(createSettings());
		screenNodes.addObject(createFlightLog());
		screenNodes.addObject(createMainTitles());
		screenNodes.addObject(createInstructions());

		// createLevels returns null for groups that are unavailable or empty, so only built level
		// screens are kept for resizing.
		foreach (var node in createLevels())
		{
			if (node != null) {
				screenNodes.addObject(node);
			}
		}

		// Screen positions
		float nodeAngle = 0.0f;
		// The first screen sits at angle 0 and each next one is one slice further in the negative
		// direction: with 45-degree slices, the third screen is at -90 before normalising.
		// BaseNode is rotated to match, converted by WORLD_TO_NODE_ROTATION with a 90-degree
		// offset.
		foreach (BeeLeaderMenuScreenData screen in screenData)
		{
			screen.Angle = MathUtils.normaliseAngleDegs(nodeAngle);
			screen.BaseNode.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(nodeAngle - 90.0f);
			nodeAngle -= screenAngleSize;
		}
		
		// Start at the title screen
		currentScreenIndex = getScreenIndex("title");
		var titleScreen = getScreenData(currentScreenIndex);
		currentAngle = titleScreen.Angle;
		destinationAngle = currentAngle;
		isTransitioning = false;
		transitionSpeed = 0.0f;
		isDragging = false;
		dragTouch = null;
		isSharing = false;
		
		// Camera
		createCamera ();
		
		// A fade time of zero applies the title colours at once, with no action.
		tintGradientBackgroundBottomColourFadeTime(titleScreen.BgGradientTop, titleScreen.BgGradientBottom, 0.0f);
		
		// Init hives
		fillHives();
		
		// Check for/jump to defaults screen
		playBonusSoundEffect = false;
		// A new rank takes priority: the menu moves to the flight log with the bonus sound, even
		// if a level was just played.
		if (BeeLeaderGlobal.sharedInstance().lastLevelHasNewRank)
		{
			// Get flight screen
			var idx = getScreenIndex("flight_log");
			
			// Probably is the flight screen
			if (idx >= 0)
			{
				// Play bonus effect
				playBonusSoundEffect = true;

				// Rating
				shouldLogRatingEvent = true;
				
				// Move to it
				isInitialTransition = true;
				// isInitialTransition is set first so this move uses the slower speed and the
				// delayed background tint.
				showScreenForce(idx, false);
			}
		}
		else if (BeeLeaderGlobal.sharedInstance().LastLevelId != null)
		{
			// Get game's level group
			var lg = levels.getLevelGroupIdForLevelId(BeeLeaderGlobal.sharedInstance().lastLevelId);
			
			// Probably a level
			if (lg != null)
			{
				// Get screen index
				var idx = getScreenIndex(lg);
				
				// Move to it
				if (idx >= 0)
				{
					// Do we want to play honey sound
					if (BeeLeaderGlobal.sharedInstance().lastLevelHasNewHighScore)
					{
						playBonusSoundEffect = true;
					}
					
					// Move to it
					isInitialTransition = true;
					showScreenForce(idx, false);
				}
			}
		}
	}

	
	void destroyMainMenu ()
	{
		destroyLevels ();
		destroyInstructions();
		destroyMainTitles ();
		destroyFlightLog();
		destroySettings();
		destroyCredits();
		
		destroyWorld ();
	}
	
	void initAudio ()
	{
		// Interface sound
		var soundFile = "interface.wav";
		// The interface sound is preloaded once here and replayed through the shared interface
		// channel by the two play helpers.
		interfaceSoundBuffer = BeeLeaderAudio.sharedInstance().simpleAudio.preloadEffect(CCFileUtils.sharedFileUtils().fullPathFromRelativePath(soundFile));
		interfaceSoundChannel = BeeLeaderAudio.sharedInstance().interfaceChannel;
		// The bonus effect is built here and played at most once per move, in
		// onTransitionComplete.
		bonusSoundEffect = new SimpleSoundEffect("sparkle_big", 0.9f, 0.9f, 1.0f, 1.0f, -0.2f, 0.2f);
	}
	
	void playInterfaceSound ()
	{
		// Plays centred; the arrow buttons use the panned version so the sound leans toward the
		// pressed side.
		interfaceSoundChannel.play (interfaceSoundBuffer, 1.0f, 1.0f, 0f, false);
	}
	
	void playInterfaceSoundPanned (float pan)
	{
		interfaceSoundChannel.play (interfaceSoundBuffer, 1.0f, 1.0f, pan, false);
	}
	
	void cleanupAudio ()
	{
	}
	
	/// <summary>
	/// Linear search by name in ring order; returns -1 when no screen has that name, which callers
	/// check.
	/// </summary>
	int getScreenIndex (string screenName)
	{
		int i = 0;
		foreach (BeeLeaderMenuScreenData data in screenData)
		{
			if (NSStringExtensions.isEqualToString(data.Name, screenName)) {
				return i;
			}
			
			i++;
		}
		return -1;
	}
	
	/// <summary>
	/// Each screen owns the window from its angle minus half a slice up to, but not including, its
	/// angle plus half a slice. With 45-degree slices, a screen at 90 owns [67.5, 112.5). An angle
	/// in no window gives 0, the first screen.
	/// </summary>
	int getScreenIndexAt (float angle)
	{
		float halfAngle = 0.5f * screenAngleSize;
		int i = 0;
		foreach (BeeLeaderMenuScreenData data in screenData)
		{
			if (angle >= data.Angle - halfAngle && angle < data.Angle + halfAngle) {
				return i;
			}
			i++;
		}
		return 0;
	}
	
	BeeLeaderMenuScreenData getScreenData (int screenIndex)
	{
		// No bounds check here; callers pass indexes from getScreenIndex, getScreenIndexAt or the
		// wrap-around in prevScreen and nextScreen.
		return (BeeLeaderMenuScreenData)screenData.objectAtIndex(screenIndex);
	}
	
	public BeeLeaderMenuScreenData createScreen (string screenName, string terrainImageName)
	{
		// An index of -1 always appends the new screen to the end of the ring.
		return createScreen (screenName, terrainImageName, -1);
	}
	
	public BeeLeaderMenuScreenData createScreen (string screenName, string terrainImageName, int useIndex )
	{
		// Init
		var screen = new BeeLeaderMenuScreenData ();
		
		// Store
		if ( useIndex < 0 || useIndex > screenData.count() - 1 ) {
			screenData.addObject (screen);
		} else {
			screenData.insertObject(screen, useIndex);
		}

		ccMacros.CCLOG(System.String.Format("Menu screen {0} at index {1} (wanted {2})", screenName, screenData.indexOfObject(screen), useIndex), new object[0]);
		
		// Vars
		screen.Name = screenName;
		// Default colours; callers may overwrite them after this returns.
		screen.BgGradientTop = Constants.BEELEADER_MENU_BG_COLOUR_TOP;
		screen.BgGradientBottom = Constants.BEELEADER_MENU_BG_COLOUR_BOTTOM;
		
		// Nodes
		var baseNode = CCNode.node ();
		var centreNode = CCNode.node ();
		var screenNode = CCSpriteBatchNode.batchNodeWithFile ("menu.png");
		
		screen.BaseNode = baseNode;
		screen.CentreNode = centreNode;
		screen.ScreenNode = screenNode;
		
		// Init
		worldHolder.addChild (baseNode);
		// centreNode sits screenRadius above the world centre, and screenNode is shifted by half a
		// screen, so screen art laid out from its bottom-left ends up centred on that point.
		centreNode.position = ccp (0, screenRadius);
		screenNode.position = ccp (-halfScreenSize.width, -halfScreenSize.height);
		
		// Terrain, i.e. background that follows circle of world
		if (terrainImageName != null) {
			// Init
			var tex = CCTextureCache.sharedTextureCache ().addImage (terrainImageName);
			float halfTexHeight = tex.contentSize ().height / 2.0f;
			
			// Recomputed as in createMainMenu so the terrain thickness follows the same scale.
			var worldScreenSliceSize = Mathf.Round(screenSize.width * (BEELEADER_MENU_SCREEN_SLICE_WIDTH / 480.0f));
			var resolutionScale = worldScreenSliceSize / BEELEADER_MENU_SCREEN_SLICE_WIDTH;	// Since we normalise every screen element to be within 512px at 1x scale, iPad needs scale factor
			if (!PlatformUtils.sharedInstance().isIPhone) {
				resolutionScale *= 0.5f;
			}

			halfTexHeight *= resolutionScale;
			
			var donut = CCDonut.donutFromTexture (tex);
			// The wedge spans one slice centred on 90 degrees, with radii of worldRadius plus and
			// minus half the scaled texture height. With 45-degree slices it runs from 112.5 to
			// 67.5 degrees in 30 segments.
			donut.createWedge (worldRadius + (halfTexHeight), worldRadius - (halfTexHeight), 30, 1,
			                   90 + (screenAngleSize) * 0.5f, 
			                   90 - (screenAngleSize) * 0.5f);
			
			screen.BaseNode.addChild (donut);
			
		}
		
		// Add the menu to the base
		baseNode.addChild (centreNode);
		centreNode.addChild (screenNode);
		
		// Level menu items
		screen.LevelCount = 0;
		screen.LevelMenuItemA = null;
		screen.LevelMenuItemB = null;
		screen.LevelMenuItemC = null;
		
		// Return
		return screen;
	}
	
	bool destroyScreen (string screenName)
	{
		int screenIndex = getScreenIndex (screenName);
		if (screenIndex < 0) {
			return false;
		}
		
		var screen = getScreenData (screenIndex);
		
		// Hive actions are stopped before removal so no running scale actions are left on sprites
		// that are leaving the tree.
		stopHivesFillingOrDraining();
		
		// Removes the screen's whole node tree, then its data, so later screens shift down one
		// index.
		worldHolder.removeChild (screen.BaseNode, true);
		screenData.removeObject (screen);
		
		return true;
	}
	
	void createWorld ()
	{
		// Create nodes
		centreHolder = CCNode.node ();
		// centreHolder sits at the middle of the screen, so the world, rotated about it, turns
		// around the screen centre.
		centreHolder.position = ccp(halfScreenSize.width, halfScreenSize.height);
		
		addChild(centreHolder);
		
		// Create gradient background
		createGradientBackground ();
		// The gradient is added before worldHolder, so it draws behind the world.
		centreHolder.addChild(gradientBackground);
		
		// Create containers
		worldHolder = CCNode.node ();
		centreHolder.addChild (worldHolder);
		
		// Create navigation
		createNavigation ();
	}

	
	void destroyWorld ()
	{
		// Destroy camera
		destroyCamera ();
		
		// Navigation
		destroyNavigation ();
		
		// Gradient background
		destroyGradientBackground ();
	}

	void createGradientBackground ()
	{
		var topColour = Constants.BEELEADER_MENU_BG_COLOUR_TOP;
		var bottomColour = Constants.BEELEADER_MENU_BG_COLOUR_BOTTOM;
		// The gradient runs upward from bottom to top colour; the tint method keeps this by
		// writing the bottom colour to start and the top colour to end.
		gradientBackground = CCLayerGradient.layerWithColor(bottomColour, topColour, ccp(0.0f, 1.0f)); 	// vertical up = {0.0f, 1.0f}, hoz right={1,0}
		
		gradientBackground.changeWidth(screenSize.width, screenSize.height); 		// canvas size
		gradientBackground.ignoreAnchorPointForPosition = false;
		gradientBackground.anchorPoint = ccp(0.5f, 0.5f);
	}
	
	void destroyGradientBackground ()
	{
		stopTintGradientBackground ();
	}
	
	void tintGradientBackgroundBottomColourFadeTime (ccColor4B topColour, ccColor4B bottomColour, float fadeTime)
	{
		stopTintGradientBackground ();
		ccMacros.CCLOG (System.String.Format ("Menu tint background to top {0},{1},{2} bottom {3},{4},{5} over {6}s", topColour.r, topColour.g, topColour.b, bottomColour.r, bottomColour.g, bottomColour.b, fadeTime), new object[0]);
		
		// A zero or tiny fade sets the colours directly, because any earlier tint was already
		// stopped above.
		if (fadeTime <= 0.00001f) {
			gradientBackground.startColor = ccColor3B.ccc3 (bottomColour.r, bottomColour.g, bottomColour.b);
			gradientBackground.endColor = ccColor3B.ccc3 (topColour.r, topColour.g, topColour.b);
			return;
		}
		
		var colourAction = CCTintLayerGradientTo.actionWithDuration(fadeTime, 
		                                                      bottomColour.r, bottomColour.g, bottomColour.b, topColour.r, topColour.g, topColour.b);
		
		// The first move after opening waits one second before tinting.
		if (isInitialTransition)
		{
			var timeAction = CCActionInterval.actionWithDuration(1.0f);
			var action = CCSequence.actionOne(timeAction, colourAction);
			gradientBackground.runAction(action);
		} else {
			gradientBackground.runAction (colourAction);
		}
	}
	
	void stopTintGradientBackground ()
	{
		gradientBackground.stopAllActions ();
	}
	
	void createNavigation ()
	{
		// Left button

		// Make sure layers are connected together as right/left arrows are using the same sprite frame
		
		navMenuSpriteBatchNode = CCSpriteBatchNode.batchNodeWithFile("menu.png");
		addChild(navMenuSpriteBatchNode);
		
		leftArrow = CCSprite.spriteWithSpriteFrameName ("arrow_right_button.png");
		leftArrowSelected = CCSprite.spriteWithSpriteFrameName ("arrow_right_button_selected.png");

		leftArrow.FlipX = true;
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			leftArrow.position = ccp (0.5f * leftArrow.contentSize ().width, halfScreenSize.height);
		}
		else
		{
			leftArrow.anchorTo(tk2dBaseSprite.Anchor.MiddleLeft);
		}
		
		// The selected sprite copies the flip, so the pressed state faces the same way.
		leftArrowSelected.FlipX = leftArrow.FlipX;
		leftArrowSelected.anchorTo(tk2dBaseSprite.Anchor.MiddleLeft);

		navMenuSpriteBatchNode.addChild (leftArrowSelected);
		navMenuSpriteBatchNode.addChild (leftArrow);
		
		var leftItem = FLMenuItem.itemWithNormalSprite (leftArrow, leftArrowSelected, this, onLeftPressed);

		
		// Right button
		rightArrow = CCSprite.spriteWithSpriteFrameName ("arrow_right_button.png");
		rightArrowSelected = CCSprite.spriteWithSpriteFrameName ("arrow_right_button_selected.png");

		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			// The right arrow is placed using the left arrow's width, which is the same because
			// both come from one frame.
			rightArrow.position = ccp (screenSize.width - 0.5f * leftArrow.contentSize ().width, halfScreenSize.height);
		}
		else
		{
			rightArrow.anchorTo(tk2dBaseSprite.Anchor.MiddleRight);
		}
		rightArrowSelected.anchorTo(tk2dBaseSprite.Anchor.MiddleRight);

		navMenuSpriteBatchNode.addChild (rightArrowSelected);
		navMenuSpriteBatchNode.addChild (rightArrow);
		
		var rightItem = FLMenuItem.itemWithNormalSprite (rightArrow, rightArrowSelected, this, onRightPressed);

		// The hit areas are widened by the arrow sizes, and the right item also extends one arrow
		// width each way horizontally.
		leftItem.setSizeOffsets(leftArrow.contentSize().height * -0.5f, 0f, leftArrow.contentSize().height * 0.5f, 0f);
		rightItem.setSizeOffsets(rightArrow.contentSize().height * -0.5f, -1.0f * rightArrow.contentSize().width, rightArrow.contentSize().height * 0.5f, rightArrow.contentSize().width);
		
		// Navigation is added to the layer, not to worldHolder, so it stays fixed while the world
		// rotates.
		var menu = FLMenu.menuWithItems (new CCMenuItem[]{leftItem, rightItem});
		menu.ignoreAnchorPointForPosition = false;
		menu.anchorPoint = ccp (0, 0);
		menu.position = ccp (0, 0);
		addChild (menu);
	}
	
	void destroyNavigation ()
	{
		
	}
	
	void onLeftPressed (object sender)
	{
		if (!IsBusy) {
			// A pan of -0.5 leans the click toward the left.
			playInterfaceSoundPanned (-0.5f);
			prevScreen ();
		}
	}
	
	void onRightPressed (object sender)
	{
		if (!IsBusy) {
			playInterfaceSoundPanned (0.5f);
			nextScreen ();
		}
	}

	void onLevelMenuItemPressed (object sender)
	{
		if (!IsBusy) {
			var item = (FLMenuItem)sender;
			var levelData = (NSDictionary)item.userData;
			playInterfaceSound ();
			// userData holds the level's dictionary, set in createLevelMenuItemSlotHolderNode; its
			// "id" picks the level to start.
			string levelId = (string)levelData.objectForKey ("id");
			startGame (levelId);
		}
	}
	
	void prevScreen ()
	{
		if (!IsBusy) {
			int prevScreenIndex = currentScreenIndex - 1;
			if (prevScreenIndex < 0) {
				// Going left from the first screen wraps to the last.
				prevScreenIndex = screenData.count() - 1;
			}
			
			// force is false, but the wrapped index always differs from currentScreenIndex when
			// there are two or more screens.
			showScreenForce (prevScreenIndex, false);
		}
	}
	
	void nextScreen ()
	{
		if (!IsBusy) {
			int nextScreenIndex = currentScreenIndex + 1;
			if (nextScreenIndex >= screenData.count()) {
				// Going right from the last screen wraps to the first.
				nextScreenIndex = 0;
			}
			
			showScreenForce (nextScreenIndex, false);
		}
	}
	
	void showScreenForce (int showScreenIndex, bool force)
	{
		// force lets a drag end re-target the screen it started on, so the world settles back onto
		// it.
		if (showScreenIndex != currentScreenIndex || force) {
			currentScreenIndex = showScreenIndex;
			var screen = getScreenData (currentScreenIndex);
			
			destinationAngle = screen.Angle;
			
			// The sign of the normalised difference from MathUtils sets the direction. At 180
			// degrees per second a 45-degree move takes 0.25 s; the first move runs at 112.5.
			float normalisedDiff = MathUtils.normalisedDiffAngleDegs (currentAngle, destinationAngle);
			
			float speed = isInitialTransition ? 112.5f : 180.0f;
			if (normalisedDiff < 0.0f) {
				transitionSpeed = -speed;
			} else {
				transitionSpeed = speed;
			}
			
			isTransitioning = true;
			// The tint runs before isInitialTransition is cleared, so the first move gets the
			// delayed fade.
			tintGradientBackgroundBottomColourFadeTime (screen.BgGradientTop, screen.BgGradientBottom, 0.75f);
			
			isInitialTransition = false;
			
			// Hives
			drainHives();
		}
	}

	CCNode createCredits() {
		var screen = createScreen("credits", "menu_bg_credits.png");
		screen.BgGradientTop = Constants.BEELEADER_MENU_CREDITS_BG_COLOUR_TOP;
		screen.BgGradientBottom = Constants.BEELEADER_MENU_CREDITS_BG_COLOUR_BOTTOM;
		
		var titleSprite = CCSprite.spriteWithSpriteFrameName ("credits_title.png");
		screen.ScreenNode.addChild (titleSprite);
		titleSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(155), 242); 
		}
		else 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(342), 565);
		}
		
		string contentFile = "credits_content.png";
		// The content image is a separate texture file rather than a menu.png frame; it is still
		// added to the batch node.
		var contentSprite = CCSprite.spriteWithFile (contentFile);
		screen.ScreenNode.addChild (contentSprite);
		contentSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			contentSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(55), 63);
		}
		else 
		{
			contentSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(142), 207);
		}

		return screen.CentreNode;
	}

	void destroyCredits()
	{
		
	}

	CCNode createSettings ()
	{
		var screen = createScreen ("settings", "menu_bg_title.png");
		
		// Settings title
		var titleSprite = CCSprite.spriteWithSpriteFrameName ("settings_title.png");
		screen.ScreenNode.addChild (titleSprite);
		titleSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(72), 242); 
		}
		else 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(177), 565);
		}
		
		// Game controls title
		var gameControlsTitleSprite = CCSprite.spriteWithSpriteFrameName ("gamecontrols_title.png");
		screen.ScreenNode.addChild (gameControlsTitleSprite);
		gameControlsTitleSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			gameControlsTitleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(64), 186);
		}
		else 
		{
			gameControlsTitleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(160), 453);
		}
		
		// Game controls
		gameControlTypes = NSArray.array ();
		if (ApplicationPreferences.HasAccelerometer) 
		{
			gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_TILT_HORIZONTAL);
			gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_TILT_SITTING);
			gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_TILT_VERTICAL);
			gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_TILT_LAYING);
		}
		if (ApplicationPreferences.HasTouch) 
		{
			gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_LEFT);
			gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_RIGHT);
		}
		gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_RELATIVE);
		gameControlTypes.addObject(ApplicationPreferences.PREF_GAME_CONTROLS_TOUCH);
		// Empty sprites sharing the batch texture act as holders; addMenuItem adds one child per
		// scheme and updateGameControlsMenuItem picks which child is shown.
		gameControlsSprite = CCSprite.node();
		gameControlsSelectedSprite = CCSprite.node();
		gameControlsSprite.texture = ((CCSpriteBatchNode)screen.ScreenNode).textureAtlas.texture;
		gameControlsSelectedSprite.texture = gameControlsSprite.texture; 
		gameControlsSprite.anchorPoint = CGGeometry.CGPointZero;
		gameControlsSelectedSprite.anchorPoint = CGGeometry.CGPointZero;
		screen.ScreenNode.addChild (gameControlsSprite);
		screen.ScreenNode.addChild (gameControlsSelectedSprite);
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			gameControlsSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(64), 137); 
		}
		else 
		{
			gameControlsSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(160), 355);
		}
		gameControlsSelectedSprite.position = gameControlsSprite.position;
		
		// A holder child is built for each known scheme, even ones missing from gameControlTypes,
		// so any saved preference has a sprite.
		var allGameControls = ApplicationPreferences.GetAllControls();
		foreach (var gameControl in allGameControls) 
		{
			switch (gameControl) {
				case ApplicationPreferences.PREF_GAME_CONTROLS_TILT_HORIZONTAL:
					addMenuItem(gameControl, "controls_tilt_horizontal", gameControlsSprite, gameControlsSelectedSprite);
					break;
				case ApplicationPreferences.PREF_GAME_CONTROLS_TILT_SITTING:
					addMenuItem(gameControl, "controls_tilt_normal", gameControlsSprite, gameControlsSelectedSprite);
					break;
				case ApplicationPreferences.PREF_GAME_CONTROLS_TILT_VERTICAL:
					addMenuItem(gameControl, "controls_tilt_vertical", gameControlsSprite, gameControlsSelectedSprite);
					break;
				case ApplicationPreferences.PREF_GAME_CONTROLS_TILT_LAYING:
					addMenuItem(gameControl, "controls_tilt_upsidedown", gameControlsSprite, gameControlsSelectedSprite);
					break;
				case ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_LEFT:
					addMenuItem(gameControl, "controls_joystick_left", gameControlsSprite, gameControlsSelectedSprite);
					break;
				case ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_RIGHT:
					addMenuItem(gameControl, "controls_joystick_right", gameControlsSprite, gameControlsSelectedSprite);
					break;
				case ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_RELATIVE:
					addMenuItem(gameControl, "controls_joystick_relative", gameControlsSprite, gameControlsSelectedSprite);
					break;
				case ApplicationPreferences.PREF_GAME_CONTROLS_TOUCH:
					addMenuItem(gameControl, "controls_touch", gameControlsSprite, gameControlsSelectedSprite);
					break;
			}
		}
		
		// Game controls menu item
		gameControlsMenuItem = FLMenuItem.itemWithNormalSprite(gameControlsSprite, gameControlsSelectedSprite, this, onGameControlsMenuItemPressed);
		gameControlsMenuItem.sizeOffset = ccp(8, 16);
		// The item must exist before this call, which reads gameControlsMenuItem.
		updateGameControlsMenuItem();
		
		var normalItems = NSArray.arrayWithCapacity (5);
		if (gameControlsMenuItem != null) {
			normalItems.addObject (gameControlsMenuItem);
		}

		var normalMenu = FLMenu.menuWithArray (normalItems);
		normalMenu.ignoreAnchorPointForPosition = false;
		normalMenu.anchorPoint = ccp (0, 0);
		normalMenu.position = ccp (0, 0);
		screen.BaseNode.addChild (normalMenu);
		
		return screen.CentreNode;
	}
	
	void destroySettings ()
	{
		
	}

	void onGameControlsMenuItemPressed(object sender)
	{
		if (!IsBusy) {
			playInterfaceSound ();
			nextGameControls();
		}	
	}

	void nextGameControls()
	{
		var gamecontrols = ApplicationPreferences.sharedInstance().gameControls;
		// The current scheme's position plus one, wrapping to the start. For example, with 8
		// schemes, moving on from index 7 gives index 0.
		var nextGameControls = gameControlTypes.indexOfObject(gamecontrols) + 1;
		if (nextGameControls >= gameControlTypes.count()) {
			nextGameControls = 0;
		}

		var nextGameControlsValue = Foundation.NSValueExtensions.intValue(gameControlTypes.objectAtIndex(nextGameControls));

		// The preference is saved before the sprite update, which reads it back.
		ApplicationPreferences.sharedInstance().gameControls = nextGameControlsValue;
		updateGameControlsMenuItem();

		ccMacros.CCLOG(System.String.Format("Menu update game controls preference to type {0}", nextGameControlsValue), new object[0]);
	}
	
	public void updateGameControlsMenuItem()
	{
		var gamecontrols = ApplicationPreferences.sharedInstance().gameControls;
		foreach (CCSprite sprite in gameControlsSprite.children)
		{
			// Children are matched to the saved scheme by blTag; the match becomes the item's
			// image and the rest are hidden.
			if (sprite.blTag == gamecontrols) {
				gameControlsMenuItem.normalImage = sprite;
			} else {
				sprite.setVisible(false, true);
			}
		}

		foreach (CCSprite sprite in gameControlsSelectedSprite.children)
		{
			if (sprite.blTag == gamecontrols) {
				gameControlsMenuItem.selectedImage = sprite;
			} else {
				sprite.setVisible(false, true);
			}
		}
	}
	
	void addMenuItem(int tag, string imageName, CCSprite normalSpriteHolder, CCSprite selectedSpriteHolder)
	{
		var normalSprite = CCSprite.spriteWithSpriteFrameName (imageName + ".png");
		// blTag holds the scheme value so updateGameControlsMenuItem can match the preference.
		normalSprite.blTag = tag;
		normalSprite.anchorPoint = CGGeometry.CGPointZero;
		var normalSelectedSprite = CCSprite.spriteWithSpriteFrameName (imageName + "_selected.png");
		normalSelectedSprite.blTag = tag;
		normalSelectedSprite.anchorPoint = CGGeometry.CGPointZero;
		normalSpriteHolder.addChild(normalSprite);
		selectedSpriteHolder.addChild(normalSelectedSprite);
		// The holders take the size of the last sprite added.
		normalSpriteHolder.setContentSize(normalSprite.contentSize());
		selectedSpriteHolder.setContentSize(normalSelectedSprite.contentSize());
	}

	FLMenuItem createLevelMenuItemSlotHolderNode (NSDictionary levelData, int slot, CCNode holderNode)
	{
		// Builds one hive in the holder: title, status tabs, score, honeycomb, unlock line, lock
		// or play button. Returns the play item only when the level is purchased, available and
		// unlocked, and null otherwise.
		var levelId = (string)levelData.objectForKey ("id");
		bool isPurchased = levels.isLevelPurchased (levelId);
		bool showHive = isPurchased && levels.isLevelAvailableAndUnLocked(levelId);
		bool lastLevel = Foundation.NSStringExtensions.isEqualToString (levelId, BeeLeaderGlobal.sharedInstance ().lastLevelId);
		
		CCSprite hiveTitleSprite = null;
		// The title image is picked from the level id's suffix: "_a", "_b" or "_c".
		if (levelId.EndsWith("_a")) {
			hiveTitleSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_a_title.png");
		} else if (levelId.EndsWith("_b")) {
			hiveTitleSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_b_title.png");
		} else if (levelId.EndsWith("_c")) {
			hiveTitleSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_c_title.png");
		}
		holderNode.addChild (hiveTitleSprite);
		hiveTitleSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			hiveTitleSprite.position = ccp (0, 150); 
		}
		else 
		{
			hiveTitleSprite.position = ccp (0, 300);
		}
		
		CCSprite newHighscoreSprite = null;
		// The new high score tab appears only on the last played level.
		if (lastLevel && BeeLeaderGlobal.sharedInstance().lastLevelHasNewHighScore) {
			newHighscoreSprite = CCSprite.spriteWithSpriteFrameName ("menu_highscore_tab.png");
			holderNode.addChild (newHighscoreSprite);
			newHighscoreSprite.anchorPoint = CGGeometry.CGPointZero;
			if (PlatformUtils.sharedInstance().isIPhone) 
			{
				newHighscoreSprite.position = ccp (61, 31); 
			}
			else 
			{
				newHighscoreSprite.position = ccp (122, 62);
			}
		}
		
		CCSprite newlyUnlockedSprite = null;
		// The "open" tab marks the level that the last game unlocked.
		if (BeeLeaderGlobal.sharedInstance().lastLevelUnlockedNewLevel && Foundation.NSStringExtensions.isEqualToString(levelId, BeeLeaderGlobal.sharedInstance().unlockedLevelId))
		{
			newlyUnlockedSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_open_tab.png");
			holderNode.addChild (newlyUnlockedSprite);
			newlyUnlockedSprite.anchorPoint = CGGeometry.CGPointZero;
			if (PlatformUtils.sharedInstance().isIPhone) 
			{
				newlyUnlockedSprite.position = ccp (61, 31); 
			}
			else 
			{
				newlyUnlockedSprite.position = ccp (122, 62);
			}
		}
		
		if (showHive) 
		{
			var scoreSprite = CCSprite.spriteWithSpriteFrameName ("menu_score_bg.png");
			holderNode.addChild (scoreSprite);
			scoreSprite.anchorPoint = CGGeometry.CGPointZero;
			if (PlatformUtils.sharedInstance().isIPhone) 
			{
				scoreSprite.position = ccp (8, 30);
			} 
			else
			{
				scoreSprite.position = ccp (15, 60);
			}
			
			var scoreFillColour = ccColor3B.ccc3 (255, 197, 27);
			uint score = levels.getScoreForLevelId(levelId);
			
			// The label uses its own font texture, so it is added two parents up (above the screen
			// batch node) instead of into the holder.
			CCLabelBMFont scoreLabel = CCLabelBMFont.labelWithString (string.Format ("{0}", score.ToString ()), "FuturaBee.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Center);
			var root = holderNode.parent.parent;
			root.addChild(scoreLabel);
			scoreLabel.color = scoreFillColour;
			
			Vector2 offsetIPhone = ccp(1f, -2.5f);
			Vector2 offsetIPad = ccp(2f, -5f);
			// Finds the centre of the score background, converts it from holder space to the
			// root's space, then nudges it by a per-platform offset and a fixed adjustment so the
			// text sits centred vertically.
			Vector2 adjustedPosition = root.convertToNodeSpaceAR(holderNode.convertToWorldSpaceAR(ccpAdd(scoreSprite.position, ccp(0.5f*scoreSprite.contentSize().width, 0.5f*scoreSprite.contentSize().height))));
			adjustedPosition = ccpAdd(adjustedPosition, (PlatformUtils.sharedInstance().isIPhone) ? offsetIPhone : offsetIPad);
			
			// Drawn just above the score background by ordering after its arrival order plus 10.
			root.reorderChild(scoreLabel, (int)scoreSprite.orderOfArrival + 10);
			
			adjustedPosition.x -= 3;
			adjustedPosition.y -= scoreLabel.contentSize().height / 2.0f - 1.0f;
			scoreLabel.position = adjustedPosition;
		}
		
		uint referenceScore = levels.getReferenceScoreForLevelId (levelId);
		uint unlockReferenceScore = levels.getUnlockNextLevelScoreForLevelId (levelId);
		
		var honeycombInnerSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_inner.png");
		
		CCSprite honeycombOutlineSprite = null;
		// The unlock line is shown only when there is a next level, the level uses a reference
		// score, and both scores are positive, which also keeps the division below from being by
		// zero.
		if (levels.getNextLevelId(levelId) != null && levels.shouldUseReferenceScoreForLevelId(levelId) && referenceScore > 0 && unlockReferenceScore > 0) {
			honeycombOutlineSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_unlock_line.png");
		}
		
		var honeyFillSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_honey.png");
		var honeycombSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_outer.png");
		
		CCSprite hiveSelectSprite = null;
		if (lastLevel) {
			hiveSelectSprite = CCSprite.spriteWithSpriteFrameName ("menu_hive_selected.png");
			// The last played hive gets a glow that fades in and out every 2.5 s for as long as it
			// exists.
			holderNode.addChild (hiveSelectSprite);
			
			hiveSelectSprite.opacity = 0;
			
			var hiveSelectSpriteFadeInAction = CCFadeTo.actionWithDuration (1.25f, 255);
			var hiveSelectSpriteFadeOutAction = CCFadeTo.actionWithDuration (1.25f, 0);
			var hiveSelectSpriteFadeSeqAction = CCSequence.actions (new CCFiniteTimeAction[]{hiveSelectSpriteFadeInAction, hiveSelectSpriteFadeOutAction});
			var hiveSelectSpriteFadePulseAction = CCRepeatForever.actionWithAction (hiveSelectSpriteFadeSeqAction);
			
			hiveSelectSprite.runAction (hiveSelectSpriteFadePulseAction);
		}
		
		holderNode.addChild (honeycombInnerSprite);
		if (honeycombOutlineSprite != null)
		{
			honeycombInnerSprite.addChild(honeycombOutlineSprite);
		}
		honeycombInnerSprite.addChild (honeyFillSprite);
		honeycombInnerSprite.addChild (honeycombSprite);
		
		honeycombInnerSprite.anchorPoint = CGGeometry.CGPointZero;
		honeyFillSprite.anchorPoint = CGGeometry.CGPointZero;
		
		// The outer comb is centred on the inner sprite.
		honeycombSprite.position = ccp (0.5f * honeycombInnerSprite.contentSize ().width, 0.5f * honeycombInnerSprite.contentSize().height);
		
		if (honeycombOutlineSprite != null) {
			// Min bound of 0 and max of 1
			float unlockNextLevelFillPerc = Mathf.Max(0, Mathf.Min((float)unlockReferenceScore/(float)referenceScore, 1.0f));
			honeycombOutlineSprite.position = ccp (0.5f * honeycombInnerSprite.contentSize ().width, unlockNextLevelFillPerc * honeycombInnerSprite.contentSize().height);
		}
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			honeycombInnerSprite.position = ccp (22, 68); 
		}
		else 
		{
			honeycombInnerSprite.position = ccp (44, 136);
		}

		if (lastLevel)
		{
			// The glow is centred on the outer comb by going through world space into the holder's
			// space; this is valid only after all positions above are set.
			hiveSelectSprite.position = holderNode.convertToNodeSpaceAR(honeycombSprite.convertToWorldSpaceAR(CGGeometry.CGPointZero));
		}
		
		// Honey starts empty; fillHives scales it up to the level's fill share.
		honeyFillSprite.scaleY = 0.0f;
		
		// User data
		honeyFillSprite.userData = levelData;
		// userData carries the level's data so fillHives can look up this hive's fill.
		hivesHoney.addObject (honeyFillSprite);

		// Lock hive
		if (!showHive)
		{
			// Padlock
			var lockedSprite = CCSprite.spriteWithSpriteFrameName ("menu_locked.png");
			holderNode.addChild (lockedSprite);
			lockedSprite.anchorPoint = CGGeometry.CGPointZero;
			if (PlatformUtils.sharedInstance().isIPhone)
			{
				lockedSprite.position = ccp(8, 30);
			}
			else
			{
				lockedSprite.position = ccp(16, 60);
			}
		}
		
		// Play button menu item
		if (showHive) {
			var menuItemNormalSprite = CCSprite.spriteWithSpriteFrameName ("menu_play_button.png");
			var menuItemPressedSprite = CCSprite.spriteWithSpriteFrameName ("menu_play_button_selected.png");
			holderNode.addChild (menuItemNormalSprite);
			holderNode.addChild (menuItemPressedSprite);
			menuItemNormalSprite.anchorPoint = CGGeometry.CGPointZero;
			menuItemPressedSprite.anchorPoint = CGGeometry.CGPointZero;
			if (PlatformUtils.sharedInstance().isIPhone) 
			{
				menuItemNormalSprite.position = CGGeometry.CGPointZero;
			}
			else 
			{
				menuItemNormalSprite.position = CGGeometry.CGPointZero;
			}
			menuItemPressedSprite.position = menuItemNormalSprite.position;
			
			var menuItem = FLMenuItem.itemWithNormalSprite (menuItemNormalSprite, menuItemPressedSprite, this, onLevelMenuItemPressed);
			// The level dictionary is stored on the item for onLevelMenuItemPressed.
			menuItem.userData = levelData;
			if (PlatformUtils.sharedInstance().isIPhone) 
			{
				// Hit areas are widened mostly upward, so the hive above the button also counts as
				// a press.
				menuItem.setSizeOffsets(138,16,16,16);
			}
			else 
			{
				menuItem.setSizeOffsets(266 + menuItemNormalSprite.contentSize().height/2.0f,16,menuItemNormalSprite.contentSize().height/2.0f,16);
			}
			
			return menuItem;
		} 
		return null;
	} // End honeycomb
	
	CCNode createFlightLog ()
	{
		var screen = createScreen ("flight_log", "menu_bg_flight_log.png");
		screen.BgGradientTop = Constants.BEELEADER_MENU_FLIGHT_LOG_BG_COLOUR_TOP;
		screen.BgGradientBottom = Constants.BEELEADER_MENU_FLIGHT_LOG_BG_COLOUR_BOTTOM;
		
		var titleSprite = CCSprite.spriteWithSpriteFrameName ("flight_log_title.png");
		screen.ScreenNode.addChild (titleSprite);
		titleSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(110), 242); 
		}
		else 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(252), 565);
		}
		
		CCSprite rankTitleSprite;
		// A different title marks a rank gained in the last game.
		if (BeeLeaderGlobal.sharedInstance().lastLevelHasNewRank) {
			rankTitleSprite = CCSprite.spriteWithSpriteFrameName ("rank_new_title.png");
		} else {
			rankTitleSprite = CCSprite.spriteWithSpriteFrameName ("rank_title.png");
		}
		var statsSprite = CCSprite.spriteWithSpriteFrameName ("stats_grid.png");
		screen.ScreenNode.addChild (rankTitleSprite);
		screen.ScreenNode.addChild (statsSprite);
		
		rankTitleSprite.anchorPoint = CGGeometry.CGPointZero;
		statsSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			rankTitleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(64), 214);
			statsSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(220), 68); 
		}
		else 
		{
			rankTitleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(160), 488);
			statsSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(472), 196);
		}
		
		// Sharekit image, only shown when capturing screenshot
		flightLogFooter = CCSprite.spriteWithSpriteFrameName ("flight_log_footer.png");
		screen.ScreenNode.addChild (flightLogFooter);
		flightLogFooter.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			flightLogFooter.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(60), 11); 
		}
		else 
		{
			flightLogFooter.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(152), 23+flightLogFooter.contentSize().height);
		}
		flightLogFooter.setVisible(false, true);
		
		// Rank holder
		int rankedId = rank.getSavedRank ();
		ccMacros.CCLOG (System.String.Format ("Menu flight log rank {0}, new rank? {1}", rankedId, BeeLeaderGlobal.sharedInstance ().lastLevelHasNewRank ? "YES" : "NO"), new object[0]);
		var rankSpriteHolder = CCNode.node ();
		// The rank holder lives in CentreNode at the screen node's offset, outside the batch node,
		// so it can hold labels and file-based sprites.
		screen.CentreNode.addChild (rankSpriteHolder);
		rankSpriteHolder.position = screen.ScreenNode.position;
		
		// The glow is created only for a new rank above zero; its position marks that rank's star
		// among ten spots, ranks 1 to 5 on the right and 6 to 10 on the left.
		if (rankedId > 0 && BeeLeaderGlobal.sharedInstance ().lastLevelHasNewRank) {
			rankStarGlow = CCSprite.spriteWithSpriteFrameName ("rank_star_glow.png");
			screen.ScreenNode.addChild (rankStarGlow);
			
			if (PlatformUtils.sharedInstance ().isIPhone) {
				switch (rankedId) {
				case 1:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (188), 179);
					break;
				case 2:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (195), 163.5f);
					break;
				case 3:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (196.5f), 148);
					break;
				case 4:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (195), 132);
					break;
				case 5:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (188), 118);
					break;
				case 6:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (81.5f), 118);
					break;
				case 7:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (75), 132);
					break;
				case 8:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (73), 148);
					break;
				case 9:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (75), 163.5f);
					break;
				case 10:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST (81.5f), 179);
					break;
				}
			} else {
				switch (rankedId) {
				case 1:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (409), 417.5f);
					break;
				case 2:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (422), 388);
					break;
				case 3:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (425), 356.5f);
					break;
				case 4:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (422), 324.5f);
					break;
				case 5:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (409), 297);
					break;
				case 6:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (195), 297);
					break;
				case 7:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (182), 324.5f);
					break;
				case 8:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (179), 356.5f);
					break;
				case 9:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (182), 388);
					break;
				case 10:
					rankStarGlow.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (195), 417.5f);
					break;
				}
			}
			
			animateRankStarGlow ();
		}
		
		// The star image is loaded by file name from the saved rank number.
		var starSprite = CCSprite.spriteWithFile (string.Format ("rank_{0}.png", rankedId));
		rankSpriteHolder.addChild (starSprite);
		starSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			starSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(64), 68); 
		}
		else 
		{
			starSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(160), 197);
		}
		
		var statsSpriteHolder = CCNode.node ();
		rankSpriteHolder.addChild (statsSpriteHolder);
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			statsSpriteHolder.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(220), 68); 
		}
		else 
		{
			statsSpriteHolder.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(472), 196);
		}
		
		// Nine counters in a 3 by 3 grid, left aligned, plus a larger total honey figure anchored
		// by its bottom-right corner.
		var statSprite1 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("distance_travelled").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite2 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("hives_visited").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite3 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("flowers_visited").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite4 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("buddies_found").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite5 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("hornet_hits").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite6 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("lightning_hits").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite7 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("honey_bonuses").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite8 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("time_bonuses").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite9 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("nectar_bonuses").ToString ()), "FuturaBeeStats.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Left);
		var statSprite10 = CCLabelBMFont.labelWithString (string.Format ("{0}", stats.getStatUInt ("honey").ToString ()), "FuturaBeeStatsLarge.fnt", PlatformUtils.sharedInstance ().isIPhone ? 200 : 400, CCTextAlignment.Right);
		statSprite1.anchorPoint = CGGeometry.CGPointZero;
		statSprite2.anchorPoint = CGGeometry.CGPointZero;
		statSprite3.anchorPoint = CGGeometry.CGPointZero;
		statSprite4.anchorPoint = CGGeometry.CGPointZero;
		statSprite5.anchorPoint = CGGeometry.CGPointZero;
		statSprite6.anchorPoint = CGGeometry.CGPointZero;
		statSprite7.anchorPoint = CGGeometry.CGPointZero;
		statSprite8.anchorPoint = CGGeometry.CGPointZero;
		statSprite9.anchorPoint = CGGeometry.CGPointZero;
		statSprite10.anchorPoint = ccp (1, 0);
		statsSpriteHolder.addChild (statSprite1);
		statsSpriteHolder.addChild (statSprite2);
		statsSpriteHolder.addChild (statSprite3);
		statsSpriteHolder.addChild (statSprite4);
		statsSpriteHolder.addChild (statSprite5);
		statsSpriteHolder.addChild (statSprite6);
		statsSpriteHolder.addChild (statSprite7);
		statsSpriteHolder.addChild (statSprite8);
		statsSpriteHolder.addChild (statSprite9);
		statsSpriteHolder.addChild (statSprite10);
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			statSprite1.position = ccp (0, 130); 
			statSprite2.position = ccp (72, 130); 
			statSprite3.position = ccp (136, 130); 
			statSprite4.position = ccp (0, 87); 
			statSprite5.position = ccp (72, 87); 
			statSprite6.position = ccp (136, 87); 
			statSprite7.position = ccp (0, 44); 
			statSprite8.position = ccp (72, 44); 
			statSprite9.position = ccp (136, 44); 
			statSprite10.position = ccp (196, -1);
		}
		else 
		{
			statSprite1.position = ccp (0, 260);
			statSprite2.position = ccp (144, 260);
			statSprite3.position = ccp (272, 260);
			statSprite4.position = ccp (0, 175);
			statSprite5.position = ccp (144, 175);
			statSprite6.position = ccp (272, 175);
			statSprite7.position = ccp (0, 88);
			statSprite8.position = ccp (144, 88);
			statSprite9.position = ccp (272, 88);
			statSprite10.position = ccp (390, -2);
		}
		
		// Bee
		createRankBeeAnimation ();
		// Frame index 1 of the ping-pong animation is the second image; it is also the frame the
		// bee rests on when animations stop.
		rankBee = CCSprite.spriteWithSpriteFrame (((CCAnimationFrame)rankBeeAnimation.frames.objectAtIndex (1)).spriteFrame);
		rankBeeShadow = CCSprite.spriteWithSpriteFrame (((CCAnimationFrame)rankBeeAnimation.frames.objectAtIndex (1)).spriteFrame);
		rankSpriteHolder.addChild (rankBeeShadow);
		rankSpriteHolder.addChild (rankBee);
		rankBee.anchorPoint = CGGeometry.CGPointZero;
		rankBeeShadow.anchorPoint = CGGeometry.CGPointZero;
		
		// Bee blink
		rankBeeBlinkSprite = CCSprite.spriteWithSpriteFrameName ("rank_bee_blink.png");
		rankBeeBlinkSprite.anchorPoint = CGGeometry.CGPointZero;
		rankBee.addChild (rankBeeBlinkSprite);
		// Drives the blink; updateFlightLog shows the blink sprite only while the stamina is not
		// active.
		rankBeeBlinkStamina = new Stamina (0.25f, 4f, 1f / 15f, 2f / 15f, true);
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			rankBee.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(84), 116); 
			rankBeeShadow.position = ccpAdd(rankBee.position, Constants.BEELEADER_RANK_BEE_SHADOW_OFFSET); 
		}
		else 
		{
			rankBee.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST (200), 291);
			// At content scale 1, or with the low resolution menu forced, the bee is moved by half
			// its size and the blink child moved back by the same amount, so the blink stays over
			// the body.
			if (ccMacros.CC_CONTENT_SCALE_FACTOR() == 1.0f || ccMacros.FORCE_LOWREZ_MENU()) {
				rankBee.position += new Vector2(rankBee.contentSize().width, rankBee.contentSize().height) / 2.0f;
				rankBeeBlinkSprite.position -= new Vector2(rankBee.contentSize().width, rankBee.contentSize().height) / 2.0f;
			}
			// The shadow follows the bee at a fixed offset and is drawn as a 25% black copy.
			rankBeeShadow.position = ccpAdd(rankBee.position, Constants.BEELEADER_RANK_BEE_SHADOW_OFFSET_IPAD);
		}
		rankBeeShadow.color = ccColor3B.ccBLACK;
		rankBeeShadow.opacity = 64;
		animateRankBee ();
		
		// Share kit icon (seperate from the sharekit 'engine')
		shareButtonSprite = CCSprite.spriteWithSpriteFrameName ("menu_share_button.png");
		shareButtonSpriteSelected = CCSprite.spriteWithSpriteFrameName ("menu_share_button_selected.png");
		
		screen.ScreenNode.addChild (shareButtonSprite);
		screen.ScreenNode.addChild (shareButtonSpriteSelected);
		
		shareButtonSprite.anchorPoint = CGGeometry.CGPointZero;
		shareButtonSpriteSelected.anchorPoint = CGGeometry.CGPointZero;
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			shareButtonSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(204), 15); 
		}
		else 
		{
			shareButtonSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(441), 50);
		}
		
		shareButtonSpriteSelected.position = shareButtonSprite.position;
		
		// Sprites sit in the batch node and the menu in BaseNode, the same split used for the
		// other buttons.
		shareMenuItem = FLMenuItem.itemWithNormalSprite (shareButtonSprite, shareButtonSpriteSelected, this, onShareMenuItemPressed);
		shareMenuItem.sizeOffset = ccp (16, 16);
		
		var shareMenu = FLMenu.menuWithItems (new CCMenuItem[] {shareMenuItem});
		shareMenu.ignoreAnchorPointForPosition = false;
		shareMenu.anchorPoint = ccp (0, 0);
		shareMenu.position = ccp (0, 0);
		screen.BaseNode.addChild (shareMenu);
		
		// Update sharestats if possible
		Levels.sharedInstance().updateLiveTileStats();
		
		return screen.CentreNode;
	}
	
	void updateFlightLog (float dt)
	{
		// The blink is frozen while paused during sharing; otherwise visibility changes only on
		// ticks where the stamina reports a change.
		if (!rankBeeBlinkPaused && rankBeeBlinkStamina.update(dt))
		{
			rankBeeBlinkSprite.setVisible(!rankBeeBlinkStamina.active, true);
		}
	}
	
	void destroyFlightLog ()
	{
		
	}
	
	void initSharekitNotifications ()
	{
		// Sharekit notifications
		NSNotificationCenter.defaultCenter().addObserver(this, new Action<SHKSharer>(onSharekitSendDidFinish), "SHKSendDidFinish", null);
		NSNotificationCenter.defaultCenter().addObserver(this, new Action(onSharekitHideCurrentViewFinished), "SHKHideCurrentViewFinished", null);
	}
	
	void cleanupSharekitNotifications ()
	{
		// Sharekit notifications
		NSNotificationCenter.defaultCenter().removeObserver(this, "SHKSendDidFinish", null);
		NSNotificationCenter.defaultCenter().removeObserver(this, "SHKHideCurrentViewFinished", null);
	}
	
	void onShareMenuItemPressed (object sender)
	{
		if (!IsBusy) {
			playInterfaceSound ();
			share ();
		}
	}
	
	void share ()
	{
		// Guarded so a second press during a share does nothing; isSharing also makes IsBusy true.
		if (!isSharing) {
			isSharing = true;
			
			// The scene is prepared and the director paused before the screenshot, so the capture
			// shows the prepared, still flight log.
			prepareForSharing ();

			CCDirector.sharedDirector().pause();

			// Take screenshot, then share
			var director = (FLDirectorDisplayLink)CCDirector.sharedDirector();

			// The screenshot runs as a coroutine; its callback stops animation and passes the
			// image on, and sharingComplete later restarts and resumes the director.
			StartCoroutine(director.takeScreenshot(
			(screenshot) =>
			{
				Cocos2D.ccMacros.CCLOG("Menu screenshot callback block!", new object[0]);
				
				Cocos2D.CCDirector.sharedDirector().stopAnimation();

				share(screenshot);
			}));
		}
	}
	
	void prepareForSharing ()
	{
		// Snap camera
		snapCamera ();
		
		// Hide nav menu items
		navMenuSpriteBatchNode.setVisible(false, true);
		shareMenuItem.enabled = false;
		flightLogFooter.setVisible(true, true);
		
		// Stop animations
		stopAnimatingRankBee ();
		stopAnimatingRankStarGlow ();
	}
	
	void cleanupFromSharing ()
	{
		navMenuSpriteBatchNode.setVisible(true, true);
		shareMenuItem.enabled = true;
		flightLogFooter.setVisible(false, true);
		
		// Restart animations
		animateRankBee ();
		animateRankStarGlow ();
	}
	
	void share (UIImage screenshot)
	{
		StartCoroutine(shareAndroid(screenshot));
	}
	
	void sharingComplete ()
	{
		// Restores the UI before clearing isSharing and restarting the director, so input returns
		// only once the menu is whole again.
		cleanupFromSharing ();
		
		isSharing = false;
		
		Cocos2D.CCDirector.sharedDirector().startAnimation();
		Cocos2D.CCDirector.sharedDirector().resume();
	}
	
	IEnumerator shareAndroid(UIImage screenshot)
	{
		// With no screenshot, the share is skipped but the cleanup still runs, so the menu never
		// stays paused.
		if (screenshot == null) {
			sharingComplete();
			yield break;
		}
		
		string shareText = String.Format("My Bee Leader rank is {0}!", rank.getCurrentRankDescription());
		string shareTextAndLink = String.Format ("{0}\n{1}", shareText, "http://www.game.example/");
		// The screenshot is encoded as PNG bytes for the platform share call.
		byte[] bytes = screenshot.CIImage.EncodeToPNG();

		AndroidShare.Share(shareText, shareTextAndLink, "BeeLeader_", bytes);
		// Cleanup runs right after the share call returns, without waiting for the share to
		// finish.
		sharingComplete();
		
		yield break;
	}
	
	void onSharekitSendDidFinish (SHKSharer sharer)
	{
	}
	
	void onSharekitHideCurrentViewFinished ()
	{
		ccMacros.CCLOG ("Menu onSharekitHideCurrentViewFinished", new object[0]);
	}
	
	void actionSheetDidDismissWithButtonIndex (UIActionSheet actionSheet, int buttonIndex)
	{
		ccMacros.CCLOG ("Menu Sharekit actionsheet dismissed", new object[0]);

		// A dismissal with an index out of range or equal to the cancel index is logged as a
		// cancel; nothing else changes.
		if (buttonIndex < 0 || buttonIndex >= actionSheet.numberOfButtons || buttonIndex == actionSheet.cancelButtonIndex) {
			ccMacros.CCLOG ("Menu Sharekit actionsheet cancelled", new object[0]);
		}
	}
	
	void actionSheetCancel (UIActionSheet actionSheet)
	{
		ccMacros.CCLOG ("Menu Sharekit actionsheet cancelled (no button)", new object[0]);
	}
	
	void createRankBeeAnimation ()
	{
		rankBeeAnimation = CCAnimation.ccAnimation ();
		var baseName = "rank_bee";
		rankBeeAnimation.delayPerUnit = 1f / 45f;
		
		// Frames 1, 2, 3 then 2 give a ping-pong loop of four frames at 45 per second, so the
		// sequence repeats without a jump.
		for (int i = 1; i <= 3; i++) {
			var spriteFrameName = string.Format ("{0}_{1}.png", baseName, i);
			rankBeeAnimation.addSpriteFrame (CCSpriteFrameCache.sharedSpriteFrameCache ().spriteFrameByName (spriteFrameName));
		}
		
		for (int i = 3-1; i >= 2; i--) {
			var spriteFrameName = string.Format ("{0}_{1}.png", baseName, i);
			rankBeeAnimation.addSpriteFrame (CCSpriteFrameCache.sharedSpriteFrameCache ().spriteFrameByName (spriteFrameName));
		}
	}
	
	void animateRankBee ()
	{
		// Bee body
		var rankBeeAction = CCAnimate.actionWithAnimation (rankBeeAnimation);
		var rankBeeRepeat = CCRepeatForever.actionWithAction (rankBeeAction);
		// The tag lets stopAnimatingRankBee remove only this loop and leave other actions alone.
		rankBeeRepeat.tag = 1234;
		rankBee.runAction (rankBeeRepeat);
		
		// Bee shadow
		var rankBeeShadowAction = CCAnimate.actionWithAnimation (rankBeeAnimation);
		var rankBeeShadowRepeat = CCRepeatForever.actionWithAction (rankBeeShadowAction);
		rankBeeShadowRepeat.tag = 1234;
		rankBeeShadow.runAction (rankBeeShadowRepeat);
		
		// Blink
		rankBeeBlinkStamina.active = true;
		rankBeeBlinkSprite.setVisible(false, true);
		rankBeeBlinkPaused = false;
	}
	
	void stopAnimatingRankBee ()
	{
		// Bee body
		rankBee.stopActionByTag (1234);
		// Each sprite is reset to frame index 1, the same frame they start with, so a stop never
		// freezes mid-flap.
		rankBee.setDisplayFrame (((CCAnimationFrame)rankBeeAnimation.frames.objectAtIndex (1)).spriteFrame);
		
		// Bee shadow
		rankBeeShadow.stopActionByTag (1234);
		rankBeeShadow.setDisplayFrame (((CCAnimationFrame)rankBeeAnimation.frames.objectAtIndex (1)).spriteFrame);
		
		// Blink
		rankBeeBlinkStamina.active = true;
		rankBeeBlinkSprite.setVisible(false, true);
		// Pausing the blink keeps updateFlightLog from showing it while stopped.
		rankBeeBlinkPaused = true;
	}
	
	void animateRankStarGlow ()
	{
		if (rankStarGlow != null) {
			// Existing actions are stopped first so repeated starts, such as after each share,
			// never stack pulses.
			rankStarGlow.stopAllActions ();
			
			rankStarGlow.opacity = 0;
			var fadeInAction = CCFadeTo.actionWithDuration (1.25f, 255);
			var fadeOutAction = CCFadeTo.actionWithDuration (1.25f, 0);
			var fadeSeqAction = CCSequence.actions (new CCFiniteTimeAction[]{fadeInAction, fadeOutAction});
			var fadePulseAction = CCRepeatForever.actionWithAction (fadeSeqAction);
			
			rankStarGlow.runAction (fadePulseAction);
		}
	}
	
	void stopAnimatingRankStarGlow ()
	{
		if (rankStarGlow != null) {
			rankStarGlow.stopAllActions ();
			// A stopped glow is left fully opaque, so it shows in the screenshot.
			rankStarGlow.opacity = (byte)255;
		}
	}
	
	CCNode createMainTitles ()
	{
		var screen = createScreen ("title", "menu_bg_title.png");
		
		var titleFilename = "beeleader_title.png";
		// Trial mode takes priority over the free version when choosing the title image.
		if (TrialUtility.GameIsInTrialMode)
		{
			titleFilename = "beeleader_title_trial.png";
		}
		else if (ApplicationPreferences.sharedInstance().isFree)
		{
			titleFilename = "beeleader_title_free.png";
		}
		
		var titleSprite = CCSprite.spriteWithSpriteFrameName (titleFilename);
		screen.ScreenNode.addChild (titleSprite);
		titleSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(93), 80); 
		}
		else 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(218), 241);
		}
		
		return screen.CentreNode;
	}
	
	void destroyMainTitles ()
	{
	}

	CCNode createInstructions ()
	{
		var screen = createScreen ("instructions", "menu_bg_title.png");
		
		// Instructions title
		var titleSprite = CCSprite.spriteWithSpriteFrameName ("instructions_title.png");
		screen.ScreenNode.addChild (titleSprite);
		titleSprite.anchorPoint = CGGeometry.CGPointZero;
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(74), 242);
		}
		else 
		{
			titleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(177), 565);
		}
		
		// Instructions text
		instructionsText = CCSprite.node();
		instructionsImages = CCSprite.node();
		instructionsIndicators = CCSprite.node();
		instructionsText.texture = ((CCSpriteBatchNode)screen.ScreenNode).textureAtlas.texture;
		instructionsImages.texture = instructionsText.texture;
		instructionsIndicators.texture = instructionsText.texture;
		screen.ScreenNode.addChild (instructionsText);
		screen.ScreenNode.addChild (instructionsImages);
		screen.ScreenNode.addChild(instructionsIndicators);
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			instructionsText.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(242), 127); 
			instructionsImages.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(65), 62);
			instructionsIndicators.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(245), 70);
		}
		else 
		{
			instructionsText.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(517), 334);
			instructionsImages.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(162), 204);
			instructionsIndicators.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(523), 221);
		}
		
		// Pages are numbered from 1, matching the image names and the tags that updateInstructions
		// compares against.
		int instructionsCount = 7;
		currentInstructionsPage = 1;
		for (int tag = 1; tag <= instructionsCount; tag++) {
			var textSpriteName = string.Format ("how_to_play_text_{0}.png", tag);
			var imageSpriteName = string.Format ("how_to_play_image_{0}.png", tag);
			
			var textSprite = CCSprite.spriteWithSpriteFrameName (textSpriteName);
			var imageSprite = CCSprite.spriteWithSpriteFrameName (imageSpriteName);
			var spotSprite = CCSprite.spriteWithSpriteFrameName ("how_to_play_spot_indicator.png");
			
			instructionsText.addChild (textSprite);
			instructionsImages.addChild (imageSprite);
			instructionsIndicators.addChild (spotSprite);
			
			textSprite.anchorPoint = CGGeometry.CGPointZero;
			imageSprite.anchorPoint = CGGeometry.CGPointZero;
			spotSprite.anchorPoint = CGGeometry.CGPointZero;
			
			textSprite.blTag = tag;
			imageSprite.blTag = tag;
			spotSprite.blTag = tag;
			
			// Dots are spaced by their width plus 1 point on iPhone or 2 elsewhere; page 3 on
			// iPhone sits at 2 times (width + 1).
			float indicatorPosition = (tag - 1) * (spotSprite.contentSize ().width + ((PlatformUtils.sharedInstance().isIPhone) ? 1 : 2));
			spotSprite.position = ccp (indicatorPosition, 0);
		}
		
		// Called once so only page 1 is visible from the start.
		updateInstructions ();
		
		// Next instructions button
		var normal2 = CCSprite.spriteWithSpriteFrameName ("menu_next_button.png");
		var pressed2 = CCSprite.spriteWithSpriteFrameName ("menu_next_button_selected.png");
		
		screen.ScreenNode.addChild (normal2);
		screen.ScreenNode.addChild (pressed2);
		
		normal2.anchorPoint = CGGeometry.CGPointZero;
		pressed2.anchorPoint = CGGeometry.CGPointZero;
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			normal2.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(245), 96); 
		}
		else 
		{
			normal2.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(523), 272);
		}
		
		pressed2.position = normal2.position;
		
		var nextInstructionsMenuItem = FLMenuItem.itemWithNormalSprite (normal2, pressed2, this, onNextInstructionsMenuItemPressed);
		
		if (PlatformUtils.sharedInstance().isIPhone) 
		{
			// The hit area is widened mostly to the left, across the text, so tapping the page
			// also turns it.
			nextInstructionsMenuItem.setSizeOffsets(8, 107, 30, 3);
		}
		else 
		{
			nextInstructionsMenuItem.setSizeOffsets(10, 187, 60 + normal2.contentSize().height, 5);
		}
		
		var normalMenu = FLMenu.menuWithItems (new CCMenuItem[]{nextInstructionsMenuItem});
		normalMenu.ignoreAnchorPointForPosition = false;
		normalMenu.anchorPoint = ccp (0, 0);
		normalMenu.position = ccp (0, 0);
		screen.BaseNode.addChild (normalMenu);
		
		return screen.CentreNode;
	}
	
	void destroyInstructions ()
	{
		
	}
	
	void onNextInstructionsMenuItemPressed (object sender)
	{
		if (!IsBusy) {
			playInterfaceSound ();
			nextInstructions ();
		}
	}
	
	void nextInstructions ()
	{
		currentInstructionsPage += 1;
		// The page count is the number of text children, so after the last page it wraps to page
		// 1.
		if (currentInstructionsPage > instructionsText.children.count ()) {
			currentInstructionsPage = 1;
		}
		updateInstructions ();
	}
	
	void updateInstructions ()
	{
		foreach (CCSprite sprite in instructionsText.children)
		{
			sprite.setVisible(sprite.blTag == currentInstructionsPage, true);
		}
		foreach (CCSprite sprite in instructionsImages.children)
		{
			sprite.setVisible(sprite.blTag == currentInstructionsPage, true);
		}
		foreach (CCSprite sprite in instructionsIndicators.children)
		{
			// The current page's dot is drawn at 204 of 255 opacity and the rest at 51.
			sprite.opacity = (byte)(sprite.blTag == currentInstructionsPage ? 204 : 51);
		}
	}
	
	NSArray createLevels ()
	{
		// The hive list is recreated here, so only hives from this build are filled and drained.
		hivesHoney = NSArray.arrayWithCapacity (levels.LevelCount);

		// Produce each screen
		NSArray nodes = NSArray.arrayWithCapacity(levels.LevelGroupCount);
		foreach (System.String levelGroupId in levels.LevelGroupOrder)
		{
			// One result per group in LevelGroupOrder; null entries are kept here and filtered by
			// createMainMenu.
			var node = createLevels(levelGroupId);
			nodes.addObject(node);
		}
		return nodes;
	}
	
	CCNode createLevels (string levelGroupId)
	{
		ccMacros.CCLOG (System.String.Format ("Menu createLevels {0}", levelGroupId), new object[0]);

		bool levelGroupAvailable = levels.isLevelGroupAvailable(levelGroupId);
		// An unavailable group gets no screen at all; this matches screenCount, which counts only
		// available groups.
		if (!levelGroupAvailable) {
			return null;
		}
		
		var levelGroupData = levels.getLevelGroupMenuData(levelGroupId);
		
		float existingScreenAngle = 0.0f;
		float existingWorldNodeRotation = 0.0f;
		// If the group already has a screen, its angle and rotation are kept, and the new screen
		// is inserted at the old index so the ring order stays the same.
		var oldScreenIndex = getScreenIndex(levelGroupId);
		if (oldScreenIndex > -1)
		{
			var oldScreen = getScreenData(oldScreenIndex);
			existingScreenAngle = oldScreen.Angle;
			existingWorldNodeRotation = oldScreen.BaseNode.rotation;
			
			destroyScreen(levelGroupId);
		}	
		
		// Screen data
		var screen = createScreen (levelGroupId, (string)levelGroupData.objectForKey("background_image"), oldScreenIndex);
		
		if (oldScreenIndex > -1)
		{
			screen.Angle = existingScreenAngle;
			screen.BaseNode.rotation = existingWorldNodeRotation;
		}
		
		// The group's gradient colours are read from strings in its menu data.
		screen.BgGradientTop = ColourUtils.ccColor4BFromString((string)levelGroupData.objectForKey("background_gradient_top"));
		screen.BgGradientBottom = ColourUtils.ccColor4BFromString((string)levelGroupData.objectForKey("background_gradient_bottom"));
		
		var levelsInGroup = (NSArray)levels.LevelGroups.objectForKey (levelGroupId); 
		int numLevels = levelsInGroup.count ();

		// Ensure title page exists
		var titleImage = (string)levelGroupData.objectForKey("title_image");
		// A title is drawn only when the data gives a non-empty image name.
		if (titleImage != null && !NSStringExtensions.isEqualToString(titleImage, string.Empty)) {
			var titleSprite = CCSprite.spriteWithSpriteFrameName (titleImage);
			screen.ScreenNode.addChild (titleSprite);
			titleSprite.anchorPoint = CGGeometry.CGPointZero;
			if (PlatformUtils.sharedInstance().isIPhone) 
			{
				titleSprite.position = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(72), 242); 
			}
			else 
			{
				titleSprite.position = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(177), 565);
			}
		}
		
		// Ensure valid level data
		if (numLevels == 0) {
			return null;
		}
		
		// Load spots
		Vector2 levelPosition1 = ApplicationServices.CGGeometry.CGPointZero;
		Vector2 levelPosition2 = ApplicationServices.CGGeometry.CGPointZero;
		Vector2 levelPosition3 = ApplicationServices.CGGeometry.CGPointZero;
		
		if (PlatformUtils.sharedInstance().isIPhone) {
			// Position iPhone
			switch (numLevels) {
				case 1:
					// Place 1 in centre (but 2 and 3 not visible)
					levelPosition1 = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(201), 63);
					break;
				case 2:
					// Place 2 offset from centre (but 3 not visible)
					levelPosition1 = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(140), 63);
					levelPosition2 = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(261), 63);
					break;
				case 0:
				case 3:
					// 3 spread out
					levelPosition1 = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(79), 63);
					levelPosition2 = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(201), 63);
					levelPosition3 = ccp (BeeLeader.BEELEADER_IPHONE5_LAYOUT_ADJUST(322), 63);
					break;
			}
		} else {
			// Position iPad
			switch (numLevels) {
				case 1:
					// Place 1 in centre (but 2 and 3 not visible)
					levelPosition1 = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(434), 187);
					break;
				case 2:
					// Place 2 offset from centre (but 3 not visible)
					levelPosition1 = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(312), 187);
					levelPosition2 = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(556), 187);
					break;
				case 0:
				case 3:
					// 3 spread out
					levelPosition1 = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(190), 187);
					levelPosition2 = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(434), 187);
					levelPosition3 = ccp (BeeLeader.BEELEADER_OSX_LAYOUT_ADJUST(677), 187);
					break;
			}
		}

		// Create the honeycomb slots
		var levelSlot1Holder = CCSprite.node ();
		var levelSlot2Holder = CCSprite.node ();
		var levelSlot3Holder = CCSprite.node ();
		levelSlot1Holder.texture = ((CCSpriteBatchNode)screen.ScreenNode).textureAtlas.texture;
		levelSlot2Holder.texture = levelSlot1Holder.texture;
		levelSlot3Holder.texture = levelSlot1Holder.texture;
		levelSlot1Holder.anchorPoint = CGGeometry.CGPointZero;
		levelSlot2Holder.anchorPoint = CGGeometry.CGPointZero;
		levelSlot3Holder.anchorPoint = CGGeometry.CGPointZero;
		screen.ScreenNode.addChild (levelSlot1Holder);
		screen.ScreenNode.addChild (levelSlot2Holder);
		screen.ScreenNode.addChild (levelSlot3Holder);
		levelSlot1Holder.position = levelPosition1;
		levelSlot2Holder.position = levelPosition2;
		levelSlot3Holder.position = levelPosition3;
		
		screen.LevelCount = (uint)numLevels;
		var levelSlots = NSArray.arrayWithObjects (new object[]{levelSlot1Holder, levelSlot2Holder, levelSlot3Holder});
		
		var normal = NSArray.arrayWithCapacity (numLevels);
		
		// Slot n takes the n-th level of the group; a fourth level would have no holder, since
		// only three exist.
		for (int slot = 0; slot < numLevels; slot++) {
			var levelData = (NSDictionary)levelsInGroup.objectAtIndex(slot);
			var levelSlotHolder = (CCSprite)levelSlots.objectAtIndex (slot);
			
			var honey = createLevelMenuItemSlotHolderNode (levelData, slot+1, levelSlotHolder);
			
			// Locked levels return null and add no item, so the A, B and C fields stay null for
			// them.
			if (honey != null) {
				normal.addObject (honey);
				
				// Speciall vars
				if (slot == 0) {
					screen.LevelMenuItemA = honey;
				} else if (slot == 1) {
					screen.LevelMenuItemB = honey;
				} else if (slot == 2) {
					screen.LevelMenuItemC = honey;
				}
			}
			
		}
		
		// A menu is added only when at least one hive has a play button.
		if (normal.count () > 0) {
			var normalMenu = FLMenu.menuWithArray (normal);
			normalMenu.ignoreAnchorPointForPosition = false;
			normalMenu.anchorPoint = ccp (0, 0);
			normalMenu.position = ccp (0, 0);
			screen.BaseNode.addChild (normalMenu);
		}
		
		return screen.CentreNode;
	}
	
	void destroyLevels ()
	{
		stopHivesFillingOrDraining();
	}
	
	void fillHives()
	{
		foreach (CCSprite sprite in hivesHoney)
		{
			var levelData = (NSDictionary)sprite.userData;
			var levelId = (string)levelData.objectForKey("id");
			float fillPerc = levels.getFillPercForLevelId(levelId);
			ccMacros.CCLOG(System.String.Format("Menu fill hive {0} to {1:0.00}", levelId, fillPerc), new object[0]);
			// Running actions are stopped first so a fill never fights a drain that is still
			// running.
			sprite.stopAllActions();
			// Scales only the height, from its current value to the level's fill share, over 0.75
			// s.
			var fill = CCScaleTo.actionWithDuration(0.75f, 1.0f, fillPerc);
			sprite.runAction(fill);
		}
	}
	
	void drainHives()
	{
		ccMacros.CCLOG(System.String.Format("Menu drain {0} hives", hivesHoney.count()), new object[0]);
		foreach (CCSprite sprite in hivesHoney)
		{
			sprite.stopAllActions();
			// Drains much faster than it fills, in 0.1 s, so hives are empty early in the move.
			var drain = CCScaleTo.actionWithDuration(0.10f, 1.0f, 0.0f);
			sprite.runAction(drain);
		}
	}
	
	void stopHivesFillingOrDraining()
	{
		foreach (CCSprite sprite in hivesHoney)
		{
			sprite.stopAllActions();
		}
	}
	
	void createCamera ()
	{
		cameraRadius = screenRadius;
		cameraTargetPosition = ccp (cameraRadius, 0);
		// The camera target is the point on the camera circle at currentAngle, found by rotating
		// (radius, 0) by that angle in radians.
		cameraTargetPosition = ccpRotateByAngle (cameraTargetPosition, ccp (0, 0), ccMacros.CC_DEGREES_TO_RADIANS (currentAngle));
		cameraZoom = 1.0f;
		
		// The tangent is the target point's angle minus 90 degrees, so the world turns to stand
		// that point upright.
		cameraTangentAngle = MathUtils.angleDegsAtPoint (cameraTargetPosition) - 90;
		cameraVelocity = ccp (0, 0);
		
		blCamera = BLCamera.CameraWithPosition (cameraTargetPosition, cameraTangentAngle, cameraZoom);
		
		// hack immediately sets camera in correct spot	
		worldHolder.position = cameraTargetPosition;
		worldHolder.position = new Vector2 (0, -cameraRadius);
	}
	
	void destroyCamera ()
	{
		Destroy (blCamera);
	}
	
	void updateCamera (float dt)
	{
		cameraTargetPosition = ccp (cameraRadius, 0);
		// The target is recomputed each tick from currentAngle, so the spring follows transitions
		// and drags.
		cameraTargetPosition = ccpRotateByAngle (cameraTargetPosition, ccp (0, 0), ccMacros.CC_DEGREES_TO_RADIANS (currentAngle));
		
		var myPosition = blCamera.position;
		// A spring moves the camera toward the target; normalising and scaling afterwards pulls
		// the result back onto the circle, so it moves around the ring and never cuts across.
		MathUtils.MB_APPLY_SPRING (ref myPosition, cameraTargetPosition, ref cameraVelocity, 3f, 15f, dt);
		myPosition = ccpNormalize (myPosition);
		myPosition = ccpMult (myPosition, cameraRadius);
		
		// Angle is calculated as point above origin
		cameraTangentAngle = MathUtils.angleDegsAtPoint(myPosition) - 90;

		blCamera.setPosition(myPosition, cameraTangentAngle, cameraZoom);

		// The world rotates by the tangent angle, which is what brings the chosen screen into
		// view.
		worldHolder.rotation = cameraTangentAngle;
	}
	
	void snapCamera ()
	{
		cameraTargetPosition = ccp (cameraRadius, 0);
		cameraTargetPosition = ccpRotateByAngle (cameraTargetPosition, ccp (0, 0), ccMacros.CC_DEGREES_TO_RADIANS (currentAngle));
		
		// Clearing the velocity stops any spring motion left over after the snap.
		cameraVelocity = CGGeometry.CGPointZero;
		cameraTangentAngle = MathUtils.angleDegsAtPoint (cameraTargetPosition) - 90.0f;
		
		// hack immediately sets camera in correct spot	
		worldHolder.rotation = cameraTangentAngle;
	}
	
	public void update (float dt)
	{
		// Ensure (in case we recieve an overly long frame) that we don't jetison too far
		// round the world screens
		dt = Mathf.Min(dt, MenuUpdateInterval);
		
		// Update transitioning
		if (isTransitioning) {
			currentAngle += dt * transitionSpeed;
			var diffAngle = MathUtils.normalisedDiffAngleDegs (currentAngle, destinationAngle);
			// The move ends once the normalised difference shows the angle within 0.1 degree of
			// the destination, or past it. The angle is then snapped to the destination, so there
			// is no drift.
			if ((transitionSpeed > 0.0f && diffAngle <= 0.1f) || (transitionSpeed < 0.0f && diffAngle >= -0.1f)) {
				currentAngle = destinationAngle;
				isTransitioning = false;
				onTransitionComplete ();
			}
		}
		
		// Skies
		if (sky != null) {
			// The sky turns at 1 degree per second, independent of screen moves.
			sky.rotation -= dt * 1f;
		}
		
		// Camera
		updateCamera (dt);
		
		// Flight log
		updateFlightLog (dt);
	}
	
	void onTransitionComplete ()
	{
		// Animate the honeycombs
		fillHives();

		// Play bonus sound effect
		if (playBonusSoundEffect) {
			// The flag is cleared before playing, so the sound plays once per request.
			playBonusSoundEffect = false;
			bonusSoundEffect.play();
		}

		// Report rating event in a certain condition
		if (shouldLogRatingEvent)
		{
			shouldLogRatingEvent = false;
		}
	}
	
	public override void ccTouchesBegan (NSSet touches, UIEvent Event)
	{
		if (!IsBusy) 
		{
			// Only one touch starts a drag; later touches are ignored while isDragging.
			UITouch primaryTouch = (UITouch)touches.anyObject ();
			if (primaryTouch == null) {
				return;
			}

			startDrag(primaryTouch);
		}
	}
	
	public override void ccTouchesMoved (NSSet touches, UIEvent Event)
	{
		if (isDragging) {
			foreach (UITouch touch in touches) {
				// Only the tracked touch moves the world; other fingers are ignored.
				if (touch == dragTouch) {
					updateDrag(touch);
					break;
				}
			}
		}
	}
	
	public override void ccTouchesEnded (NSSet touches, UIEvent Event)
	{
		if (isDragging) {
			foreach (UITouch touch in touches) {
				if (touch == dragTouch) {
					endDrag(touch);
					break;
				}
			}
		}
	}
	
	public override void ccTouchesCancelled (NSSet touches, UIEvent Event)
	{
		// A cancelled touch ends the drag in the same way, so the world always settles onto a
		// screen.
		ccTouchesEnded (touches, Event);
	}
	
	void startDrag (UITouch touch)
	{
		if (isDragging) {
			return;
		}
		
		isDragging = true;
		dragTouch = touch;
		var point = dragTouch.locationInView(dragTouch.view);
		
		// Converts from view coordinates to the director's GL coordinates, the same space
		// updateDrag works in.
		point = CCDirector.sharedDirector().convertToGL(point);
		prevDragLocation = point;
		dragVelocity = 0f;
	}
	
	void updateDrag (UITouch touch)
	{
		if (!isDragging) {
			return;
		}
		
		var point = dragTouch.locationInView(dragTouch.view);
		point = CCDirector.sharedDirector().convertToGL(point);
		float distance = point.x - prevDragLocation.x;
		// Horizontal distance becomes degrees using the world's circumference: 64 points on a 4096
		// circumference is 5.625 degrees.
		float angle = (distance / worldCircumference) * 360.0f;
		// The last move's distance is treated as one 1/60 s tick, so 20 points gives 1200 points
		// per second.
		dragVelocity = (1f/MenuUpdateInterval) * distance;
		
		currentAngle += angle;
		prevDragLocation = point;
	}
	
	void endDrag (UITouch touch)
	{
		if (!isDragging) {
			return;
		}
		
		isDragging = false;
		dragTouch = null;
		
		// Continuing the example on iPhone: 0.07 × 1200 / 4096 × 360 is about 7.4 degrees of
		// coast.
		float angleVelocity = ((PlatformUtils.sharedInstance().isIPhone) ? 0.07f : 0.09f) * dragVelocity/worldCircumference * 360.0f;
		
		float approxCurrentAngle = currentAngle + angleVelocity;
		// The projected angle picks the screen, and the move is forced, so even a short drag
		// re-targets the current screen and settles onto it.
		int momentumScreenIndex = getScreenIndexAt (MathUtils.normaliseAngleDegs (approxCurrentAngle));
		
		showScreenForce (momentumScreenIndex, true);
	}
	
	void startGame (string levelId)
	{
		ccMacros.CCLOG (System.String.Format ("Menu start game level {0}", levelId), new object[0]);
		
		// Load level and transition
		isTouchEnabled = false;
		isTransitioning = true;
		
		BeeLeaderGlobal.sharedInstance ().startGame (levelId);
		
		BeeLeaderAudio.sharedInstance ().fadeTrackAndStop ();
		BeeLeaderTransitionLayer.sceneTransitionTo ("BeeLeaderGameLayer");
	}
	
	void updateGameCenter ()
	{
		if (ApplicationPreferences.sharedInstance ().useGameCenter) {
			loginGameCenter ();
		} else {
			logoutGameCenter ();
		}
	}
	
	void loginGameCenter ()
	{
		ccMacros.CCLOG ("Menu using GameKitHelper, logging in", new object[0]);
		
		var gameKitHelper = GameKitHelper.sharedInstance ();
		
		// Set this object as the helper protocol delegate
		gameKitHelper.Delegate = this;
		
		// Start
		gameKitHelper.authenticateLocalPlayer ();
	}
	
	void logoutGameCenter ()
	{
		ccMacros.CCLOG ("Menu not using GameKitHelper", new object[0]);
		
		var gameKitHelper = GameKitHelper.sharedInstance ();
		// The delegate is cleared only if it still points at this layer.
		if (gameKitHelper.Delegate == (GameKitHelperProtocol)this) {
			gameKitHelper.Delegate = null;
		}
	}
	
	Vector2 iPadPosition (Vector2 iPhonePosition)
	{
		// Moves an iPhone layout point by a fixed (272, 224) offset.
		return ccp (iPhonePosition.x + 272, iPhonePosition.y + 224);
	}
	
	// GameKitHelperProtocol
	public void onLocalPlayerAuthenticationChanged ()
	{
		ccMacros.CCLOG ("Menu onLocalPlayerAuthenticationChanged OK?%@", new object[]{GameKitHelper.sharedInstance ().IsLocalPlayerAuthenticated ? "YES" : "NO"});
	}
	
	
	public void onScoreSubmitted (bool success, string category)
	{
		ccMacros.CCLOG ("Menu onScoreSubmitted OK?%@ category:%@", new object[]{success ? "YES" : "NO", category});
	}
	
	public void onScoreReceived (bool success, string category, GKScore score)
	{
		ccMacros.CCLOG ("Menu onScoreReceived OK?%@ category:%@ exists?%@ score:%qi formattedScore:%@", new object[]{success ? "YES" : "NO", category, score != null ? "YES" : "NO", score != null ? (object)score.value : null, score != null ? score.formattedValue : null});
	}
	
	public void onScoresReceived (bool success, NSArray scores)
	{
		ccMacros.CCLOG ("Menu onScoresReceived OK?%@ %u", new object[]{success ? "YES" : "NO", (uint)(scores != null ? scores.count () : 0)});
	}
	
	public void onAchievementReported (bool success, GKAchievement achievement)
	{
		ccMacros.CCLOG ("Menu onAchievementReported OK?%@, %@", new object[]{success ? "YES" : "NO", achievement.identifier});
	}
	
	public void onAchievementsLoaded (bool success, NSDictionary achievements)
	{
		ccMacros.CCLOG ("Menu onAchievementsLoaded OK?%@, %u found", new object[]{success ? "YES" : "NO", (uint)(achievements != null ? achievements.count () : 0)});
	}
	
	public void onResetAchievements (bool success)
	{
		ccMacros.CCLOG ("Menu onResetAchievements OK?%@", new object[]{success ? "YES" : "NO"});
	}
	
	public void onGameCenterViewPresented (GKGameCenterViewController gameCenterViewController)
	{
		ccMacros.CCLOG ("Menu onGameCenterViewPresented", new object[0]);
		
		// Pause the game/app
		CCDirector.sharedDirector ().pause ();
	}
	
	public void onLeaderboardViewPresented (GKLeaderboardViewController leaderboardViewController)
	{
		ccMacros.CCLOG ("Menu onLeaderboardViewPresented", new object[0]);
		
		// Pause the game/app
		CCDirector.sharedDirector ().pause ();
	}
	
	public void onAchievementsViewPresented (GKAchievementViewController achievementsViewController)
	{
		ccMacros.CCLOG ("Menu onAchievementsViewPresented", new object[0]);
		
		// Pause the game/app
		CCDirector.sharedDirector ().pause ();
	}
	
	public void onGameCenterViewDismissed ()
	{
		ccMacros.CCLOG ("Menu onGameCenterViewDismissed", new object[0]);
		
		// Resume the game/app
		CCDirector.sharedDirector ().resume ();
	}
	
	public void onLeaderboardViewDismissed ()
	{
		ccMacros.CCLOG ("Menu onLeaderboardViewDismissed", new object[0]);
		
		// Resume the game/app
		CCDirector.sharedDirector ().resume ();
	}
	
	public void onAchievementsViewDismissed ()
	{
		ccMacros.CCLOG ("Menu onAchievementsViewDismissed", new object[0]);
		// Resumes what onAchievementsViewPresented paused.
		CCDirector.sharedDirector ().resume ();
	}
	
	void initChartboost ()
	{
	}
	
	void cleanupChartboost ()
	{
	}
}
