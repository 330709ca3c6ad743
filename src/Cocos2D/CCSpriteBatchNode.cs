/*
 * Groups sprites that share one texture atlas. The factories instantiate the node, create an atlas
 * for the texture with a capacity (29 by default) and allocate children and descendants arrays of
 * that size. Sprite children go through typed overloads; reorder and remove act only on sprites.
 * rebuildIndexInOrder and atlasIndexForChildAtZ compute atlas indices from a depth-first walk in
 * which children with negative z come before their parent and the rest after it.
 */
using System;
using System.Collections.Generic;
using ApplicationServices;
using UnityEngine;
using Foundation;

namespace Cocos2D
{
	public class CCSpriteBatchNode : CCNode
	{
		/// <summary>
		/// Capacity used by factories that are not given one. It sizes the atlas and the starting
		/// children and descendants arrays.
		/// </summary>
		const int DefaultCapacity 								=	29;
        
        [UnityEngine.SerializeField]
        protected CCTextureAtlas textureAtlas_;

		public CCTextureAtlas textureAtlas { 
			get { return textureAtlas_; }
            set { textureAtlas_ = value; }
        }
        
        protected ccBlendFunc blendFunc_;
        public ccBlendFunc BlendFunc {
            get { return blendFunc_; }
            set { blendFunc_ = value; }
        }
        
        /// <summary>
        /// Cleared along with the atlas quads by removeAllChildrenWithCleanup.
        /// </summary>
        protected NSArray descendants_;
        public NSArray descendants
        {
            get { return descendants_; }
        }

        #region Init
        // Factory method
        public static CCSpriteBatchNode batchNodeWithTexture(CCTexture2D tex)
        {
            return batchNodeWithTexture(tex, DefaultCapacity);
        }

		public static CCSpriteBatchNode batchNodeWithTexture(CCTexture2D tex, int capacity)
        {
			CCSpriteBatchNode sprite = GameObjectExtension.Instantiate<CCSpriteBatchNode>();
			sprite.initWithTexture(tex, capacity);
			return sprite;
        }

		public static CCSpriteBatchNode batchNodeWithFile(string fileImage)
        {
			return batchNodeWithFile(fileImage, DefaultCapacity);
        }

        public static CCSpriteBatchNode batchNodeWithFile(string fileImage, int capacity)
        {
			CCSpriteBatchNode sprite = GameObjectExtension.Instantiate<CCSpriteBatchNode>();
			sprite.initWithFile(fileImage, capacity);
			return sprite;
        }

        /// <summary>
        /// Each call builds a fresh atlas and fresh children_ and descendants_ arrays, replacing
        /// any earlier ones.
        /// </summary>
        protected void initWithTexture(CCTexture2D tex, int capacity)
        {
            textureAtlas_ = new CCTextureAtlas();
			textureAtlas_.initWithTexture(tex, capacity);

			updateBlendFunc();
			
			children_ = NSArray.arrayWithCapacity(capacity);
			descendants_ = NSArray.arrayWithCapacity(capacity);
        }

		/// <summary>
		/// Names the GameObject after the file without its extension, then initialises with the
		/// texture from the shared cache.
		/// </summary>
		void initWithFile(string fileImage, int capacity)
        {
			// Set name of GameObject for easier debugging
			name = string.Format("{0} ({1})", this.GetType().Name, fileImage.stringByDeletingPathExtension());
			initWithTexture(CCTextureCache.sharedTextureCache().addImage(fileImage), capacity);
        }
        #endregion

        public override string description()
        {
            return String.Format("<{0} = {1} | Tag = {2}>", typeof(CCSpriteBatchNode), this, tag_);
        }
		
		void addChild(CCSprite child, int z, int aTag)
		{
			base.addChild(child, z, aTag);
		}

		public override void addChild(CCNode child, int z, int aTag)
		{
			if (child is CCSprite) {
				// The sprite overload just forwards to CCNode.addChild.
				addChild((CCSprite) child, z, aTag);
			}else{
				base.addChild(child, z, aTag);
			}
		}

