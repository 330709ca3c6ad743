using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class MenuTests
{
	// Where each screen's title sprite sits (its lower left corner, screen pixels) while that screen is shown.
	static readonly string[][] Titles = {
		new[] { "credits", "credits_title", "342", "565" },
		new[] { "settings", "settings_title", "177", "565" },
		new[] { "flight_log", "flight_log_title", "252", "565" },
		new[] { "title", "beeleader_title", "218", "241" },
		new[] { "instructions", "instructions_title", "177", "565" },
		new[] { "meadow", "menu_hive_a_title", "190", "487" },
	};

	/// <summary>The dump printed at the given frame.</summary>
	static string DumpAt(string log, int frame)
	{
		int at = log.IndexOf("== dump at frame " + frame + "\n");
		Assert.True(at >= 0, log);
		int end = log.IndexOf("== dump", at + 1);
		return end < 0 ? log.Substring(at) : log.Substring(at, end - at);
	}

	static bool At(string dump, string node, float x, float y)
	{
		foreach (Match m in Regex.Matches(dump, Regex.Escape(node) + @"_Anchor \((-?[\d.]+), (-?[\d.]+)\)"))
			if (Math.Abs(float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - x) < 2 &&
			    Math.Abs(float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - y) < 2)
				return true;
		return false;
	}

	/// <summary>The menu screen shown in a dump.</summary>
	internal static string Shown(string dump)
	{
		foreach (string[] t in Titles)
			if (At(dump, "CCSprite (" + t[1] + ")", float.Parse(t[2]), float.Parse(t[3])))
				return t[0];
		return null;
	}

	[Fact]
	public void BrowsingTurnsToTheNextOrPreviousScreenAndWrapsRound()
	{
		string log = Game.Run(Game.NewDataFolder(), 860,
			"200 down 980 384", "202 up 980 384",	// right arrow: title -> instructions
			"210 key D", "211 keyup D",				// ignored while turning
			"270 dump",
			"280 scroll -1",						// instructions -> meadow
			"340 key RightArrow", "341 keyup RightArrow",	// meadow -> credits, round the end
			"400 dump",
			"410 key A", "411 keyup A",				// credits -> meadow, back round
			"470 dump",
			"480 key LeftArrow", "481 keyup LeftArrow",	// meadow -> instructions
			"540 scroll 1",							// instructions -> title
			"600 dump",
			"610 down 700 384", "611 move 650 384", "612 move 600 384", "613 move 550 384",
			"614 dump",
			"614 move 500 384", "615 move 450 384", "616 move 400 384", "617 up 400 384",	// a flick to the left
			"680 dump",
			"700 down 300 384", "702 move 310 384", "704 move 320 384", "706 up 320 384",	// a short slow drag
			"780 dump",
			"790 down 40 384", "792 up 40 384",		// left arrow: instructions -> title
			"850 dump");
		Assert.Equal("instructions", Shown(DumpAt(log, 270)));
		Assert.Equal("credits", Shown(DumpAt(log, 400)));
		Assert.True(At(DumpAt(log, 400), "CCSprite", 142, 207), log);	// the credits' content
		Assert.Equal("meadow", Shown(DumpAt(log, 470)));
		Assert.Equal("title", Shown(DumpAt(log, 600)));
		Assert.Null(Shown(DumpAt(log, 614)));
		Assert.Equal("instructions", Shown(DumpAt(log, 680)));
		Assert.Equal("instructions", Shown(DumpAt(log, 780)));
		Assert.Equal("title", Shown(DumpAt(log, 850)));
	}

	[Fact]
	public void TurningTintsTheBackgroundDrainsTheHivesAndRefillsThem()
	{
		string data = Game.NewDataFolder();
		string support = Path.Combine(data, "Library", "Application Support");
		Directory.CreateDirectory(support);
		File.WriteAllText(Path.Combine(support, "Scores.archive"),
			"<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n" +
			"\t<key>meadow_a</key>\n\t<integer>30</integer>\n</dict>\n</plist>\n");
		string log = Game.Run(data, 300, "200 key A", "201 keyup A");
		string turn = log.Substring(log.IndexOf("Menu init done!"));
		int tint = turn.IndexOf("Menu tint background to top 230,150,40 bottom 250,220,120 over 0.75s");
		int drain = turn.IndexOf("Menu drain 3 hives");
		int fill = turn.IndexOf("Menu fill hive meadow_a to 0.50");
		Assert.True(tint >= 0 && drain > tint && fill > drain, log);
		Assert.Contains("Menu fill hive meadow_b to 0.00", turn.Substring(fill));
	}

	/// <summary>The how to play pages whose text and image are both shown in a dump.</summary>
	static string PagesShown(string dump)
	{
		string pages = "";
		for (int page = 1; page <= 7; page++)
			if (Regex.IsMatch(dump, @"CCSprite \(how_to_play_text_" + page + @"\) \([-\d., ]+\)\n") &&
			    Regex.IsMatch(dump, @"CCSprite \(how_to_play_image_" + page + @"\) \([-\d., ]+\)\n"))
				pages += page;
		return pages;
	}

	[Fact]
	public void HowToPlayNextButtonTurnsTheSevenPagesRound()
	{
		string[] input = new string[19];
		input[0] = "200 key D";
		input[1] = "259 dump";
		input[2] = "319 dump";
		for (int i = 0; i < 8; i++) {
			input[3 + 2 * i] = (260 + 10 * i) + " down 600 320";
			input[4 + 2 * i] = (262 + 10 * i) + " up 600 320";
		}
		string log = Game.Run(Game.NewDataFolder(), new[] { "--frames", "350", "--dump" }, input);
		Assert.Equal("1", PagesShown(DumpAt(log, 259)));
		Assert.Equal("7", PagesShown(DumpAt(log, 319)));
		Assert.Equal("2", PagesShown(Game.LastDump(log)));
	}

	[Fact]
	public void EscapeQuitsWhereNoLayerTakesIt()
	{
		string log = Game.Run(Game.NewDataFolder(), new[] { "--frames", "2000", "--dump" }, "250 key Escape");
		string dump = Game.LastDump(log);
		Assert.StartsWith("== dump at frame 251\n", dump);
		Assert.Contains("BeeLeaderMenuLayer (", dump);
	}

	[Fact]
	public void ANewWindowSizeReachesTheTerrainTheScreensAndTheShareButton()
	{
		string log = Game.Run(Game.NewDataFolder(), 320,
			"150 key A", "151 keyup A", "249 dump", "250 size 1366 768", "259 dump", "300 size 600 768", "309 dump");
		Assert.True(At(DumpAt(log, 249), "CCSprite (menu_share_button)", 441, 50), log);
		foreach (int[] size in new[] { new[] { 259, 1366 }, new[] { 309, 600 } }) {
			string dump = DumpAt(log, size[0]);
			// The terrain rises 70 per unit of aspect ratio; the screens scale about the centre by
			// 1 - change / 2.4 and the share button's height in its screen is 50 over that scale.
			float change = size[1] / 768f - 1024f / 768f, scale = 1 - change / 2.4f;
			Assert.True(At(dump, "CCDonut", 512, -907 + 70 * change), dump);
			Assert.True(At(dump, "CCSprite (flight_log_title)", 512 + (252 - 512) * scale, 384 + (565 - 384) * scale), dump);
			Assert.True(At(dump, "CCSprite (menu_share_button)", 512 + (441 - 512) * scale, 384 + (50 / scale - 384) * scale), dump);
		}
	}

	[Fact]
	public void ANarrowWindowShowsTheSnapMarkerMutesStopsInputAndPausesTheDay()
	{
		// the Right at 220 is ignored, so the two after the window is wide again reach the meadow group
		string log = Game.Run(Game.NewDataFolder(), 781, "200 size 800 768", "210 dump", "220 key RightArrow",
			"222 keyup RightArrow", "240 size 1024 768", "250 dump", "260 key RightArrow", "262 keyup RightArrow",
			"360 key RightArrow", "362 keyup RightArrow", "510 down 249 212", "512 up 249 212", "760 size 800 768", "780 dump");
		Assert.Contains("AudioListener volume=0\nSnapScreen(Clone) (0, 0)\n  Snap marker", DumpAt(log, 210));
		Assert.Contains("AudioListener volume=1\nSnapScreen(Clone) (0, 0)\n", DumpAt(log, 250));
		Assert.DoesNotContain("Snap marker", DumpAt(log, 250));
		Assert.Contains("Menu start game level meadow_a", log);
		Assert.Contains("CCSprite (hud_paused_title)", DumpAt(log, 780));
	}

	[Fact]
	public void CtrlEndUnlocksNothingOutsideADevelopmentBuild()
	{
		// in a development build it unlocks all levels (LevelLoadTests)
		string log = Game.Run(Game.NewDataFolder(), 700, "200 key LeftControl", "201 key End", "202 keyup End", "203 keyup LeftControl", "699 dump");
		Assert.DoesNotContain("Transition", log);
		Assert.Contains("menu_locked", Game.LastDump(log));
	}
}
