/// GameTypes
///
/// The game's enums and constant holders. Where the code names one concept in several ways, one
/// holder carries the values and the other names point at it.

/// <summary>
/// Object type ids, the "type" number of the object data. Blocks of 100 per category as GameObjects
/// tests them; ids of 1000 and above are unique objects and the factory fixes those it makes.
/// </summary>
public static class GameObjectType
{
	// destructables (400-499)
	public const int Destructable_Type_RockRound_Scaleable = 400;
	public const int Destructable_Type_RockSquare_Scaleable = 401;
	public const int Destructable_Type_RockA_Scaleable = 402;
	public const int Destructable_Type_MetalAntennaTriangle = 410;
	public const int Destructable_Type_MetalAntennaRound = 411;
	public const int Destructable_Type_ComputerSquareScreen = 412;
	public const int Destructable_Type_MetalBarrelUpright = 413;
	public const int Destructable_Type_MetalBarrelOnSide = 414;
	public const int Destructable_Type_Traffic_Light = 415;
	public const int Destructable_Type_Streetlight = 416;

	// unique objects, as GameObjectFactory makes them
	public const int Crane_Type_Default = 1003;
}

/// <summary>
/// Projectile (300-399) and raft type ids.
/// </summary>
public static class BLGameObjectTypes
{
	public const int BLProjectileTypeRadynic = 300;
	public const int BLProjectileTypeLighting = 301;
	public const int BLProjectileTypeSnail = 302;
	public const int BLProjectileTypeStone = 303;
	public const int BLProjectileTypeAsteroid = 304;
	public const int BLProjectileTypeBossDotsPre = 305;
	public const int BLRaftTypeWooden = 1007;
}

/// <summary>
/// Rotator type ids.
/// </summary>
public enum BLGameObjectType
{
	GameObjectTypeWindTurbine = 1001,
	GameObjectTypeWindTurbineBase = 1004,
	GameObjectTypeWaterTowerTurbine = 1050,
	GameObjectTypeWoodCross = 1051,
}

/// <summary>
/// Pickup type ids (100-199).
/// </summary>
public enum BLPickupType
{
	BL_PICKUP_TYPE_GENERIC = 100,
	BL_PICKUP_TYPE_GENERIC_LIFE = 101,
	BL_PICKUP_TYPE_GENERIC_NECTAR = 102,
	BL_PICKUP_TYPE_GENERIC_HONEY = 103,
	BL_PICKUP_TYPE_GENERIC_TIME = 104,
	BL_PICKUP_TYPE_GENERIC_BUDDY = 105,
	BL_PICKUP_TYPE_DESTROYABLE_NECTAR = 110,
	BL_PICKUP_TYPE_DESTROYABLE_HONEY = 111,
	BL_PICKUP_TYPE_DESTROYABLE_GEM_COCOON = 112,
	BL_PICKUP_TYPE_DESTROYABLE_STICK = 113,
	BL_PICKUP_TYPE_MOVING_PLATFORM_LOCK = 120,
	BL_PICKUP_TYPE_MOVING_PLATFORM_UNLOCK = 121,
	BL_PICKUP_TYPE_DYNAMIC_EXPLODING_SEED_BOX = 130,
	BL_PICKUP_TYPE_DYNAMIC_DISCOVERY_TOME = 131,
}

/// <summary>
/// Sprite layers of the level, the layer numbers Level.getSpriteBatchNodeForTextureSpriteLayer and
/// getSpriteLayerNode take: 0 and 1 behind the ground, 2 and 3 in front of it, 4 in front of
/// everything.
/// </summary>
public static class SpriteLayer
{
	public const int General_0 = 0;
	public const int GameWorld_Background = 1;
	public const int GameWorld_Foreground = 3;
}

public static class SPRITE_LAYER
{
	public const int LAYER_GENERAL_0 = SpriteLayer.General_0;
}

public static class BLGameObjectLayer
{
	public const int BLGameObjectLayerForeground3 = SpriteLayer.GameWorld_Foreground;
}

/// <summary>
/// PhysicsSystemBinding.type values, as GameContactListener tells them apart.
/// </summary>
public static class PhysicsSystemBindingType
{
	public const uint HiveSensor = 2;
	public const uint HideSensor = 3;
	/// <summary>A destructable game object; the contact listener damages it by impulse.</summary>
	public const uint GameObject = 10;
	public const uint Projectile = 12;
}

public enum GameEntityType : uint
{
	GET_PROJECTILE_BASE = PhysicsSystemBindingType.Projectile,
}

/// <summary>
/// The game sensors' binding types.
/// </summary>
public enum BeeLeaderPhysicsCollisionCategory : uint
{
	Category_GameSensor3 = PhysicsSystemBindingType.HiveSensor,
	Category_GameSensor4 = PhysicsSystemBindingType.HideSensor,
}

/// <summary>
/// Fixture category bits. GameContactListener fixes 8 (the player's sensor) and 8192 (projectiles);
/// the other objects use: 1 level geometry and level objects, 2 the player, 32 hide clouds, 64 clouds,
/// 128 enemies, 256 flowers, 512 pickups, 1024 and 2048 destructables, 4096 wheels, 32768 enemy vision.
/// </summary>
public enum ContactCategoryBits : ushort
{
	CCB_LEVEL = 0x0001,
	CCB_BEE_LEADER = 0x0002,
	CCB_WALL = 0x0004,
	CCB_WATER = 0x0010,
	CCB_PROJECTILE = 0x2000,
	CCB_RAFT = 0x4000,
	// level geometry is what stops projectiles
	CCB_SHIELD = CCB_LEVEL,
}

