/*
 * Runs the game from a new data folder for 300 frames and checks from its log that the intro hands
 * over to the menu's title screen.
 */
using Xunit;

public class StartTests
{
	[Fact]
	public void StartShowsTheSplashThenTheMenuOnItsTitleScreen()
	{
		string log = Game.Run(Game.NewDataFolder(), 300, "0 dump", "299 dump");
		int menu = log.IndexOf("BeeLeaderIntroLayer load menu");
		// The menu load must be logged after the intro layer first shows in a dump; if the load
		// line is absent, IndexOf gives -1 and the check fails.
		Assert.True(menu > log.IndexOf("BeeLeaderIntroLayer ("), log);
		string end = Game.LastDump(log);
		Assert.Contains("BeeLeaderMenuLayer (", end);
		Assert.DoesNotContain("BeeLeaderIntroLayer (", end);
		Assert.Contains("Menu screen title at index", log);
		Assert.Contains("CCSprite (arrow_right_button)", end);
	}
}
