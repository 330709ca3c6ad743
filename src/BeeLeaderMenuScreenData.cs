/*
 * Holds the settings of one menu screen: a name, an angle, three scene nodes, a pair of gradient
 * colours, a level count and three level menu items. It has no logic; every property is a plain
 * get/set over a protected field with no checks, so nulls and any values are stored as given.
 */
using Cocos2D;

public class BeeLeaderMenuScreenData
{
	protected string name;
	protected float angle;
	protected CCNode baseNode;
	protected CCNode centreNode;
	protected CCNode screenNode;
	protected ccColor4B bgGradientTop;
	protected ccColor4B bgGradientBottom;
	/// <summary>
	/// Unsigned, so it cannot hold a negative count; nothing here ties it to the three menu items.
	/// </summary>
	protected uint levelCount;
	protected FLMenuItem levelMenuItemA;
	protected FLMenuItem levelMenuItemB;
	protected FLMenuItem levelMenuItemC;
	
	public string Name
	{
		get { return name; }
		set { name = value; }
	}
	
	public float Angle
	{
		get { return angle; }
		set { angle = value; }
	}
	
	public CCNode BaseNode
	{
		get { return baseNode; }
		set { baseNode = value; }
	}
	
	public CCNode CentreNode
	{
		get { return centreNode; }
		set { centreNode = value; }
	}
	
	public CCNode ScreenNode
	{
		get { return screenNode; }
		set { screenNode = value; }
	}
	
	public ccColor4B BgGradientTop
	{
		get { return bgGradientTop; }
		set { bgGradientTop = value; }
	}
	
	public ccColor4B BgGradientBottom
	{
		get { return bgGradientBottom; }
		set { bgGradientBottom = value; }
	}
	
	public uint LevelCount
	{
		get { return levelCount; }
		set { levelCount = value; }
	}
	
	public FLMenuItem LevelMenuItemA
	{
		get { return levelMenuItemA; }
		set { levelMenuItemA = value; }
	}
	
	public FLMenuItem LevelMenuItemB
	{
		get { return levelMenuItemB; }
		set { levelMenuItemB = value; }
	}
	
	public FLMenuItem LevelMenuItemC
	{
		get { return levelMenuItemC; }
		set { levelMenuItemC = value; }
	}
}
