using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

/// <summary>Flying the bee in the first hive (meadow_a), entered from the menu as a player does. The
/// game runs from about frame 650; the bee waits at its hive until frame 700.</summary>
public class PlayTests
{
	// title screen -> Right, Right -> meadow group -> play button of the first hive
	static readonly string[] FirstHive = { "200 key RightArrow", "202 keyup RightArrow", "300 key RightArrow",
		"302 keyup RightArrow", "450 down 249 212", "452 up 249 212" };

	static string[] Script(params string[] lines)
	{
		string[] all = new string[FirstHive.Length + lines.Length];
		FirstHive.CopyTo(all, 0);
		lines.CopyTo(all, FirstHive.Length);
		return all;
	}

	/// <summary>A new data folder holding the stored control scheme.</summary>
	static string Stored(int controls)
	{
		string data = Game.NewDataFolder();
		File.WriteAllText(Path.Combine(data, "PlayerPrefs.xml"), "<prefs><int key=\"game_controls_preference\">" + controls + "</int></prefs>");
		return data;
	}

	static string DumpAt(string log, int frame)
	{
		int at = log.IndexOf("== dump at frame " + frame + "\n");
		Assert.True(at >= 0, log);
		int end = log.IndexOf("== dump at frame ", at + 1);
		return end < 0 ? log.Substring(at) : log.Substring(at, end - at);
	}

	/// <summary>The game scene's part of a dump: messages on show sit here, not under "Game Messages".</summary>
	static string Scene(string dump)
	{
		int end = dump.IndexOf("\nGame Messages (");
		return end < 0 ? dump : dump.Substring(0, end);
	}

