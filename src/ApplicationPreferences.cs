/*
 * Keeps the game's settings: preference version, Game Center flag, control scheme and control
 * sensitivity. Most values live in NSUserDefaults, but the control scheme is stored in Unity
 * PlayerPrefs. A shared instance is created on first use. Its constructor registers defaults,
 * creates the application data directory, compares the stored version with the bundle version and,
 * on an upgrade, moves old archives from Caches into that directory. Static helpers map control
 * indices to display names and build a per-device control list that is cached on first use.
 * Changing the control scheme refreshes whichever menu or game layer is current.
 */
using System;
using System.Text;
using Cocos2D;
using Foundation;
using UnityEngine;

/// <summary>
/// Each construction repeats the full default registration, version check and migration in
/// initDefaultApplicationPreferences, so callers should go through sharedInstance rather than
/// creating instances.
/// </summary>
public class ApplicationPreferences : NSBehaviour
{
    #region Constants

    /// <summary>
    /// Filled once by GetAllControlNames, in the same order as cachedControls, and never rebuilt
    /// afterwards.
    /// </summary>
    private static String[] cachedControlNames = null;
    /// <summary>
    /// Set both flags before the first GetAllControls or GetAllControlNames call. Those results are
    /// cached, so later changes do not alter the offered control list.
    /// </summary>
    public static Boolean _hasAccelerometerSetExternally = false;
    public static Boolean _hasAccelerometer = false;

    #endregion

    #region Properties

    /// <summary>
    /// Set by the first ScreenSleepTimeout write. It stops later writes from replacing the saved
    /// original, so ResetScreenSleepTimeout always restores the value from before the first change.
    /// </summary>
    private Boolean setOriginalScreenSleepTimeout = false;
    private int originalScreenSleepTimeout = 0;
    [SerializeField]
    protected NSUserDefaults userDefaults = null;
    /// <summary>
    /// Stored version read at startup, before it is overwritten with the current one. Null when
    /// nothing was stored.
    /// </summary>
    [SerializeField]
    protected String oldVersion_ = null;
    /// <summary>
    /// True when a stored version exists and differs from PREF_CURRENT_VERSION. It drives the
    /// migration branch in initDefaultApplicationPreferences.
    /// </summary>
    [SerializeField]
    protected Boolean updateRequired_ = false;
    private static ApplicationPreferences sharedInstanceApplicationPreferences = null;

    /// <summary>
    /// Read once per instance. It is registered as the default for PREF_VERSION and compared
    /// against the stored version to detect an upgrade.
    /// </summary>
    private readonly String PREF_CURRENT_VERSION = BeeLeader.BUNDLE_VERSION();

