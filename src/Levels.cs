using System;
using UnityEngine;
using Foundation;
using Cocos2D;

/// <summary>
/// The level catalogue (levels.plist): the level groups in menu order, each with its menu data
/// and its levels (id, reference score, score that unlocks the next level). The best score of
/// each level and the unlock-all flag are archived in the file scoresFilePath().
/// </summary>
public class Levels : NSObject
{
	private const string LEVELS_FILE_NAME						= "levels.plist";
	private const string LEVELS_SCORES_FILE_NAME				= "Scores.archive";
	private const string LEVELS_UNLOCK_ALL_KEY					= "unlock_all_levels";
	private const string LEVELS_GAMECENTER_TOTAL_CATEGORY		= "beeleader_total_honey";

	private static Levels sharedInstanceLevels_ = null;

	protected NSDictionary levelData_ = new NSDictionary();		// level id -> level dictionary
	protected NSDictionary levelGroupIds_ = new NSDictionary();	// level id -> group id
	protected NSArray levelIds_ = NSArray.array();				// every level, in play order
	protected NSDictionary levelGroupMenuData_ = new NSDictionary();
	protected NSDictionary levelGroupAvailable_ = new NSDictionary();
	protected NSDictionary scores_;

	public NSArray LevelGroupOrder { get; private set; }
	/// <summary>Group id -> NSArray of level dictionaries ("id", "reference_score", "unlock_score").</summary>
	public NSDictionary LevelGroups { get; private set; }

	public static Levels sharedInstance()
	{
		if (sharedInstanceLevels_ == null)
		{
			sharedInstanceLevels_ = new Levels();
		}
		return sharedInstanceLevels_;
	}

	public Levels()
	{
		NSDictionary catalogue = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.sharedFileUtils().fullPathFromRelativePath(LEVELS_FILE_NAME));
		NSDictionary groups = (NSDictionary)catalogue.objectForKey("level_groups");

		LevelGroupOrder = (NSArray)catalogue.objectForKey("level_group_order");
		LevelGroups = new NSDictionary();

		foreach (string groupId in LevelGroupOrder)
		{
			NSDictionary group = (NSDictionary)groups.objectForKey(groupId);
			NSArray levels = (NSArray)group.objectForKey("levels");

			LevelGroups.setObject(levels, groupId);
			levelGroupMenuData_.setObject(group.objectForKey("menu"), groupId);
			levelGroupAvailable_.setObject(group.objectForKey("available") == null || group.objectForKey("available").boolValue(), groupId);

			foreach (NSDictionary level in levels)
			{
				string levelId = (string)level.objectForKey("id");
				levelData_.setObject(level, levelId);
				levelGroupIds_.setObject(groupId, levelId);
				levelIds_.addObject(levelId);
			}
		}

		scores_ = NSKeyedUnarchiver.unarchiveObjectWithFile(scoresFilePath()) as NSDictionary;
		if (scores_ == null)
		{
			scores_ = new NSDictionary();
		}

