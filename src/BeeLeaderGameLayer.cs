/*
 * Runs one level of the game as a Cocos2D layer. scene() builds the layer once and caches it.
 * init() then loads the level file named by the global next level id and builds the physics, node
 * tree, player, camera, HUD and controls, in that order because each step reads what the previous
 * ones created. While isRunning is set, Unity's FixedUpdate drives fixedUpdate (input, force and
 * torque, physics step, camera) and Update drives update (level, tint, parallax, sky, HUD). Every
 * input mode is reduced to the shared beeAcceleration vector, and static fields expose the layer,
 * physics system and world until dealloc clears them.
 */
using System;
using UnityEngine;
using Foundation;
using Cocos2D;
using Box2D.Dynamics;
using GameKit;
using UIKit;
using ApplicationServices;

/// <summary>
/// Also acts as the GameKitHelper delegate while Game Center is enabled, so its callbacks below run
/// on this layer.
/// </summary>
public class BeeLeaderGameLayer : CCLayer, GameKitHelperProtocol
{
	/// <summary>
	/// Name given to the tk2d camera created in createCamera; that camera renders only the Game
	/// layer.
	/// </summary>
	private const string WorldCameraName = "Camera.World (2DToolkit)";

	/// <summary>
	/// Texture and particle capacity for the shared particle batch node built in createWorld.
	/// </summary>
	private const string BEELEADER_GENERIC_PARTICLE_IMAGE_NAME							= "particle_generic.png";
	private const int BEELEADER_GENERIC_PARTICLE_CAPACITY								= 1000;
	private const bool BEELEADER_GENERIC_PARTICLE_USE_ADDITIVE_BLENDING					= true;

	/// <summary>
	/// Scales the input vector into a physics force: an input of length 1 gives a force of 120, and
	/// 0.5 gives 60.
	/// </summary>
	private const float BEELEADER_MAX_ACCELERATION_FORCE								= 120.0f;
	/// <summary>
	/// Forces weaker than this turn the bee toward a facing angle instead of the force direction;
	/// the squared value (100) lets applyInput compare against sqrMagnitude without a square root.
	/// </summary>
	private const float BEELEADER_MIN_ROTATION_FORCE									= 10.0f;
	private const float BEELEADER_MIN_ROTATION_FORCE_SQUARED							= (BEELEADER_MIN_ROTATION_FORCE * BEELEADER_MIN_ROTATION_FORCE);
	/// <summary>
	/// Torque cap handed to torqueToRotateBodyToAngle in applyInput.
	/// </summary>
	private const float BEELEADER_MAX_ROTATION_TORQUE									= 6.0f;
	
	/// <summary>
	/// Push applied per unit of limit overshoot in handleInput; percOfLimits 1.4 gives a y input of
	/// -0.7.
	/// </summary>
	private const float BEELEADER_PUSHUPDOWN_ACCELERATION								= 0.5f;

	/// <summary>
	/// The iPhone zoom runs from 0.5 to 1.0, a range of 0.5; init copies one platform's set into
	/// cameraZoomMin, Max and Range.
	/// </summary>
	protected const float CAMERA_ZOOM_MIN_IPHONE										= 0.5f;
	protected const float CAMERA_ZOOM_MAX_IPHONE										= 1.0f;
	protected const float CAMERA_ZOOM_RANGE_IPHONE										= (CAMERA_ZOOM_MAX_IPHONE - CAMERA_ZOOM_MIN_IPHONE);

	/// <summary>
	/// The iPad zoom runs from 1.0 to 1.5, a range of 0.5.
	/// </summary>
	protected const float CAMERA_ZOOM_MIN_IPAD											= 1.0f;
	protected const float CAMERA_ZOOM_MAX_IPAD											= 1.5f;
	protected const float CAMERA_ZOOM_RANGE_IPAD										= (CAMERA_ZOOM_MAX_IPAD - CAMERA_ZOOM_MIN_IPAD);

	/// <summary>
	/// Cocos z orders for the world node tree; scene() and onGameComplete negate the terrain values
	/// when writing Unity local z positions.
	/// </summary>
	protected const int BEELEADER_BG_GRADIENT_LAYER_Z									= -2000;
	protected const int BEELEADER_STAR_LAYER_Z											= -1500;

	protected const int BEELEADER_TERRAIN_NORMAL_Z										= 2000;

	protected const int BEELEADER_BUDDY_LAYER_Z											= 2200;
	protected const int BEELEADER_FORGROUND_LAYER_Z										= 2500;
	protected const int BEELEADER_GAME_MESSAGE_LAYER_Z									= 2800;
	protected const int BEELEADER_PLAYER_LAYER_Z										= 3000;
	protected const int BEELEADER_EFFECTS_LAYER_Z										= 4000;
	protected const int BEELEADER_PARTICLES_LAYER_Z										= 5000;
	protected const int BEELEADER_FRONT_LAYER_Z											= 6000;
	protected const int BEELEADER_PLAYER_HIDDEN_LAYER_Z									= 7000;

	/// <summary>
	/// Z order used for ground and fill when the level puts the ground in front of the player,
	/// particles and effects.
	/// </summary>
	protected const int BEELEADER_TERRAIN_FRONT_Z										= 10000;

	/// <summary>
	/// Sentinel returned by the touch binding lookups when no slot matches or none is free.
	/// </summary>
	protected const int NO_TOUCH_FOUND													= -1;

	protected const float BEELEADER_ENABLE_POST_SOLVE_DELAY								= 2.0f; // 2s

	/// <summary>
	/// Unity camera that renders the world; updateCamera moves, rotates and zooms it on every
	/// physics step.
	/// </summary>
	private tk2dCamera worldCamera;

	// Used for screen center, the hud, and the background
	[SerializeField]
	private CGSize screenSize;
	[SerializeField]
	private CGSize halfScreenSize;

	// Physics system
	public static PhysicsSystem sharedInstancePhysicsSystem_;
	public static b2World sharedInstancePhysicsWorld_;

	/// <summary>
	/// While true, fixedUpdate only runs the player's paused update and update returns at once.
	/// </summary>
	public bool gamePaused{ get; private set; }
	[SerializeField]
	private bool allowPause_;

	// Online system
	[SerializeField]
	private bool useGameCenter;
	
	// Sound system
	[SerializeField]
	private BeeLeaderAudio audioSystem;

	// Game controls
	[SerializeField]
	private int gameControlType;
	[SerializeField]
	private bool useTilt;
	[SerializeField]
	private bool invertTilt;
	[SerializeField]
	private bool useJoystick;
	[SerializeField]
	private bool useTouch;
	[SerializeField]
	private bool useMouse;
	[SerializeField]
	private bool useKeyboard;
	[SerializeField]
	private bool useDPad;
	[SerializeField]
	private float gameControlsTiltRotation;
	[SerializeField]
	private int gameControlsSensitivity;

	[SerializeField]
	private SneakyJoystickSkinnedBase joystickHolder;
	[SerializeField]
	private SneakyJoystick joystick;

	[SerializeField]
	private bool gameControlsExist;
	[SerializeField]
	private bool allowGameControls;

	// Input Handling
	[SerializeField]
	private UnityEngine.Vector2 tiltAcceleration = new UnityEngine.Vector2(0.0f, 0.0f);

	[SerializeField]
	public UnityEngine.Vector2 beeAcceleration = new UnityEngine.Vector2(0.0f, 0.0f);

	/// <summary>
	/// Reused scratch vector holding the force passed to ApplyForce.
	/// </summary>
	private static UnityEngine.Vector2 beeAccelerationForce;

	/// <summary>
	/// Length of beeAcceleration at the end of handleInput; clearGameControlsInput resets it to 0.
	/// </summary>
	public float beeAccelerationPerc{ get; private set; }
	
	[SerializeField]
	private UnityEngine.Vector2 worldVelocity;
	
	[SerializeField]
	private byte maxTouches;
    [SerializeField]
	private TouchBinding[] touchBindings = new BeeLeaderGameLayer.TouchBinding[11];
	[SerializeField]
	private int touchCount;

	[SerializeField]
	private bool useNetworkJoystick;
	[SerializeField]
	private UnityEngine.Vector2 networkJoystickData = UnityEngine.Vector2.zero;

	// Camera
	[SerializeField]
	private float cameraTop;
	[SerializeField]
	private float cameraTopOffset;
	[SerializeField]
	private float cameraBottom;
	[SerializeField]
	private float cameraBottomOffset;
	[SerializeField]
	private bool ignoreCameraBottom;
	[SerializeField]
	private float cameraZoom;
	[SerializeField]
	private float cameraZoomMin;
	[SerializeField]
	private float cameraZoomMax;
	[SerializeField]
	private float cameraZoomRange;
	[SerializeField]
	private float cameraZoomTopHeight;
	[SerializeField]
	private float cameraZoomBottomHeight;
	[SerializeField]
	private float cameraZoomHeightRange;
	[SerializeField]
	private UnityEngine.Vector2 cameraVelocity;

	// Level Objects
		// background
	public float cameraTangentAngle{ get; private set; }

	[SerializeField]
	private float gradientBackgroundTop;
	[SerializeField]
	private float gradientBackgroundBottom;
	[SerializeField]
	private float gradientBackgroundRange;
	[SerializeField]
	private float sunMoonAngleRange;
	[SerializeField]
	private UnityEngine.Vector2 sunMoonStartPosition;
	
	[SerializeField]
	private float terrainBackgroundFarParallaxRatio;
	[SerializeField]
	private float terrainBackgroundNearParallaxRatio;
	
	// tint world
	[SerializeField]
	private bool worldTintComplete;
	[SerializeField]
	private CCSequence worldTintAction;

	// gameobjects
	[SerializeField]
	private CCNode centreHolder;
	[SerializeField]
	private CCLayerGradient gradientBackground;
	[SerializeField]
	private CCSprite sunMoonHolder;
	[SerializeField]
	private CCSprite sunMoon;
	[SerializeField]
	private CCDonut terrainBackgroundFar;
	[SerializeField]
	private CCDonut terrainBackgroundNear;
	[SerializeField]
	private CCCircle terrainFill;
	[SerializeField]
	private CCDonut terrainGround;
	public PhysicsSystem physicsSystem { get; private set; }
	public b2World physicsWorld { get; private set; }
	public GameContactListener gameContactListener
	{ 
		get; 
		private set; 
	}
	public GravityController gravityController { get; private set; }
	public AntiGravityController antiGravityController { get; private set; }
	public AutoStopController autoStopController { get; private set; }
	public GameSensor hiveSensor { get; private set; }
	public GameSensor hideSensor { get; private set; }
	public Level level { get; private set; }
	public Cocos2D.CCNode worldHolder { get; private set; }
	public Cocos2D.CCNode skyHolder { get; private set; }
	public Cocos2D.CCNode backgroundHolder { get; private set; }
	[SerializeField]
	private CCSpriteBatchNode buddyHolder;
	public Cocos2D.CCNode foregroundHolder { get; private set; }

	// player
	public Player player { get; private set; }
	[SerializeField]
	private CCMotionStreakLocal playerMotionStreak;
	[SerializeField]
	private CCSpriteBatchNode playerHolder;
	public PhysicsSprite beeLeader { get; private set; }