    // Version
    private const String PREF_VERSION = "version_preference";
    // Using Game Center
    private const String PREF_USE_GAMECENTER = "use_gamecenter_preference";
    private const Boolean PREF_USE_GAMECENTER_DEFAULT = true;
    // In-Game controls
    private const String PREF_GAME_CONTROLS = "game_controls_preference";
    // [0] tilt horiz, [1] tilt sitting, [2] tilt vert, [3] tilt laying, [4] left joystick, [5] right joystick, [6] any joystick, [7] touch-drag
    public const int PREF_GAME_CONTROLS_TILT_HORIZONTAL = 0;
    public const int PREF_GAME_CONTROLS_TILT_SITTING = 1;
    public const int PREF_GAME_CONTROLS_TILT_VERTICAL = 2;
    public const int PREF_GAME_CONTROLS_TILT_LAYING = 3;
    public const int PREF_GAME_CONTROLS_JOYSTICK_LEFT = 4;
    public const int PREF_GAME_CONTROLS_JOYSTICK_RIGHT = 5;
    public const int PREF_GAME_CONTROLS_JOYSTICK_RELATIVE = 6;
    public const int PREF_GAME_CONTROLS_TOUCH = 7;
    /// <summary>
    /// GameControlNameToIndex compares against these strings exactly, so any edit here must keep
    /// both mappings consistent.
    /// </summary>
    private const String PREF_GAME_CONTROLS_NAME_TILT_HORIZONTAL = "Tilt Horizontal";
    private const String PREF_GAME_CONTROLS_NAME_TILT_SITTING = "Tilt Natural";
    private const String PREF_GAME_CONTROLS_NAME_TILT_VERTICAL = "Tilt Vertical";
    private const String PREF_GAME_CONTROLS_NAME_TILT_LAYING = "Tilt Look Up";
    private const String PREF_GAME_CONTROLS_NAME_JOYSTICK_LEFT = "Joystick Left";
    private const String PREF_GAME_CONTROLS_NAME_JOYSTICK_RIGHT = "Joystick Right";
    private const String PREF_GAME_CONTROLS_NAME_JOYSTICK_RELATIVE = "Joystick Anywhere";
    private const String PREF_GAME_CONTROLS_NAME_TOUCH = "Touch Anywhere";
    // Controls sensitivity
    private const int USE_PREF_GAME_CONTROLS_SENSITIVITY = 0;
    private const String PREF_GAME_CONTROLS_SENSITIVITY = "game_controls_sensitivity_preference";
    private const int PREF_GAME_CONTROLS_SENSITIVITY_NORMAL = 0;
    private const int PREF_GAME_CONTROLS_SENSITIVITY_LOW = 1;
    /// <summary>
    /// Registered as the sensitivity default in initDefaultApplicationPreferences. It applies until
    /// a value is stored.
    /// </summary>
    private const int PREF_GAME_CONTROLS_SENSITIVITY_DEFAULT = PREF_GAME_CONTROLS_SENSITIVITY_NORMAL;
    private static int[] cachedControls = null;

    /// <summary>
    /// Once the key is removed, the gameControls getter falls back to PREF_GAME_CONTROLS_DEFAULT.
    /// This method neither calls PlayerPrefs.Save nor refreshes any menu or game layer.
    /// </summary>
    public static void deleteGameControlsPref()
    {
        if (PlayerPrefs.HasKey(PREF_GAME_CONTROLS))
        {
            PlayerPrefs.DeleteKey(PREF_GAME_CONTROLS);
            ccMacros.CCLOG("Deleted player controls pref key");
        }
    }

    public static bool HasAccelerometer
    {
        get
        {
            // Reports an accelerometer unless a flag was set externally, in which case
            // _hasAccelerometer decides.
            if (_hasAccelerometerSetExternally)
            {
                return _hasAccelerometer;
            }
            return true;
        }
    }

    public static bool HasTouch
    {
        get
        {
            return Input.multiTouchEnabled;
        }
    }

    /// <summary>
    /// Evaluated on every read, so it follows Input.multiTouchEnabled at that moment. With
    /// multitouch it gives 6 (Joystick Anywhere); without it, 7 (Touch Anywhere).
    /// </summary>
    public static int PREF_GAME_CONTROLS_DEFAULT
    {
        get
        {
            if (HasTouch)
            {
                return PREF_GAME_CONTROLS_JOYSTICK_RELATIVE;
            } 
            return PREF_GAME_CONTROLS_TOUCH;
        }
    }

