using Foundation;

namespace GameKit
{
	/// <summary>
	/// Plain data record for an achievement, with a completion percent and a banner flag.
	/// </summary>
	public class GKAchievement : NSObject
	{
		public string identifier;
		public double percentComplete;
		public bool showsCompletionBanner;
	}

	public class GKAchievementViewController : GKGameCenterViewController
	{
	}

	public class GKGameCenterViewController : UIKit.UIViewController
	{
		public GKGameCenterControllerDelegate gameCenterDelegate;
		public GKGameCenterViewControllerState viewState;
	}

	/// <summary>
	/// Query settings for a leaderboard, held as plain properties.
	/// </summary>
	public class GKLeaderboard : NSObject
	{
		public GKLeaderboardPlayerScope playerScope { get; set; }

		public NSRange range { get; set; }

		public GKLeaderboardTimeScope timeScope { get; set; }

		public string identifier { get; set; }
	}

	public class GKLeaderboardViewController : GKGameCenterViewController
	{
	}

	public class GKLocalPlayer : GKPlayer
	{
		/// <summary>
		/// Name under which authentication-change notifications would be posted.
		/// </summary>
		public const string AuthenticationDidChangeNotificationName = "AuthenticationDidChangeNotification";

		public bool isAuthenticated { get; private set; }

		public AuthenticateHandler authenticateHandler { get; set; }
	}

	public class GKPlayer : NSObject
	{
		public string playerID { get; private set; }

		public string alias { get; private set; }
	}

	/// <summary>
	/// Score record; the value and its category are set directly on the object.
	/// </summary>
	public class GKScore : NSObject
	{
		public long value;
		public string category;

		public GKScore(string category)
		{
			this.category = category;
		}

		public string formattedValue { get; private set; }
	}
}