	// effects
	public Cocos2D.CCNode effectsHolder { get; private set; }

	// particles
	public Cocos2D.CCNode particlesHolder { get; private set; }
	public Cocos2D.CCParticleBatchNode particlesGenericHolder { get; private set; }

	// messages
	public Cocos2D.CCNode messagesHolder { get; private set; }

	// front
	public Cocos2D.CCNode frontHolder { get; private set; }

	// HUD
	public Cocos2D.CCNode hudHolder { get; private set; }
	protected Hud hud { get; private set; }
	protected BLCamera blCamera { get; private set; }

	private static Cocos2D.CCScene _scene;

	/// <summary>
	/// Creates the scene and layer on the first call only; later calls return the same cached scene
	/// and do not rebuild it. Unity layers are assigned so the world camera, which culls to Game,
	/// sees only the world tree while the HUD tree is tagged HUD.
	/// </summary>
	public static Cocos2D.CCScene scene()
	{
		if (_scene == null)
		{
			_scene = CCScene.node();
	
			BeeLeaderGameLayer layer = GameObjectExtension.Instantiate<BeeLeaderGameLayer>();
			_scene.addChild(layer);

			layer.worldHolder.setLayerRecursive((int) BeeLeaderLayer.Game);
			layer.hudHolder.setLayerRecursive((int) BeeLeaderLayer.HUD);

			// Writes the same depth chosen by createWorld into the Unity transforms, with the sign
			// flipped, so ground drawn in front really sorts ahead of the player.
			if (layer.level.GroundInFront)
			{
				layer.terrainFill.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) -BEELEADER_TERRAIN_FRONT_Z);
				layer.terrainGround.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) -BEELEADER_TERRAIN_FRONT_Z);
			}
			else
			{
				layer.terrainFill.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) -BEELEADER_TERRAIN_NORMAL_Z);
				layer.terrainGround.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) -BEELEADER_TERRAIN_NORMAL_Z);
			}

			layer.skyHolder.zOrder = BEELEADER_STAR_LAYER_Z;

			layer.gradientBackground.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) BEELEADER_TERRAIN_NORMAL_Z);
			// Puts the messages parent one unit beyond the front terrain depth.
			layer.messagesHolder.transform.parent.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) -BEELEADER_TERRAIN_FRONT_Z - 1.0f);
		}

		return _scene;
	}

	/// <summary>
	/// Set in init and cleared in dealloc; currentGameLayer returns null outside that window.
	/// </summary>
	public static BeeLeaderGameLayer sharedInstanceGameLayer_ = null;

	public static BeeLeaderGameLayer currentGameLayer()
	{
		return sharedInstanceGameLayer_;
	}

	public static PhysicsSystem currentPhysicsSystem()
	{
		return sharedInstancePhysicsSystem_;
	}

	public static b2World currentPhysicsWorld()
	{
		return sharedInstancePhysicsWorld_;
	}

	/// <summary>
	/// The order matters. Screen size and zoom limits come before createWorld, which sizes the
	/// gradient from cameraZoomMin. The level must exist before createWorld reads GroundInFront and
	/// sky colours. The player must come before createCamera, which starts at the bee's position.
	/// The HUD must come before createGameControls, which adds the joystick to hudHolder.
	/// </summary>
	protected override void init()
	{
		base.init();

		sharedInstanceGameLayer_ = this;

		Cocos2D.ccMacros.CCLOG("-------------------- Game init --------------------", new object[0]);
		Cocos2D.ccMacros.CCLOG(string.Format("Game level levelId {0}", BeeLeaderGlobal.sharedInstance().nextLevelId), new object[0]);

		BeeLeaderGlobal.sharedInstance().gameState = BeeLeaderGameState.Game;
		this.gamePaused = false;
		
		// Keeps the device from dimming while a level runs; dealloc turns the idle timer back on.
		UIApplication.sharedApplication().idleTimerDisabled = true;

		this.initAudio();
		this.initGameCenter();

		this.screenSize = CCDirector.sharedDirector().winSize();
		this.halfScreenSize = CGGeometry.CGSizeMake(this.screenSize.width / 2.0f, this.screenSize.height / 2.0f);
        Cocos2D.ccMacros.CCLOG(string.Format("Game screen {0}w x {1}h points", this.screenSize.width, this.screenSize.height), new object[0]);

		this.setupAssetLoader();

		if (PlatformUtils.sharedInstance().isIPhone)
		{
		    this.cameraZoomMin = BeeLeaderGameLayer.CAMERA_ZOOM_MIN_IPHONE;
            this.cameraZoomMax = BeeLeaderGameLayer.CAMERA_ZOOM_MAX_IPHONE;
            this.cameraZoomRange = BeeLeaderGameLayer.CAMERA_ZOOM_RANGE_IPHONE;
        }
        else
		{
		    this.cameraZoomMin = BeeLeaderGameLayer.CAMERA_ZOOM_MIN_IPAD;
            this.cameraZoomMax = BeeLeaderGameLayer.CAMERA_ZOOM_MAX_IPAD;
            this.cameraZoomRange = BeeLeaderGameLayer.CAMERA_ZOOM_RANGE_IPAD;
        }

		this.createPhysics();

		// A level id of "3" loads "3.plist".
		string levelFileName = string.Format("{0}.plist", BeeLeaderGlobal.sharedInstance().nextLevelId);
		this.level = Level.levelFromFile(levelFileName);

		// lastLevelId is kept for replayGame. nextLevelId is cleared so onGameQuit returns to the
		// menu unless replayGame sets it again.
		BeeLeaderGlobal.sharedInstance().lastLevelId = BeeLeaderGlobal.sharedInstance().nextLevelId;
		BeeLeaderGlobal.sharedInstance().nextLevelId = null;

		this.createWorld();

		// Atlases are loaded before createSunMoon, which looks up its sprite by frame name.
		this.level.loadTextureAtlases();

		this.createSunMoon();
		this.level.createSkyBackground();
		this.level.createEffects();
		this.level.createParticles();

		this.level.createPlanetGeometry();
		this.level.loadLevelGeometry();
		this.level.loadLevelObjects();

		this.createPlayer();

		this.createCamera();
		this.createHUD();
		this.createGameControls();

		this.restoreAssetLoader();

		Cocos2D.ccMacros.CCLOG("-------------------- Game init done! --------------------", new object[0]);

		// Runs after createGameControls so enableGameControls finds gameControlsExist true and
		// player input is live from the first step.
		this.onGameStart();

		CCDirector.sharedDirector().AddWinResizeListener(OnWindowResize);

		ApplicationPreferences.sharedInstance().ScreenSleepTimeout = -1; // always on
	}

	/// <summary>
	/// A Unity coroutine: each yield return 0 waits one frame. After two frames it renders once
	/// through a temporary disabled orthographic camera that copies the world camera's pose,
	/// culling mask and clip planes with a size of 10000, then destroys it two frames later.
	/// </summary>
	private System.Collections.IEnumerator DelayedRender()
	{
		yield return 0;
		yield return 0;

		UnityEngine.Camera c = worldCamera.camera;
		var go = new UnityEngine.GameObject("__TEMP_CAMERA__");
		go.transform.position = c.transform.position;
		go.transform.rotation = c.transform.rotation;
		var c2 = go.AddComponent<UnityEngine.Camera>();
		c2.orthographic = true;
		c2.cullingMask = c.cullingMask;
		c2.nearClipPlane = c.nearClipPlane;
		c2.farClipPlane = c.farClipPlane;
		c2.orthographicSize = 10000.0f;
		c2.enabled = false;
		c2.Render();

		yield return 0;
		yield return 0;

		UnityEngine.Object.Destroy(go);
	}

	private void OnWindowResize(int newWidth, int newHeight, float newAspectRatio)
	{
	}

	private void handleCheatInput()
	{
		if (!CCNode.ReceiveInput) return;
	}

	/// <summary>
	/// Polls Unity's accelerometer instead of using Cocos accelerometer events; destroyGameControls
	/// turns isAccelerometerEnabled off and nothing here turns it on. With no events this frame,
	/// tiltAcceleration keeps its last value.
	/// </summary>
	private void handleAccelerometerInput()
	{
		if (!CCNode.ReceiveInput) return;

		if (UnityEngine.Input.accelerationEventCount == 0)
		{
			// no accelerometer data
			return;
		}

		accelerometer_didAccelerate(null, UnityEngine.Input.acceleration);
	}

	/// <summary>
	/// Unity message: calls pauseGame when isPaused is false; pauseGame ignores the call if the
	/// game is already paused or pausing is not yet allowed.
	/// </summary>
	private void OnApplicationPause(bool isPaused)
	{
		if (!isPaused)
		{
			this.pauseGame();
		}
	}

	/// <summary>
	/// The platform back key opens the pause menu through the HUD, the same path as the on-screen
	/// pause button.
	/// </summary>
	private void OnBackKeyPressed()
	{
		if (null != this.hud)
		{
			this.hud.onGamePausePressed(null);
		}
	}

	/// <summary>
	/// Runs one update and fixedUpdate with dt 0 so the camera, background, sun and HUD are placed
	/// before the first drawn frame; after that, Unity's Update and FixedUpdate below drive the
	/// frames while isRunning is set.
	/// </summary>
	public override void onEnter()
	{
		Cocos2D.ccMacros.CCLOG("Game onEnter", new object[0]);
		
		level.startAudio();
		allowPause_ = true;

		CCDirector.sharedDirector().AddBackKeyListener(OnBackKeyPressed);

		// Initial update
		this.update(0.0f);
		this.fixedUpdate(0.0f);

		this.scheduleUpdate();

		base.onEnter();

		unscheduleUpdate();
	}

	public override void onExit()
	{

		CCDirector.sharedDirector().RemoveBackKeyListener(OnBackKeyPressed);

		Cocos2D.ccMacros.CCLOG("Game onExit", new object[0]);

		// Clears the GameKitHelper delegate only if it still points at this layer, so a delegate
		// already taken by another scene is left alone.
		if (useGameCenter)
		{
			Cocos2D.ccMacros.CCLOG("Game not using GameKitHelper", new object[0]);

			GameKitHelper gameKitHelper = GameKitHelper.sharedInstance();
			if (gameKitHelper.Delegate == this)
			{
				gameKitHelper.Delegate = null;
			}
		}
		
		base.onExit();
	}

	/// <summary>
	/// Stops any tint while terrainBackgroundNear still exists, then releases the camera, level and
	/// joystick. It clears the static instances last, so the current* accessors return null
	/// afterwards.
	/// </summary>
	public override void dealloc()
	{
		Cocos2D.ccMacros.CCLOG("Game dealloc", new object[0]);

		this.stopTintWorld();

		PhysicsSprite.setAutoDestroyAllBodies(false);

		UnityEngine.Object.Destroy(this.blCamera);
		this.level.dealloc();

		destroyJoystick();
		
		blCamera = null;
		player = null;
		level = null;
		hud = null;
		sharedInstancePhysicsSystem_ = null;
		sharedInstancePhysicsWorld_ = null;
		physicsWorld = null;
		hiveSensor = null;
		hideSensor = null;
		
		cleanupAudio();
		
		UIApplication.sharedApplication().idleTimerDisabled = false;
		
		sharedInstanceGameLayer_ = null;

		CCDirector.sharedDirector().RemoveWinSizeListener(OnWindowResize);

		base.dealloc();
	}

	/// <summary>
	/// Turns on fallback suffixes in the shared file utils for the asset loads done in init.
	/// </summary>
	private void setupAssetLoader()
	{
		CCFileUtils.sharedFileUtils().enableFallbackSuffixes = true;
	}
	
	private void restoreAssetLoader()
	{
		CCFileUtils.sharedFileUtils().enableFallbackSuffixes = true;
	}
	
	private void initAudio()
	{
		this.audioSystem = BeeLeaderAudio.sharedInstance();
	}

	private void cleanupAudio()
	{
	}

	private void pauseAudio()
	{
        this.audioSystem.onGamePause();
	}

	private void resumeAudio()
	{
        this.audioSystem.onGameResume();
	}

	/// <summary>
	/// The contact listener starts with post-solve processing off; onGameStart turns it on 2
	/// seconds after start. Gravity and anti-gravity get the same magnitude, auto-stop is added as
	/// a post controller, and the two sensors use game sensor categories 3 and 4.
	/// </summary>
	private void createPhysics()
	{
		this.physicsSystem = GameObjectExtension.Instantiate<PhysicsSystem>();
		this.physicsSystem.createGroundBody();
		this.physicsSystem.useBodySync();
		
		this.physicsWorld = this.physicsSystem.World;

		BeeLeaderGameLayer.sharedInstancePhysicsSystem_ = this.physicsSystem;
		BeeLeaderGameLayer.sharedInstancePhysicsWorld_ = this.physicsWorld;

		this.gameContactListener = new GameContactListener(this);
		this.gameContactListener.postSolveEnabled = false;
		this.physicsSystem.ContactListener = gameContactListener;

		this.gravityController = new GravityController(Constants.BEELEADER_GRAVITY_MAGNITUDE);
		this.physicsSystem.addController(this.gravityController);

		this.antiGravityController = new AntiGravityController(Constants.BEELEADER_GRAVITY_MAGNITUDE);
		this.physicsSystem.addController(this.antiGravityController);
		
		this.autoStopController = new AutoStopController();
		this.physicsSystem.addPostController(this.autoStopController);

		this.hiveSensor = new GameSensor((uint) (BeeLeaderPhysicsCollisionCategory.Category_GameSensor3));
		this.hideSensor = new GameSensor((uint) (BeeLeaderPhysicsCollisionCategory.Category_GameSensor4));
	}

	/// <summary>
	/// Builds this tree: layer, then centreHolder at screen centre, then gradient, sun holder and
	/// worldHolder. worldHolder holds sky, far and near rings, background, terrain, and the
	/// foreground, messages, effects, particles and hidden front holders at rising z. Children with
	/// equal z draw in insertion order, so the rings and background must be added before the
	/// terrain.
	/// </summary>
	private void createWorld()
	{
		this.centreHolder = CCNode.node();
        this.centreHolder.position = Cocos2D.CGPointExtension.ccp(this.halfScreenSize.width, this.halfScreenSize.height);
        this.addChild(this.centreHolder);
		
		this.createGradientBackground();
		this.centreHolder.addChild(this.gradientBackground);
		
        this.createSunMoonHolder();
        this.centreHolder.addChild(this.sunMoonHolder);

        this.worldHolder = CCNode.node();
        this.centreHolder.addChild(this.worldHolder);
            
        this.skyHolder = CCNode.node();
        this.worldHolder.addChild(this.skyHolder);
            
        this.createTerrain();
        this.worldHolder.addChild(this.terrainBackgroundFar);
        this.worldHolder.addChild(this.terrainBackgroundNear);
            
        this.backgroundHolder = CCNode.node();
        this.worldHolder.addChild(this.backgroundHolder);

		if (this.level.GroundInFront)
		{
			this.worldHolder.addChild(this.terrainFill, BEELEADER_TERRAIN_FRONT_Z);
			this.worldHolder.addChild(this.terrainGround, BEELEADER_TERRAIN_FRONT_Z);
		}
		else
		{
			this.worldHolder.addChild(this.terrainFill);
			this.worldHolder.addChild(this.terrainGround);
		}

        this.foregroundHolder = CCNode.node();
        this.worldHolder.addChild(this.foregroundHolder, BEELEADER_FORGROUND_LAYER_Z);

        this.messagesHolder = CCNode.node();
        this.worldHolder.addChild(this.messagesHolder, BEELEADER_GAME_MESSAGE_LAYER_Z);

        this.effectsHolder = CCNode.node();
        this.worldHolder.addChild(this.effectsHolder, BEELEADER_EFFECTS_LAYER_Z);

		this.particlesHolder = CCNode.node();
        this.particlesGenericHolder = CCParticleBatchNode.batchNodeWithFile(BEELEADER_GENERIC_PARTICLE_IMAGE_NAME, BEELEADER_GENERIC_PARTICLE_CAPACITY);
        this.particlesHolder.addChild(this.particlesGenericHolder);
        this.worldHolder.addChild(this.particlesHolder, BEELEADER_PARTICLES_LAYER_Z);

		this.frontHolder = CCNode.node();
		this.frontHolder.setVisible(false);
        this.worldHolder.addChild(this.frontHolder, BEELEADER_FRONT_LAYER_Z);

		// tint
		this.worldTintComplete = true;
	}

	/// <summary>
	/// Sizes the gradient to cover the screen at the widest zoom: iPhone zoomMin 0.5 on a 480x320
	/// screen gives 960x640. Its top radius is the sky radius minus one screen height, and its
	/// bottom radius is the ground radius minus a quarter screen at the closest zoom.
	/// </summary>
	private void createGradientBackground()
	{
		this.gradientBackground = CCLayerGradient.layerWithColor(this.level.SkyColourStartBottom, this.level.SkyColourStartTop, Cocos2D.CGPointExtension.ccp(0, 1));
		this.gradientBackground.ignoreAnchorPointForPosition = false;
		this.gradientBackground.anchorPoint = Cocos2D.CGPointExtension.ccp(0.5f, 0.5f);
		
		CGSize size = CGGeometry.CGSizeMake((1.0f / this.cameraZoomMin) * this.screenSize.width, (1.0f / this.cameraZoomMin) * this.screenSize.height);
		this.gradientBackground.changeWidth(size.width,size.height);

		this.gradientBackgroundTop = (this.level.SkyRadius - this.screenSize.height);
		this.gradientBackgroundBottom = (this.level.GroundRadius - ((1.0f/this.cameraZoomMax) * 0.25f * this.screenSize.height));
		this.gradientBackgroundRange = this.gradientBackgroundTop - this.gradientBackgroundBottom;
	}

	/// <summary>
	/// Maps the camera's distance from the centre to 0..1 over the gradient's radius range. The
	/// gradient's y position is then halfHeight * (1 - perc): at perc 0 on a 320-high screen it
	/// sits 160 up, and at perc 1 it is centred.
	/// </summary>
	private void updateGradientBackground()
	{
		if (this.level.SkyColourRequiresUpdate)
		{
			this.gradientBackground.startColor = this.level.SkyColourCurrentBottom;
			this.gradientBackground.endColor = this.level.SkyColourCurrentTop;
		}

		float cameraRadius = Cocos2D.CGPointExtension.ccpLength(this.blCamera.position);
		float percToUse = UnityEngine.Mathf.Max(0.0f, UnityEngine.Mathf.Min((cameraRadius - this.gradientBackgroundBottom) / this.gradientBackgroundRange, 1.0f));

		this.gradientBackground.scale = this.blCamera.scale;
		this.gradientBackground.position = Cocos2D.CGPointExtension.ccp(0, this.halfScreenSize.height - (percToUse * this.halfScreenSize.height));
	}

	private void createSunMoonHolder()
	{
		this.sunMoonHolder = CCSprite.node();
	}

	/// <summary>
	/// Places the sun or moon on a circle of radius c around its holder. On a 480x320 screen with a
	/// 64-wide sprite, a = 256, b = 160 and c = 91136/320 = 284.8. The holder sits at y = -204.8,
	/// so the top of the arc is 80 above screen centre. The range is -2 * atan2(272, 124.8), about
	/// -2.28 rad, and the start is rotated half of that the other way.
	/// </summary>
	private void createSunMoon()
	{
		this.sunMoon = CCSprite.spriteWithSpriteFrameName(this.level.TimeImageName);
		this.sunMoonHolder.addChild(this.sunMoon);

		float a = this.halfScreenSize.width + (0.25f * this.sunMoon.contentSize().width);
		float b = this.halfScreenSize.height;
		float c = (a * a + b * b) / this.screenSize.height;
		
		this.sunMoonHolder.position = Cocos2D.CGPointExtension.ccp(0.0f, -c + (0.25f * this.screenSize.height));
		this.sunMoonAngleRange = -2 * MathUtils.atan2f((this.halfScreenSize.width + 0.5f * this.sunMoon.contentSize().width), (c - this.halfScreenSize.height));
		this.sunMoonStartPosition = Cocos2D.CGPointExtension.ccp(0.0f, c);
		this.sunMoonStartPosition = Cocos2D.CGPointExtension.ccpRotateByAngle(this.sunMoonStartPosition, Cocos2D.CGPointExtension.ccp(0, 0), 0.5f * -this.sunMoonAngleRange);

		this.sunMoon.position = this.sunMoonStartPosition;
	}

	/// <summary>
	/// Rotates the start position by the time-of-day fraction times the arc, going from one end at
	/// 0 to the other at 1. Scale is 0.5 + |perc - 0.5|: 1.0 at both ends and 0.5 at midday,
	/// multiplied by the camera scale.
	/// </summary>
	private void updateSunMoon(float dt)
	{
		const float scaleMin = 0.5f;

		this.sunMoon.position = Cocos2D.CGPointExtension.ccpRotateByAngle(this.sunMoonStartPosition, Cocos2D.CGPointExtension.ccp(0, 0), this.level.CurrentTimeOfDayPerc*this.sunMoonAngleRange);
		float scale = scaleMin + UnityEngine.Mathf.Abs(this.level.CurrentTimeOfDayPerc - 0.5f);
		this.sunMoon.scale = this.blCamera.scale*scale;
	}

	private void hideSunMoon()
	{
		this.sunMoonHolder.setVisible(false);
	}

	/// <summary>
	/// Non-retina iPhones and the first iPad load the near ring as RGBA4444 and create no far ring
	/// geometry. The default pixel format is set back to RGBA8888 right away so later textures are
	/// not loaded at the lower depth.
	/// </summary>
	private void createTerrain()
	{
		bool createNewTextureBg = (PlatformUtils.sharedInstance().isIPhone && !PlatformUtils.sharedInstance().isRetina) || PlatformUtils.sharedInstance().isIPad1;
		
		if (createNewTextureBg)
		{
			CCTexture2D.setDefaultAlphaPixelFormat(CCTexture2DPixelFormat.RGBA4444);
			CCTexture2D texBgNear = CCTextureCache.sharedTextureCache().addImage(this.level.BgNearLowQualityImageName);
			CCTexture2D.setDefaultAlphaPixelFormat(CCTexture2DPixelFormat.RGBA8888);
			this.terrainBackgroundNear = CCDonut.donutFromTexture(texBgNear);
			this.terrainBackgroundNear.createDonut(this.level.BgNearOuterRadiusWithOffset, this.level.BgNearInnerRadiusWithOffset, this.level.BgNearSubdivisions, this.level.BgNearImageRepeat);
			this.terrainBackgroundNear.colorVertices = false;

			this.terrainBackgroundFar = CCDonut.donutFromTexture(null);
			this.terrainBackgroundFar.colorVertices = false;
		}
		else
		{
			CCTexture2D texBgNear = CCTextureCache.sharedTextureCache().addImage(this.level.BgNearImageName);
			CCTexture2D texBgFar = CCTextureCache.sharedTextureCache().addImage(this.level.BgFarImageName);
			this.terrainBackgroundNear = CCDonut.donutFromTexture(texBgNear);
			this.terrainBackgroundNear.createDonut(this.level.BgNearOuterRadiusWithOffset, this.level.BgNearInnerRadiusWithOffset, this.level.BgNearSubdivisions, this.level.BgNearImageRepeat);
			this.terrainBackgroundNear.colorVertices = false;

			this.terrainBackgroundFar = CCDonut.donutFromTexture(texBgFar);
			this.terrainBackgroundFar.createDonut(this.level.BgFarOuterRadiusWithOffset, this.level.BgFarInnerRadiusWithOffset, this.level.BgFarSubdivisions, this.level.BgFarImageRepeat);
			this.terrainBackgroundFar.colorVertices = false;
		}

		CCTexture2D texGround = CCTextureCache.sharedTextureCache().addImage(this.level.GroundImageName);
		
		this.terrainGround = CCDonut.donutFromTexture(texGround);
		this.terrainGround.createDonut(this.level.GroundRadiusWithOffset, this.level.GroundInnerRadiusWithOffset, this.level.GroundSubdivisions, this.level.GroundImageRepeat);
		this.terrainGround.colorVertices = false;

		this.terrainFill = CCCircle.circleWithRadius(this.level.GroundFillRadius, this.level.GroundFillColour, this.level.GroundFillSubdivisions);
		this.terrainFill.colorVertices = false;

		this.terrainBackgroundFarParallaxRatio = this.level.BgFarRatio;
		this.terrainBackgroundNearParallaxRatio = this.level.BgNearRatio;
	}

	/// <summary>
	/// Rotates each background ring by its parallax ratio times the camera angle; a ratio of 0.5
	/// turns that ring half as far as the camera.
	/// </summary>
	private void updateTerrain()
	{
		this.terrainBackgroundFar.rotation = this.terrainBackgroundFarParallaxRatio * BeeLeader.WORLD_TO_NODE_ROTATION(this.cameraTangentAngle);
		this.terrainBackgroundNear.rotation = this.terrainBackgroundNearParallaxRatio * BeeLeader.WORLD_TO_NODE_ROTATION(this.cameraTangentAngle);
	}

	/// <summary>
	/// Player owns the batch nodes; buddies go at z 2200, and the motion streak and player share z
	/// 3000 with the streak added first so it draws under the bee. The level gets a reference to
	/// the player.
	/// </summary>
	private void createPlayer()
	{
		this.player = GameObjectExtension.Instantiate<Player>();
		this.buddyHolder = this.player.BuddyHolder;
		this.playerHolder = this.player.PlayerHolder;
		this.playerMotionStreak = this.player.PlayerMotionStreak;
		this.beeLeader = this.player.BeeLeaderSprite;
        this.worldHolder.addChild(this.buddyHolder, BEELEADER_BUDDY_LAYER_Z);
        this.worldHolder.addChild(this.playerMotionStreak, BEELEADER_PLAYER_LAYER_Z);
        this.worldHolder.addChild(this.playerHolder, BEELEADER_PLAYER_LAYER_Z);
		
		this.level.Player = this.player;
	}

	/// <summary>
	/// The logical camera starts on the bee with scale 1. The Unity camera copies the template's
	/// projection, clip planes and native resolution, clears nothing, culls to the Game layer and
	/// draws at depth 1. On iPhone with height 320, topOffset is 2*160 = 320 and bottomOffset is
	/// 1*80 = 80.
	/// </summary>
	private void createCamera()
	{
		this.blCamera = BLCamera.CameraWithPosition(this.beeLeader.position, BeeLeader.NODE_TO_WORLD_ROTATION(this.beeLeader.rotation), 1.0f);

		tk2dCamera templateTk2dCamera = tk2dCameraSetupForCc2d.Instance;

		this.worldCamera = tk2dCameraSetupForCc2d.InstantiateCamera(WorldCameraName);
		this.worldCamera.transform.position = templateTk2dCamera.transform.position;
		this.worldCamera.CameraSettings.projection = templateTk2dCamera.CameraSettings.projection;
		this.worldCamera.camera.nearClipPlane = templateTk2dCamera.camera.nearClipPlane;
		this.worldCamera.camera.farClipPlane = templateTk2dCamera.camera.farClipPlane;
		this.worldCamera.nativeResolutionWidth = templateTk2dCamera.nativeResolutionWidth;
		this.worldCamera.nativeResolutionHeight = templateTk2dCamera.nativeResolutionHeight;
		this.worldCamera.CameraSettings.orthographicOrigin = tk2dCameraSettings.OrthographicOrigin.Center;
		this.worldCamera.camera.clearFlags = UnityEngine.CameraClearFlags.Nothing;
		this.worldCamera.camera.cullingMask = 1 << (int) BeeLeaderLayer.Game;
		this.worldCamera.camera.depth = 1;

		this.cameraTopOffset = (1.0f/this.cameraZoomMin) * this.halfScreenSize.height;
		this.cameraTop = (this.level.SkyRadius - this.cameraTopOffset);

		this.cameraBottomOffset = (1.0f/this.cameraZoomMax) * (.25f * this.screenSize.height);
		this.cameraBottom = (this.level.GroundRadius + this.cameraBottomOffset);

		this.cameraZoomTopHeight = this.level.SkyRadius - (1.0f/this.cameraZoomMin) * 0.5f * this.screenSize.height;
		// As written, cameraZoomTopHeight equals cameraTop and cameraZoomBottomHeight equals
		// cameraBottom, so the zoom range spans exactly the camera's travel.
		this.cameraZoomTopHeight = UnityEngine.Mathf.Min(this.cameraZoomTopHeight, this.cameraTop);
		this.cameraZoomBottomHeight = this.level.GroundRadius + (1.0f/this.cameraZoomMax) * 0.25f * this.screenSize.height;
		this.cameraZoomHeightRange = this.cameraZoomTopHeight - this.cameraZoomBottomHeight;

		
		
		this.cameraVelocity = Cocos2D.CGPointExtension.ccp(0.0f, 0.0f);
	}

	/// <summary>
	/// Springs the camera toward the bee plus a lookahead of 0.2 times its velocity in pixels,
	/// divided by the camera scale. The result is kept between the bottom and top radii, then the
	/// tangent angle and zoom are derived from where the camera ends up.
	/// </summary>
	private void updateCamera(float dt)
	{
		UnityEngine.Vector2 playerPos = this.beeLeader.position;
		float invcameraScale = 1.0f/this.blCamera.scale;
		UnityEngine.Vector2 playerVelocityLookahead = Cocos2D.CGPointExtension.ccp(invcameraScale*0.2f*PhysicsSystem.PHYSICS_TO_PIXELS(this.player.BeeLeaderWorldVelocity.x), invcameraScale*0.2f*PhysicsSystem.PHYSICS_TO_PIXELS(this.player.BeeLeaderWorldVelocity.y));
		UnityEngine.Vector2 posTarget = Cocos2D.CGPointExtension.ccpAdd(playerPos, playerVelocityLookahead);
		
		float cameraBottomToUse;
		
		if (this.ignoreCameraBottom)
		{
			cameraBottomToUse = 0.0f;
		}
		else
		{
			cameraBottomToUse = this.cameraBottom;
			if (this.level.HasCameraInfo)
			{
				// A non-positive dot product means the lookahead target lies on the far side of
				// the centre from the bee, or at the centre; the level's camera bottom is then
				// taken at the bee's own position.
				float dotPlayerTarget = playerPos.x * posTarget.x + playerPos.y * posTarget.y;
				if (dotPlayerTarget <= 0.0f)
				{
					cameraBottomToUse = UnityEngine.Mathf.Min(this.cameraBottom, this.level.getCameraBottomAtPosition(playerPos) + this.cameraBottomOffset);
				}
				else
				{
					cameraBottomToUse = UnityEngine.Mathf.Min(this.cameraBottom, this.level.getCameraBottomAtPosition(posTarget) + this.cameraBottomOffset);
				}
			}
		}
		
		UnityEngine.Vector2 newCameraPos = this.blCamera.position;
		MathUtils.MB_APPLY_SPRING(ref newCameraPos, posTarget, ref this.cameraVelocity, 5.0f, 30, dt);

		// The camera's distance from the planet centre is clamped between the bottom and top radii.
		float cameraRadius = Cocos2D.CGPointExtension.ccpLength(newCameraPos);
		if (cameraRadius < cameraBottomToUse)
		{
			// A camera at the centre has no direction to scale, so it is put straight up at the
			// bottom radius.
			if (cameraRadius <= 0.00001f)
			{
				newCameraPos = Cocos2D.CGPointExtension.ccp(0.0f, cameraBottomToUse);
			}
			else
			{
				newCameraPos = Cocos2D.CGPointExtension.ccpMult(Cocos2D.CGPointExtension.ccpNormalize(newCameraPos), cameraBottomToUse);
			}
			
			cameraRadius = cameraBottomToUse;
		}
		else if (cameraRadius > this.cameraTop)
		{
			cameraRadius = this.cameraTop;
			newCameraPos = Cocos2D.CGPointExtension.ccpMult(Cocos2D.CGPointExtension.ccpNormalize(newCameraPos), this.cameraTop);
		}

		this.cameraTangentAngle = Cocos2D.ccMacros.CC_RADIANS_TO_DEGREES(MathUtils.atan2f(newCameraPos.y, newCameraPos.x)) - 90.0f;

		// The expression falls linearly from cameraZoomMax at the bottom height to cameraZoomMin
		// at the top height: halfway on iPhone gives 1.0 - 0.5*0.5 = 0.75.
		this.cameraZoom = Cocos2D.CGPointExtension.clampf(this.cameraZoomMin, this.cameraZoomMax - (((cameraRadius - this.cameraZoomBottomHeight) / this.cameraZoomHeightRange) * this.cameraZoomRange), this.cameraZoomMax);
		this.blCamera.setPosition(newCameraPos, this.cameraTangentAngle, this.cameraZoom);

		// Update camera object
		this.worldCamera.transform.rotation = UnityEngine.Quaternion.AngleAxis(-this.cameraTangentAngle, CCNode.AXIS);
		// The world nodes hang under centreHolder, which is offset by half the screen, so the
		// Unity camera is placed at the camera position plus that same offset.
		this.worldCamera.transform.position = new UnityEngine.Vector3(newCameraPos.x+this.halfScreenSize.width, newCameraPos.y+this.halfScreenSize.height, worldCamera.transform.position.z);
		this.worldCamera.ZoomFactor = this.cameraZoom;
	}

	/// <summary>
	/// The HUD atlas is loaded before Hud is created. hudHolder is a direct child of the layer
	/// rather than of worldHolder, so the world camera does not move it.
	/// </summary>
	private void createHUD()
	{
		CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile("hud.plist");
		CCTextureCache.sharedTextureCache().addImage("hud.png");

		this.hudHolder = CCNode.node();
		this.addChild(this.hudHolder);

		this.hud = GameObjectExtension.Instantiate<Hud>();
	}

	private void updateHUD()
	{
		this.hud.updateHudPositionIndicator(this.beeLeader.position);
	}

	/// <summary>
	/// Clears every mode flag and then sets exactly one mode from the preference; an unknown value
	/// falls back to tilt at 45 degrees. Mouse, keyboard and dpad stay false here.
	/// </summary>
	private void initGameControlPrefs()
	{
        this.useTilt = this.useJoystick = this.useTouch = this.useMouse = this.useKeyboard = this.useDPad = false;
		this.updateGameControlsOrientation();

		this.gameControlType = ApplicationPreferences.sharedInstance().gameControls;
		switch (this.gameControlType)
		{
		case (int) BeeLeaderGameControlType.GameControlType_Tilt_Down:
            this.useTilt = true;
            this.gameControlsTiltRotation = 0.0f;
            break;
            
		case (int) BeeLeaderGameControlType.GameControlType_Tilt_LowerRight:
            this.useTilt = true;
            this.gameControlsTiltRotation = 45.0f;
            break;
            
		case (int) BeeLeaderGameControlType.GameControlType_Tilt_Right:
            this.useTilt = true;
            this.gameControlsTiltRotation = 90.0f;
            break;
            
		case (int) BeeLeaderGameControlType.GameControlType_Tilt_UpperRight:
            this.useTilt = true;
            this.gameControlsTiltRotation = 135.0f;
            break;
            
		case (int) BeeLeaderGameControlType.GameControlType_Joystick_LowerLeft:
		case (int) BeeLeaderGameControlType.GameControlType_Joystick_LowerRight:
		case (int) BeeLeaderGameControlType.GameControlType_Joystick_Free:
            this.useJoystick = true;
            break;
            
		case (int) BeeLeaderGameControlType.GameControlType_Tap:
            this.useTouch = true;
            break;
            
		default:
            this.useTilt = true;
            this.gameControlsTiltRotation = 45.0f;
            break;
		}

		this.gameControlsSensitivity = ApplicationPreferences.sharedInstance().gameControlsSensitivity;

		Cocos2D.ccMacros.CCLOG(string.Format("Game controls tilt?{0} inverted?{1} rotation:{2} joystick?{3} touch?{4} mouse?{5} keyboard?{6} dpad?{7} sensitivity:{8}", 
		                                     this.useTilt?"YES":"NO", this.invertTilt?"YES":"NO", this.gameControlsTiltRotation, 
		                                     this.useJoystick?"YES":"NO", this.useTouch?"YES":"NO", this.useMouse?"YES":"NO", this.useKeyboard?"YES":"NO", this.useDPad?"YES":"NO", 
		                                     this.gameControlsSensitivity), new object[0]);
	}

	private void updateGameControlsOrientation()
	{
		UIViewController rootViewController = UIApplication.sharedApplication().keyWindow.rootViewController;
		this.invertTilt = (UIInterfaceOrientation.LandscapeLeft == rootViewController.interfaceOrientation);

		Cocos2D.ccMacros.CCLOG(string.Format("Game controls tilt?{0} inverted?{1} rotation:{2} joystick?{3} touch?{4} sensitivity:{5}", 
		                                     this.useTilt?"YES":"NO", this.invertTilt?"YES":"NO", this.gameControlsTiltRotation, 
		                                     this.useJoystick?"YES":"NO", this.useTouch?"YES":"NO", 
		                                     this.gameControlsSensitivity), new object[0]);
	}

	/// <summary>
	/// Tears down any existing controls first, so calling it again does not duplicate the joystick.
	/// Touch is enabled for tilt as well as tap, because touches override tilt in handleInput.
	/// </summary>
	public void createGameControls()
	{
		this.destroyGameControls();
		
		this.initGameControlPrefs();
		if (PlatformUtils.sharedInstance().isIPad) this.maxTouches = 11;
		else this.maxTouches = 5;
		this.isTouchEnabled = (this.useTouch || this.useTilt);

		if (this.useJoystick)
		{
			this.createJoystick();
		}

		this.gameControlsExist = true;
		this.enableGameControls();
	}

	/// <summary>
	/// Leaves controls disabled and the input cleared; disableGameControls gets false because the
	/// input was just cleared.
	/// </summary>
	private void destroyGameControls()
	{
		this.destroyJoystick();

		this.useNetworkJoystick = false;

		this.isTouchEnabled = false;
		this.isAccelerometerEnabled = false;

		this.clearGameControlsInput();
		
		this.gameControlsExist = false;
		
		this.disableGameControls(false);
	}

	/// <summary>
	/// allowGameControls only becomes true if controls were created, so calling this early leaves
	/// the level-driven autoInput in charge.
	/// </summary>
	private void enableGameControls()
	{
		this.allowGameControls = this.gameControlsExist;
		this.showJoystick();
	}

	private void disableGameControls(bool clearInput)
	{
		if (clearInput)
		{
			this.clearGameControlsInput();
		}

		this.hideJoystick();
		this.allowGameControls = false;
	}

	/// <summary>
	/// Zeroes every input source so a held touch or tilt does not carry over after a pause or
	/// teardown.
	/// </summary>
	private void clearGameControlsInput()
	{
		this.tiltAcceleration.Set(0.0f, 0.0f);
		this.beeAccelerationPerc = 0.0f;

		this.beeAcceleration.Set(0.0f, 0.0f);

		this.clearTouches();
	}

	private void updateGameControls()
	{
		if (this.useJoystick)
		{
			this.joystickHolder.updatePositions();
		}
	}

	// BEGIN JOYSTICK

	private void createJoystick()
	{
	    if (null == this.joystick)
		{
		    this.joystickHolder = GameObjectExtension.Instantiate<SneakyJoystickSkinnedBase>();

			UnityEngine.Rect rect = CGGeometry.CGRectMake(0, 0, 128.0f + 2*20.0f, 128.0f + 2*20.0f);

			UnityEngine.Vector2 lowerLeftPosition = Cocos2D.CGPointExtension.ccp(24.0f + 64.0f, 24.0f + 64.0f);
			UnityEngine.Vector2 lowerRightPosition = Cocos2D.CGPointExtension.ccp(screenSize.width - 64.0f - 4.0f - 20.0f, 24.0f + 64.0f);
			UnityEngine.Vector2 freePosition = Cocos2D.CGPointExtension.ccp(0.0f, 0.0f);

		    if (PlatformUtils.sharedInstance().isIPhone)
			{
                switch (this.gameControlType)
				{
				case (int) BeeLeaderGameControlType.GameControlType_Joystick_LowerLeft:
					this.joystickHolder.position = lowerLeftPosition;
					break;
			
				case (int) BeeLeaderGameControlType.GameControlType_Joystick_LowerRight:
					this.joystickHolder.position = lowerRightPosition;
					break;
			
				case (int) BeeLeaderGameControlType.GameControlType_Joystick_Free:
					this.joystickHolder.position = freePosition;
					break;
			
				default:
					Cocos2D.ccMacros.CCLOG("Game joystick control type %i not supported!", new object[]{ this.gameControlType });
					break;
				}

                this.joystickHolder.backgroundSprite = CCSprite.spriteWithSpriteFrameName("joystick_bg.png");
                this.joystickHolder.thumbSprite = CCSprite.spriteWithSpriteFrameName("joystick_fg.png");
			
                // Free mode passes an extra rect inset 4 points from the screen edges (8 on iPad)
                // along with true; the other modes use only the joystick rect.
                if (this.gameControlType == (int) BeeLeaderGameControlType.GameControlType_Joystick_Free)
				{
					UnityEngine.Rect rect2 = CGGeometry.CGRectMake(4.0f, 4.0f, this.screenSize.width - 4.0f, this.screenSize.height - 4.0f);
                    this.joystickHolder.joystick = SneakyJoystick.joystickWithRect(rect, true, rect2);
				}
				else
				{
                    this.joystickHolder.joystick = SneakyJoystick.joystickWithRect(rect);
				}
				
                this.joystickHolder.joystick.joystickRadius = 20.0f + 64.0f;
			}
			else
			{
				// iPad (X2)
				UnityEngine.Rect rect2 = CGGeometry.CGRectMake(0, 0, 256.0f, 256.0f);
				
                this.joystickHolder.backgroundSprite = CCSprite.spriteWithSpriteFrameName("joystick_bg.png");
                this.joystickHolder.thumbSprite = CCSprite.spriteWithSpriteFrameName("joystick_fg.png");
				
				float marginBaseX = this.joystickHolder.backgroundSprite.contentSize().width/2.0f + 8.0f;
				float marginBaseY = this.joystickHolder.backgroundSprite.contentSize().height/2.0f + 8.0f;
				
				switch (this.gameControlType)
				{
				case (int) BeeLeaderGameControlType.GameControlType_Joystick_LowerLeft:
					this.joystickHolder.anchorTo(tk2dBaseSprite.Anchor.LowerLeft, marginBaseX, marginBaseY);
					break;
					
				case (int) BeeLeaderGameControlType.GameControlType_Joystick_LowerRight:
					this.joystickHolder.anchorTo(tk2dBaseSprite.Anchor.LowerRight, -marginBaseX, marginBaseY);
					break;
					
				case (int) BeeLeaderGameControlType.GameControlType_Joystick_Free:
					this.joystickHolder.position = freePosition;
					break;
					
				default:
					Cocos2D.ccMacros.CCLOG("Game joystick control type %i not supported!", new object[]{ this.gameControlType });
					break;
				}
				
				if (this.gameControlType == (int) BeeLeaderGameControlType.GameControlType_Joystick_Free)
				{
					UnityEngine.Rect rect3 = CGGeometry.CGRectMake(8.0f, 8.0f, this.screenSize.width - 8.0f, this.screenSize.height - 8.0f);
                    this.joystickHolder.joystick = SneakyJoystick.joystickWithRect(rect2, true, rect3);
				}
				else
				{
                    this.joystickHolder.joystick = SneakyJoystick.joystickWithRect(rect2);
				}
				
                this.joystickHolder.joystick.joystickRadius = 128.0f;
            }

			this.joystick = this.joystickHolder.joystick;
            this.hudHolder.addChild(this.joystickHolder);
        }

		this.joystick.StartReceivingTouches();
        
	}

	/// <summary>
	/// Removes the holder from the HUD and stops touch delivery before dropping both references;
	/// showJoystick and hideJoystick check the joystick for null.
	/// </summary>
	private void destroyJoystick()
	{
		if (null != joystick)
		{
            this.hudHolder.removeChild(this.joystickHolder, true);

			joystick.StopReceivingTouches();

			joystick = null;
            this.joystickHolder = null;
            this.joystick = null;
            this.joystickHolder = null;
		}
	}

	private void showJoystick()
	{
		if (null != joystick)
		{
			this.joystickHolder.setVisible(true);
		}
	}
	
	private void hideJoystick()
	{
		if (null != joystick)
		{
			this.joystickHolder.setVisible(false);
		}
	}

	// END JOYSTICK

	private void handleInput()
	{
		if (useNetworkJoystick)
		{
			this.beeAcceleration.Set(this.networkJoystickData.x, this.networkJoystickData.y);
		}
		else if (useTouch || (useTilt && touchCount > 0))
		{
			beeAcceleration.Set(0.0f, 0.0f);
		
			if (touchCount > 0)
			{
				// Free slots hold zero positions, so summing every slot adds only bound touches.
				// Two touches at (1,0) and (0,1) average to (0.5, 0.5) with length 0.707, which is
				// kept as is.
				for (int i = 0; i < this.maxTouches; i++)
				{
					this.beeAcceleration += this.touchBindings[i].position;
				}

				this.beeAcceleration *= (1.0f / touchCount);

				if (this.beeAcceleration.SqrMagnitude() > 1.0f)
				{
					this.beeAcceleration.Normalize();
				}
			}
		}
		else if (useTilt)
		{
			this.handleAccelerometerInput();
			this.beeAcceleration = tiltAcceleration;
		}
		else if (useJoystick)
		{
			this.beeAcceleration.Set(this.joystick.velocity.x, this.joystick.velocity.y);
		}
		else
		{
			this.beeAcceleration.Set(0.0f, 0.0f);
		}
	
		float percOfLimits = this.level.percOfAllowedLimitsAtPosition(this.beeLeader.position);
		// Only y is replaced and x is kept. percOfLimits 1.4 gives y = -0.7, and -0.2 below the
		// band gives y = 1.2 * 0.5 = 0.6.
		if (percOfLimits > 1.0f)
		{
			// player way above top of game area, force down
			this.beeAcceleration.y = -percOfLimits*BEELEADER_PUSHUPDOWN_ACCELERATION;
			this.beeAccelerationPerc = this.beeAcceleration.magnitude;
			
			if (this.beeAccelerationPerc > 1.0f)
			{
				this.beeAcceleration.Normalize();
				this.beeAccelerationPerc = 1.0f;
			}
		}
		else if (percOfLimits < 0.0f)
		{
			// player way below bottom of game area, force up
			this.beeAcceleration.y = (1.0f - percOfLimits)*BEELEADER_PUSHUPDOWN_ACCELERATION;
			this.beeAccelerationPerc = this.beeAcceleration.magnitude;
			
			if (this.beeAccelerationPerc > 1.0f)
			{
				this.beeAcceleration.Normalize();
				this.beeAccelerationPerc = 1.0f;
			}
		}
	
		this.beeAccelerationPerc = this.beeAcceleration.magnitude;
	}
	
	/// <summary>
	/// Used while player controls are off, such as before start or after game completion; the level
	/// supplies the acceleration.
	/// </summary>
	private void autoInput()
	{
		UnityEngine.Vector2 accel = this.level.playerAutoAcceleration();
		this.beeAcceleration.Set(accel.x, accel.y);
	}

	/// <summary>
	/// With orientToGameWorld set, the screen-space input is rotated by the camera's angle around
	/// the planet, so screen up becomes the camera's up. The input is then scaled to a force at the
	/// body's centre, and a torque turns the bee toward the force direction, or toward a rest angle
	/// when the force is weak.
	/// </summary>
	private void applyInput(bool orientToGameWorld)
	{
		float atan2BeeLeaderToBase = 0.0f;
		if (orientToGameWorld)
		{
			float baseAngle = MathUtils.atan2f(this.beeLeader.position.y, this.beeLeader.position.x) - (UnityEngine.Mathf.PI / 2.0f);
			float cameraAngle = MathUtils.atan2f(this.blCamera.position.y, this.blCamera.position.x) - (UnityEngine.Mathf.PI / 2.0f);
			float angleBelowCameraRad = cameraAngle - baseAngle;
			
			if (this.useTouch)
			{
				atan2BeeLeaderToBase = baseAngle;
			}
			else
			{
				// In tilt and joystick modes the rest angle is baseAngle + 2 * (cameraAngle -
				// baseAngle); touch mode uses the tangent at the bee directly.
				atan2BeeLeaderToBase = baseAngle + (2.0f * angleBelowCameraRad);
			}
			
			this.beeAcceleration = Cocos2D.CGPointExtension.ccpRotateByAngle(this.beeAcceleration, UnityEngine.Vector2.zero, cameraAngle);
		}
		else
		{
			atan2BeeLeaderToBase = MathUtils.atan2f(this.beeLeader.position.y, this.beeLeader.position.x) - (UnityEngine.Mathf.PI / 2.0f);
		}

		this.beeAcceleration *= BEELEADER_MAX_ACCELERATION_FORCE;
		beeAccelerationForce.Set(this.beeAcceleration.x, this.beeAcceleration.y);
		this.beeLeader.body.ApplyForce(beeAccelerationForce, this.beeLeader.body.GetWorldCenter());
		
		float beeImpulseRotation;
		
		// An input of (0.05, 0) gives a force of 6 and 36 < 100, so the bee turns toward the
		// tangent, or opposite it (plus pi) when facing left.
		if (beeAccelerationForce.sqrMagnitude < BEELEADER_MIN_ROTATION_FORCE_SQUARED)
		{
			beeImpulseRotation = this.player.beeLeaderFacingRight ? atan2BeeLeaderToBase : (UnityEngine.Mathf.PI + atan2BeeLeaderToBase);
		}
		else
		{
			beeImpulseRotation = MathUtils.atan2f(beeAccelerationForce.y, beeAccelerationForce.x);
		}
		
		float beeTorque = PhysicsSystemUtils.torqueToRotateBodyToAngle(this.beeLeader.body, beeImpulseRotation, BEELEADER_MAX_ROTATION_TORQUE);
		this.beeLeader.body.ApplyTorque(beeTorque);
	}

	/// <summary>
	/// Linear search over the first maxTouches slots, matched by reference.
	/// </summary>
	private int getTouchBindingIndex(UITouch touch)
	{
		for (int i = 0; i < this.maxTouches; i++)
		{
			if (this.touchBindings[i].touch == touch)
			{
				return i;
			}
		}

		return NO_TOUCH_FOUND;
	}

	/// <summary>
	/// Returns the first empty slot. When all maxTouches are taken it logs a warning, and the
	/// caller ignores the new touch without counting it.
	/// </summary>
	private int getFreeTouchBindingIndex()
	{
		for (int i = 0; i < this.maxTouches; i++)
		{
			if (this.touchBindings[i].touch == null)
			{
				return i;
			}
		}
		
		Cocos2D.ccMacros.CCLOGWARN("Game getFreeTouchBindingIndex could not find a free touch index!", new object[0]);

		return NO_TOUCH_FOUND;
	}

	private float prevX;
	private float prevY;
	private vector3df origin = new vector3df(0.0f, 0.0f, 0.0f);

	/// <summary>
	/// Remaps the raw reading to (-y, x), applies the sign for orientation and control type, and
	/// rotates it by the chosen tilt angle. It then blends 95% new with 5% previous, and clamps
	/// each axis to ±0.5 before doubling it into ±1. For example, 0.25 becomes 0.5 and 0.8 becomes
	/// 1. Finally a diagonal longer than 1, such as (1, 1), is normalised to (0.707, 0.707).
	/// </summary>
	private void accelerometer_didAccelerate(UIAccelerometer accelerometer, UnityEngine.Vector3 acceleration)
	{
		float yy = -acceleration.y;
		float xx = acceleration.x;
		acceleration.x = yy;
		acceleration.y = xx;

		// The sign is -1 for a normal orientation with any type but upper-right; LandscapeLeft and
		// upper-right each flip it.
		int sign = (this.invertTilt ? -1 : 1)*((this.gameControlType == (int) BeeLeaderGameControlType.GameControlType_Tilt_UpperRight) ? 1 : -1);

		vector3df newAcc = new vector3df(sign*acceleration.y, this.invertTilt ? -acceleration.x : acceleration.x, acceleration.z);

		newAcc.rotateYZBy(this.gameControlsTiltRotation, this.origin);

		// smoothing code
		float prevBlendValue = 1.0f - 0.95f;
		float currBlendValue = 0.95f;
		
		float x = (currBlendValue * newAcc.X) + (prevBlendValue * this.prevX);
		float y = (currBlendValue * newAcc.Y) + (prevBlendValue * this.prevY);
		
		// clamp it.
		x = UnityEngine.Mathf.Max(-0.5f, UnityEngine.Mathf.Min(x, 0.5f)) / 0.5f;
		y = UnityEngine.Mathf.Max(-0.5f, UnityEngine.Mathf.Min(y, 0.5f)) / 0.5f;
		
		// store current values as previous.
		this.prevX = x;
		this.prevY = y;

		tiltAcceleration.Set(x, y);

		if (tiltAcceleration.SqrMagnitude() > 1.0f)
		{
			tiltAcceleration.Normalize();
		}
	}

	/// <summary>
	/// Clears only the first maxTouches slots and resets the count.
	/// </summary>
	private void clearTouches()
	{
		for (int i = 0; i < this.maxTouches; i++)
		{
			this.touchBindings[i].touch = null;
			this.touchBindings[i].position.Set(0.0f, 0.0f);
		}
		
		this.touchCount = 0;
	}

	/// <summary>
	/// Converts each new touch to an offset from the bee in the bee's upright frame. The view point
	/// is centred on native resolution, y is stretched by the bottom edge factor, the point is
	/// moved into world space by the world camera, made relative to the bee, and rotated by minus
	/// the tangent angle. It is then divided by a quarter of the screen over the zoom: at zoom 1 on
	/// a 480 wide screen, 60 px right becomes 0.5 and 240 px is clamped to 1.
	/// </summary>
	public override void ccTouchesBegan(NSSet touches, UIEvent _event)
	{
		float atan2BeeLeaderToBase = MathUtils.atan2f(this.beeLeader.position.y, this.beeLeader.position.x) - (UnityEngine.Mathf.PI / 2.0f);

		foreach (UITouch touch in touches)
		{
			int freeIdx = this.getFreeTouchBindingIndex();
			if (NO_TOUCH_FOUND != freeIdx)
			{
				this.touchCount++;
				
				UnityEngine.Vector2 touchPos = touch.locationInView(touch.view);
				
				touchPos -= this.worldCamera.NativeResolution / 2;
				CGSize viewSize = CCDirector.sharedDirector().winSize();
				
				touchPos.y *= 1f + 2 * tk2dCameraSetupForCc2d.BottomEdge / viewSize.height;

				touchPos = this.worldCamera.transform.TransformPoint(touchPos);

				touchPos = Cocos2D.CGPointExtension.ccpSub(touchPos, this.beeLeader.transform.position);
				touchPos = Cocos2D.CGPointExtension.ccpRotateByAngle(touchPos, Cocos2D.CGPointExtension.ccp(0.0f, 0.0f), -atan2BeeLeaderToBase);
				touchPos.x = Cocos2D.CGPointExtension.clampf(touchPos.x / (this.halfScreenSize.width / 2.0f / this.cameraZoom), -1.0f, 1.0f);
				touchPos.y = Cocos2D.CGPointExtension.clampf(touchPos.y / (this.halfScreenSize.height / 2.0f / this.cameraZoom), -1.0f, 1.0f);

				this.touchBindings[freeIdx].touch = touch;
				this.touchBindings[freeIdx].position.Set(touchPos.x, touchPos.y);
			}
		}
	}

	/// <summary>
	/// Same conversion as ccTouchesBegan, applied only to touches that already hold a slot.
	/// </summary>
	public override void ccTouchesMoved(NSSet touches, UIEvent _event)
	{
		float atan2BeeLeaderToBase = MathUtils.atan2f(this.beeLeader.position.y, this.beeLeader.position.x) - (UnityEngine.Mathf.PI / 2.0f);

		foreach (UITouch touch in touches)
		{
			int bindingIdx = this.getTouchBindingIndex(touch);
			if (NO_TOUCH_FOUND != bindingIdx)
			{
				UnityEngine.Vector2 touchPos = touch.locationInView(touch.view);
				touchPos -= this.worldCamera.NativeResolution / 2;
				CGSize viewSize = CCDirector.sharedDirector().winSize();
				
				touchPos.y *= 1f + 2 * tk2dCameraSetupForCc2d.BottomEdge / viewSize.height;

				touchPos = this.worldCamera.transform.TransformPoint(touchPos);
				touchPos = Cocos2D.CGPointExtension.ccpSub(touchPos, this.beeLeader.transform.position);
				touchPos = Cocos2D.CGPointExtension.ccpRotateByAngle(touchPos, Cocos2D.CGPointExtension.ccp(0.0f, 0.0f), -atan2BeeLeaderToBase);
				touchPos.x = Cocos2D.CGPointExtension.clampf(touchPos.x / (this.halfScreenSize.width / 2.0f / this.cameraZoom), -1.0f, 1.0f);
				touchPos.y = Cocos2D.CGPointExtension.clampf(touchPos.y / (this.halfScreenSize.height / 2.0f / this.cameraZoom), -1.0f, 1.0f);

				this.touchBindings[bindingIdx].position.Set(touchPos.x, touchPos.y);
			}
		}
	}

	/// <summary>
	/// Decrements the count for every ended touch, bound or not, then floors it at zero; bound
	/// slots are emptied and zeroed so the averaging sum stays correct.
	/// </summary>
	public override void ccTouchesEnded(NSSet touches, UIEvent _event)
	{
		foreach (UITouch touch in touches)
		{
			this.touchCount--;
			
			int bindingIdx = this.getTouchBindingIndex(touch);
			if (NO_TOUCH_FOUND != bindingIdx)
			{
				this.touchBindings[bindingIdx].touch = null;
				this.touchBindings[bindingIdx].position.Set(0.0f, 0.0f);
			}
		}
		
		if (this.touchCount < 0)
		{
			this.touchCount = 0;
		}
	}

	/// <summary>
	/// A cancelled touch is handled exactly like an ended one.
	/// </summary>
	public override void ccTouchesCancelled(NSSet touches, UIEvent _event)
	{
		this.ccTouchesEnded(touches, _event);
	}

	/// <summary>
	/// Any running fade is stopped first. A fade time of 1e-5 s or less applies the colour at once
	/// and forces the other nodes to update. A longer one runs a tint action on the near ring and
	/// then a completion callback, while updateTintWorld follows the ring's colour each frame. Only
	/// the red channel is used as the grey for other nodes, so (128, 64, 32) tints them (128, 128,
	/// 128).
	/// </summary>
	public void tintWorld_fadeTime(ccColor3B colour, float fadeTime)
	{
		this.stopTintWorld();

		if (fadeTime <= 0.00001f)
		{
			this.worldTintComplete = true;

			this.destTintColor = colour;
			
			this.terrainBackgroundNear.color = colour;
			this.tintWorldNodes(this.terrainBackgroundNear.color.r, true);
		}
		else
		{
			this.worldTintComplete = false;

			this.destTintColor = colour;
		
			CCTintTo tintAction = CCTintTo.actionWithDuration(fadeTime, colour.r, colour.g, colour.b);

			CCFiniteTimeAction tintCompleteAction = CCCallFunc<object>.actionWithTarget(this.onTintWorldComplete, this);
			worldTintAction = CCSequence.actions(tintAction, tintCompleteAction);
			this.terrainBackgroundNear.runAction(worldTintAction);
		}
	}

	/// <summary>
	/// Pauses every action on the near ring, which includes the tint fade, but only while a fade is
	/// running.
	/// </summary>
	private void pauseTintWorld()
	{
		if (!this.worldTintComplete)
		{
			this.terrainBackgroundNear.pauseSchedulerAndActions();
		}
	}

	private void resumeTintWorld()
	{
		if (!this.worldTintComplete)
		{
			this.terrainBackgroundNear.resumeSchedulerAndActions();
		}
	}

	/// <summary>
	/// Safe to call when no fade exists; it always leaves the state complete.
	/// </summary>
	private void stopTintWorld()
	{
		if (null != worldTintAction)
		{
            this.terrainBackgroundNear.stopAction(worldTintAction);
			this.worldTintAction = null;
		}
		
		this.worldTintComplete = true;
	}

	/// <summary>
	/// The final forced tint runs while worldTintComplete is still false; setting it true first
	/// would make updateTintWorld return before tinting.
	/// </summary>
	private void onTintWorldComplete(object sender)
	{
        this.terrainBackgroundNear.stopAction(worldTintAction);
    	this.worldTintAction = null;
    	
    	updateTintWorld(true);
    	
    	this.worldTintComplete = true;
    }

	private void updateTintWorld(bool forceTint = false)
	{
		if (this.worldTintComplete)
		{
			return;
		}
		
		this.tintWorldNodes(this.terrainBackgroundNear.color.r, forceTint);
	}

	private ccColor3B tintColour;
	private ccColor3B terrainFillTintedColour;
	private ccColor3B destTintColor;
	private byte prevWorldNodeTintComponent;
	/// <summary>
	/// Skips the work when the grey level has not changed, unless forced. tintAll is true once the
	/// grey reaches the target red. The fill keeps its hue scaled by the grey: a fill red of 200 at
	/// grey 128 becomes 200 * 0.502 = 100. The hive is always reset to white.
	/// </summary>
	private void tintWorldNodes(byte colourComponent, bool forceTint = false)
	{
		if (!forceTint && (prevWorldNodeTintComponent == colourComponent))
		{
			return;
		}
		
		bool tintAll = (colourComponent == this.destTintColor.r);
		
		this.tintColour.r = colourComponent; this.tintColour.g = colourComponent; this.tintColour.b = colourComponent; 
		this.tintNode_colour(this.terrainBackgroundFar, this.tintColour);
		this.tintHolderNode_colour(this.backgroundHolder, this.tintColour, tintAll);
		
		ccColor4B fillColour = this.level.GroundFillColour;
		this.terrainFillTintedColour.r = (byte) (fillColour.r*(this.tintColour.r/255.0f));
		this.terrainFillTintedColour.g = (byte) (fillColour.g*(this.tintColour.g/255.0f));
		this.terrainFillTintedColour.b = (byte) (fillColour.b*(this.tintColour.b/255.0f));
		
		this.tintNode_colour(this.terrainFill, this.terrainFillTintedColour);
		this.tintNode_colour(this.terrainGround, this.tintColour);
		this.tintHolderNode_colour(this.foregroundHolder, this.tintColour, tintAll);
		this.tintHolderNode_colour(this.frontHolder, this.tintColour, tintAll);
		
		this.level.Hive.setTint(this.white);
		
		this.prevWorldNodeTintComponent = colourComponent;
	}

	private ccColor3B white = ccColor3B.ccWHITE;

	private void tintNode_colour(CCRGBAProtocol node, ccColor3B colour)
	{
		node.color = colour;
	}

	/// <summary>
	/// The typed foreach casts each child, so every child of the background, foreground and front
	/// holders must be a CCSpriteBatchNode or the cast throws.
	/// </summary>
	private void tintHolderNode_colour (CCNode holderNode, ccColor3B colour, bool tintAll)
	{
		foreach (CCSpriteBatchNode foregroundChild in holderNode.children)
		{
			this.tintBatchNode_colour(foregroundChild, colour, tintAll);
		}
	}

	/// <summary>
	/// Tints each sprite and its direct children only; deeper descendants are not reached.
	/// </summary>
	private void tintBatchNode_colour (CCSpriteBatchNode batchNode, ccColor3B colour, bool tintAll)
	{
		foreach (CCSprite child in batchNode.children)
		{
			child.Tint(colour, tintAll);
			foreach (CCSprite child2 in child.children)
			{
				child2.Tint(colour, tintAll);
			}
		}
	}

	/// <summary>
	/// The post-solve delay keeps contact post-solve handling off for the first 2 seconds of a
	/// level.
	/// </summary>
	private void onGameStart()
	{
		this.player.onGameStart();
		this.enableGameControls();
		
		this.level.onLevelStart();

		this.scheduleOnce(this.onEnableContactListenerPostSolve, BEELEADER_ENABLE_POST_SOLVE_DELAY);

		Levels.sharedInstance().updateLiveTileStats();
	}

	private void onEnableContactListenerPostSolve()
	{
		Cocos2D.ccMacros.CCLOG("Game enabling contact post-solve processing", new object[0]);
		this.gameContactListener.postSolveEnabled = true;
	}

	/// <summary>
	/// Removing the controls switches fixedUpdate to autoInput. The terrain goes back to its normal
	/// depth, and dropping the camera bottom lets the camera follow the ending sequence toward the
	/// centre.
	/// </summary>
	public void onGameComplete()
	{
        this.destroyGameControls();
		
        this.hud.destroyHudMenu();
        this.hud.closeGameMenu();
		
		this.hideSunMoon();
		if (this.level.GroundInFront)
		{
			this.terrainFill.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) -BEELEADER_TERRAIN_NORMAL_Z);
			this.terrainGround.transform.localPosition = new UnityEngine.Vector3(0.0f, 0.0f, (float) -BEELEADER_TERRAIN_NORMAL_Z);
		}
		
		this.ignoreCameraBottom = true;
		
		this.level.onLevelEnding();
	}

	/// <summary>
	/// The line fraction is hive honey over the level's reference honey, clamped to 0..1: 75 of 100
	/// gives 0.75 and 150 gives 1. The unlock message appears when the next level is still locked
	/// but this honey total will unlock it.
	/// </summary>
	public void onGameSummaryComplete()
	{
		float linePerc = UnityEngine.Mathf.Max(0.0f, UnityEngine.Mathf.Min(this.player.HiveHoney / (float) this.level.ReferenceHoney, 1.0f));
		this.hud.setEndGameMessageForPerc(linePerc);

		string nextLevelId = Levels.sharedInstance().getNextLevelId(this.level.LevelId);
		if (!Levels.sharedInstance().isLevelAvailableAndUnLocked(nextLevelId) &&
		    Levels.sharedInstance().willLevelBeAvailableAndUnLocked(nextLevelId, (int) player.HiveHoney))
		{
			this.hud.showEndGameHiveUnlockedMessage();
		}

		this.hud.openEndGameMenu();

		Levels.sharedInstance().updateLiveTileStats();
	}

	/// <summary>
	/// The unlock state is read before setScore so the comparison afterwards detects an unlock
	/// caused by this score. The global new-score and new-rank flags are OR'd so an earlier true is
	/// not lost. A non-null nextLevelId, set only by replayGame here, reloads the game instead of
	/// the menu, and clearing isRunning stops the Unity-driven updates.
	/// </summary>
	private void onGameQuit()
	{
		Cocos2D.ccMacros.CCLOG("Game quit", new object[0]);

        this.destroyGameControls();

		this.stopTintWorld();
		
		this.level.onLevelEnd();
		this.audioSystem.onGameOver();
		this.level.endAudio();

		this.player.updateStats();
		string nextLevelId = Levels.sharedInstance().getNextLevelId(this.level.LevelId);
		bool wasLevelUnlocked = Levels.sharedInstance().isLevelAvailableAndUnLocked(nextLevelId);

		bool highScore = Levels.sharedInstance().setScore((int) this.player.HiveHoney, this.level.LevelId);
		BeeLeaderGlobal.sharedInstance().lastLevelHasNewHighScore = highScore || BeeLeaderGlobal.sharedInstance().lastLevelHasNewHighScore;

		bool isLevelUnlocked = Levels.sharedInstance().isLevelAvailableAndUnLocked(nextLevelId);
		bool levelDidGetUnlocked = !wasLevelUnlocked && isLevelUnlocked;

		if (levelDidGetUnlocked)
		{
			Cocos2D.ccMacros.CCLOG(string.Format("Game unlocked next level {0}", nextLevelId), new object[0]);
			BeeLeaderGlobal.sharedInstance().lastLevelUnlockedNewLevel = true;
			BeeLeaderGlobal.sharedInstance().unlockedLevelId = nextLevelId;
		}

		int rankGain = Rank.sharedInstance().saveCurrentRank();
		BeeLeaderGlobal.sharedInstance().lastLevelHasNewRank = rankGain > 0 || BeeLeaderGlobal.sharedInstance().lastLevelHasNewRank;

        Levels.sharedInstance().submitGlobalScoreToGameCenter();
        
		if (null != BeeLeaderGlobal.sharedInstance().nextLevelId)
		{
			// replay
			BeeLeaderTransitionLayer.sceneTransitionTo("BeeLeaderGameLayer");
		}
		else
		{
			// return to menu
			BeeLeaderTransitionLayer.sceneTransitionTo("BeeLeaderMenuLayer");
		}

		this.isRunning = false;
	}

	public void togglePauseGame()
	{
		if (this.gamePaused)
		{
			this.resumeGame();
		}
		else
		{
			this.pauseGame();
		}
	}

	/// <summary>
	/// Ignored when already paused or before onEnter allows pausing; input is cleared so a finger
	/// held at pause time does not steer after resume.
	/// </summary>
	public void pauseGame()
	{
		if (!this.gamePaused && this.allowPause_)
		{
			this.gamePaused = true;

			this.disableGameControls(true);
			this.pauseTintWorld();
			this.pauseAudio();
			this.hud.openGameMenu();
		}
	}

	/// <summary>
	/// Reverses pauseGame step by step; controls come back only if they still exist.
	/// </summary>
	public void resumeGame()
	{
		if (this.gamePaused)
		{
			this.gamePaused = false;
			
			this.hud.closeGameMenu();
			this.resumeAudio();
			this.resumeTintWorld();
			this.enableGameControls();
		}
	}

	public void quitGame()
	{
		this.onGameQuit();
	}

	/// <summary>
	/// The player's finish handling runs before the shared quit path saves stats and scores.
	/// </summary>
	public void finishGame()
	{
		this.player.onGameFinish();
        this.onGameQuit();
	}

	/// <summary>
	/// Restoring the last level id makes onGameQuit transition back into a new game layer.
	/// </summary>
	public void replayGame()
	{
		BeeLeaderGlobal.sharedInstance().nextLevelId = BeeLeaderGlobal.sharedInstance().lastLevelId;
		this.onGameQuit();
	}

	private void FixedUpdate()
	{
		// Unity returns the fixed timestep from Time.deltaTime inside FixedUpdate, so the physics
		// work below advances at a fixed rate.
		if (isRunning) this. fixedUpdate(UnityEngine.Time.deltaTime);
	}

	private void Update()
	{
		if (isRunning) this.update(UnityEngine.Time.deltaTime);
	}

	/// <summary>
	/// Input and forces are applied before the physics step, and the player and camera update after
	/// it, so the camera follows the bee's new position.
	/// </summary>
	public void fixedUpdate(float dt)
	{
		if (this.gamePaused)
		{
			this.player.updatePaused(dt);
			return;
		}
		
		if (this.allowGameControls)
		{
			this.handleInput();
			this.applyInput(true);
			this.updateGameControls();
			
			this.handleCheatInput();
		}
		else
		{
			this.autoInput();
			this.applyInput(false);
		}

		this.physicsSystem.update(dt);

		this.player.update(dt);

		this.updateCamera(dt);
	}

	/// <summary>
	/// The level updates first so sky colours and time of day are current before the background and
	/// sun read them.
	/// </summary>
	public void update(float dt)
	{
		if (this.gamePaused)
		{
			return;
		}

		this.level.update(dt);

		this.updateTintWorld();
		this.updateTerrain();
		this.updateGradientBackground();
		this.updateSunMoon(dt);
        
		this.updateHUD();
	}

	/// <summary>
	/// Makes this layer the GameKitHelper delegate and starts authentication if needed; the
	/// callbacks below only log, except the view ones, which pause the director.
	/// </summary>
	private void initGameCenter()
	{
		this.useGameCenter = ApplicationPreferences.sharedInstance().useGameCenter;

		if (useGameCenter)
		{
			Cocos2D.ccMacros.CCLOG("Game using GameKitHelper", new object[0]);

			GameKitHelper gameKitHelper = GameKitHelper.sharedInstance();
			gameKitHelper.Delegate = this;
			
			if (!gameKitHelper.IsLocalPlayerAuthenticated)
			{
				gameKitHelper.authenticateLocalPlayer();
			}
		}
	}

	public void onLocalPlayerAuthenticationChanged()
	{
		Cocos2D.ccMacros.CCLOG(string.Format("Game onLocalPlayerAuthenticationChanged OK?{0}", GameKitHelper.sharedInstance().IsLocalPlayerAuthenticated?"YES":"NO"), new object[0]);
	}

	public void onScoreSubmitted(bool success, string category)
	{
		Cocos2D.ccMacros.CCLOG(string.Format("Game onScoreSubmitted OK?{0} category:{1}", success?"YES":"NO", category), new object[0]);
	}
	
	public void onScoreReceived(bool success, string category, GKScore score)
	{
		Cocos2D.ccMacros.CCLOG(string.Format("Game onScoreReceived OK?{0} category:{1} exists?{2} score:{3} formattedScore:{4}", success?"YES":"NO", category, score != null?"YES":"NO", score != null ? (object) score.value : null, score != null ? score.formattedValue : null), new object[0]);
	}
	
	public void onScoresReceived(bool success, Foundation.NSArray scores)
	{
		Cocos2D.ccMacros.CCLOG(string.Format("Game onScoresReceived OK?{0} {1}", success?"YES":"NO", (uint) (scores != null ? scores.count() : 0)), new object[0]);
	}
	
	public void onAchievementReported(bool success, GKAchievement achievement)
	{
		Cocos2D.ccMacros.CCLOG(string.Format("Game onAchievementReported OK?{0}, {1}", success?"YES":"NO", achievement.identifier), new object[0]);
	}
	
	public void onAchievementsLoaded(bool success, Foundation.NSDictionary achievements)
	{
		Cocos2D.ccMacros.CCLOG(string.Format("Game onAchievementsLoaded OK?{0}, {1} found", success?"YES":"NO", (uint) (achievements != null?achievements.count():0)), new object[0]);
	}
	
	public void onResetAchievements(bool success)
	{
		Cocos2D.ccMacros.CCLOG(string.Format("Game onResetAchievements OK?{0}", success?"YES":"NO"), new object[0]);
	}
	
	/// <summary>
	/// The director is paused while a Game Center view covers the game and resumed when the
	/// matching dismiss callback arrives.
	/// </summary>
	public void onGameCenterViewPresented(GKGameCenterViewController gameCenterViewController)
	{
		Cocos2D.ccMacros.CCLOG("Menu onGameCenterViewPresented", new object[0]);
		CCDirector.sharedDirector().pause();
	}
	
	public void onGameCenterViewDismissed()
	{
		Cocos2D.ccMacros.CCLOG("Menu onGameCenterViewDismissed", new object[0]);
		CCDirector.sharedDirector().resume();
	}
	
	public void onLeaderboardViewPresented(GKLeaderboardViewController leaderboardViewController)
	{
		Cocos2D.ccMacros.CCLOG("Menu onLeaderboardViewPresented", new object[0]);
		CCDirector.sharedDirector().pause();
	}
	
	public void onAchievementsViewPresented(GKAchievementViewController achievementsViewController)
	{
		Cocos2D.ccMacros.CCLOG("Menu onAchievementsViewPresented", new object[0]);
		CCDirector.sharedDirector().pause();
	}
	
	public void onLeaderboardViewDismissed()
	{
		Cocos2D.ccMacros.CCLOG("Menu onLeaderboardViewDismissed", new object[0]);
		CCDirector.sharedDirector().resume();
	}
	
	public void onAchievementsViewDismissed()
	{
		Cocos2D.ccMacros.CCLOG("Menu onAchievementsViewDismissed", new object[0]);
		CCDirector.sharedDirector().resume();
	}

	/// <summary>
	/// Array elements of a struct are variables, so touchBindings[i].position.Set changes the
	/// stored slot; copying a binding into a local first would change only the copy.
	/// </summary>
	private struct TouchBinding
    {
        public UITouch touch;
        public UnityEngine.Vector2 position;

    }

    /// <summary>
    /// Plain holders of one int per direction, with four-way and eight-way variants.
    /// </summary>
    public struct DPADState
    {
        public int left;
        public int right;
        public int up;
        public int down;

        public DPADState(int left, int right, int up, int down)
        {
            this.left = left;
            this.right = right;
            this.up = up;
            this.down = down;
        }
    }

    public struct DPADKeyboardState
    {
        public int left;
        public int right;
        public int up;
        public int down;
        public int upleft;
        public int upright;
        public int downleft;
        public int downright;
    }
}