		ccMacros.CCLOG(string.Format("Levels {0} groups, {1} levels", LevelGroupCount, LevelCount));
	}

	/// <summary>
	/// Kept beside the stats archive.
	/// </summary>
	private static string scoresFilePath()
	{
		return Stats.cacheDirectory().stringByAppendingPathComponent(LEVELS_SCORES_FILE_NAME);
	}

	protected void saveScores()
	{
		if (!NSKeyedArchiver.archiveRootObject(scores_, scoresFilePath()))
		{
			ccMacros.CCLOGWARN("Levels scores could not be saved!");
		}
	}

	#region Groups
	public int LevelCount
	{
		get { return levelIds_.count(); }
	}

	public int LevelGroupCount
	{
		get { return LevelGroupOrder.count(); }
	}

	public int LevelGroupAvailableCount
	{
		get
		{
			int count = 0;
			foreach (string groupId in LevelGroupOrder)
			{
				if (isLevelGroupAvailable(groupId)) count++;
			}
			return count;
		}
	}

	public NSDictionary getLevelGroupMenuData(string levelGroupId)
	{
		return (NSDictionary)levelGroupMenuData_.objectForKey(levelGroupId);
	}

	public bool isLevelGroupAvailable(string levelGroupId)
	{
		object available = levelGroupAvailable_.objectForKey(levelGroupId);
		return available != null && (bool)available;
	}

	public string getLevelGroupIdForLevelId(string levelId)
	{
		return (string)levelGroupIds_.objectForKey(levelId);
	}
	#endregion

	#region Levels
	/// <summary>
	/// In trial mode only the first level group is purchased.
	/// </summary>
	public bool isLevelPurchased(string levelId)
	{
		string groupId = getLevelGroupIdForLevelId(levelId);
		if (groupId == null)
		{
			return false;
		}
		return !TrialUtility.GameIsInTrialMode || LevelGroupOrder.indexOfObject(groupId) == 0;
	}

	/// <summary>
	/// The first level is always open; any other opens when the level before it has scored its
	/// unlock score (or every level has been unlocked).
	/// </summary>
	public bool isLevelAvailableAndUnLocked(string levelId)
	{
		return willLevelBeAvailableAndUnLocked(levelId, -1);
	}

	/// <summary>
	/// Whether the level is open, or would be once the level before it scores previousScore.
	/// </summary>
	public bool willLevelBeAvailableAndUnLocked(string levelId, int previousScore)
	{
		if (levelId == null || levelData_.objectForKey(levelId) == null || !isLevelGroupAvailable(getLevelGroupIdForLevelId(levelId)))
		{
			return false;
		}

		int index = levelIds_.indexOfObject(levelId);
		if (index == 0 || scores_.objectForKey(LEVELS_UNLOCK_ALL_KEY).boolValue())
		{
			return true;
		}

		string previousLevelId = (string)levelIds_.objectAtIndex(index - 1);
		int score = Math.Max((int)getScoreForLevelId(previousLevelId), previousScore);
		return score >= (int)getUnlockNextLevelScoreForLevelId(previousLevelId);
	}

	public string getNextLevelId(string levelId)
	{
		int index = levelIds_.indexOfObject(levelId);
		if (index < 0 || index + 1 >= levelIds_.count())
		{
			return null;
		}
		return (string)levelIds_.objectAtIndex(index + 1);
	}

	public bool shouldUseReferenceScoreForLevelId(string levelId)
	{
		NSDictionary level = (NSDictionary)levelData_.objectForKey(levelId);
		return level != null && (level.objectForKey("use_reference_score") == null || level.objectForKey("use_reference_score").boolValue());
	}
	#endregion

	#region Scores
	public uint getScoreForLevelId(string levelId)
	{
		return (uint)Math.Max(0, scores_.objectForKey(levelId).intValue());
	}

	public uint getReferenceScoreForLevelId(string levelId)
	{
		NSDictionary level = (NSDictionary)levelData_.objectForKey(levelId);
		return level == null ? 0 : (uint)Math.Max(0, level.objectForKey("reference_score").intValue());
	}

	public uint getUnlockNextLevelScoreForLevelId(string levelId)
	{
		NSDictionary level = (NSDictionary)levelData_.objectForKey(levelId);
		return level == null ? 0 : (uint)Math.Max(0, level.objectForKey("unlock_score").intValue());
	}

	/// <summary>
	/// The hive fill of a level: its best score over its reference score, 0..1.
	/// </summary>
	public float getFillPercForLevelId(string levelId)
	{
		uint reference = getReferenceScoreForLevelId(levelId);
		if (reference == 0)
		{
			return 0.0f;
		}
		return Mathf.Clamp01((float)getScoreForLevelId(levelId) / (float)reference);
	}

	/// <summary>
	/// The mean hive fill over every level.
	/// </summary>
	public float getGlobalFillPerc()
	{
		if (LevelCount == 0)
		{
			return 0.0f;
		}

		float total = 0.0f;
		foreach (string levelId in levelIds_)
		{
			total += getFillPercForLevelId(levelId);
		}
		return total / LevelCount;
	}

	private long getGlobalScore()
	{
		long total = 0;
		foreach (string levelId in levelIds_)
		{
			total += getScoreForLevelId(levelId);
		}
		return total;
	}

	/// <summary>
	/// Keeps the score when it beats the level's best and saves; true on a new high score.
	/// </summary>
	public bool setScore(int score, string levelId)
	{
		if (levelData_.objectForKey(levelId) == null || score <= (int)getScoreForLevelId(levelId))
		{
			return false;
		}

		ccMacros.CCLOG(string.Format("Levels new high score {0} for {1}", score, levelId));
		scores_.setObject(score, levelId);
		saveScores();
		return true;
	}

	public void submitGlobalScoreToGameCenter()
	{
		if (ApplicationPreferences.sharedInstance().useGameCenter)
		{
			GameKitHelper.sharedInstance().submitScoreForCategory(getGlobalScore(), LEVELS_GAMECENTER_TOTAL_CATEGORY);
		}
	}

	/// <summary>
	/// The live tile shows the total honey and the global fill; there is no tile on this
	/// platform, so the figures are only logged.
	/// </summary>
	public void updateLiveTileStats()
	{
		ccMacros.CCLOG(string.Format("Levels live tile stats: honey {0}, fill {1:0.00}", getGlobalScore(), getGlobalFillPerc()));
	}

	public void unlockAllLevels(bool unlock)
	{
		scores_.setObject(unlock, LEVELS_UNLOCK_ALL_KEY);
		saveScores();
	}
	#endregion
}