		void reorderChild(CCSprite child, int z)
		{
			if (z == child.zOrder)
				return;

			base.reorderChild(child, z);
		}
		
        /// <summary>
        /// Only sprites are reordered, and a z equal to the current one is a no-op. Other node
        /// types are passed over and keep their z order.
        /// </summary>
        public override void reorderChild(CCNode child, int z)
        {
			if (child is CCSprite) {
				reorderChild((CCSprite) child, z);
			}
        }

		
		void removeChild(CCSprite sprite, bool doCleanup)
		{
			// A null sprite returns without any change.
			if (sprite == null)
				return;
			
			base.removeChild(sprite, doCleanup);
        }
		
		/// <summary>
		/// A null or non-sprite node does not match the type test, so nothing is removed.
		/// </summary>
		public override void removeChild(CCNode child, bool doCleanup)
		{
			if (child is CCSprite) {
				removeChild((CCSprite)child, doCleanup);
			}
		}

        /// <summary>
        /// Removes the child at index in children_. The element must be a CCSprite or the cast
        /// throws.
        /// </summary>
        public void removeChildAtIndex(int index, bool doCleanup)
        {
			removeChild((CCSprite)children_.objectAtIndex(index), doCleanup);
        }

        // override removeAllChildrenWithCleanup
        public override void removeAllChildrenWithCleanup(bool doCleanup)
        {
            base.removeAllChildrenWithCleanup(doCleanup);

            // After CCNode removes the children, the descendants list and every atlas quad are
            // cleared as well.
            descendants_.removeAllObjects();
			textureAtlas_.removeAllQuads();
        }
		
		/// <summary>
		/// Runs only when reordering is flagged. With at least one child, each child sorts its own
		/// subtree first, then the children are walked in order with an index counter that starts
		/// at 0. The flag is cleared and z orders are updated even when there are no children.
		/// </summary>
		public override void sortAllChildren()
		{	
			if (isReorderChildDirty_) {
				NSArray childrenArray = children;
				
				if ((childrenArray.count() > 0)) {
					foreach(CCNode child in children) {
						child.sortAllChildren();
					}
					
					// Update index of each sprite
					uint curIndex = 0;
					foreach(CCNode child in children_) {
						if (child is CCSprite)
							updateAtlasIndex((CCSprite)child, ref curIndex);
					}
				}
				isReorderChildDirty_=false;
				updateZOrderOfChildren();
			}
		}
		
		private void updateAtlasIndex(CCSprite sprite, ref uint curIndex)
		{
		}

		private void swap(int oldIndex, int newIndex) {
			NSArray array = descendants_;

			List<ccV3F_C4B_T2F_Quad> quads = textureAtlas_.quads;
			
			System.Object tempItem = array[oldIndex];
			ccV3F_C4B_T2F_Quad tempItemQuad = quads[oldIndex];

			//update the index of other swapped item
			((CCSprite)array[newIndex]).atlasIndex=oldIndex;			

			array[oldIndex]=array[newIndex];
			quads[oldIndex]=quads[newIndex];

			array[newIndex]=tempItem;
			quads[newIndex]=tempItemQuad;
		}

		/// <summary>
		/// Sets or clears the flag that sortAllChildren checks before doing any work.
		/// </summary>
		public void reorderBatch(bool reorder)
		{
            isReorderChildDirty_ = reorder;
		}

		private void increaseAtlasCapacity()
		{
			int newCapacity = (textureAtlas_.capacity + 1) * 4 / 3;

			ccMacros.CCLOG(string.Format("cocos2d: CCSpriteBatchNode: resizing TextureAtlas capacity from [{0}] to [{1}].", textureAtlas_.capacity, newCapacity));
			
			if (!textureAtlas_.resizeCapacity(newCapacity))
			{
				// serious problems
				ccMacros.CCLOGWARN("cocos2d: WARNING: Not enough memory to resize the atlas");
			}
		}
		
