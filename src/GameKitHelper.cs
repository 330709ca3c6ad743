/*
 * Wraps Game Center for the game: a lazily created shared instance checks once whether a local
 * player exists, listens for authentication changes, and keeps two on-disk caches of scores and
 * achievements whose reports failed. Score submission, score queries, and achievement loading,
 * reporting and resetting return early unless Game Center is available and the player is
 * authenticated; each finishes asynchronously by recording LastError and calling the matching
 * Delegate method. On successful authentication the cached items are re-sent and the achievement
 * dictionary is reloaded, and a successful resend removes the item from its cache and rewrites the
 * archive. The three view-controller properties also serve as "a view is open" flags, cleared by
 * the finish callbacks.
 */
using System;
using UnityEngine;
using GameKit;

using Foundation;
using UIKit;
using Cocos2D;

// GameKitHelper
public class GameKitHelper : NSObject, GKAchievementViewControllerDelegate, GKGameCenterControllerDelegate, GKLeaderboardViewControllerDelegate
{

	#region SINGLETON SUPPORT
	// Private static singleton instance
	static GameKitHelper sharedInstanceGameKitHelper = null;

	/// <summary>
	/// Availability is decided once, from whether localPlayer() returns non-null; when it is false
	/// no observer is registered, but both caches are still loaded, so cachedScores and
	/// cachedAchievements are non-null after construction.
	/// </summary>
	public GameKitHelper()
	{
		IsGameCenterAvailable = GKLocalPlayer.localPlayer() != null;
		ccMacros.CCLOG(String.Format("GameKitHelper GameCenter available? {0}", (IsGameCenterAvailable ? "YES" : "NO")));
		if (IsGameCenterAvailable)
		{
			registerForLocalPlayerAuthenticationChange();
		}
		ccMacros.CCLOG(String.Format("GameKitHelper scoresCache:{0}", cachedScoresFilePath()));
		ccMacros.CCLOG(String.Format("GameKitHelper achievementsCache:{0}", cachedAchievementsFilePath()));
		initCachedScoresAndAchievements();
	}
	/// <summary>
	/// Locking on the type object means concurrent first calls create a single helper; later calls
	/// return that same object until dealloc clears the field.
	/// </summary>
	public static GameKitHelper sharedInstance()
	{
		lock (typeof(GameKitHelper))
		{
			if (sharedInstanceGameKitHelper == null)
			{
				sharedInstanceGameKitHelper = new GameKitHelper();
			}
			return sharedInstanceGameKitHelper;
		}
	}

	/// <summary>
	/// The static field is cleared first so the next sharedInstance call builds a fresh helper;
	/// both caches are then written to disk before the notification observer is removed and the
	/// view references dropped.
	/// </summary>
	public override void dealloc()
	{
		sharedInstanceGameKitHelper = null;
		saveCachedScores();
		saveCachedAchievements();

		NSNotificationCenter.defaultCenter().removeObserver(this);

		GameCenterVC = null;
		LeaderboardVC = null;
		AchievementsVC = null;
		base.dealloc();
	}

	#endregion

	private bool _isGameCenterAvailable;
	public bool IsGameCenterAvailable
	{
		get;
		private set;
	}

	/// <summary>
	/// Evaluated on every read rather than stored, so it tracks the player's current state; when
	/// Game Center is unavailable it returns false without asking for the local player.
	/// </summary>
	public bool IsLocalPlayerAuthenticated
	{
		get
		{
			if (!IsGameCenterAvailable)
			{
				return false;
			}
			GKLocalPlayer localPlayer = GKLocalPlayer.localPlayer();
			return localPlayer.isAuthenticated;
		}
	}

	private NSError _lastError;
	public NSError LastError {
		get {
			return _lastError;
		}
		// Every completion handler assigns this, so an operation that succeeds with a null error
		// clears the previous error; only non-null errors are logged.
		private set {
			// Copy storage
			_lastError = value != null ? (NSError)value.copy() : null;
			if (_lastError != null) {
				ccMacros.CCLOG("GameKitHelper ERROR: %@", _lastError.userInfo().description());
			}
		}
	}

	public GameKitHelperProtocol Delegate
	{
		get;
		set;
	}

