using System;
using UnityEngine;
using Foundation;
using Cocos2D;
using ObjectAL;
using ApplicationServices;

/// <summary>
/// The game's heads-up display under the game layer's hudHolder: nectar, honey, time and buddy
/// read-outs, the planet dial with the bee and the hive on it, the pause button, the pause menu and
/// the end of day menu. Its frames come from hud.plist, which the game layer loads first.
/// </summary>
public class Hud : NSBehaviour
{
	private const string HUD_IMAGE_NAME												= "hud.png";
	private const string HUD_FONT_NAME												= "FuturaBee.fnt";
	private const string HUD_FONT_LARGE_NAME										= "FuturaBeeLarge.fnt";

	private const float HUD_MARGIN													= 8.0f;
	private const float HUD_READOUT_SPACING											= 40.0f;
	private const float HUD_INDICATOR_RADIUS										= 24.0f;
	private const float HUD_MENU_BUTTON_SPACING										= 72.0f;

	private BeeLeaderGameLayer gameLayer_;
	private CGSize screenSize_;

	private CCNode hudNode_;
	private CCSpriteBatchNode hudBatchNode_;

	// read-outs
	private CCLabelBMFont nectarLabel_;
	private CCLabelBMFont honeyLabel_;
	private CCLabelBMFont timeLabel_;
	private CCLabelBMFont buddyLabel_;
	private int shownNectar_ = -1;
	private int shownHoney_ = -1;
	private int shownTime_ = -1;
	private int shownBuddies_ = -1;

	// position indicator
	private CCSprite indicatorPlanet_;
	private CCSprite indicatorBee_;
	private CCSprite indicatorHive_;

	// menus
	private CCNode hudMenuNode_;
	private CCNode gameMenuNode_;
	private CCNode endGameMenuNode_;
	private string endGameMessage_;
	private bool endGameHiveUnlocked_;

	private ALBuffer interfaceSoundBuffer_;
	private ALChannelSource interfaceSoundChannel_;

	protected override void init()
	{
		base.init();

		this.gameLayer_ = BeeLeaderGameLayer.currentGameLayer();
		this.screenSize_ = CCDirector.sharedDirector().winSize();

		this.interfaceSoundBuffer_ = BeeLeaderAudio.sharedInstance().simpleAudio.preloadEffect(CCFileUtils.sharedFileUtils().fullPathFromRelativePath("interface.wav"));
		this.interfaceSoundChannel_ = BeeLeaderAudio.sharedInstance().interfaceChannel;

		this.hudNode_ = CCNode.node();
		this.gameLayer_.hudHolder.addChild(this.hudNode_);

		this.hudBatchNode_ = CCSpriteBatchNode.batchNodeWithFile(HUD_IMAGE_NAME);
		this.hudNode_.addChild(this.hudBatchNode_);

		this.createReadouts();
		this.createPositionIndicator();
		this.createHudMenu();
	}

	private void playInterfaceSound()
	{
		this.interfaceSoundChannel_.play(this.interfaceSoundBuffer_, 1.0f, 1.0f, 0.0f, false);
	}

	// READ-OUTS

	/// <summary>
	/// One icon and count a row down the top left: nectar carried, honey in the hive, seconds left,
	/// buddies found.
	/// </summary>
	private CCLabelBMFont createReadout(string iconFrameName, int row)
	{
		CCSprite icon = CCSprite.spriteWithSpriteFrameName(iconFrameName);
		icon.anchorPoint = CGPointExtension.ccp(0.0f, 0.5f);
		icon.position = CGPointExtension.ccp(HUD_MARGIN, this.screenSize_.height - HUD_MARGIN - (row + 0.5f) * HUD_READOUT_SPACING);
		this.hudBatchNode_.addChild(icon);

		// A new text puts a label's y back to its holder's (bottom left anchor: 0), so the label sits
		// in a holder placed beside the icon.
		CCLabelBMFont label = CCLabelBMFont.labelWithString("0", HUD_FONT_LARGE_NAME, 200.0f, CCTextAlignment.Left);
		label.anchorPoint = CGPointExtension.ccp(0.0f, 0.0f);
		label.position = CGPointExtension.ccp(0.0f, 0.0f);
		CCNode labelHolder = CCNode.node();
		labelHolder.position = CGPointExtension.ccp(HUD_MARGIN + icon.contentSize().width + HUD_MARGIN, icon.position.y - 0.5f * label.contentSize().height);
		labelHolder.addChild(label);
		this.hudNode_.addChild(labelHolder);

		return label;
	}

