/*
 * Drives the game headless through Game.Run, which takes a data folder, a frame count and scripted
 * input lines of the form "frame event arguments", then checks the log and the scene dumps it
 * returns. Tests that run twice reuse one data folder, so the second run sees what the first one
 * saved. Archive files are seeded as plists before a run, to start from a given score or from an
 * older install.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class ProgressTests
{
	// From the title screen: the meadow hives (Right twice), dumped at 440, then the flight log (Left three
	// times), dumped at 800.
	static readonly string[] MeadowThenFlightLog = {
		"200 key RightArrow", "202 keyup RightArrow", "300 key RightArrow", "302 keyup RightArrow", "440 dump",
		"450 key LeftArrow", "452 keyup LeftArrow", "550 key LeftArrow", "552 keyup LeftArrow",
		"650 key LeftArrow", "652 keyup LeftArrow", "800 dump"
	};

	/// <summary>
	/// Wraps plist key/value entries in a whole plist document, the form the score archives are
	/// read in. Plist("") gives an empty dict.
	/// </summary>
	static string Plist(string dict)
	{
		return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><plist version=\"1.0\"><dict>" + dict + "</dict></plist>";
	}

	/// <summary>
	/// Cuts the log from the first occurrence of from up to the next occurrence of to after it, or
	/// to the end when to is absent. A missing from fails the test and prints the log. For example,
	/// Between(log, "== dump at frame 440", "== dump at frame 800") gives the 440 dump alone.
	/// </summary>
	static string Between(string log, string from, string to)
	{
		int start = log.IndexOf(from);
		Assert.True(start >= 0, log);
		int end = log.IndexOf(to, start);
		return end < 0 ? log.Substring(start) : log.Substring(start, end - start);
	}

	[Fact]
	public void AfterANewHighScoreTheMenuTurnsToTheHiveThatPulsesWithASparkleAndTheNextRunShowsScoreStatsAndRank()
	{
		string data = Game.NewDataFolder();
		// The first hive, then the touch steers the bee through the honey jar (5 honey), pause and quit.
		string[] input = new string[61];
		new[] { "200 key RightArrow", "202 keyup RightArrow", "300 key RightArrow", "302 keyup RightArrow",
			"450 down 249 212", "452 up 249 212", "700 down 800 340", "820 up 800 340",
			"850 key Escape", "851 keyup Escape", "900 down 584 384", "902 up 584 384" }.CopyTo(input, 0);
		// The twelve scripted events fill slots 0 to 11. This loop adds 49 dumps at frames 1130 to
		// 1178, one per frame just before the 1180-frame run ends.
		for (int i = 0; i < 49; i++)
			input[12 + i] = (1130 + i) + " dump";
		string log = Game.Run(data, 1180, input);
		Assert.Contains("Game quit", log);
		Assert.Contains("Levels new high score 5 for meadow_a", log);
		// The menu comes back on the meadow group, where the hive fills and sparkles once it is in view.
		string back = log.Substring(log.IndexOf("Menu init", log.IndexOf("Levels new high score")));
		Assert.Contains("Menu tint background to top 74,164,230 bottom 190,230,250 over 0.75s", back);
		// arrived runs from the last fill line to the end. The sparkle sound must appear there and
		// nowhere before it.
		string arrived = back.Substring(back.LastIndexOf("Menu fill hive meadow_a to 0.08"));
		Assert.DoesNotContain("sparkle_big playing", back.Substring(0, back.Length - arrived.Length));
		Assert.Contains("audio=sparkle_big playing", arrived);
		string dump = Game.LastDump(log);
		Assert.Equal("meadow", MenuTests.Shown(dump));
		Assert.Single(Regex.Matches(dump, @"CCSprite \(menu_hive_selected\) "));
		Assert.Single(Regex.Matches(dump, @"CCSprite \(menu_highscore_tab\) "));
		Assert.DoesNotContain("menu_hive_open_tab", dump);
		Assert.Contains("CCLabelBMFont (289, 247) text=\"5\"", dump);

		// The same data folder carries the saved score 5 into this run, which dumps the meadow
		// hives at frame 440 and the flight log at frame 800.
		log = Game.Run(data, 801, MeadowThenFlightLog);
		Assert.Contains("Menu fill hive meadow_a to 0.08", log);
		string meadow = Between(log, "== dump at frame 440", "== dump at frame 800");
		Assert.Contains("text=\"5\"", meadow);
		// 5 is short of the unlock score 20: the next two hives keep their padlocks.
		Assert.Equal(2, Regex.Matches(meadow, @"CCSprite \(menu_locked\) ").Count);
		Assert.Contains("Menu flight log rank 0", log);
		string flightLog = Game.LastDump(log);
		Assert.Contains("CCLabelBMFont (886, 194) text=\"5\"", flightLog);	// honey
		Assert.Contains("CCLabelBMFont (472, 284) text=\"1\"", flightLog);	// honey bonuses
	}

	[Fact]
	public void AScoreAtTheUnlockScoreOpensOnlyTheNextHive()
	{
		string data = Game.NewDataFolder();
		// Seeds meadow_a at exactly 20. One padlock instead of two, and two score backgrounds,
		// show that only the next hive opened.
		Directory.CreateDirectory(Path.Combine(data, "Library", "Application Support"));
		File.WriteAllText(Path.Combine(data, "Library", "Application Support", "Scores.archive"),
			Plist("<key>meadow_a</key><integer>20</integer>"));
		string meadow = Between(Game.Run(data, 801, MeadowThenFlightLog), "== dump at frame 440", "== dump at frame 800");
		Assert.Single(Regex.Matches(meadow, @"CCSprite \(menu_locked\) "));
		Assert.Equal(2, Regex.Matches(meadow, @"CCSprite \(menu_score_bg\) ").Count);
	}

	[Fact]
	public void AnUpdateMovesTheOldArchivesAndSavesTheRankOnce()
	{
		string data = Game.NewDataFolder();
		string caches = Path.Combine(data, "Library", "Caches");
		string appData = Path.Combine(data, "Library", "Application Support");
		string[] archives = { "Scores.archive", "Stats.archive", "CachedScores.archive", "CachedAchievements.archive" };
		Directory.CreateDirectory(caches);
		// An older version_preference, with the archives still in Caches, is what the run must
		// treat as an update that moves them.
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.xml"), "<prefs><string key=\"version_preference\">1.1.1</string></prefs>");
		foreach (string archive in archives)
			File.WriteAllText(Path.Combine(caches, archive), Plist(""));
		// A full first hive of three: a third of the global fill, rank 3.
		File.WriteAllText(Path.Combine(caches, "Scores.archive"), Plist("<key>meadow_a</key><integer>60</integer>"));

		string log = Game.Run(data, 300);
		Assert.Contains("ApplicationPreferences requires update (version '1.1.1' to '", log);
		Assert.Contains("')? YES", log);
		Assert.All(archives, a => Assert.True(File.Exists(Path.Combine(appData, a)) && !File.Exists(Path.Combine(caches, a)), a));
		Assert.Single(Regex.Matches(log, "Rank saved"));
		Assert.Contains("Rank saved 3 (was 0)", log);
		Assert.Contains("Menu flight log rank 3", log);

		// A second launch in the same folder still logs the version check but must not answer yes.
		// Nothing moves and the rank is not saved again, yet rank 3 is read back.
		log = Game.Run(data, 300);
		Assert.Contains("ApplicationPreferences requires update", log);
		Assert.DoesNotContain("')? YES", log);
		Assert.DoesNotContain("moved from", log);
		Assert.DoesNotContain("Rank saved", log);
		Assert.Contains("Menu flight log rank 3", log);
		Assert.True(archives.All(a => File.Exists(Path.Combine(appData, a))));
	}

	[Fact]
	public void AnUpdateLeavesAnArchiveAlreadyInTheApplicationDataFolder()
	{
		string data = Game.NewDataFolder();
		string caches = Path.Combine(data, "Library", "Caches");
		string appData = Path.Combine(data, "Library", "Application Support");
		Directory.CreateDirectory(caches);
		Directory.CreateDirectory(appData);
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.xml"), "<prefs><string key=\"version_preference\">1.1</string></prefs>");
		// Caches holds 60 and application data holds 30. Stats showing honey 30 prove the existing
		// copy is the one read, and the cached file stays in place.
		File.WriteAllText(Path.Combine(caches, "Scores.archive"), Plist("<key>meadow_a</key><integer>60</integer>"));
		File.WriteAllText(Path.Combine(appData, "Scores.archive"), Plist("<key>meadow_a</key><integer>30</integer>"));

		string log = Game.Run(data, 300);
		Assert.Contains("Scores.archive NOT moved", log);
		Assert.True(File.Exists(Path.Combine(caches, "Scores.archive")));
		Assert.Contains("Levels live tile stats: honey 30,", log);
	}
}
