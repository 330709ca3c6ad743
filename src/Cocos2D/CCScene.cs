using UnityEngine;
using ApplicationServices;

namespace Cocos2D
{
    /// <summary>
    /// CCScene is a subclass of CCNode that is used only as an abstract concept.
    /// 
    /// A CCScene only contains 2 direct children: a CCLayer and another node.
    /// Scene is the second level in the Director/Scene/Layer hierarchy.
    /// CCScene has no visual representation, so no "game objects".
    /// Apart from its own version of constructor, destructor and static self-allocate method,
    /// CCScene has no special methods of its own.
    /// </summary>
	public class CCScene : CCNode
    {
        public CCScene()
        {
        }

        // Factory method
        public static CCScene node()
        {
            return GameObjectExtension.Instantiate<CCScene>();
        }

        /// <summary>
        /// Sizes the scene to the director's window and sets a centred anchor, so every scene
        /// starts out covering the whole window.
        /// </summary>
        protected override void init()
        {
            base.init();

            CGSize s = CCDirector.sharedDirector().winSize();
            this.ignoreAnchorPointForPosition = true;
            base.anchorPoint = CGPointExtension.ccp(0.5f, 0.5f);
            this.setContentSize(s);

			// The "Scene" object is parented under ParentAnchor and survives scene loads, so it
			// outlives any single level.
			GameObject sceneObj 	= GameObjectExtension.ParentTo(ParentAnchor, "Scene");
			// These objects can not be destroyed between scenes.
			GameObject.DontDestroyOnLoad(sceneObj);
        }
    }
}
