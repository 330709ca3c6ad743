/*
 * Declares Game Center view states and leaderboard scopes; Default is -1, below Leaderboards at
 * zero.
 */
using Foundation;

namespace GameKit
{
	public enum GKGameCenterViewControllerState
	{
		Default = -1,
		Leaderboards = 0,
		Achievements = 1,
		Challenges = 2
	}

	public enum GKLeaderboardPlayerScope
	{
		Global,
		FriendsOnly
	}

	public enum GKLeaderboardTimeScope
	{
		Today,
		Week,
		AllTime
	}
}