	static float[] Point(string dump, string node)
	{
		Match m = Regex.Match(dump, Regex.Escape(node) + @" \((-?[\d.]+), (-?[\d.]+)\)");
		Assert.True(m.Success, dump);
		return new float[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) };
	}

	static float Zoom(string dump)
	{
		Match m = Regex.Match(dump, @"Camera.World \(2DToolkit\) \([-\d., ]+\) zoom=([\d.]+)");
		Assert.True(m.Success, dump);
		return float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
	}

	/// <summary>The bee's world position (its motion streak follows it; the world sits at the screen centre).</summary>
	static float[] Bee(string dump)
	{
		float[] p = Point(dump, "CCMotionStreakLocal");
		return new float[] { p[0] - 512, p[1] - 384 };
	}

	/// <summary>The HUD read-outs: nectar, honey, time, buddies.</summary>
	static string[] Hud(string dump)
	{
		MatchCollection m = Regex.Matches(dump, "CCLabelBMFont \\(32, \\d+\\) text=\"([^\"]*)\"");
		Assert.True(m.Count == 4, dump);
		return new string[] { m[0].Groups[1].Value, m[1].Groups[1].Value, m[2].Groups[1].Value, m[3].Groups[1].Value };
	}

	/// <summary>The buddies' holder comes just before the bee's motion streak.</summary>
	static float[] LastBuddy(string dump)
	{
		Match m = Regex.Match(dump, @"CCSprite \((-?[\d.]+), (-?[\d.]+)\)\n *CCMotionStreakLocal_Anchor");
		Assert.True(m.Success, dump);
		return new float[] { float.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture) - 512, float.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture) - 384 };
	}

	static void AssertMessage(string dump, string value, string text)
	{
		string scene = Scene(dump);
		Assert.Contains("text=\"" + value + "\"", scene);
		Assert.Contains("text=\"" + text + "\"", scene);
	}

	[Fact]
	public void TouchAndJoystickSteerTheBeeTheSoftLimitHoldsItAndTheCameraFollowsAndZooms()
	{
		// touch above the bee and hold: it climbs until the top of the band pushes it back
		string log = Game.Run(Game.NewDataFolder(), 1301, Script("699 dump", "700 down 512 760", "1000 dump", "1300 dump", "1300 up 512 760"));
		Assert.Contains("joystick?NO touch?YES", log);
		float[] start = Bee(DumpAt(log, 699)), high = Bee(DumpAt(log, 1000)), held = Bee(DumpAt(log, 1300));
		Assert.True(start[1] < 1100 && high[1] > 2000, start[1] + " " + high[1]);
		Assert.True(held[1] > 2000 && held[1] < 2150, "held at " + held[1]);
		Assert.True(Point(DumpAt(log, 1300), "Camera.World (2DToolkit)")[1] > Point(DumpAt(log, 699), "Camera.World (2DToolkit)")[1] + 500);
		Assert.True(Zoom(DumpAt(log, 1300)) < Zoom(DumpAt(log, 699)), log);

		// the stored setting "Joystick Left": dragging the stick to the right flies the bee round the planet
		log = Game.Run(Stored(4), 801, Script("699 dump", "700 down 40 40", "702 move 100 40", "704 move 140 40", "800 dump"));
		Assert.Contains("joystick?YES touch?NO", log);
		Assert.Contains("CCSprite (joystick_bg)", DumpAt(log, 800));
		Assert.True(Bee(DumpAt(log, 800))[0] > Bee(DumpAt(log, 699))[0] + 200, log);
	}

	[Fact]
	public void TiltSteersTheBeeByTheStoredTiltSchemesRotationAndSignAndNotUnderTouch()
	{
		// "Tilt Horizontal" (0): tilted right the bee flies right round the planet, tilted left it turns back
		string log = Game.Run(Stored(0), 1001, Script("699 dump", "700 tilt 0.3 0 -0.95", "800 dump", "801 tilt -0.3 0 -0.95", "1000 dump"));
		float[] start = Bee(DumpAt(log, 699)), right = Bee(DumpAt(log, 800)), back = Bee(DumpAt(log, 1000));
		Assert.True(right[0] > start[0] + 200 && back[0] < right[0] - 400, log);

		// "Tilt Look Up" (3), the same tilt: its sign turns the bee left, its 135 degrees make the device's z climb
		log = Game.Run(Stored(3), 901, Script("700 tilt 0.3 0 -0.95", "900 dump"));
		Assert.True(Bee(DumpAt(log, 900))[0] < start[0] - 200 && Bee(DumpAt(log, 900))[1] > start[1] + 400, log);

		// the touch scheme does not read the tilt: the bee stays at its hive
		log = Game.Run(Stored(7), 901, Script("700 tilt 0.3 0 -0.95", "900 dump"));
		Assert.True(Math.Abs(Bee(DumpAt(log, 900))[0] - start[0]) < 5, log);
	}

	[Fact]
	public void TheBeeDrinksFromAFlowerOnlyWhileOverIt()
	{
		// right through the first daisy's head, falling back onto it, then up and away
		string log = Game.Run(Game.NewDataFolder(), 1001, Script("700 down 1000 350", "762 up 1000 350", "699 dump", "800 dump",
			"835 dump", "850 down 512 700", "900 up 512 700", "880 dump", "1000 dump"));
		Assert.Equal("0", Hud(DumpAt(log, 699))[0]);
		int passed = int.Parse(Hud(DumpAt(log, 800))[0]);
		string drinking = DumpAt(log, 835);
		Assert.True(passed > 0 && int.Parse(Hud(drinking)[0]) > passed, log);
		AssertMessage(drinking, Hud(drinking)[0], "BEE LEADER\nNECTAR");
		string away = DumpAt(log, 1000);
		Assert.True(Bee(away)[1] > 1080, log);
		Assert.Equal(Hud(DumpAt(log, 880))[0], Hud(away)[0]);
	}

	[Fact]
	public void PickupsAreTakenOnContactNectarBecomesHiveHoneyAndACrateOpensOnlyOnceBroken()
	{
		// up right to the clock, left through the buddy to the nectar drop, down to the hive, right along the
		// ground over the honey jar into the crate
		string log = Game.Run(Game.NewDataFolder(), 1231, Script("700 down 620 512", "780 up 620 512", "782 down 300 355",
			"880 up 300 355", "882 down 700 300", "960 up 700 300", "962 down 1000 330", "1060 up 1000 330", "1062 down 1000 250",
			"699 dump", "790 dump", "870 dump", "890 dump", "930 dump", "961 dump", "1070 dump", "1190 dump", "1230 dump"));
		// waiting in the hive with no nectar makes no honey
		string start = DumpAt(log, 699);
		string[] hud = Hud(start);
		int time = int.Parse(hud[2]);
		Assert.Equal(new string[] { "0", "0", "0/1" }, new string[] { hud[0], hud[1], hud[3] });
		Assert.DoesNotContain("HIVE\nHONEY", Scene(start));

		string clock = DumpAt(log, 790);
		AssertMessage(clock, "+10", "TIME\nBONUS!");
		Assert.True(int.Parse(Hud(clock)[2]) >= time + 8, log);
		Assert.DoesNotContain("PhysicsSprite (time_bonus) (", clock);

		string buddy = DumpAt(log, 870);
		Assert.Equal("1/1", Hud(buddy)[3]);
		AssertMessage(buddy, "", "ALL BUDDIES\nFOUND!");
		Assert.DoesNotContain("PhysicsSprite (buddy_pickup) (", buddy);

		string nectar = DumpAt(log, 890);
		Assert.Equal("5", Hud(nectar)[0]);
		AssertMessage(nectar, "+5", "NECTAR\nBONUS!");

		// the nectar brought into the hive becomes its honey
		string carrying = DumpAt(log, 930), delivered = DumpAt(log, 961);
		Assert.Equal(new string[] { "5", "0" }, new string[] { Hud(carrying)[0], Hud(carrying)[1] });
		Assert.Equal(new string[] { "0", "5" }, new string[] { Hud(delivered)[0], Hud(delivered)[1] });
		AssertMessage(delivered, "5", "HIVE\nHONEY");

		string honey = DumpAt(log, 1070);
		Assert.Equal("10", Hud(honey)[1]);
		// the buddy found above the hive follows the bee all the way
		float[] bee = Bee(honey), follower = LastBuddy(honey);
		Assert.True(follower[0] > 400 && Math.Abs(follower[0] - bee[0]) + Math.Abs(follower[1] - bee[1]) < 150, log);
		AssertMessage(honey, "+5", "HONEY\nBONUS!");

		// the crate holds 5 nectar that only comes out once the bee has smashed it
		string beforeCrate = DumpAt(log, 1190), crate = DumpAt(log, 1230);
		Assert.Contains("PhysicsSprite (crate) (", beforeCrate);
		Assert.Equal(int.Parse(Hud(beforeCrate)[0]) + 5, int.Parse(Hud(crate)[0]));
		Assert.DoesNotContain("PhysicsSprite (crate) (", crate);
	}
}
