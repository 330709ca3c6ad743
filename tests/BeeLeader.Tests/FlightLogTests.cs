/*
 * Drives the settings screen's controls button, the flight log's rank display and the share button
 * by writing timed input scripts for Game.Run. Each test then checks the run's printed log, its
 * scene dumps or the files left in the data folder. Each script line starts with a frame number,
 * then an event and its arguments. With and Clicks build the scripts. Some tests run the game
 * twice on one data folder, so the second run reads what the first one saved.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

public class FlightLogTests
{
	// From the title screen: Left twice turns to the settings, Right twice to the meadow's hives.
	static readonly string[] ToSettings = { "200 key LeftArrow", "202 keyup LeftArrow", "300 key LeftArrow", "302 keyup LeftArrow" };
	/// <summary>
	/// Right twice reaches the meadow group, then a click at (249, 212) on the first hive's play
	/// button.
	/// </summary>
	static readonly string[] PlayMeadowA = { "200 key RightArrow", "202 keyup RightArrow", "300 key RightArrow", "302 keyup RightArrow", "420 down 249 212", "422 up 249 212" };

	/// <summary>
	/// Copies both arrays into one new array, with the lines of first ahead of those of more.
	/// </summary>
	static string[] With(string[] first, params string[] more)
	{
		string[] all = new string[first.Length + more.Length];
		first.CopyTo(all, 0);
		more.CopyTo(all, first.Length);
		return all;
	}

	/// <summary>
	/// Builds count clicks at one point, each a down and, two frames later, an up, 20 frames apart;
	/// Clicks(420, 7, 260, 395) gives downs at 420, 440, … 540 and ups at 422 … 542, fourteen
	/// lines.
	/// </summary>
	static string[] Clicks(int frame, int count, int x, int y)
	{
		string[] clicks = new string[count * 2];
		for (int i = 0; i < count; i++) {
			clicks[2 * i] = string.Format("{0} down {1} {2}", frame + 20 * i, x, y);
			clicks[2 * i + 1] = string.Format("{0} up {1} {2}", frame + 20 * i + 2, x, y);
		}
		return clicks;
	}

	[Fact]
	public void ControlsButtonCyclesTheDevicesSchemesRoundAndStoresTheLast()
	{
		string data = Game.NewDataFolder();
		string log = Game.Run(data, 600, With(ToSettings, Clicks(420, 7, 260, 395)));
		// No touch screen here: the four tilts, then joystick anywhere (6) and touch (7), from touch (the default).
		MatchCollection types = Regex.Matches(log, "Menu update game controls preference to type (\\d)");
		// Joins the captured digits in log order, one per click.
		string cycle = "";
		foreach (Match type in types)
			cycle += type.Groups[1].Value;
		Assert.Equal("0123670", cycle);
		// The last scheme in the cycle, 0, is the one written to PlayerPrefs.xml.
		Assert.Contains("<int key=\"game_controls_preference\">0</int>", File.ReadAllText(Path.Combine(data, "PlayerPrefs.xml")));
	}

	[Fact]
	public void ControlsChangedInSettingsAreTheNextRunsControls()
	{
		string data = Game.NewDataFolder();
		// One click moves from the default to scheme 0; the second run reuses this data folder.
		Game.Run(data, 450, With(ToSettings, Clicks(420, 1, 260, 395)));
		string log = Game.Run(data, 700, PlayMeadowA);
		// Scheme 0, tilt with the device held flat.
		Assert.Matches("Game controls tilt\\?YES inverted\\?\\w+ rotation:0 joystick\\?NO touch\\?NO mouse", log);
	}

	[Fact]
	public void FlightLogOpensWithTheGlowAfterALevelThatRaisedTheRankThenShowsTheSavedRank()
	{
		string data = Game.NewDataFolder();
		// An earlier best score: meadow_a half full is a sixth of all hives, rank 1, not saved yet.
		string support = Path.Combine(data, "Library", "Application Support");
		Directory.CreateDirectory(support);
		// A saved best of 30 for meadow_a.
		File.WriteAllText(Path.Combine(support, "Scores.archive"), "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<plist version=\"1.0\">\n<dict>\n\t<key>meadow_a</key>\n\t<integer>30</integer>\n</dict>\n</plist>\n");
		// Play meadow_a, fly a little, then pause and quit.
		string log = Game.Run(data, 1400, With(PlayMeadowA, "700 down 900 384", "800 up 900 384", "820 down 1004 748", "822 up 1004 748",
			"850 down 584 384", "852 up 584 384", "1399 dump"));
		Assert.Contains("Rank saved 1 (was 0)", log);
		Assert.Contains("Menu flight log rank 1, new rank? YES", log);
		string end = Game.LastDump(log);
		Assert.Contains("CCSprite (flight_log_title) (412, 589)", end);
		Assert.Contains("CCSprite (rank_new_title)", end);
		Assert.Contains("CCSprite (rank_star_glow) (409, 417.5)", end);
		Assert.Matches("CCLabelBMFont \\(472, 456\\) text=\"[1-9]\\d*\"", end);
		// The text between the stats_grid and rank_bee_blink nodes; it expects both in the dump,
		// in that order.
		string flightLog = end.Substring(end.IndexOf("stats_grid"), end.IndexOf("rank_bee_blink") - end.IndexOf("stats_grid"));
		Assert.Equal(10, Regex.Matches(flightLog, "CCLabelBMFont \\(").Count);

		// The next start keeps rank 1, without the glow.
		log = Game.Run(data, 300, "299 dump");
		Assert.Contains("Menu flight log rank 1, new rank? NO", log);
		Assert.DoesNotContain("rank_star_glow", Game.LastDump(log));
	}

	[Fact]
	public void ShareWritesTheScreenshotAndTheRankTextThenRestoresTheMenu()
	{
		string data = Game.NewDataFolder();
		// One Left from the title turns to the flight log; (485, 74) is pressed twice.
		string log = Game.Run(data, 500, "200 key LeftArrow", "202 keyup LeftArrow", "320 down 485 74", "322 up 485 74", "420 down 485 74", "422 up 485 74");
		// For each press, the screenshot callback is followed by three animation lines and then
		// the animation restarting at interval 60, so the menu resumed both times.
		Assert.Equal(2, Regex.Matches(log, "Menu screenshot callback block!\\s+(cocos2d: animation \\w+.*\\s+){3}cocos2d: animation started with frame interval: 60").Count);
		string[] shots = Directory.GetFiles(data, "BeeLeader_*.png");
		Assert.NotEmpty(shots);
		// Each png has a txt of the same name beside it; a new data folder holds the lowest rank.
		Assert.StartsWith("My Bee Leader rank is Bee Egg!\n", File.ReadAllText(Path.ChangeExtension(shots[0], ".txt")));
	}
}
