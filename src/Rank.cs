using System;
using UnityEngine;
using Foundation;
using Cocos2D;

/// <summary>
/// The player's rank, 0 to 10, worked out from how full all the hives are (the global fill of the
/// level scores), one rank for each tenth. The flight log shows the saved rank, which is brought up
/// to date when a level is quit (and once after an application update).
/// </summary>
public class Rank : NSObject
{
	private const string PREF_RANK = "rank_preference";

	private const int RANK_MIN = 0;
	private const int RANK_MAX = 10;

	private static readonly string[] RankDescriptions = new string[] {
		"Bee Egg",
		"Bee Larva",
		"Bee Pupa",
		"Nurse Bee",
		"House Bee",
		"Guard Bee",
		"Forager Bee",
		"Scout Bee",
		"Honey Maker",
		"Royal Guard",
		"Bee Leader"
	};

	#region Singleton
	private static Rank sharedInstanceRank = null;

	public static Rank sharedInstance()
	{
		if (sharedInstanceRank == null) {
			sharedInstanceRank = new Rank();
		}
		return sharedInstanceRank;
	}
	#endregion

	/// <summary>
	/// The rank the level scores give now; a full set of hives is the top rank.
	/// </summary>
	private int getCurrentRank()
	{
		float fillPerc = Levels.sharedInstance().getGlobalFillPerc();
		return Mathf.Clamp(Mathf.FloorToInt(fillPerc * RANK_MAX), RANK_MIN, RANK_MAX);
	}

	public int getSavedRank()
	{
		return Mathf.Clamp(NSUserDefaults.standardUserDefaults().integerForKey(PREF_RANK), RANK_MIN, RANK_MAX);
	}

	/// <summary>
	/// Stores the current rank and returns the change from the saved one (above 0 when it rose).
	/// </summary>
	public int saveCurrentRank()
	{
		int savedRank = getSavedRank();
		int currentRank = getCurrentRank();

		if (currentRank != savedRank) {
			NSUserDefaults userDefaults = NSUserDefaults.standardUserDefaults();
			userDefaults.setInteger(currentRank, PREF_RANK);
			userDefaults.synchronize();
		}

		ccMacros.CCLOG(string.Format("Rank saved {0} (was {1})", currentRank, savedRank));

		return currentRank - savedRank;
	}

	public string getCurrentRankDescription()
	{
		return RankDescriptions[getCurrentRank()];
	}
}
