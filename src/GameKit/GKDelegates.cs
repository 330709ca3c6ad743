/*
 * Declares completion-handler delegates for authentication, scores and achievements, plus three
 * empty controller-delegate interfaces. Each handler receives an NSError. The authentication
 * handler also gets a view controller, and the load-achievement and leaderboard handlers also get
 * an NSArray of results.
 */
using UIKit;
using Foundation;

namespace GameKit
{
	public delegate void AuthenticateHandler (UIViewController viewController, NSError error);
	public delegate void ScoreCompletionHandler (NSError error);
	public delegate void ReportAchievementCompletionHandler (NSError error);
	public delegate void LoadAchievementCompletionHandler (NSArray achievments, NSError error);
	public delegate void ResetAchievementCompletionHandler (NSError error);
	public delegate void LeaderboardCompletionHandler (NSArray scores, NSError error);

	// Marker interfaces: the view controllers are never shown, so nothing is called through them.
	public interface GKGameCenterControllerDelegate
	{
	}

	public interface GKAchievementViewControllerDelegate
	{
	}

	public interface GKLeaderboardViewControllerDelegate
	{
	}

}