	private void createReadouts()
	{
		this.nectarLabel_ = this.createReadout("hud_nectar.png", 0);
		this.honeyLabel_ = this.createReadout("hud_honey.png", 1);
		this.timeLabel_ = this.createReadout("hud_time.png", 2);
		this.buddyLabel_ = this.createReadout("hud_buddy.png", 3);
		this.updateReadouts();
	}

	private void updateReadouts()
	{
		Player player = Player.currentPlayer();
		Level level = Level.currentLevel();

		// Labels are only re-set when the shown number changes.
		int nectar = (int)player.Nectar;
		if (nectar != this.shownNectar_)
		{
			this.shownNectar_ = nectar;
			this.nectarLabel_.String = nectar.ToString();
		}

		int honey = (int)player.HiveHoney;
		if (honey != this.shownHoney_)
		{
			this.shownHoney_ = honey;
			this.honeyLabel_.String = honey.ToString();
		}

		// Rounded up, so the last fraction of a second still shows 1.
		int time = Mathf.Max(0, Mathf.CeilToInt(level.DayTimeRemaining));
		if (time != this.shownTime_)
		{
			this.shownTime_ = time;
			this.timeLabel_.String = time.ToString();
		}

		int buddies = player.BuddiesFound;
		if (buddies != this.shownBuddies_)
		{
			this.shownBuddies_ = buddies;
			this.buddyLabel_.String = string.Format("{0}/{1}", buddies, level.TotalBuddies);
		}
	}

	// POSITION INDICATOR

	private void createPositionIndicator()
	{
		this.indicatorPlanet_ = CCSprite.spriteWithSpriteFrameName("hud_position_planet.png");
		this.indicatorPlanet_.position = CGPointExtension.ccp(0.5f * this.screenSize_.width, this.screenSize_.height - HUD_MARGIN - HUD_INDICATOR_RADIUS);
		this.hudBatchNode_.addChild(this.indicatorPlanet_);

		this.indicatorHive_ = CCSprite.spriteWithSpriteFrameName("hud_position_hive.png");
		this.hudBatchNode_.addChild(this.indicatorHive_);

		this.indicatorBee_ = CCSprite.spriteWithSpriteFrameName("hud_position_bee.png");
		this.hudBatchNode_.addChild(this.indicatorBee_);

		this.placeOnIndicator(this.indicatorHive_, Level.currentLevel().Hive.position);
	}

	/// <summary>
	/// Puts a marker on the dial at the same angle round the planet as the world position.
	/// </summary>
	private void placeOnIndicator(CCSprite marker, Vector2 worldPosition)
	{
		float angle = MathUtils.angleRadsAtPoint(worldPosition);
		marker.position = CGPointExtension.ccpAdd(this.indicatorPlanet_.position, CGPointExtension.ccpMult(MathUtils.upAtAngleRads(angle), HUD_INDICATOR_RADIUS));
		marker.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(ccMacros.CC_RADIANS_TO_DEGREES(angle) - 90.0f);
	}

	/// <summary>
	/// The game layer's one HUD call each unpaused update: moves the bee on the dial and refreshes
	/// the read-outs.
	/// </summary>
	public void updateHudPositionIndicator(Vector2 beeLeaderPosition)
	{
		this.placeOnIndicator(this.indicatorBee_, beeLeaderPosition);
		this.updateReadouts();
	}

