/*
 * Declares a scene subclass that adds nothing to CCScene.
 */
using Cocos2D;
namespace Cocos2D
{
	public class CCTransitionScene : CCScene
	{
	}
}