	private NSDictionary _achievements;
	/// <summary>
	/// Holds achievements keyed by identifier; it stays null until resetLoadedAchievements first
	/// runs, which happens in the authentication handler and at the start of each load, and
	/// getAchievementByIdentifier indexes it directly.
	/// </summary>
	public NSDictionary Achievements {
		get;
		private set;
	}

	private NSDictionary cachedScores;
	private NSDictionary cachedAchievements;

	/// <summary>
	/// True while any of the three controller references is set; showGameCenter sets its reference
	/// and the matching finish callbacks set them back to null.
	/// </summary>
	public bool IsGameCenterViewOpen
	{
		get
		{
			return GameCenterVC != null || LeaderboardVC != null || AchievementsVC != null;
		}
	}

	public GKGameCenterViewController GameCenterVC
	{
		get;
		set;
	}
	public GKAchievementViewController AchievementsVC
	{
		get;
		set;
	}
	public GKLeaderboardViewController LeaderboardVC
	{
		get;
		set;
	}

	

	/// <summary>
	/// Only installs the handler; Game Center invokes it whenever the authentication state is
	/// reported. On success, cached items are resent before achievements are reloaded; on failure
	/// the loaded dictionary is emptied so progress from an earlier session is not reused.
	/// </summary>
	public void authenticateLocalPlayer()
	{
		if (!IsGameCenterAvailable)
		{
			return;
		}
		GKLocalPlayer localPlayer = GKLocalPlayer.localPlayer();
		localPlayer.authenticateHandler = (viewController, error) => {
			LastError = error;
			if (localPlayer.isAuthenticated && error == null) {
				ccMacros.CCLOG("GameKitHelper player authenticated! %@", localPlayer.@alias);
				reportCachedScoresAndAchievements();
				loadAchievements();
			} else {
				ccMacros.CCLOG("GameKitHelper player not authenticated!");
				resetLoadedAchievements();
			}};
	}

	/// <summary>
	/// Reached through the notification center after registerForLocalPlayerAuthenticationChange; it
	/// only logs and forwards to Delegate.
	/// </summary>
	void onLocalPlayerAuthenticationChanged()
	{
		ccMacros.CCLOG("GameKitHelper onLocalPlayerAuthenticationChanged");
		Delegate.onLocalPlayerAuthenticationChanged();
	}
	
	public void registerForLocalPlayerAuthenticationChange()
	{
		if (!IsGameCenterAvailable)
		{
			return;
		}
		NSNotificationCenter notificationCenter = NSNotificationCenter.defaultCenter();
		// The sender argument is null, so a post of this notification name from any object
		// triggers the callback.
		notificationCenter.addObserver(this, new Action(onLocalPlayerAuthenticationChanged), "AuthenticationDidChangeNotification", null);
	}
	