	// HUD MENU (pause button)

	private CCMenuItem createMenuItem(CCSpriteBatchNode batchNode, string frameName, Vector2 position, Action<object> selector)
	{
		CCSprite normal = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", frameName));
		CCSprite selected = CCSprite.spriteWithSpriteFrameName(string.Format("{0}_selected.png", frameName));
		normal.position = position;
		selected.position = position;
		batchNode.addChild(selected);
		batchNode.addChild(normal);

		return FLMenuItem.itemWithNormalSprite(normal, selected, this, selector);
	}

	private CCNode createMenuNode(out CCSpriteBatchNode batchNode)
	{
		CCNode node = CCNode.node();
		batchNode = CCSpriteBatchNode.batchNodeWithFile(HUD_IMAGE_NAME);
		node.addChild(batchNode);
		this.hudNode_.addChild(node);
		return node;
	}

	private void addMenu(CCNode holder, CCMenuItem[] items)
	{
		FLMenu menu = FLMenu.menuWithItems(items);
		menu.ignoreAnchorPointForPosition = false;
		menu.anchorPoint = CGPointExtension.ccp(0, 0);
		menu.position = CGPointExtension.ccp(0, 0);
		holder.addChild(menu);
	}

	private void createHudMenu()
	{
		CCSpriteBatchNode batchNode;
		this.hudMenuNode_ = this.createMenuNode(out batchNode);

		// top right corner
		CGSize size = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName("hud_pause_button.png").originalSize;
		Vector2 position = CGPointExtension.ccp(this.screenSize_.width - HUD_MARGIN - 0.5f * size.width, this.screenSize_.height - HUD_MARGIN - 0.5f * size.height);

		this.addMenu(this.hudMenuNode_, new CCMenuItem[] { this.createMenuItem(batchNode, "hud_pause_button", position, this.onGamePausePressed) });
	}

	/// <summary>
	/// Removes the pause button once the day is over.
	/// </summary>
	public void destroyHudMenu()
	{
		if (this.hudMenuNode_ != null)
		{
			this.hudNode_.removeChild(this.hudMenuNode_, true);
			this.hudMenuNode_ = null;
		}
	}

	/// <summary>
	/// The pause button and the back key (sender null): pause, or resume when already paused. Once
	/// the pause button is gone (end of day) it does nothing.
	/// </summary>
	public void onGamePausePressed(object sender)
	{
		if (this.hudMenuNode_ == null)
		{
			return;
		}

		this.playInterfaceSound();
		this.gameLayer_.togglePauseGame();
	}

	// GAME MENU (paused)

	public void openGameMenu()
	{
		if (this.gameMenuNode_ != null)
		{
			return;
		}

		CCSpriteBatchNode batchNode;
		this.gameMenuNode_ = this.createMenuNode(out batchNode);

		Vector2 centre = CGPointExtension.ccp(0.5f * this.screenSize_.width, 0.5f * this.screenSize_.height);

		CCSprite title = CCSprite.spriteWithSpriteFrameName("hud_paused_title.png");
		title.position = CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(0.0f, HUD_MENU_BUTTON_SPACING));
		batchNode.addChild(title);

