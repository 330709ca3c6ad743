using Foundation;

namespace Foundation
{
    /// <summary>
    /// Empty NSCoder subclass with no members.
    /// </summary>
    public class NSKeyedArchiver:NSCoder
    {
    }
}