    /// <summary>
    /// Uses exact, case-sensitive string equality. An unrecognised or null name falls through to
    /// the default rather than failing. For example, "tilt natural" on a multitouch device returns
    /// 6.
    /// </summary>
    public static int GameControlNameToIndex(String name)
    {
        if (name == PREF_GAME_CONTROLS_NAME_TILT_HORIZONTAL)
        {
            return PREF_GAME_CONTROLS_TILT_HORIZONTAL;
        }
        if (name == PREF_GAME_CONTROLS_NAME_TILT_SITTING)
        {
            return PREF_GAME_CONTROLS_TILT_SITTING;
        }
        if (name == PREF_GAME_CONTROLS_NAME_TILT_VERTICAL)
        {
            return PREF_GAME_CONTROLS_TILT_VERTICAL;
        }
        if (name == PREF_GAME_CONTROLS_NAME_TILT_LAYING)
        {
            return PREF_GAME_CONTROLS_TILT_LAYING;
        }
        if (name == PREF_GAME_CONTROLS_NAME_JOYSTICK_LEFT)
        {
            return PREF_GAME_CONTROLS_JOYSTICK_LEFT;
        }
        if (name == PREF_GAME_CONTROLS_NAME_JOYSTICK_RIGHT)
        {
            return PREF_GAME_CONTROLS_JOYSTICK_RIGHT;
        }
        if (name == PREF_GAME_CONTROLS_NAME_JOYSTICK_RELATIVE)
        {
            return PREF_GAME_CONTROLS_JOYSTICK_RELATIVE;
        }
        if (name == PREF_GAME_CONTROLS_NAME_TOUCH)
        {
            return PREF_GAME_CONTROLS_TOUCH;
        }

        return PREF_GAME_CONTROLS_DEFAULT;
    }

    /// <summary>
    /// Indices outside 0..7 return "Unknown". Feeding that back into GameControlNameToIndex yields
    /// the default, so a bad stored index resolves to the default on the next name round trip.
    /// </summary>
    public static String GameControlIndexToName(int index)
    {
        switch (index)
        {
            case PREF_GAME_CONTROLS_TILT_HORIZONTAL:
                return PREF_GAME_CONTROLS_NAME_TILT_HORIZONTAL;
            case PREF_GAME_CONTROLS_TILT_SITTING:
                return PREF_GAME_CONTROLS_NAME_TILT_SITTING;
            case PREF_GAME_CONTROLS_TILT_VERTICAL:
                return PREF_GAME_CONTROLS_NAME_TILT_VERTICAL;
            case PREF_GAME_CONTROLS_TILT_LAYING:
                return PREF_GAME_CONTROLS_NAME_TILT_LAYING;
            case PREF_GAME_CONTROLS_JOYSTICK_LEFT:
                return PREF_GAME_CONTROLS_NAME_JOYSTICK_LEFT;
            case PREF_GAME_CONTROLS_JOYSTICK_RIGHT:
                return PREF_GAME_CONTROLS_NAME_JOYSTICK_RIGHT;
            case PREF_GAME_CONTROLS_JOYSTICK_RELATIVE:
                return PREF_GAME_CONTROLS_NAME_JOYSTICK_RELATIVE;
            case PREF_GAME_CONTROLS_TOUCH:
                return PREF_GAME_CONTROLS_NAME_TOUCH;
        }
        return "Unknown";
    }

    /// <summary>
    /// The array size is counted under the same two conditions that later fill it, so the size
    /// always matches the number of writes. For example, an accelerometer without multitouch gives
    /// 2+4=6 entries [0,1,2,3,6,7], and a device with both gives all 8 in index order.
    /// </summary>
    public static int[] GetAllControls()
    {
        if (cachedControls == null)
        {
            var controlSize = 2; // touch and any joystick!
            if (HasAccelerometer)
            {
                controlSize = controlSize + 4; // has tilt!
            }
            if (HasTouch)
            {
                controlSize = controlSize + 2; // has touch settings too!
            }
            // Fill order sets the order shown to players: tilt modes first, then the side
            // joysticks, then the two modes every device gets.
            cachedControls = new int[controlSize];
            int ctr = 0;
            if (HasAccelerometer)
            {
                cachedControls[ctr++] = PREF_GAME_CONTROLS_TILT_HORIZONTAL;
                cachedControls[ctr++] = PREF_GAME_CONTROLS_TILT_SITTING;
                cachedControls[ctr++] = PREF_GAME_CONTROLS_TILT_VERTICAL;
                cachedControls[ctr++] = PREF_GAME_CONTROLS_TILT_LAYING;
            }
            if (HasTouch)
            {
                cachedControls[ctr++] = PREF_GAME_CONTROLS_JOYSTICK_LEFT;
                cachedControls[ctr++] = PREF_GAME_CONTROLS_JOYSTICK_RIGHT;    
            }
            // Joystick Anywhere and Touch Anywhere are added unconditionally. This makes them the
            // 2 base entries counted at the start.
            cachedControls[ctr++] = PREF_GAME_CONTROLS_JOYSTICK_RELATIVE;
            cachedControls[ctr++] = PREF_GAME_CONTROLS_TOUCH;
        }
        return cachedControls;
    }

