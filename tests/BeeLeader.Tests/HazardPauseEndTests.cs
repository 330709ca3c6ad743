using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Hazards, the pause menu and the end of the day, each level entered from the menu as a player
/// does. The first hive's game runs from about frame 650; the other hives are opened with Ctrl+End in a
/// development build, and their game runs from about frame 1150.</summary>
public class HazardPauseEndTests
{
	// title screen -> Right, Right -> meadow group -> play button of the first hive
	static readonly string[] FirstHive = { "200 key RightArrow", "202 keyup RightArrow", "300 key RightArrow",
		"302 keyup RightArrow", "450 down 249 212", "452 up 249 212" };

	// pause button, then the pause menu's quit; after the menu's turn to the meadow group, Left three
	// times to the flight log, dumped at the frame given
	static string[] QuitToFlightLog(int at, int dump)
	{
		return new string[] { at + " down 1004 748", (at + 2) + " up 1004 748", (at + 40) + " down 584 384",
			(at + 42) + " up 584 384", (at + 440) + " key LeftArrow", (at + 442) + " keyup LeftArrow",
			(at + 540) + " key LeftArrow", (at + 542) + " keyup LeftArrow", (at + 640) + " key LeftArrow",
			(at + 642) + " keyup LeftArrow", dump + " dump" };
	}

	static string[] Join(params string[][] parts)
	{
		List<string> all = new List<string>();
		foreach (string[] part in parts)
			all.AddRange(part);
		return all.ToArray();
	}

	/// <summary>Ctrl+End unlocks all hives and reloads the menu; Right, Right, then the play button at x.</summary>
	static string[] UnlockedHive(int x)
	{
		return new string[] { "200 key LeftControl", "201 key End", "202 keyup End", "203 keyup LeftControl",
			"700 key RightArrow", "701 keyup RightArrow", "780 key RightArrow", "781 keyup RightArrow",
			"960 down " + x + " 212", "962 up " + x + " 212" };
	}

	static string DumpAt(string log, int frame)
	{
		int at = log.IndexOf("== dump at frame " + frame + "\n");
		Assert.True(at >= 0, log);
		int end = log.IndexOf("== dump at frame ", at + 1);
		return end < 0 ? log.Substring(at) : log.Substring(at, end - at);
	}

	/// <summary>The HUD read-outs: nectar, honey, time, buddies.</summary>
	static string[] Hud(string dump)
	{
		MatchCollection m = Regex.Matches(dump, "CCLabelBMFont \\(32, \\d+\\) text=\"([^\"]*)\"");
		Assert.True(m.Count == 4, dump);
		return new string[] { m[0].Groups[1].Value, m[1].Groups[1].Value, m[2].Groups[1].Value, m[3].Groups[1].Value };
	}