		this.addMenu(this.gameMenuNode_, new CCMenuItem[] {
			this.createMenuItem(batchNode, "hud_resume_button", CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(-HUD_MENU_BUTTON_SPACING, 0.0f)), this.onResumePressed),
			this.createMenuItem(batchNode, "hud_replay_button", centre, this.onReplayPressed),
			this.createMenuItem(batchNode, "hud_quit_button", CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(HUD_MENU_BUTTON_SPACING, 0.0f)), this.onQuitPressed)
		});
	}

	public void closeGameMenu()
	{
		if (this.gameMenuNode_ != null)
		{
			this.hudNode_.removeChild(this.gameMenuNode_, true);
			this.gameMenuNode_ = null;
		}
	}

	private void onResumePressed(object sender)
	{
		this.playInterfaceSound();
		this.gameLayer_.resumeGame();
	}

	private void onReplayPressed(object sender)
	{
		this.playInterfaceSound();
		this.gameLayer_.replayGame();
	}

	private void onQuitPressed(object sender)
	{
		this.playInterfaceSound();
		this.gameLayer_.quitGame();
	}

	// END GAME MENU

	/// <summary>
	/// Picks the end of day message from the share of the level's reference honey made (0..1).
	/// </summary>
	public void setEndGameMessageForPerc(float perc)
	{
		string message;
		if (perc >= 1.0f)
		{
			message = "HIVE FULL!\nBEE LEADER!";
		}
		else if (perc >= 0.75f)
		{
			message = "GREAT WORK!\nALMOST FULL";
		}
		else if (perc >= 0.5f)
		{
			message = "GOOD WORK!\nHALF FULL";
		}
		else if (perc >= 0.25f)
		{
			message = "NOT BAD!\nKEEP BUZZING";
		}
		else
		{
			message = "THE HIVE\nIS HUNGRY!";
		}

		this.endGameMessage_ = string.Format("{0}\n{1}%", message, Mathf.RoundToInt(perc * 100.0f));
	}

	public void showEndGameHiveUnlockedMessage()
	{
		this.endGameHiveUnlocked_ = true;
	}

	public void openEndGameMenu()
	{
		if (this.endGameMenuNode_ != null)
		{
			return;
		}

		CCSpriteBatchNode batchNode;
		this.endGameMenuNode_ = this.createMenuNode(out batchNode);

		Vector2 centre = CGPointExtension.ccp(0.5f * this.screenSize_.width, 0.5f * this.screenSize_.height);

		CCSprite panel = CCSprite.spriteWithSpriteFrameName("hud_end_panel.png");
		panel.position = centre;
		batchNode.addChild(panel);

		if (this.endGameMessage_ != null)
		{
			CCLabelBMFont messageLabel = CCLabelBMFont.labelWithString(this.endGameMessage_, HUD_FONT_LARGE_NAME, 400.0f, CCTextAlignment.Center);
			messageLabel.position = CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(0.0f, HUD_MENU_BUTTON_SPACING));
			this.endGameMenuNode_.addChild(messageLabel);
		}

		if (this.endGameHiveUnlocked_)
		{
			CCSprite unlocked = CCSprite.spriteWithSpriteFrameName("hud_hive_unlocked.png");
			unlocked.position = CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(0.0f, 0.5f * HUD_MENU_BUTTON_SPACING));
			batchNode.addChild(unlocked);

			CCLabelBMFont unlockedLabel = CCLabelBMFont.labelWithString("NEXT HIVE\nUNLOCKED!", HUD_FONT_NAME, 400.0f, CCTextAlignment.Center);
			unlockedLabel.position = unlocked.position;
			this.endGameMenuNode_.addChild(unlockedLabel);
		}

		this.addMenu(this.endGameMenuNode_, new CCMenuItem[] {
			this.createMenuItem(batchNode, "hud_continue_button", CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(-HUD_MENU_BUTTON_SPACING, -HUD_MENU_BUTTON_SPACING)), this.onContinuePressed),
			this.createMenuItem(batchNode, "hud_replay_button", CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(0.0f, -HUD_MENU_BUTTON_SPACING)), this.onReplayPressed),
			this.createMenuItem(batchNode, "hud_quit_button", CGPointExtension.ccpAdd(centre, CGPointExtension.ccp(HUD_MENU_BUTTON_SPACING, -HUD_MENU_BUTTON_SPACING)), this.onQuitPressed)
		});
	}

	private void onContinuePressed(object sender)
	{
		this.playInterfaceSound();
		this.gameLayer_.finishGame();
	}
}
