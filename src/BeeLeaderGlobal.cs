using Foundation;

/// <summary>
/// Which of the game's scenes is running.
/// </summary>
public enum BeeLeaderGameState
{
	Menu,
	Transition,
	Game,
}

/// <summary>
/// State shared across scenes: the running scene, the level to load next, the level last played and
/// what its result changed, which the menu shows when it comes back. The lower-case and the Pascal
/// names read the same store.
/// </summary>
public class BeeLeaderGlobal : NSObject
{
	private static BeeLeaderGlobal sharedInstanceBeeLeaderGlobal = null;

	protected BeeLeaderGameState gameState_;
	protected string nextLevelId_;
	protected string lastLevelId_;
	protected string unlockedLevelId_;
	protected bool lastLevelHasNewHighScore_;
	protected bool lastLevelHasNewRank_;
	protected bool lastLevelUnlockedNewLevel_;

	public static BeeLeaderGlobal sharedInstance()
	{
		if (sharedInstanceBeeLeaderGlobal == null)
		{
			sharedInstanceBeeLeaderGlobal = new BeeLeaderGlobal();
		}
		return sharedInstanceBeeLeaderGlobal;
	}

	public BeeLeaderGameState gameState
	{
		get { return gameState_; }
		set { gameState_ = value; }
	}

	public BeeLeaderGameState GameState
	{
		get { return gameState_; }
		set { gameState_ = value; }
	}

	/// <summary>
	/// The level the game layer loads next; null when none.
	/// </summary>
	public string nextLevelId
	{
		get { return nextLevelId_; }
		set { nextLevelId_ = value; }
	}

	public string lastLevelId
	{
		get { return lastLevelId_; }
		set { lastLevelId_ = value; }
	}

	public string LastLevelId
	{
		get { return lastLevelId_; }
		set { lastLevelId_ = value; }
	}

	public string unlockedLevelId
	{
		get { return unlockedLevelId_; }
		set { unlockedLevelId_ = value; }
	}

	public bool lastLevelHasNewHighScore
	{
		get { return lastLevelHasNewHighScore_; }
		set { lastLevelHasNewHighScore_ = value; }
	}

	public bool lastLevelHasNewRank
	{
		get { return lastLevelHasNewRank_; }
		set { lastLevelHasNewRank_ = value; }
	}

	public bool lastLevelUnlockedNewLevel
	{
		get { return lastLevelUnlockedNewLevel_; }
		set { lastLevelUnlockedNewLevel_ = value; }
	}

	/// <summary>
	/// Called from the menu: the level to load next, with the results of earlier games cleared. A
	/// replay from the game layer keeps them, so they add up until the menu starts a new game.
	/// </summary>
	public void startGame(string levelId)
	{
		nextLevelId_ = levelId;

		lastLevelHasNewHighScore_ = false;
		lastLevelHasNewRank_ = false;
		lastLevelUnlockedNewLevel_ = false;
		unlockedLevelId_ = null;
	}
}