    /// <summary>
    /// Parallel to GetAllControls: entry i names control i. A picker position therefore maps back
    /// to an index through either array.
    /// </summary>
    public static String[] GetAllControlNames()
    {
        if (cachedControlNames == null)
        {
            var controls = GetAllControls();
            cachedControlNames = new String[controls.Length];
            for (var i = 0; i < cachedControlNames.Length; i++)
            {
                cachedControlNames[i] = GameControlIndexToName(controls[i]);
            }
        }
        return cachedControlNames;
    }

    /// <summary>
    /// Write-only. The first write saves the current Screen.sleepTimeout before replacing it.
    /// </summary>
    public int ScreenSleepTimeout
    {
        set
        {
            if (!setOriginalScreenSleepTimeout)
            {
                originalScreenSleepTimeout = Screen.sleepTimeout;
                setOriginalScreenSleepTimeout = true;
            }
            Screen.sleepTimeout = value;
        }
    }

    /// <summary>
    /// Does nothing if ScreenSleepTimeout was never set. The flag is not cleared, so after a reset
    /// the next write still keeps the first original value.
    /// </summary>
    public void ResetScreenSleepTimeout()
    {
        if (!setOriginalScreenSleepTimeout)
        {
            return;
        }

        Screen.sleepTimeout = originalScreenSleepTimeout;
    }

    /// <summary>
    /// The private setter stores and synchronizes immediately. Because the current version is
    /// registered as the default, the getter returns that version when nothing was stored.
    /// </summary>
    public String version
    {
        get
        {
            return userDefaults.stringForKey(PREF_VERSION);
        }
        private set
        {
            userDefaults.setString(value, PREF_VERSION);
            save();
        }
    }

    public String oldVersion
    {
        get { return oldVersion_; }
    }

    public Boolean useInAppPurchasing
    {
        get
        {
            return false;
        }
    }

    public Boolean isFree
    {
        get
        {
            return false;
        }
    }

    public Boolean showPublicAds
    {
        get { return true; }
    }

    /// <summary>
    /// Clearing the flag sets oldVersion_ to the current version, so oldVersion reports the current
    /// version afterwards. Setting it to true leaves oldVersion_ as it was.
    /// </summary>
    public Boolean updateRequired
    {
        get { return updateRequired_; }
        set
        {
            updateRequired_ = value;
            if (!updateRequired_)
            {
                oldVersion_ = PREF_CURRENT_VERSION;
            }
        }
    }

    /// <summary>
    /// The setter stores and synchronizes the flag, but the getter returns false without reading
    /// it. dumpInfo reads the stored value directly.
    /// </summary>
    public Boolean useGameCenter
    {
        get
        {
            return false;
        }
        set
        {
            userDefaults.setBool(value, PREF_USE_GAMECENTER);
            save();
        }
    }