/// <summary>
/// Fixture mask bits: the category bits a fixture collides with.
/// </summary>
public enum ContactMaskBits : ushort
{
	CMB_BEE_LEADER = (ushort)ContactCategoryBits.CCB_BEE_LEADER,
	CMB_WALL = (ushort)ContactCategoryBits.CCB_WALL,
	CMB_WATER = (ushort)ContactCategoryBits.CCB_WATER,
	CMB_RAFT = (ushort)ContactCategoryBits.CCB_RAFT,
	CMB_SHIELD = (ushort)ContactCategoryBits.CCB_SHIELD,
	// what the level objects collide with (32531)
	CMB_LEVEL = 0x7F13,
}

/// <summary>
/// Fixture group indices. In group 0 the category and mask bits decide; a group written as ~n never
/// collides with itself. The player is group -1 (~0), which GameContactListener fixes; projectiles
/// (~1) share the enemies' group -2.
/// </summary>
public enum ContactFilterBits : short
{
	CFB_LEVEL = 0,
	CFB_PROJECTILE = 1,
	CFB_RAFT = 0,
}

public enum CollisionType : short
{
	CollisionTypeLevelGeometry = (short)ContactFilterBits.CFB_LEVEL,
}

public enum CollisionCategory : ushort
{
	CollisionCategoryLevelGeometry = (ushort)ContactCategoryBits.CCB_LEVEL,
	CollisionCategoryAll = 0xFFFF,
}

/// <summary>
/// The fixture "type" number of the object data; circle, edge, polygon and chain follow Box2D's
/// shape order.
/// </summary>
public enum BeeLeaderShapeType
{
	shape_circle = 0,
	shape_edge = 1,
	shape_polygon = 2,
	shape_chain = 3,
	shape_box = 4,
}

public enum FixtureType
{
	FixtureTypePolygon = (int)BeeLeaderShapeType.shape_polygon,
	FixtureTypeChain = (int)BeeLeaderShapeType.shape_chain,
}

/// <summary>
/// The stored game controls preference (ApplicationPreferences.gameControls).
/// </summary>
public enum BeeLeaderGameControlType
{
	GameControlType_Tilt_Down = ApplicationPreferences.PREF_GAME_CONTROLS_TILT_HORIZONTAL,
	GameControlType_Tilt_LowerRight = ApplicationPreferences.PREF_GAME_CONTROLS_TILT_SITTING,
	GameControlType_Tilt_Right = ApplicationPreferences.PREF_GAME_CONTROLS_TILT_VERTICAL,
	GameControlType_Tilt_UpperRight = ApplicationPreferences.PREF_GAME_CONTROLS_TILT_LAYING,
	GameControlType_Joystick_LowerLeft = ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_LEFT,
	GameControlType_Joystick_LowerRight = ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_RIGHT,
	GameControlType_Joystick_Free = ApplicationPreferences.PREF_GAME_CONTROLS_JOYSTICK_RELATIVE,
	GameControlType_Tap = ApplicationPreferences.PREF_GAME_CONTROLS_TOUCH,
}

/// <summary>
/// Unity layers of the game scene; the world camera renders only the game layer.
/// </summary>
public enum BeeLeaderLayer
{
	HUD = 0,
	Game = 8,
}

public enum TimeState
{
	Day,
	Night,
}

public enum LinearPathMode
{
	LinearPathModeNormalOpen,
	LinearPathModeNormalClosed,
	LinearPathModeAutoClose,
	LinearPathModePingPong,
}

public enum SimpleEffectorForceMode
{
	SimpleEffectorForceModeExplicit,
	SimpleEffectorForceModeGravityRelative,
	SimpleEffectorForceModeRepel,
	SimpleEffectorForceModeAttract,
}

/// <summary>
/// Dynamic messages keep out of each other's way (stacking); static ones do not.
/// </summary>
public enum GameMessageType
{
	Static,
	Dynamic,
}

public enum GameMessageMode
{
	Normal,
	Good,
	Bad,
	Info,
	Special,
	Count,
}

public enum GameMessageInfo
{
	PlayerNectar,
	PlayerNectarBonus,
	PlayerNectarPenalty,
	PlayerNectarMilestone,
	PlayerHoneyBonus,
	PlayerTimeBonus,
	PlayerTimePenalty,
	PlayerTimeInfo,
	PlayerFlowerBonus,
	PlayerBuddyBonus,
	PlayerFlowersVisited,
	PlayerBuddiesFound,
	PlayerDistanceTravelled,
	PlayerHighScore,
	HiveHoney,
	HiveHoneyBonus,
	HiveHoneyMilestone,
	BuddyMessage,
	BuddyMessageSecondary,
}

/// <summary>
/// Where a message sits around its target; Count stands for "none" and forces a re-alignment.
/// </summary>
public enum GameMessageLocation
{
	Centred,
	Top,
	TopRight,
	Right,
	BottomRight,
	Bottom,
	BottomLeft,
	Left,
	TopLeft,
	Count,
}