	static float[] Point(string dump, string node)
	{
		Match m = Regex.Match(dump, Regex.Escape(node) + @" \((-?[\d.]+), (-?[\d.]+)\)");
		Assert.True(m.Success, dump);
		return new float[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
	}

	/// <summary>The bee's height: its motion streak follows it.</summary>
	static float BeeY(string log, int frame)
	{
		return Point(DumpAt(log, frame), "CCMotionStreakLocal")[1];
	}

	/// <summary>The flight log's hornet hits, the middle of its grid.</summary>
	static int HornetHits(string flightLog)
	{
		Match m = Regex.Match(flightLog, "CCLabelBMFont \\(616, 371\\) text=\"(\\d+)\"");
		Assert.True(m.Success, flightLog);
		return int.Parse(m.Groups[1].Value);
	}

	[Fact]
	public void AHornetThatStingsTheBeeTakesNectarKnocksItBackAndCountsInTheFlightLog()
	{
		// the second hive: straight up through the nectar drop above the hive to the hornet waiting above it
		string log = Game.Run(Game.NewDataFolder(), new[] { "--frames", "2301", "--development" }, Join(UnlockedHive(493),
			new[] { "1160 down 512 700", "1300 up 512 700", "1200 dump", "1210 dump", "1220 dump", "1230 dump", "1240 dump",
				"1250 dump", "1260 dump", "1270 dump", "1280 dump", "1290 dump" },
			QuitToFlightLog(1320, 2300)));
		Assert.Contains("Level meadow_b start", log);
		// the drop gives 5 nectar, the sting takes 2
		int drop = 1200;
		while (drop < 1290 && Hud(DumpAt(log, drop))[0] != "5")
			drop += 10;
		int sting = drop;
		while (sting < 1290 && Hud(DumpAt(log, sting))[0] == "5")
			sting += 10;
		Assert.True(drop < sting && sting < 1280, log);
		Assert.Equal("3", Hud(DumpAt(log, sting))[0]);
		// still pushing up, the bee climbs at half the speed after the sting
		float before = BeeY(log, sting - 10) - BeeY(log, sting - 20), after = BeeY(log, sting + 10) - BeeY(log, sting);
		Assert.True(before > 40 && after < 0.6f * before, before + " then " + after);
		Assert.Contains("Game quit", log);
		Assert.True(HornetHits(Game.LastDump(log)) >= 1, Game.LastDump(log));
	}

	[Fact]
	public void TheRoosterStrikesABeeWithinItsReachTakingNectarKnockingItBackAndCountingTheHit()
	{
		// the second hive: up through the nectar drop, round the planet to the right, down beside the rooster
		string data = Game.NewDataFolder();
		string log = Game.Run(data, new[] { "--frames", "1701", "--development" }, Join(UnlockedHive(493),
			new[] { "1160 down 512 700", "1200 move 1000 384", "1385 move 512 60", "1420 up 512 60", "1430 dump", "1500 dump",
				"1600 down 1004 748", "1602 up 1004 748", "1640 down 584 384", "1642 up 584 384" }));
		string near = DumpAt(log, 1430), struck = DumpAt(log, 1500);
		Assert.Equal(new string[] { "5", "3" }, new string[] { Hud(near)[0], Hud(struck)[0] });
		Assert.True(struck.IndexOf("text=\"NECTAR\nLOST!\"") < struck.IndexOf("\nGame Messages ("), struck);
		// knocked back from the rooster, which stands at {886.8, 512} in a world centred on the screen
		float[] before = Point(near, "CCMotionStreakLocal"), after = Point(struck, "CCMotionStreakLocal");
		Assert.True(Math.Abs(after[0] - 1398.8f) + Math.Abs(after[1] - 896) > Math.Abs(before[0] - 1398.8f) + Math.Abs(before[1] - 896) + 30, log);
		Assert.Matches("ground_hits&lt;/key&gt;\\s*&lt;string&gt;1&lt;", File.ReadAllText(Path.Combine(data, "PlayerPrefs.xml")));
	}

	[Fact]
	public void TheSnailTurretTurnsToTheBeeAndItsShotKnocksTheBeeAway()
	{
		// the second hive: a hop left, landing in sight of the snail turret by the left daisy
		string log = Game.Run(Game.NewDataFolder(), new[] { "--frames", "1401", "--development" }, Join(UnlockedHive(493),
			new[] { "1160 down 24 350", "1200 up 24 350", "1150 dump", "1300 dump", "1400 dump" }));
		string[] dumps = { DumpAt(log, 1150), DumpAt(log, 1300), DumpAt(log, 1400) };
		Assert.NotEqual(Point(dumps[0], "CCSprite (snail_gun)"), Point(dumps[1], "CCSprite (snail_gun)"));
		Assert.Contains("Projectile type 300 created", log);
		float landed = Point(dumps[1], "CCMotionStreakLocal")[0], hit = Point(dumps[2], "CCMotionStreakLocal")[0];
		Assert.True(hit > landed + 10, landed + " then " + hit);
	}

	[Fact]
	public void TheFriendlyCloudOverTheHiveKeepsTheHornetOff()
	{
		// the third hive: a hornet waits above the hive, which sits in a friendly cloud
		string hidden = Game.Run(Game.NewDataFolder(), new[] { "--frames", "2601", "--development" },
			Join(UnlockedHive(736), QuitToFlightLog(1720, 2600)));
		Assert.Contains("Level meadow_c start", hidden);
		Assert.Equal(0, HornetHits(Game.LastDump(hidden)));

		// a short hop out of the cloud, and the hornet comes for the bee
		string seen = Game.Run(Game.NewDataFolder(), new[] { "--frames", "2601", "--development" },
			Join(UnlockedHive(736), new[] { "1170 down 900 340", "1190 up 900 340" }, QuitToFlightLog(1720, 2600)));
		Assert.True(HornetHits(Game.LastDump(seen)) >= 1, Game.LastDump(seen));
	}

	[Fact]
	public void PauseFreezesTheGameAndItsMenuResumesOrReplays()
	{
		// the pause button, a touch while paused, resume; Escape pauses and resumes; Escape then replay
		string log = Game.Run(Game.NewDataFolder(), 1501, Join(FirstHive, new[] {
			"700 down 1004 748", "702 up 1004 748", "720 dump", "740 down 512 700", "800 up 512 700", "820 dump",
			"830 down 440 384", "832 up 440 384", "900 dump",
			"910 key Escape", "912 keyup Escape", "930 dump", "940 key Escape", "942 keyup Escape", "960 dump",
			"1000 key Escape", "1002 keyup Escape", "1040 down 512 384", "1042 up 512 384", "1500 dump" }));
		string paused = DumpAt(log, 720), stillPaused = DumpAt(log, 820);
		Assert.Contains("CCSprite (hud_paused_title)", paused);
		Assert.Equal(Hud(paused)[2], Hud(stillPaused)[2]);
		Assert.Equal(Point(paused, "CCMotionStreakLocal"), Point(stillPaused, "CCMotionStreakLocal"));
		string resumed = DumpAt(log, 900);
		Assert.DoesNotContain("hud_paused_title", resumed);
		Assert.True(int.Parse(Hud(resumed)[2]) < int.Parse(Hud(stillPaused)[2]), log);
		Assert.Contains("CCSprite (hud_paused_title)", DumpAt(log, 930));
		Assert.DoesNotContain("hud_paused_title", DumpAt(log, 960));
		// replay: the level is left and started again
		Assert.Contains("Game quit", log);
		Assert.Equal(2, Regex.Matches(log, "Level meadow_a start").Count);
		Assert.Contains("BeeLeaderGameLayer (", Game.LastDump(log));
	}

	[Fact]
	public void TheDayRunsOutIntoTheEndMenuWhoseContinueKeepsTheScore()
	{
		// right through the honey jar (5 honey, and a sip of a daisy, of the 60 that fill the hive), then the day runs out
		string log = Game.Run(Game.NewDataFolder(), 5001, Join(FirstHive, new[] { "700 down 1000 340", "820 up 1000 340", "900 dump",
			"2500 dump", "4200 dump", "4500 dump", "4510 down 440 312", "4512 up 440 312", "5000 dump" }));
		string morning = DumpAt(log, 900), noon = DumpAt(log, 2500), dusk = DumpAt(log, 4200), end = DumpAt(log, 4500);
		Assert.True(int.Parse(Hud(morning)[2]) > int.Parse(Hud(noon)[2]) && int.Parse(Hud(noon)[2]) > int.Parse(Hud(dusk)[2]), log);
		// the sun climbs to noon and sets on the other side
		float[] sunrise = Point(morning, "CCSprite (level_sun)"), high = Point(noon, "CCSprite (level_sun)"), sunset = Point(dusk, "CCSprite (level_sun)");
		Assert.True(sunrise[0] < high[0] && high[0] < sunset[0] && high[1] > sunrise[1] && high[1] > sunset[1], log);
		Assert.True(log.IndexOf("Level meadow_a day is over") < log.IndexOf("Level meadow_a ending"), log);
		Assert.Equal("0", Hud(end)[2]);
		Assert.Contains("CCSprite (hud_end_panel)", end);
		Assert.Matches("text=\"THE HIVE\nIS HUNGRY!\n\\d+%\"", end);
		Assert.DoesNotContain("hud_hive_unlocked", end);
		Assert.DoesNotContain("hud_pause_button", end);
		// continue: the score is kept and the menu shows it on the hive
		Assert.Contains("Levels new high score 5 for meadow_a", log);
		string menu = Game.LastDump(log);
		Assert.Contains("CCSprite (menu_score_bg)", menu);
		Assert.Contains("BeeLeaderMenuLayer (", menu);
	}

	[Fact]
	public void AHalfFullHiveUnlocksTheNextOneAndItsNewRankOpensTheFlightLog()
	{
		// the pickups (10 honey, the crate's nectar), round the planet over the hive (the nectar in), down
		// onto the right daisy until it is dry, back into the hive: 31 honey; the clock gave 10 s more
		string log = Game.Run(Game.NewDataFolder(), 5701, Join(FirstHive, new[] { "700 down 620 512", "780 up 620 512",
			"782 down 300 355", "880 up 300 355", "882 down 700 300", "960 up 700 300", "962 down 1000 330", "1060 up 1000 330",
			"1062 down 1000 250", "1300 down 100 340", "1590 up 100 340", "1592 down 400 60", "1900 up 400 60",
			"1902 down 900 420", "2070 up 900 420", "2072 down 512 60", "2160 up 512 60", "2300 down 1000 350",
			"2362 up 1000 350", "2660 down 24 350", "2722 up 24 350", "2900 dump", "5060 dump",
			"5070 down 440 312", "5072 up 440 312", "5700 dump" }));
		int honey = int.Parse(Hud(DumpAt(log, 2900))[1]);
		Assert.True(honey >= 24 && honey < 45, log);
		string end = DumpAt(log, 5060);
		Assert.Matches("text=\"GOOD WORK!\nHALF FULL\n\\d+%\"", end);
		Assert.Contains("CCSprite (hud_hive_unlocked)", end);
		Assert.Contains("text=\"NEXT HIVE\nUNLOCKED!\"", end);
		// continue: score, unlock and rank are kept, and the menu opens on the flight log's new rank
		Assert.Contains("Levels new high score " + honey + " for meadow_a", log);
		Assert.Contains("Game unlocked next level meadow_b", log);
		Assert.Contains("Rank saved 1 (was 0)", log);
		Assert.Contains("Menu flight log rank 1, new rank? YES", log);
		Assert.Contains("CCSprite (rank_star_glow)", Game.LastDump(log));
		// the unlocked hive carries its hive-open tab on the level screen
		Assert.Contains("CCSprite (menu_hive_open_tab)", Game.LastDump(log));
	}
}