    /// <summary>
    /// Unlike the other settings, this one lives in PlayerPrefs, with a default computed at read
    /// time. The setter accepts any int without range checks; an out-of-range value is shown as
    /// "Unknown".
    /// </summary>
    public int gameControls
    {
        get
        {
            return PlayerPrefs.GetInt(PREF_GAME_CONTROLS, PREF_GAME_CONTROLS_DEFAULT);
        }
        set
        {
            PlayerPrefs.SetInt(PREF_GAME_CONTROLS, value);
            PlayerPrefs.Save();

            // After saving, it updates the screen that depends on the setting. In the Menu state
            // the menu item is updated, in the Game state the controls are rebuilt, and any other
            // state gets no refresh.
            switch (BeeLeaderGlobal.sharedInstance().GameState)
            {
                case BeeLeaderGameState.Menu:
                    BeeLeaderMenuLayer.currentMenuLayer().updateGameControlsMenuItem();
                    break;
                case BeeLeaderGameState.Game:
                    BeeLeaderGameLayer.currentGameLayer().createGameControls();
                    break;
            }
        }
    }

    /// <summary>
    /// Converts through the index mappings. Setting an unknown name therefore stores the default
    /// index, and the setter also triggers the layer refresh.
    /// </summary>
    public String gameControlsName
    {
        get
        {
            return GameControlIndexToName(gameControls);
        }
        set
        {
            gameControls = GameControlNameToIndex(value);
        }
    }

    /// <summary>
    /// Stored without range checks. Until something is written, the registered default 0 (normal)
    /// is returned.
    /// </summary>
    public int gameControlsSensitivity
    {
        get
        {
            return userDefaults.integerForKey(PREF_GAME_CONTROLS_SENSITIVITY);
        }
        set
        {
            userDefaults.setInteger(value, PREF_GAME_CONTROLS_SENSITIVITY);
            save();
        }
    }

    #endregion

    #region Static methods

    /// <summary>
    /// Creation happens under a lock on the type object, so concurrent first calls produce a single
    /// instance. The instance is created through GameObjectExtension.Instantiate rather than new.
    /// </summary>
    public static ApplicationPreferences sharedInstance()
    {
        lock (typeof(ApplicationPreferences))
        {
            if (sharedInstanceApplicationPreferences == null)
            {
                sharedInstanceApplicationPreferences = GameObjectExtension.Instantiate<ApplicationPreferences>(true);
            }
        }
        return sharedInstanceApplicationPreferences;
    }

    /// <summary>
    /// Clearing the static reference makes the next sharedInstance call build a new instance, which
    /// runs the whole initialisation and version check again.
    /// </summary>
    public override void dealloc()
    {
        sharedInstanceApplicationPreferences = null;
        base.dealloc();
    }

    #endregion

    #region Constructors

    public ApplicationPreferences() 
        : base()
    {
        initDefaultApplicationPreferences();
    }

    #endregion

    #region Instance methods

    private void initDefaultApplicationPreferences()
    {
        // Defaults are registered before any read, so reads of unset keys return these values.
        // Because the current version is the registered default, a fresh install reads the current
        // version and no update is flagged.
        userDefaults = NSUserDefaults.standardUserDefaults();
        var classDefaults = new NSDictionary();
        classDefaults.setObject(PREF_CURRENT_VERSION, PREF_VERSION);
        classDefaults.setObject(true, PREF_USE_GAMECENTER);
        classDefaults.setObject(PREF_GAME_CONTROLS_SENSITIVITY_DEFAULT, PREF_GAME_CONTROLS_SENSITIVITY);
        userDefaults.registerDefaults(classDefaults);

        save();
        // Create application data directory.
        var appDataDirectory = getApplicationDataDirectory();
        ccMacros.CCLOG("ApplicationPreferences app data directory is " + (appDataDirectory != null ? appDataDirectory.path : "null"));

        // Check the app preferences version so migration tasks can proceed.
        oldVersion_ = userDefaults.stringForKey(PREF_VERSION);
        // With no stored version, updateRequired_ keeps its field value (false unless serialized
        // otherwise), so no migration runs.
        if (oldVersion != null) {
            updateRequired_ = !oldVersion_.Equals(PREF_CURRENT_VERSION.ToString());
        }
        // The stored version is overwritten before the migrations run. The comparison on the next
        // launch therefore already sees the current version.
        version = PREF_CURRENT_VERSION;
        ccMacros.CCLOG("ApplicationPreferences requires update (version '" + oldVersion_ + "' to '" + PREF_CURRENT_VERSION + "')? " + (updateRequired_ ? "YES" : "NO"));

        if (updateRequired_)
        {
            // Migrate some deprecated files to the new application data directory.
            // (Moved from caches directory to application data.)
            if (oldVersion_.Equals("1.0") || oldVersion_.Equals("1.1"))
            {
                updateApplicationDataLocation();
            }
            else if (oldVersion_.Equals("1.1.1"))
            {
                updateApplicationDataLocation();
            }
            // Migrate default game center preference so 1.0 users won't be confused.
            if (oldVersion_.Equals("1.0"))
            {
                useGameCenter = true;
            }
            // Save application preferences after updates.
            save();
        }
    }

