/*
 * Declares CCTimer as an NSObject subclass with only a parameterless constructor.
 */
namespace Cocos2D
{
    public class CCTimer : Foundation.NSObject
    {
        public CCTimer ()
        {
        }
    }
}
