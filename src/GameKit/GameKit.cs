/*
 * Offers Game Center-style types for achievements, leaderboards, scores and the local player, and
 * answers every request at once, on the calling thread, with the error GKService builds. Handlers
 * that take a result list receive null for it together with that error, so callers always reach
 * their failure path. The local player is one shared instance whose isAuthenticated is never set
 * and so stays false.
 */
using Foundation;

namespace GameKit
{
	/// <summary>
	/// Game Center is a sign-in service that is not rebuilt here: no player is ever signed in and
	/// every request completes with this error.
	/// </summary>
	internal static class GKService
	{
		internal static NSError unavailableError()
		{
			// A new dictionary and error are built on each call, so callers never share one.
			NSDictionary userInfo = new NSDictionary();
			userInfo.setObject("Game Center is not available.", "NSLocalizedDescription");
			return new NSError(userInfo);
		}
	}

	public class GKAchievement : NSObject
	{
		public string identifier;
		public double percentComplete;
		public bool showsCompletionBanner;

		public GKAchievement(string identifier)
		{
			this.identifier = identifier;
		}

		public static void loadAchievementsWithCompletionHandler(LoadAchievementCompletionHandler completionHandler)
		{
			// The handler runs before this method returns, with no achievement list.
			completionHandler(null, GKService.unavailableError());
		}

		public static void resetAchievementsWithCompletionHandler(ResetAchievementCompletionHandler completionHandler)
		{
			completionHandler(GKService.unavailableError());
		}

		public void reportAchievementWithCompletionHandler(ReportAchievementCompletionHandler completionHandler)
		{
			// percentComplete and the banner flag are not read; the report fails regardless.
			completionHandler(GKService.unavailableError());
		}
	}

	public class GKAchievementViewController : GKGameCenterViewController
	{
	}

	public class GKGameCenterViewController : UIKit.UIViewController
	{
		public GKGameCenterControllerDelegate gameCenterDelegate;
		public GKGameCenterViewControllerState viewState;
	}

	public class GKLeaderboard : NSObject
	{
		public GKLeaderboard()
		{
		}

		public GKLeaderboard(NSArray playerIDs)
		{
			this.playerIDs = playerIDs;
		}

		/// <summary>
		/// Set only by the constructor taking player IDs; the parameterless one leaves it null.
		/// </summary>
		public NSArray playerIDs { get; private set; }

		public GKLeaderboardPlayerScope playerScope { get; set; }

		public NSRange range { get; set; }

		public GKLeaderboardTimeScope timeScope { get; set; }

		public string identifier { get; set; }

		public void loadScoresWithCompletionHandler(LeaderboardCompletionHandler completionHandler)
		{
			// Range, scopes and identifier are not read, and no scores are loaded.
			completionHandler(null, GKService.unavailableError());
		}
	}

	public class GKLeaderboardViewController : GKGameCenterViewController
	{
	}

	public class GKLocalPlayer : GKPlayer
	{
		public const string AuthenticationDidChangeNotificationName = "AuthenticationDidChangeNotification";

		public bool isAuthenticated { get; private set; }

		/// <summary>
		/// Stored only: with no sign-in service nothing ever calls it.
		/// </summary>
		public AuthenticateHandler authenticateHandler { get; set; }

		private static GKLocalPlayer localPlayer_;

		/// <summary>
		/// Created on first call and shared afterwards.
		/// </summary>
		public static GKLocalPlayer localPlayer()
		{
			if (localPlayer_ == null)
			{
				localPlayer_ = new GKLocalPlayer();
			}
			return localPlayer_;
		}
	}

	public class GKPlayer : NSObject
	{
		/// <summary>
		/// Nothing here sets these, so both stay null.
		/// </summary>
		public string playerID { get; private set; }

		public string alias { get; private set; }
	}

	public class GKScore : NSObject
	{
		public long value;
		public string category;

		public GKScore(string category)
		{
			this.category = category;
		}

		/// <summary>
		/// Never assigned here, so it reads null.
		/// </summary>
		public string formattedValue { get; private set; }

		public void reportScoreWithCompletionHandler(ScoreCompletionHandler completionHandler)
		{
			completionHandler(GKService.unavailableError());
		}
	}
}