    /// <summary>
    /// A failed synchronize is only logged. Callers carry on as if the write succeeded.
    /// </summary>
    public void save()
    {
        if (!userDefaults.synchronize())
        {
            ccMacros.CCLOGWARN("ApplicationPreferences could not save!");
        }
    }

    /// <summary>
    /// Reads raw stored values from userDefaults instead of going through the properties, except
    /// for useInAppPurchasing.
    /// </summary>
    public void dumpInfo()
    {
        var sb = new StringBuilder();
        sb.AppendLine("ApplicationPreferences info");
        sb.AppendLine(string.Format("  preferences version: {0}", userDefaults.stringForKey(PREF_VERSION)));
        sb.AppendLine(string.Format("  use in-app purchasing? {0}", (useInAppPurchasing ? "YES" : "NO")));
        sb.AppendLine(string.Format("  use GameCenter? {0}", (userDefaults.boolForKey(PREF_USE_GAMECENTER) ? "YES" : "NO")));
        sb.AppendLine(string.Format("  game controls: {0}", userDefaults.integerForKey(PREF_GAME_CONTROLS)));
        sb.AppendLine(string.Format("  controls sensitivity: {0}", userDefaults.integerForKey(PREF_GAME_CONTROLS_SENSITIVITY)));
        ccMacros.CCLOG(sb.ToString());
    }

    private NSURL getApplicationDataDirectory()
    {
        // Builds <Application Support>/<bundle identifier> from the first user-domain Application
        // Support URL. The second createDirectoryAtPath argument asks for intermediate directories
        // to be created too.
        NSFileManager defaultManager = NSFileManager.defaultManager;
        var bundleId = NSBundle.mainBundle().bundleIdentifier();
        var paths = defaultManager.URLsForDirectoryInDomains(NSSearchPathDirectory.ApplicationSupport, NSSearchPathDomainMask.User);
        NSURL appSupportDirectory = null;
        // Returns null when no Application Support path is found, or when the directory cannot be
        // created; the caller's log line checks for null before reading .path.
        if (paths.count() > 0)
        {
            // ~/Library/Application Support/<Application Bundle Identifier>
            appSupportDirectory = ((NSURL)paths[0]).URLByAppendingPathComponent(bundleId);
            NSError error = null;

            // isFileURL is checked first, so creation is only attempted for a file URL. On either
            // failure the warning is logged and null is returned.
            if (!appSupportDirectory.isFileURL || !defaultManager.createDirectoryAtPath(appSupportDirectory.path, true, null, error))
            {
                ccMacros.CCLOGWARN("Could not create application data directory at %@", appSupportDirectory.path);
                return null;
            }
        }

        return appSupportDirectory;
    }

