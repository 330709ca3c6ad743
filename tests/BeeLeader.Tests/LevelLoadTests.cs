/*
 * Checks the meadow group screen, the transition into a level and the level's build against the
 * game's printed log and scene dumps. DumpAt slices out the single dump printed at a given frame.
 * Count tallies node lines by name, and At turns a node's screen position into world coordinates
 * around the planet's centre. Apart measures the distance between two such points, and InOrder
 * checks that log lines come in a given order. Some tests run the game twice on one data folder,
 * so the second run starts with what the first saved.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class LevelLoadTests
{
	// Title screen -> Right, Right -> the meadow group; then the first hive's play button.
	static readonly string[] ToMeadow = { "200 key RightArrow", "202 keyup RightArrow", "300 key RightArrow", "302 keyup RightArrow" };
	/// <summary>
	/// The meadow group, then a click at frame 450 on the first hive's play button.
	/// </summary>
	static readonly string[] PlayFirstHive = ToMeadow.Concat(new[] { "450 down 249 212", "452 up 249 212" }).ToArray();

	static string[] With(string[] script, params string[] more)
	{
		return script.Concat(more).ToArray();
	}

	/// <summary>The dump printed at the given frame.</summary>
	static string DumpAt(string log, int frame)
	{
		// The trailing newline keeps frame 45 from matching the dump at frame 450.
		int at = log.IndexOf("== dump at frame " + frame + "\n");
		Assert.True(at >= 0, log);
		// The slice ends at the next dump, or at the end of the log if this dump is the last.
		int end = log.IndexOf("== dump", at + 1);
		return end < 0 ? log.Substring(at) : log.Substring(at, end - at);
	}

	static int Count(string dump, string node)
	{
		// The name must follow a newline and indentation directly and be followed by " (", so only
		// nodes of that name count, not names that merely contain it.
		return Regex.Matches(dump, "\n *" + Regex.Escape(node) + " \\(").Count;
	}

	/// <summary>A node's place in the world, whose centre is the planet's; the world sits at the screen centre.</summary>
	static float[] At(string dump, string node)
	{
		Match m = Regex.Match(dump, Regex.Escape(node) + @" \((-?[\d.]+), (-?[\d.]+)\)");
		Assert.True(m.Success, dump);
		// Subtracting the screen centre (512, 384) makes the planet's centre (0, 0); the honey jar
		// dumped at (1082, 1371.3) is at (570, 987.3).
		return new float[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - 512, float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - 384 };
	}

	static float Apart(float[] a, float[] b)
	{
		return (float)Math.Sqrt((a[0] - b[0]) * (a[0] - b[0]) + (a[1] - b[1]) * (a[1] - b[1]));
	}

	static void InOrder(string log, params string[] lines)
	{
		// Each search starts just past the previous find, so the lines must appear in the order
		// given, and a line listed twice must be found twice.
		int at = 0;
		foreach (string line in lines) {
			int next = log.IndexOf(line, at);
			Assert.True(next >= 0, "missing, or out of order: " + line + "\n" + log);
			at = next + line.Length;
		}
	}

	[Fact]
	public void TheGroupScreenShowsThreeHivesTheFirstOpenTheOthersPadlocked()
	{
		string log = Game.Run(Game.NewDataFolder(), 460, With(ToMeadow, "450 dump"));
		string dump = DumpAt(log, 450);
		Assert.Contains("CCSprite (menu_hive_a_title) (290, 503)", dump);
		Assert.Equal(1, Count(dump, "CCSprite (menu_hive_b_title)"));
		Assert.Equal(1, Count(dump, "CCSprite (menu_hive_c_title)"));
		Assert.Equal(3, Count(dump, "CCSprite (menu_hive_honey)"));
		// the last level has no next level to unlock
		Assert.Equal(2, Count(dump, "CCSprite (menu_hive_unlock_line)"));
		Assert.Equal(1, Count(dump, "CCSprite (menu_score_bg)"));
		Assert.Equal(1, Count(dump, "CCSprite (menu_play_button)"));
		Assert.Equal(2, Count(dump, "CCSprite (menu_locked)"));
		// A new data folder gives the open hive a score label of 0.
		Assert.Contains("CCLabelBMFont (289, 247) text=\"0\"", dump);
		Assert.DoesNotContain("menu_hive_selected", dump);
	}

	[Fact]
	public void TheTransitionFadesTheMusicFliesTheBeeInWithAFactLoadsTheGameAndFliesOut()
	{
		// The dumps are taken from just after the click to well after the level has started.
		string log = Game.Run(Game.NewDataFolder(), 700, With(PlayFirstHive, "454 dump", "470 dump", "530 dump", "555 dump", "625 dump", "699 dump"));
		InOrder(log, "Menu start game level meadow_a", "Transition init", "== dump at frame 454");
		// the music fades out over the transition and has stopped before the level is loaded
		string early = DumpAt(log, 454);
		Assert.Contains("BeeLeaderTransitionLayer (", early);
		Assert.Contains("audio=BeeLeader playing", early);
		string stopped = DumpAt(log, 555);
		Assert.Contains("BeeLeaderTransitionLayer (", stopped);
		Assert.Contains("audio=BeeLeader stopped", stopped);
		InOrder(log, "Transition transitionIn", "== dump at frame 470", "Transition onTransitionInComplete",
			"Transition allowed to show ad or crosspromo...", "== dump at frame 530", "Transition loading requested scene 'BeeLeaderGameLayer'",
			"Game init done!", "Transition transitionOut", "== dump at frame 625", "Transition running requested scene 'BeeLeaderGameLayer'",
			"Transition dealloc", "== dump at frame 699");
		string flyingIn = DumpAt(log, 470);
		// Three lines under the transition layer sits a node eight spaces deep at (358.1, 424); by
		// frame 530 a node at that depth is at (464, 424).
		Assert.Matches("BeeLeaderTransitionLayer \\(0, 0\\)\n.*\n.*\n.*\n        CCNode \\(358.1, 424\\)", flyingIn);
		// A label whose text starts with a capital letter, the fact shown while flying in.
		Assert.Matches("CCLabelBMFont \\([^)]*\\) text=\"[A-Z]", flyingIn);
		// the blank scene drops the menu's objects that are not kept over a scene load
		Assert.Contains("\nBLCamera (", flyingIn);
		string waiting = DumpAt(log, 530);
		// By frame 530 the camera line is gone from the dump.
		Assert.DoesNotContain("\nBLCamera (", waiting);
		Assert.Contains("        CCNode (464, 424)", waiting);
		Assert.Contains("BeeLeaderGameLayer (", DumpAt(log, 625));
		string game = DumpAt(log, 699);
		Assert.DoesNotContain("BeeLeaderTransitionLayer", game);
		Assert.Contains("BeeLeaderGameLayer (", game);
	}

	[Fact]
	public void TheGameLayerBuildsTheFirstLevelWithEveryObject()
	{
		string log = Game.Run(Game.NewDataFolder(), 700, With(PlayFirstHive, "699 dump"));
		InOrder(log, "Game level levelId meadow_a", "Level meadow_a loaded from meadow_a.plist", "Hive type 1000 created at 0,1064",
			"Flower type 1 created", "Level meadow_a objects loaded: 18, buddies 1", "Game init done!", "Level meadow_a start, day 60s");
		string dump = DumpAt(log, 699);
		// Only the section from "Game Objects (" up to "Player (" is counted, so nodes elsewhere
		// in the scene are left out.
		string objects = dump.Substring(dump.IndexOf("\nGame Objects ("));
		objects = objects.Substring(0, objects.IndexOf("\nPlayer ("));
		foreach (string kind in new[] { "Hive", "Structure", "Cloud", "Bird", "Destructable", "BLAnimation" })
			Assert.Equal(1, Count(objects, kind));
		Assert.Equal(5, Count(objects, "Pickup"));
		Assert.Equal(5, Count(objects, "Flower"));
		Assert.Equal(2, Count(objects, "Dynamic"));
		Assert.True(Count(dump, "CCSprite (level_star)") > 0, dump);
		Assert.Equal(3, Count(dump, "CCParticleSystemQuad"));
		// A screen position; in world terms this is (570, 987.3).
		Assert.Contains("PhysicsSprite (honey_jar) (1082, 1371.3)", dump);
	}

	[Fact]
	public void ALockedHiveIgnoresATouchAndUnlockingAllOpensEveryHive()
	{
		string data = Game.NewDataFolder();
		// (493, 212) is the second hive, which is padlocked in a new data folder.
		string log = Game.Run(data, 700, With(ToMeadow, "450 down 493 212", "452 up 493 212", "600 dump"));
		Assert.DoesNotContain("Menu start game", log);
		Assert.Contains("BeeLeaderMenuLayer (", DumpAt(log, 600));

		// development build: Ctrl+End unlocks all levels and reloads the menu
		log = Game.Run(data, new[] { "--frames", "1400", "--development" }, "200 key LeftControl", "202 key End", "204 keyup End",
			"206 keyup LeftControl", "750 key RightArrow", "752 keyup RightArrow", "850 key RightArrow", "852 keyup RightArrow",
			"990 dump", "1000 down 736 212", "1002 up 736 212", "1390 dump");
		// The second run reuses the data folder; the unlock reloads the menu through a transition.
		Assert.Contains("Transition loading requested scene 'BeeLeaderMenuLayer'", log);
		string menu = DumpAt(log, 990);
		Assert.Equal(3, Count(menu, "CCSprite (menu_play_button)"));
		Assert.Equal(0, Count(menu, "CCSprite (menu_locked)"));
		Assert.Contains("Level meadow_c loaded from meadow_c.plist", log);
		Assert.Contains("BeeLeaderGameLayer (", DumpAt(log, 1390));
	}

	[Fact]
	public void TheThirdHivesCraneAndBalloonHoldTogether()
	{
		// development build: Ctrl+End opens every hive; the third hive's game runs from about frame 1190, dumped 20 s later
		string log = Game.Run(Game.NewDataFolder(), new[] { "--frames", "2401", "--development" }, "200 key LeftControl", "202 key End",
			"204 keyup End", "206 keyup LeftControl", "750 key RightArrow", "752 keyup RightArrow", "850 key RightArrow",
			"852 keyup RightArrow", "1000 down 736 212", "1002 up 736 212", "2400 dump");
		string dump = DumpAt(log, 2400);
		// All points are world coordinates, so the planet's centre is {0, 0}.
		float[] centre = { 0, 0 }, holder = At(dump, "PhysicsSprite (crane_holder)"), hook = At(dump, "PhysicsSprite (crane_hook)"),
			platform = At(dump, "CCSprite (crane_platform)"), rock = At(dump, "PhysicsSprite (balloon_rock)"),
			basket = At(dump, "PhysicsSprite (balloon_basket)"), balloon = At(dump, "CCSprite (balloon_half)");
		// the holder slides on its rail, a tangent 1230 from the centre; the hook hangs 110 under it, the platform 60 under the hook
		Assert.InRange(Apart(holder, centre), 1229, 1233);
		Assert.InRange(Apart(holder, hook), 105, 115);
		// The difference of the distances from the centre shows the hook hangs toward the planet;
		// with the holder 1231 out, the hook sits about 1121 out and the platform about 1061.
		Assert.InRange(Apart(holder, centre) - Apart(hook, centre), 100, 115);
		Assert.InRange(Apart(hook, platform), 55, 65);
		Assert.InRange(Apart(hook, centre) - Apart(platform, centre), 50, 65);
		// the rock lies on the ground, the basket floats 100 over it on the wire and the balloon over the basket,
		// its pickups still in the basket
		Assert.InRange(Apart(rock, centre), 1014, 1018);
		// The rock lies about 1016 from the centre, so the basket floats about 1116 out.
		Assert.InRange(Apart(basket, centre) - Apart(rock, centre), 95, 105);
		Assert.InRange(Apart(balloon, centre) - Apart(basket, centre), 80, 120);
		// Both pickups are within 30 of the basket, so they are still in it after 20 seconds.
		Assert.InRange(Apart(basket, At(dump, "PhysicsSprite (honey_jar)")), 0, 30);
		Assert.InRange(Apart(basket, At(dump, "PhysicsSprite (time_bonus)")), 0, 30);
	}
}
