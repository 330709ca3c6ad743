using System.Collections.Generic;
using Xunit;

public class AudioTests
{
	// The music track's line in a dump: the track's AudioSource sits on ObjectAL's audio manager.
	const string Track = "Audio Manager (ObjectAL) (0, 0) audio=";

	// From the start: title screen -> Right, Right -> the meadow hives -> play the first hive; the level
	// runs from about frame 650.
	static readonly string[] PlayFirstHive = {
		"200 key RightArrow", "202 keyup RightArrow",
		"300 key RightArrow", "302 keyup RightArrow",
		"450 down 249 212", "452 up 249 212",
	};

	// In the level: Escape pauses, and the pause menu's quit button goes back to the menu.
	static readonly string[] PauseAndQuit = {
		"1000 key Escape", "1002 keyup Escape",
		"1050 down 584 384", "1052 up 584 384",
	};

	static string[] Input(params string[][] parts)
	{
		List<string> lines = new List<string>();
		foreach (string[] part in parts)
			lines.AddRange(part);
		return lines.ToArray();
	}

	static string[] Dumps(int from, int to, int step)
	{
		List<string> lines = new List<string>();
		for (int frame = from; frame <= to; frame += step)
			lines.Add(frame + " dump");
		return lines.ToArray();
	}

	/// <summary>The dump printed at the given frame.</summary>
	static string DumpAt(string log, int frame)
	{
		int at = log.IndexOf("== dump at frame " + frame + "\n");
		Assert.True(at >= 0, log);
		int end = log.IndexOf("== dump", at + 1);
		return end < 0 ? log.Substring(at) : log.Substring(at, end - at);
	}

	static bool AnyDumpPlays(string log, int from, int to, int step, string clip)
	{
		for (int frame = from; frame <= to; frame += step)
			if (DumpAt(log, frame).Contains("audio=" + clip + " playing"))
				return true;
		return false;
	}

	[Fact]
	public void TheMenuLoopsItsTrackAndPlaysTheLiteOneBackFromALevel()
	{
		string log = Game.Run(Game.NewDataFolder(), 1500,
			Input(PlayFirstHive, PauseAndQuit, new[] { "190 dump" }, Dumps(1300, 1498, 3)));
		// The one second track still plays three seconds after the menu came up.
		string menu = DumpAt(log, 190);
		Assert.Contains("BeeLeaderMenuLayer (", menu);
		Assert.Contains(Track + "BeeLeader playing", menu);
		// Back from the level, with no new score: the lite track, and no bonus sound.
		string back = DumpAt(log, 1498);
		Assert.Contains("BeeLeaderMenuLayer (", back);
		Assert.Contains(Track + "BeeLeaderLite playing", back);
		Assert.False(AnyDumpPlays(log, 1300, 1498, 3, "sparkle_big"), log);
	}

	[Fact]
	public void ButtonsPlayTheInterfaceSound()
	{
		string log = Game.Run(Game.NewDataFolder(), 1000, Input(new[] {
			"200 down 1010 384", "202 up 1010 384", "203 dump",		// right arrow
			"300 down 14 384", "302 up 14 384", "303 dump",			// left arrow
			"400 down 1010 384", "402 up 1010 384",
			"500 down 1010 384", "502 up 1010 384",
			"650 down 249 212", "652 up 249 212", "653 dump",		// the first hive's play button
			"900 key Escape", "902 keyup Escape",
			"950 down 584 384", "952 up 584 384", "953 dump",		// the pause menu's quit button
		}));
		foreach (int frame in new[] { 203, 303, 653, 953 })
			Assert.Contains("audio=interface playing", DumpAt(log, frame));
	}

	[Fact]
	public void TheLevelPlaysItsTrackAndSoundsAndPauseHoldsThem()
	{
		string log = Game.Run(Game.NewDataFolder(), 1000, Input(PlayFirstHive, new[] {
			"700 down 1000 100",							// fly along the ground: the bee bumps
			"712 key Escape", "714 keyup Escape",			// pause while a bump plays
			"760 key Escape", "762 keyup Escape",			// and resume
			"711 dump", "713 dump", "740 dump", "761 dump",
			"800 up 1000 100",
			"850 key Escape", "852 keyup Escape",
			"900 down 584 384", "902 up 584 384",			// pause menu: quit
			"910 dump",
		}));
		string playing = DumpAt(log, 711);
		Assert.Contains("BeeLeaderGameLayer (", playing);
		Assert.Contains(Track + "BeeLeaderLite playing", playing);
		Assert.Contains("audio=bump playing", playing);
		foreach (int frame in new[] { 713, 740 }) {
			string paused = DumpAt(log, frame);
			Assert.Contains(Track + "BeeLeaderLite stopped", paused);
			Assert.DoesNotContain("audio=bump playing", paused);
		}
		string resumed = DumpAt(log, 761);
		Assert.Contains(Track + "BeeLeaderLite playing", resumed);
		Assert.Contains("audio=bump playing", resumed);
		// Quitting ends the level's track and its sounds.
		string quit = DumpAt(log, 910);
		Assert.Contains(Track + "BeeLeaderLite stopped", quit);
		Assert.DoesNotContain("audio=bump playing", quit);
	}

	[Fact]
	public void ASoundPausedWhenALevelIsQuitDoesNotComeBackInTheNext()
	{
		string log = Game.Run(Game.NewDataFolder(), 1460, Input(PlayFirstHive, new[] {
			"700 down 1000 100", "712 key Escape", "714 keyup Escape", "720 up 1000 100",	// paused on a bump
			"760 down 584 384", "762 up 584 384",					// quit
			"1100 down 249 212", "1102 up 249 212",					// back to the menu's hive: play again
			"1400 key Escape", "1402 keyup Escape", "1450 key Escape", "1452 keyup Escape",	// pause, resume
			"1453 dump",
		}));
		string resumed = DumpAt(log, 1453);
		Assert.Contains("BeeLeaderGameLayer (", resumed);
		Assert.Contains(Track + "BeeLeaderLite playing", resumed);
		// The bee stands still: nothing bumps.
		Assert.DoesNotContain("audio=bump playing", resumed);
	}
}