    /// <summary>
    /// Moves four archives from the root of Caches into &lt;Application Support&gt;/&lt;bundle
    /// identifier&gt;. Each move is independent: a failed move, such as for a file that is absent,
    /// logs a warning and the next file is still attempted.
    /// </summary>
    private void updateApplicationDataLocation()
    {
        NSFileManager defaultManager = NSFileManager.defaultManager;
        var paths = defaultManager.URLsForDirectoryInDomains(NSSearchPathDirectory.Caches, NSSearchPathDomainMask.User);
        var appSupportPaths = defaultManager.URLsForDirectoryInDomains(NSSearchPathDirectory.ApplicationSupport, NSSearchPathDomainMask.User);
        // Both directory lookups must return at least one URL. Otherwise nothing is moved and
        // nothing is logged.
        if (paths.count() > 0 && appSupportPaths.count() > 0)
        {

            var cachesDirectory = (NSURL)paths[0];
            var bundleId = NSBundle.mainBundle().bundleIdentifier();
            var appSupportDirectory = ((NSURL)appSupportPaths[0]).URLByAppendingPathComponent(bundleId);
            // The same error variable is passed to all four moves; only each call's return value
            // decides which log line is written.
            NSError error = null;

            // Migrate scores archive from Caches to new Application Data directory.
            var srcScoresPath = cachesDirectory.URLByAppendingPathComponent("Scores.archive");
            var dstScoresPath = appSupportDirectory.URLByAppendingPathComponent("Scores.archive");
            if (defaultManager.moveItemAtURL(srcScoresPath, dstScoresPath, error))
            {
                ccMacros.CCLOG("Scores.archive moved from %@ to %@", srcScoresPath.path, dstScoresPath.path);
            }
            else
            {
                ccMacros.CCLOGWARN("Scores.archive NOT moved from %@ to %@", srcScoresPath.path, dstScoresPath.path);
            }

            // Migrate stats archive from Caches to new Application Data directory.
            var srcStatsPath = cachesDirectory.URLByAppendingPathComponent("Stats.archive");
            var dstStatsPath = appSupportDirectory.URLByAppendingPathComponent("Stats.archive");
            if (defaultManager.moveItemAtURL(srcStatsPath, dstStatsPath, error))
            {
                ccMacros.CCLOG("Stats.archive moved from %@ to %@", srcStatsPath.path, dstStatsPath.path);
            }
            else
            {
                ccMacros.CCLOGWARN("Stats.archive NOT moved from %@ to %@", srcStatsPath.path, dstStatsPath.path);
            }

            // Migrate scores cache from Caches to new Application Data directory.
            var srcCachedScoresPath = cachesDirectory.URLByAppendingPathComponent("CachedScores.archive");
            var dstCachedScoresPath = appSupportDirectory.URLByAppendingPathComponent("CachedScores.archive");
            if (defaultManager.moveItemAtURL(srcCachedScoresPath, dstCachedScoresPath, error))
            {
                ccMacros.CCLOG("CachedScores.archive moved from %@ to %@", srcCachedScoresPath.path, dstCachedScoresPath.path);
            }
            else
            {
                ccMacros.CCLOGWARN("CachedScores.archive NOT moved from %@ to %@", srcCachedScoresPath.path, dstCachedScoresPath.path);
            }

            // Migrate achievements cache from Caches to new Application Data directory.
            var srcCachedAchievementsPath = cachesDirectory.URLByAppendingPathComponent("CachedAchievements.archive");
            var dstCachedAchievementsPath = appSupportDirectory.URLByAppendingPathComponent("CachedAchievements.archive");
            if (defaultManager.moveItemAtURL(srcCachedAchievementsPath, dstCachedAchievementsPath, error))
            {
                ccMacros.CCLOG("CachedAchievements.archive moved from %@ to %@", srcCachedAchievementsPath.path, dstCachedAchievementsPath.path);
            }
            else
            {
                ccMacros.CCLOGWARN("CachedAchievements.archive NOT moved from %@ to %@", srcCachedAchievementsPath.path, dstCachedAchievementsPath.path);
            }
        }
    }

    #endregion
}
