/*
 * Builds the single sprite that shows an animation object in the level. The sprite comes either
 * from a still frame named after imageName_ or from the first frame of animation_, which is then
 * played on it. Both init paths end in createAnimation: one reads the transform from a game-data
 * dictionary, the other takes it as explicit arguments. createAnimation stores the transform in
 * the static initBasic, then builds the sprite and adds it to the foreground batch node for its
 * texture. dealloc takes the sprite out of the scene again.
 */
using Cocos2D;
using Foundation;
using UnityEngine;

public class BLAnimation : BLGameObject
{
    protected CCSprite   sprite_;
        
    /// <summary>
    /// Shared by every instance; it only carries the transform from createAnimation into
    /// createAnimationScaleable within one call, so it holds whatever the most recently created
    /// animation used.
    /// </summary>
    static  GameObjectBasicData initBasic;
    
    
    #region Properties Accessors
    
    public CCSprite Sprite    { get { return sprite_; } }

    #endregion
        
    #region Constructor & Destructor methods
    
    protected override void initWithGameData(NSDictionary animationGameData)
    {
        base.initWithGameData(animationGameData);
        createAnimationWithGameData(animationGameData);
    }
    
    protected override void initWithType(int type, Vector2 position, float rotation, float scaleX, float scaleY)
    {
        base.initWithType(type, position, rotation, scaleX, scaleY);
        createAnimation(position, rotation, scaleX, scaleY);
    }
    
    public override void dealloc()
    {
        // The sprite is removed from its batch node, with cleanup, before the base teardown runs.
        sprite_.removeFromParentAndCleanup (true);
        base.dealloc();
    }
    
    #endregion

    #region Create
    public void createAnimationWithGameData(NSDictionary animationGameData) 
    {
        GameObjectBasicData loadedBasic = new GameObjectBasicData();
        // Position, rotation and scale are read from the dictionary into a fresh struct before
        // being handed to createAnimation.
        loadGameObjectSettingsFrom(animationGameData, ref loadedBasic, false);
        createAnimation(loadedBasic.position, loadedBasic.rotation, loadedBasic.scaleX, loadedBasic.scaleY); 
    }
    
    public void createAnimation(Vector2 position, float rotation, float scaleX, float scaleY)
    {
        priority_ = 1;
        
        initBasic.position = position;
        initBasic.rotation = rotation;
        initBasic.scaleX = scaleX;
        initBasic.scaleY = scaleY;

        // createSimpleAnimation runs before animation_ is read in createAnimationScaleable, so
        // whatever it sets up decides whether a still or an animated sprite is built.
        createSimpleAnimation();
        
        createAnimationScaleable();
    }

    void createAnimationScaleable()
    {
        // Create sprite
        if (animation_ == null)
        {
            sprite_ = CCSprite.spriteWithSpriteFrameName(string.Format("{0}.png", imageName_));
        }
        else
        {
            sprite_ = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation_.frames.objectAtIndex(0)).spriteFrame);
            playSimpleAnimationWithSprite(sprite_);
        }
        
        sprite_.position = initBasic.position;
        // The stored world rotation is converted to node rotation before it is applied.
        sprite_.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(initBasic.rotation);
        sprite_.scaleX = initBasic.scaleX;
        sprite_.scaleY = initBasic.scaleY;
        
        // The batch node is chosen by the sprite's texture, so the sprite must be created before
        // this lookup.
        CCSpriteBatchNode  batchNode = Level.currentLevel().getSpriteBatchNodeForTextureSpriteLayer(sprite_.texture, SpriteLayer.GameWorld_Foreground);
        batchNode.addChild(sprite_);
        
        
        ccMacros.CCLOG("Animation type %i created at %.2f,%.2f, scale:%.2f,%.2f", type_, initBasic.position.x, initBasic.position.y, initBasic.scaleX, initBasic.scaleY);
    }
    #endregion
}
