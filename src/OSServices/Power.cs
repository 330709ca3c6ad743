/*
 * Declares an empty Power class with no members at all.
 */
namespace OSServices
{
	public class Power
	{
	}
}
