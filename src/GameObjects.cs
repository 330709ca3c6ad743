/// <summary>
/// Classifies integer object type codes into inclusive blocks of one hundred, from flowers at 1 to
/// 99 up to animations at 800 to 899, plus unique objects at 1000 and above. Codes 0, negatives and
/// 900 to 999 match no predicate.
/// </summary>
public static class GameObjects
{
	public static bool IS_FLOWER(int type)
	{
		return type >= 1 && type <= 99;
	}
	
	public static bool IS_PICKUP(int type)
	{
		return type >= 100 && type <= 199;
	}
	
	public static bool IS_ENEMY(int type)
	{
		return type >= 200 && type <= 299;
	}
	
	public static bool IS_PROJECTILE(int type)
	{
		return type >= 300 && type <= 399;
	}
	
	public static bool IS_DESTRUCTABLE(int type)
	{
		return type >= 400 && type <= 499;
	}
	
	public static bool IS_DYNAMIC(int type)
	{
		return type >= 500 && type <= 599;
	}
	
	public static bool IS_STRUCTURE(int type)
	{
		return type >= 600 && type <= 699;
	}
	
	public static bool IS_EMITTER(int type)
	{
		return type >= 700 && type <= 799;
	}
	
	public static bool IS_ANIMATION(int type)
	{
		return type >= 800 && type <= 899;
	}
	
	public static bool IS_UNIQUE(int type)
	{
		return type >= 1000;
	}
}
