/*
 * Declares CCTimerTargetSelector as a CCTimer subclass with only a parameterless constructor.
 */
namespace Cocos2D
{
    public class CCTimerTargetSelector : CCTimer
    {
        public CCTimerTargetSelector ()
        {
        }
    }
}