		/// <summary>
		/// Assigns atlasIndex depth-first: negative-z children first, then the node itself unless
		/// it is the batch node, then non-negative children. It returns the next free index.
		/// Example: sprite P with children at z -1 and z 1, starting at 0, gives the z -1 child 0,
		/// P 1, the z 1 child 2, and returns 3.
		/// </summary>
		public int rebuildIndexInOrder(CCSprite node, int index)
		{
			foreach (CCSprite child in node.children)
			{
				if (child.zOrder < 0)
					index = rebuildIndexInOrder(child, index);
			}
			
			// ignore self (batch node)
			if (node != this)
			{
				node.atlasIndex = index;
				index++;
			}

			foreach (CCSprite child in node.children)
			{
				if (child.zOrder >= 0)
					index = rebuildIndexInOrder(child, index);
			}
			
			return index;
		}

		/// <summary>
		/// Follows the last child down until a sprite has no children and returns that sprite's
		/// atlasIndex.
		/// </summary>
		private int highestAtlasIndexInChild(CCSprite sprite)
		{
			NSArray array = sprite.children;
			int count = array.count();
			if( count == 0 )
				return sprite.atlasIndex;
			else
				return highestAtlasIndexInChild((CCSprite)array.lastObject());
		}

		/// <summary>
		/// Follows the first child down until a sprite has no children and returns that sprite's
		/// atlasIndex.
		/// </summary>
		private int lowestAtlasIndexInChild(CCSprite sprite)
		{
			NSArray array = sprite.children;
			int count = array.count();
			if( count == 0 )
				return sprite.atlasIndex;
			else
				return lowestAtlasIndexInChild((CCSprite)array.objectAtIndex(0));
		}

		/// <summary>
		/// Picks an atlas index for a sprite with z among its siblings; the sprite must already
		/// have a parent. A direct child of the batch node goes at 0 when first, otherwise right
		/// after the previous sibling's last descendant. Under a sprite parent at index 5, a first
		/// child goes at 5 for negative z and at 6 otherwise. A later child follows the previous
		/// sibling's subtree when both lie on the same side of zero, and otherwise goes right after
		/// the parent.
		/// </summary>
		public int atlasIndexForChildAtZ(CCSprite sprite, int z)
		{
			NSArray brothers = sprite.parent.children;
			int childIndex = brothers.indexOfObject(sprite);
			bool ignoreParent = sprite.parent == this;
			CCSprite previous = null;
			if (childIndex > 0)
				previous = (CCSprite)brothers.objectAtIndex(childIndex-1);
			
			// first child of the sprite sheet
			if( ignoreParent ) {
				if( childIndex == 0 )
					return 0;
				else
					return highestAtlasIndexInChild(previous) + 1;
			}
			
			// parent is a CCSprite, so, it must be taken into account
			// first child of an CCSprite ?
			if( childIndex == 0) {
				CCSprite p = (CCSprite)sprite.parent;
				
				// less than parent and brothers
				if( z < 0 )
					return p.atlasIndex;
				else
					return p.atlasIndex+1;
			} else {				
				// previous & sprite belong to the same branch
				if( (previous.zOrder < 0 && z<0 ) || (previous.zOrder >= 0 && z >= 0) )
					return highestAtlasIndexInChild(previous)+1;
				
				// else (previous < 0 and sprite >= 0 )
				CCSprite p = (CCSprite)sprite.parent;
				return p.atlasIndex + 1;
			}
		}
		private void updateBlendFunc()
		{
    	}

		#region CCTextureProtocol

		/// <summary>
		/// Reads and writes the atlas texture, so initWithTexture must have created the atlas
		/// first.
		/// </summary>
		public CCTexture2D texture {
            get { return textureAtlas.texture; }
            set
            {
                textureAtlas_.texture = value;
                updateBlendFunc();
            }
        }

		#endregion
		
	    private CCSpriteBatchNode addSpriteWithoutQuad(CCSprite child, int z, int aTag)
	    {
			//quad index is Z
			child.atlasIndex = z;

			int i = 0;
			foreach (CCSprite node in descendants_)
			{
    	        if (node.atlasIndex >= z)
    	            break;
                i++;
			}
			
			descendants_.insertObject(child, i);
			
			base.addChild(child, z, aTag);
			
			reorderBatch(false);
			
			return this;
	    }
    }

}
