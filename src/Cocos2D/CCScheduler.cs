/*
 * Declares CCScheduler as an NSObject subclass with only a parameterless constructor.
 */
namespace Cocos2D
{
    public class CCScheduler : Foundation.NSObject
    {
        public CCScheduler ()
        {
        }
    }
}
