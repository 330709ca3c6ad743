using UnityEngine;
using Cocos2D;

/// <summary>
/// The game's helpers: rotation conventions, nectar units, layout adjustments and the version.
/// </summary>
public static class BeeLeader
{
	/// <summary>
	/// Nectar is counted in whole droplets, this many to one unit of nectar.
	/// </summary>
	private const float BEELEADER_DROPLETS_PER_NECTAR = 100.0f;

	/// <summary>
	/// The iPhone layouts are made for a 480 point wide screen; an iPhone 5 is 568 wide.
	/// </summary>
	private const float BEELEADER_IPHONE5_LAYOUT_OFFSET = 0.5f * (568.0f - 480.0f);

	/// <summary>
	/// The large layouts are made for the iPad's 1024 point wide screen.
	/// </summary>
	public const float BEELEADER_OSX_ORIGINAL_LAYOUT_WIDTH = 1024.0f;

	/// <summary>
	/// Node rotations are clockwise degrees (cocos2d), world rotations counter-clockwise degrees;
	/// e.g. a node rotated by 30 faces -30 in the world.
	/// </summary>
	public static float NODE_TO_WORLD_ROTATION(float rotation)
	{
		return -rotation;
	}

	public static float WORLD_TO_NODE_ROTATION(float rotation)
	{
		return -rotation;
	}

	public static float NECTAR_TO_DROPLETS(float nectar)
	{
		return nectar * BEELEADER_DROPLETS_PER_NECTAR;
	}

	public static float DROPLETS_TO_NECTAR(float droplets)
	{
		return droplets / BEELEADER_DROPLETS_PER_NECTAR;
	}

	/// <summary>
	/// Centres an iPhone layout x on the wider iPhone 5 screen.
	/// </summary>
	public static float BEELEADER_IPHONE5_LAYOUT_ADJUST(float x)
	{
		return PlatformUtils.sharedInstance().isIPhone5 ? x + BEELEADER_IPHONE5_LAYOUT_OFFSET : x;
	}

	/// <summary>
	/// Centres an iPad layout x on a Mac window of any width.
	/// </summary>
	public static float BEELEADER_OSX_LAYOUT_ADJUST(float x)
	{
		if (PlatformUtils.sharedInstance().isOSX)
		{
			return x + 0.5f * (CCDirector.sharedDirector().winSize().width - BEELEADER_OSX_ORIGINAL_LAYOUT_WIDTH);
		}
		return x;
	}

	public static string BUNDLE_VERSION()
	{
		return Application.version;
	}
}

/// <summary>
/// The game's constants: physics step, gravity, colours and offsets of the menus and messages.
/// </summary>
public static class Constants
{
	// physics
	public const int PHYSICS_SYSTEM_TIMESTEPS_PER_SEC = 60;
	public const float PHYSICS_SYSTEM_FIXED_TIMESTEP = 1.0f / PHYSICS_SYSTEM_TIMESTEPS_PER_SEC;
	// physics units (32 pixels) per second squared, toward the planet's centre
	public const float BEELEADER_GRAVITY_MAGNITUDE = 10.0f;

	// menu backgrounds
	public static readonly ccColor4B BEELEADER_MENU_BG_COLOUR_TOP = new ccColor4B(74, 164, 230, 255);
	public static readonly ccColor4B BEELEADER_MENU_BG_COLOUR_BOTTOM = new ccColor4B(190, 230, 250, 255);
	public static readonly ccColor4B BEELEADER_MENU_CREDITS_BG_COLOUR_TOP = new ccColor4B(40, 60, 120, 255);
	public static readonly ccColor4B BEELEADER_MENU_CREDITS_BG_COLOUR_BOTTOM = new ccColor4B(120, 150, 210, 255);
	public static readonly ccColor4B BEELEADER_MENU_FLIGHT_LOG_BG_COLOUR_TOP = new ccColor4B(230, 150, 40, 255);
	public static readonly ccColor4B BEELEADER_MENU_FLIGHT_LOG_BG_COLOUR_BOTTOM = new ccColor4B(250, 220, 120, 255);
	public static readonly ccColor4B TRANSITION_BG_COLOUR = new ccColor4B(250, 200, 40, 255);

	// shadows
	public static readonly Vector2 BEELEADER_RANK_BEE_SHADOW_OFFSET = new Vector2(2.0f, -2.0f);
	public static readonly Vector2 BEELEADER_RANK_BEE_SHADOW_OFFSET_IPAD = new Vector2(4.0f, -4.0f);
	public static readonly Vector2 BEELEADER_TRANSITION_SHADOW_OFFSET_IPHONE = new Vector2(2.0f, -2.0f);
	public static readonly Vector2 BEELEADER_TRANSITION_SHADOW_OFFSET_IPAD = new Vector2(4.0f, -4.0f);

	// game messages, by GameMessageMode
	public static readonly ccColor3B BEELEADER_GAME_MESSAGE_COLOUR_NORMAL = new ccColor3B(255, 255, 255);
	public static readonly ccColor3B BEELEADER_GAME_MESSAGE_COLOUR_GOOD = new ccColor3B(255, 220, 0);
	public static readonly ccColor3B BEELEADER_GAME_MESSAGE_COLOUR_BAD = new ccColor3B(255, 70, 50);
	public static readonly ccColor3B BEELEADER_GAME_MESSAGE_COLOUR_INFO = new ccColor3B(150, 220, 255);
	public static readonly ccColor3B BEELEADER_GAME_MESSAGE_COLOUR_SPECIAL = new ccColor3B(255, 140, 255);
}