	/// <summary>
	/// A failed report sends the score to cacheScore, which keeps the best value per category until
	/// the next successful authentication resends it; Delegate hears the outcome either way.
	/// </summary>
	public void submitScoreForCategory(long score, string category)
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		ccMacros.CCLOG("GameKitHelper submitScore:%qi forCategory:%@", score, category);
		GKScore gkScore = new GKScore(category);
		gkScore.value = score;
		gkScore.reportScoreWithCompletionHandler((error) => {
			LastError = error;
			bool success = (error == null);
			if (success) {
				ccMacros.CCLOG("GameKitHelper submittedScore:%qi forCategory:%@", gkScore.value, gkScore.category);
			} else {
				cacheScore(gkScore);
			}
			Delegate.onScoreSubmitted(success, category);});
	}
	
	public void retrieveScore()
	{
		retrieveScoreForCategory(null);
	}
	/// <summary>
	/// The request is limited to the local player's ID, and retrieveScore passes a null category. A
	/// score is passed on only when exactly one comes back, so zero or several results give a null
	/// score even when success is true.
	/// </summary>
	public void retrieveScoreForCategory(string category)
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		ccMacros.CCLOG("GameKitHelper retrieveScoreForCategory:%@", category);
		
		GKLocalPlayer localPlayer = GKLocalPlayer.localPlayer();
		NSArray players = NSArray.arrayWithObjects(new object[] { localPlayer.playerID });
		GKLeaderboard leaderboardRequest = new GKLeaderboard(players);
		if (leaderboardRequest != null)
		{
			leaderboardRequest.identifier = category;
			leaderboardRequest.loadScoresWithCompletionHandler((scores, error) => {
				LastError = error;
				bool success = (error == null);
				GKScore receivedScore = null;
				if (error == null && scores.count() == 1) {
					receivedScore = (GKScore)scores.objectAtIndex(0);
				}
				Delegate.onScoreReceived(success, category, receivedScore);
			});
		}
	}

	/// <summary>
	/// Requests a window of scores chosen by range, player scope and time scope, and hands Delegate
	/// the raw result array with the success flag.
	/// </summary>
	void retrieveScoresForPlayersCategoryRangePlayerScopeTimeScope(NSArray players, string category,
		NSRange range, GKLeaderboardPlayerScope playerScope, GKLeaderboardTimeScope timeScope)
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		ccMacros.CCLOG("GameKitHelper retrieveScores (for range of criteria players, category, range, scopes)");
		
		GKLeaderboard leaderboardRequest = new GKLeaderboard();
		leaderboardRequest.playerScope = playerScope;
		if (leaderboardRequest != null)
		{
			leaderboardRequest.timeScope = timeScope;
			leaderboardRequest.identifier = category;
			leaderboardRequest.range = range;
			leaderboardRequest.loadScoresWithCompletionHandler((scores, error) => {
				LastError = error;
				bool success = (error == null);
				Delegate.onScoresReceived(success, scores);
			});
		}
	}
	
	/// <summary>
	/// The dictionary is cleared before the error is checked, so a failed load leaves it empty and
	/// Delegate receives that empty dictionary with success false; a repeated identifier would
	/// overwrite the earlier entry.
	/// </summary>
	public void loadAchievements()
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		ccMacros.CCLOG("GameKitHelper loadAchievements");
		GKAchievement.loadAchievementsWithCompletionHandler((loadedAchievements, error) => {
			LastError = error;
			resetLoadedAchievements();
			bool success = (error == null);
			if (success) {
				foreach (object obj in loadedAchievements) {
					GKAchievement achievement = (GKAchievement)obj;
					Achievements.setObject(achievement, achievement.identifier);
				}
			}
			Delegate.onAchievementsLoaded(success, Achievements);
		});
	}
	
	/// <summary>
	/// Returns null when the player cannot use Game Center; otherwise a missing identifier gets a
	/// new GKAchievement stored in the dictionary, so later calls for that identifier return the
	/// same object.
	/// </summary>
	public GKAchievement getAchievementByIdentifier(string identifier)
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return null;
		}
		GKAchievement achievement = (GKAchievement)Achievements[identifier];
		if (achievement == null)
		{
			achievement = new GKAchievement(identifier);
			Achievements.setObject(achievement, achievement.identifier);
		}
		return achievement;
	}
	
	public void reportAchievementWithIdentiferPercentComplete(string identifier, float percent)
	{
		reportAchievementWithIdentiferPercentCompleteShowNotification(identifier, percent, false);
	}

	/// <summary>
	/// Progress only moves forward: with 50 stored, reporting 40 sends nothing and calls no
	/// delegate, while 75 sets the value to 75 and reports it. The banner flag is set only on
	/// objects that respond to it, and a failed report caches the achievement for a later resend.
	/// </summary>
	public void reportAchievementWithIdentiferPercentCompleteShowNotification(string identifier, float percent, bool showNotification)
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		ccMacros.CCLOG("GameKitHelper reportAchievementWithIdentifer:%@ percentComplete:%.2f", identifier, percent);
		GKAchievement achievement = getAchievementByIdentifier(identifier);
		if (achievement != null && achievement.percentComplete < percent)
		{
			achievement.percentComplete = percent;
			if (achievement.respondsToSelector("showsCompletionBanner"))
			{
				achievement.showsCompletionBanner = showNotification;
			}
			achievement.reportAchievementWithCompletionHandler((error) => {
				LastError = error;
				bool success = (error == null);
				if (success) {
					ccMacros.CCLOG("GameKitHelper reportedAchievementWithIdentifer:%@ percentComplete:%.2f", achievement.identifier, achievement.percentComplete);
				} else {
					cacheAchievement(achievement);
				}
				Delegate.onAchievementReported(success, achievement);
			});
		}
	}

	/// <summary>
	/// The existing instance is emptied rather than replaced, so a reference already handed out,
	/// such as the one given to onAchievementsLoaded, sees the removal.
	/// </summary>
	public void resetLoadedAchievements() {
		if (Achievements == null) {
			Achievements = new NSDictionary();
		} else {
			Achievements.removeAllObjects();
		}
	}
	
	/// <summary>
	/// Local progress and pending cached reports are cleared before the server reset, so cached
	/// achievements are not resent after it.
	/// </summary>
	public void resetAchievements()
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		resetLoadedAchievements();
		cachedAchievements.removeAllObjects();
		GKAchievement.resetAchievementsWithCompletionHandler((error) => {
			LastError = error;
			bool success = (error == null);
			Delegate.onResetAchievements(success);
		});
	}
	
	
	public void showGameCenter() {
		showGameCenter(GKGameCenterViewControllerState.Default);
	}
	
	/// <summary>
	/// Returns early while a Game Center view is already held, so repeated calls do not build a
	/// second controller; presenting it is left to Delegate.
	/// </summary>
	void showGameCenter(GKGameCenterViewControllerState viewState)
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		if (GameCenterVC != null)
		{
			return;
		}
		GameCenterVC = new GKGameCenterViewController();
		if (GameCenterVC != null)
		{
			GameCenterVC.gameCenterDelegate = this;
			GameCenterVC.viewState = viewState;
			Delegate.onGameCenterViewPresented(GameCenterVC);
		}
	}
	
	/// <summary>
	/// Routes a programmatic close through the same finish callback used when the user dismisses
	/// the view.
	/// </summary>
	public void closeGameCenter()
	{
		if (GameCenterVC != null)
		{
			gameCenterViewControllerDidFinish(GameCenterVC);
		}
	}
	
	/// <summary>
	/// Clearing the reference makes IsGameCenterViewOpen false before Delegate is told.
	/// </summary>
	void gameCenterViewControllerDidFinish(GKGameCenterViewController gameCenterViewController)
	{
		GameCenterVC = null;
		Delegate.onGameCenterViewDismissed();
	}

	public void showLeaderboard() {
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		showLeaderboardForCategory(null);
	}
	
	public void showLeaderboardForCategory(string category)
	{
	}

	/// <summary>
	/// Drops the leaderboard reference so IsGameCenterViewOpen no longer counts it, then notifies
	/// Delegate.
	/// </summary>
	void leaderboardViewControllerDidFinish(GKLeaderboardViewController viewController)
	{
		LeaderboardVC = null;
		Delegate.onLeaderboardViewDismissed();
	}

	public void showAchievements() {
	}
	
	/// <summary>
	/// Drops the achievements reference so IsGameCenterViewOpen no longer counts it, then notifies
	/// Delegate.
	/// </summary>
	void achievementViewControllerDidFinish(GKAchievementViewController viewController)
	{
		AchievementsVC = null;
		Delegate.onAchievementsViewDismissed();
	}

	#region CACHING SUPPORT

	public string cachedScoresFilePath() {
		string path = NSStringExtensions.stringByAppendingPathComponent(cacheDirectory(), "CachedScores.archive");
		return path;
	}

	public string cachedAchievementsFilePath() {
		string path = NSStringExtensions.stringByAppendingPathComponent(cacheDirectory(), "CachedAchievements.archive");
		return path;
	}

	/// <summary>
	/// Uses the first Application Support result in the user domain and appends the bundle
	/// identifier, so both archives live in an app-specific folder beneath it.
	/// </summary>
	public string cacheDirectory() {
		string bundleId = NSBundle.mainBundle().bundleIdentifier();
		NSArray arr = NSPathUtilities.NSSearchPathForDirectoriesInDomains(NSSearchPathDirectory.ApplicationSupport, NSSearchPathDomainMask.User, true);
		string path = NSStringExtensions.stringByAppendingPathComponent(((NSURL)arr.objectAtIndex(0)).path, bundleId);
		return path;
	}

	/// <summary>
	/// Whatever unarchives to something other than a dictionary, including a missing file, is
	/// replaced by a new empty dictionary, so later cache calls can rely on a non-null collection.
	/// </summary>
	public void initCachedScoresAndAchievements() {
		ccMacros.CCLOG("GameKitHelper initCachedScoresAndAchievements");
		
		string scoresPath = cachedScoresFilePath();
		object dataScores = NSKeyedUnarchiver.unarchiveObjectWithFile(scoresPath);
		if (dataScores is NSDictionary) {
			cachedScores = (NSDictionary)dataScores;
		} else {
			cachedScores = new NSDictionary();
		}

		string achievementsPath = cachedAchievementsFilePath();
		object dataAchievements = NSKeyedUnarchiver.unarchiveObjectWithFile(achievementsPath);
		if (dataAchievements is NSDictionary) {
			cachedAchievements = (NSDictionary)dataAchievements;
		} else {
			cachedAchievements = new NSDictionary();
		}

	}

	/// <summary>
	/// Writes the whole dictionary each time, replacing the previous archive.
	/// </summary>
	public void saveCachedScores() {
		if (cachedScores != null) {
			string scoresPath = cachedScoresFilePath();
			NSKeyedArchiver.archiveRootObject(cachedScores, scoresPath);
		}
	}

	public void saveCachedAchievements() {
		if (cachedAchievements != null) {
			string achievementsPath = cachedAchievementsFilePath();
			NSKeyedArchiver.archiveRootObject(cachedAchievements, achievementsPath);
		}
	}

	public void reportCachedScoresAndAchievements()
	{
		ccMacros.CCLOG("GameKitHelper reportCachedScoresAndAchievements");
		reportCachedScores();
		reportCachedAchievements();
	}

	/// <summary>
	/// Each cached score is resent on its own; only successes are uncached, failures stay for the
	/// next authentication, and neither LastError nor Delegate is touched.
	/// </summary>
	public void reportCachedScores()
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		ccMacros.CCLOG("GameKitHelper reportCachedScores %u", (uint)cachedScores.count());
		if (cachedScores.count() == 0) {
			return;
		}
		foreach (object obj in cachedScores.allValues()) {
			GKScore score = (GKScore)obj;
			score.reportScoreWithCompletionHandler((error) => {
				bool success = (error == null);
				if (success) {
					ccMacros.CCLOG("GameKitHelper reportedCachedScore:%qi forCategory:%@", score.value, score.category);
					uncacheScore(score);
				}
			});
		}
	}

	/// <summary>
	/// Mirrors reportCachedScores for achievements: successes are removed from the cache one by
	/// one, failures remain.
	/// </summary>
	public void reportCachedAchievements()
	{
		if (!IsGameCenterAvailable || !IsLocalPlayerAuthenticated)
		{
			return;
		}
		ccMacros.CCLOG("GameKitHelper reportCachedAchievements %u", (uint)cachedAchievements.count());
		if (cachedAchievements.count() == 0) {
			return;
		}
		foreach (object obj in cachedAchievements.allValues()) {
			GKAchievement achievement = (GKAchievement)obj;
			achievement.reportAchievementWithCompletionHandler((error) => {
				bool success = (error == null);
				if (success) {
					ccMacros.CCLOG("GameKitHelper reportedCachedAchievement:%@ percentComplete:%.2f", achievement.identifier, achievement.percentComplete);
					uncacheAchievement(achievement);
				}
			});
		}
	}

	/// <summary>
	/// The archive is rewritten on every call, including when a lower score is dropped.
	/// </summary>
	public void cacheScore(GKScore score) {
		ccMacros.CCLOG("GameKitHelper cacheScore %@ %qi", score.category, score.value);

		// cache only one score for this category
		GKScore existingScore = (GKScore)cachedScores.objectForKey(score.category);
		// Only the best value is kept per category: a new score replaces the cached one only
		// when the cached value is lower, so with 120 cached, 150 replaces it but 90 is dropped.
		if (existingScore == null || existingScore.value < score.value) {
			cachedScores.setObject(score, score.category);
		}
		saveCachedScores();
	}

	public void uncacheScore(GKScore score) {
		cachedScores.removeObjectForKey(score.category);
		saveCachedScores();
	}

	/// <summary>
	/// Unlike scores there is no comparison; the latest failed report for an identifier replaces
	/// any earlier cached one.
	/// </summary>
	public void cacheAchievement(GKAchievement achievement) {
		ccMacros.CCLOG("GameKitHelper cacheAchievement %@", achievement.identifier);

		cachedAchievements.setObject(achievement, achievement.identifier);
		saveCachedAchievements();
	}

	/// <summary>
	/// Removes by identifier and persists immediately, so a successful resend is not repeated after
	/// restart.
	/// </summary>
	public void uncacheAchievement(GKAchievement achievement) {
		cachedAchievements.removeObjectForKey(achievement.identifier);
		saveCachedAchievements();
	}

	#endregion
}
