/*
 * A sprite node that draws through a tk2d sprite component on its own GameObject. Every factory
 * first creates the object with GameObjectExtension.Instantiate and then runs an initWith* method.
 * All of these end in initWithTexture(texture, rect, rotated), which makes sure the tk2d sprite
 * exists, assigns the texture and calls setTextureRect. setTextureRect derives the content size,
 * the offset, the rotation and drawOffset, and drawOffset positions the GameObject.
 * setDisplayFrame later swaps the frame, texture and tk2d sprite entry, and colour and opacity are
 * combined onto the tk2d sprite. Child overrides track hasChildren_, and an insertion sort orders
 * children by z.
 */
using System;
using ApplicationServices;
using UnityEngine;
using Foundation;

namespace Cocos2D
{
	public class CCSprite : CCNode, GameMessagePositionProtocol, CCRGBAProtocol, CCBlendProtocol, CCTextureProtocol
	{
		/* A single un-initialized value for the atlasIndex_ */
		const uint CCSpriteIndexNotInitialized						= 0xffffffff;
		/// <summary>
		/// Shared fallback texture, loaded once by the static constructor. initTk2dSprite uses it
		/// when no texture is given.
		/// </summary>
		private static CCTexture2D blank1x1;
		
		/*
		 * Tk2d Sprite component that is rendered on screen.
		 */
		protected tk2dSpriteRef tk2dSpriteRef_;
		
		/// <summary>
		/// Entry name looked up by setTk2dTexture. It comes from the frame name in
		/// initWithSpriteFrameName, or from the texture path when still null at initTk2dSprite.
		/// </summary>
		private string tk2dSpriteName{get;set;}
		/// <summary>
		/// Last frame given to setDisplayFrame and returned by displayFrame; it is null until then.
		/// </summary>
		private CCSpriteFrame currFrame;
		/// <summary>
		/// Set while the tk2d sprite was built from the fallback texture or a path-derived name.
		/// The next setDisplayFrame then reselects the entry in the frame texture's collection and
		/// clears this flag.
		/// </summary>
		private bool usingDefaultSprite = false;

		public CCSprite ()
		{
		}
		
		/// <summary>
		/// Runs once before CCSprite is first used, so the shared texture cache is consulted at
		/// that point.
		/// </summary>
		static CCSprite ()
		{
			blank1x1		= CCTextureCache.sharedTextureCache().addImage("RDI/blank1x1.png");
		}
		
		/// <summary>
		/// Does nothing once a name, a reference and a tk2d sprite all exist. Otherwise it fills in
		/// only the missing pieces in order: texture, name, reference wrapper, then a component
		/// built from the collection cached for the texture with sprite id 0.
		/// </summary>
		protected void initTk2dSprite(CCTexture2D tex = null)
		{
			// Check if already contains Sprite
			if (tk2dSpriteName != null && tk2dSpriteRef_ != null &&
				tk2dSpriteRef_.tk2dSprite != null)
				return;
			
			if (tex == null)
			{
				tex = blank1x1;
				usingDefaultSprite = true;
			}
			// A null name means no frame name was set beforehand, so the texture path becomes the
			// lookup name.
			if (tk2dSpriteName == null)
			{
				tk2dSpriteName = tex.Path;
				usingDefaultSprite = true;
			}
			
			if (tk2dSpriteRef_ == null) {
				tk2dSpriteRef_ = new tk2dSpriteRef(gameObject);
			}
			
			if (tk2dSpriteRef_.tk2dSprite == null) {
				// Retrieve proper Sprite Collection
				tk2dSpriteCollectionData collection = tk2dSpriteDataCache.Instance.Get(tex);
				// Create new sprite
				tk2dSpriteRef_.tk2dSprite = tk2dSprite.AddComponent(gameObject, collection, 0);
			}
		}

		/// <summary>
		/// Switches the existing tk2d sprite to the collection cached for the texture and picks the
		/// entry named tk2dSpriteName. tk2dSpriteRef_ is dereferenced, so initTk2dSprite must have
		/// run first.
		/// </summary>
		protected void setTk2dTexture(CCTexture2D texture)
		{
			// Retrieve proper Sprite Collection
			tk2dSpriteCollectionData collection = tk2dSpriteDataCache.Instance.Get(texture);
			// Only works iff "Fixed aspect ratio" was ticked in sprite properties
			tk2dSpriteRef_.tk2dSprite.SetSprite(collection, collection.GetSpriteIdByName(tk2dSpriteName));
		}
		
		private Vector2 drawOffset_ = CGGeometry.CGPointZero;
		/// <summary>
		/// Local offset of the sprite's GameObject, set by setTextureRect from the frame offset. An
		/// unchanged value skips the transform write; otherwise x and y go into localPosition and z
		/// is kept.
		/// </summary>
		public Vector2 drawOffset
		{
			get { return drawOffset_; }
			
			set {
				if (drawOffset_ != value)
				{
					drawOffset_ = value;
					// Update the components position
					transform.localPosition = new Vector3(
						drawOffset.x,
						drawOffset.y, 
						transform.localPosition.z);
				}
			}
		}
		
		/// <summary>
		/// When the anchor point is honoured, the GameObject sits at the centre of the content size
		/// plus drawOffset. For example, content 64x32 with offset (2,0) gives local (34,16).
		/// Otherwise CCNode places it.
		/// </summary>
		protected override void updateThisGameObjectPosition()
		{
			if (!this.ignoreAnchorPointForPosition)
			{
				transform.localPosition = new Vector3(
					this.contentSize_.width / 2 + drawOffset.x,
					this.contentSize_.height / 2 + drawOffset.y, 
					transform.localPosition.z);
			}
			else
			{
				base.updateThisGameObjectPosition();
			}
		}
		
		/// <summary>
		/// With tintAll false, the colour is applied only when a renderer exists and reports itself
		/// visible.
		/// </summary>
		public void Tint(ccColor3B colour, bool tintAll)
		{
			// Only Tint if touched
			if (tintAll || (renderer != null && renderer.isVisible))
			{
				this.color = colour;
			}
		}
		
		/// <summary>
		/// Sends the tk2d mesh data to the GPU. The false argument keeps the mesh readable on the
		/// CPU. It returns quietly when the filter or the mesh is missing.
		/// </summary>
		public void uploadToGFXCard()
		{
			MeshFilter meshFilter = tk2dSpriteRef_.filter;
			if (meshFilter == null)
				return;
			
			Mesh mesh = meshFilter.mesh;
			if (mesh == null)
				return;
			
			mesh.UploadMeshData(false);
		}
		
        /// whether or not the Sprite needs to be updated in the Atlas
        protected bool dirty_;
        /// <summary>
        /// When true, updateTransform recomputes shouldBeHidden_ and clears both dirty flags.
        /// </summary>
        public bool Dirty {
            get { return dirty_; }
            set { dirty_ = value; }
        }
		
		/// <summary>
		/// Cleared together with dirty_ in initWithTexture and updateTransform.
		/// </summary>
		protected bool recursiveDirty_;					// Subchildren needs to be updated
		
		// index of texture in atlas
        [UnityEngine.SerializeField]
        protected int atlasIndex_;
        /// <summary>
        /// Position of the sprite in a batch node's ordering. CCSpriteBatchNode.rebuildIndexInOrder
        /// writes it.
        /// </summary>
        public int atlasIndex {
            get { return atlasIndex_; }
            set { atlasIndex_ = value; }
        }
        
        // Properties
		public Rect TextureRect
		{
			get { return rect_;}
		}

		public bool TextureRectRotated
		{
			get{ return rectRotated_;}
		}

		/// <summary>
		/// A rotated rect turns the sprite by -90 degrees, so a horizontal flip on screen maps to
		/// the tk2d Y flip. A real change reruns setTextureRect so the sign of the offset follows
		/// the flip.
		/// </summary>
		public bool FlipX {
			get
			{
				if (TextureRectRotated) 
				{ 
					return tk2dSpriteRef_.tk2dSprite.FlipY; 
				} 
				else 
				{ 
					return tk2dSpriteRef_.tk2dSprite.FlipX; 
				} 
			}
			set 
			{ 
				if (TextureRectRotated) 
				{ 
					if (tk2dSpriteRef_.tk2dSprite.FlipY != value) 
					{
						tk2dSpriteRef_.tk2dSprite.FlipY = value;
						setTextureRect(rect_, rectRotated_, contentSize_);					
					} 
				} 
				else 
				{ 
					if (tk2dSpriteRef_.tk2dSprite.FlipX != value)
					{
						tk2dSpriteRef_.tk2dSprite.FlipX = value;
						setTextureRect(rect_, rectRotated_, contentSize_);					
					}
				} 
			}
			
		}

		/// <summary>
		/// Mirror of FlipX: a rotated rect maps a vertical flip to the tk2d X flip. A change reruns
		/// setTextureRect.
		/// </summary>
		public bool FlipY {
			get 
			{
				if (TextureRectRotated) 
				{ 
					return tk2dSpriteRef_.tk2dSprite.FlipX; 
				} 
				else 
				{ 
					return tk2dSpriteRef_.tk2dSprite.FlipY; 
				} 
			}
			set
			{
				if (TextureRectRotated) 
				{ 
					if (tk2dSpriteRef_.tk2dSprite.FlipX != value) 
					{
						tk2dSpriteRef_.tk2dSprite.FlipX = value;
						setTextureRect(rect_, rectRotated_, contentSize_);
					} 
				} 
				else 
				{ 
					if (tk2dSpriteRef_.tk2dSprite.FlipY != value)
					{
						tk2dSpriteRef_.tk2dSprite.FlipY = value;
						setTextureRect(rect_, rectRotated_, contentSize_);
					}
				} 
			}
		}

        [UnityEngine.SerializeField]
        protected CCTextureAtlas textureAtlas_;
        public CCTextureAtlas TextureAtlas {
			get { return textureAtlas_; }
			set { textureAtlas_ = value; }
		}
        
        [UnityEngine.SerializeField]
        protected bool hasChildren_;					// Does this Sprite have children?
        [UnityEngine.SerializeField]
        protected bool shouldBeHidden_;					// Should not be drawn because one of the ancestors is not visible

		[UnityEngine.SerializeField]
		protected byte opacity_ = 255;
		/// <summary>
		/// Ranges 0 to 255 and starts fully opaque. Setting the same value is ignored; any other
		/// value recomputes the tk2d colour.
		/// </summary>
		public byte opacity {
			get { return opacity_; }
            set {
				if (opacity_ == value) return;
            	opacity_ = value;
				updateColor();
            }
        }

		[UnityEngine.SerializeField]
		protected ccColor3B color_ = ccColor3B.ccWHITE;
		[UnityEngine.SerializeField]
		protected ccColor3B colorUnmodified_ = ccColor3B.ccWHITE;

        /// <summary>
        /// The getter returns the stored unmodified colour. The setter stores it and pushes it,
        /// combined with the current opacity, to the tk2d sprite.
        /// </summary>
        public ccColor3B color {
            get { return colorUnmodified_; }
            set { 
            	colorUnmodified_ = value;
				updateColor();
			}
        }

		/// <summary>
		/// Merges colorUnmodified_ and opacity into one Unity colour. Before the sprite reference
		/// exists the values stay in the fields and take effect only on a later call.
		/// </summary>
		public void updateColor()
		{
			if (tk2dSpriteRef_ != null)
				tk2dSpriteRef_.tk2dSprite.color = colorUnmodified_.ToUnityColor(opacity);
		}

        [UnityEngine.SerializeField]
        protected bool opacityModifyRGB_ = true;
    	/// <summary>
    	/// The colour is refreshed only when the flag actually changes.
    	/// </summary>
    	public void setOpacityModifyRGB(bool modify)
		{
			if (opacityModifyRGB_ != modify) {
				opacityModifyRGB_ = modify;
				updateColor();
			}
		}
        public bool doesOpacityModifyRGB()
        {
            return opacityModifyRGB_;
        }

        [UnityEngine.SerializeField]
        protected ccBlendFunc blendFunc_;
		public ccBlendFunc BlendFunc {
			get { return blendFunc_; }
			set { blendFunc_ = value; }
		}

        /// CCTextureProtocol
        [UnityEngine.SerializeField]
        private CCTexture2D texture_;
		/// <summary>
		/// A different texture reruns updateBlendFunc, which sets the opacity-modifies-RGB flag
		/// from the texture's premultiplied alpha.
		/// </summary>
		public CCTexture2D texture {
			get { return texture_; }
			set {
				if (texture_ != value) 
				{
					texture_ = value;
					updateBlendFunc();
				}
			}
		}

        // rendering specific data
        // quad of the sprite. for Unity pipeline, it we don't need to require to generte one. It already stored in Unity's internal MeshFilter.Mesh
        [UnityEngine.SerializeField]
        protected UnityEngine.Rect rect_;
        [UnityEngine.SerializeField]
        protected bool rectRotated_;

		/// <summary>
		/// Explicit interface implementation that exposes the node position to
		/// GameMessagePositionProtocol as read-only.
		/// </summary>
		Vector2 GameMessagePositionProtocol.position
		{
			get
			{
				return position;
			}
		}

        [UnityEngine.SerializeField]
        protected UnityEngine.Vector2 offsetPosition_;

		/// <summary>
		/// Set in setTextureRect to the flipped frame offset plus half the difference between the
		/// content size and the rect size.
		/// </summary>
		public Vector2 OffsetPosition {
            get {
                return offsetPosition_;
            }
        }
		
        /// <summary>
        /// Frame offset in pixels as given by setDisplayFrame, before any flip is applied. It stays
        /// zero unless a frame was set.
        /// </summary>
        [UnityEngine.SerializeField]
        protected UnityEngine.Vector2 unflippedOffsetPositionFromCenter_;
    	
        #region Init
        /// <summary>
        /// Every factory starts here and then runs an initWith* method on the new sprite.
        /// </summary>
        public static CCSprite node()
        {
			return GameObjectExtension.Instantiate<CCSprite>();
        }

        public static CCSprite spriteWithTexture(CCTexture2D texture)
        {
			CCSprite sprite = node();
			sprite.initWithTexture(texture);
			return sprite;
        }

		public static CCSprite spriteWithTexture(CCTexture2D texture, Rect rect)
        {
			CCSprite sprite = node();
			sprite.initWithTexture(texture, rect);
			return sprite;
        }

        /// <summary>
        /// When the cache returns null for the file, initWithFile does nothing and the returned
        /// sprite stays uninitialised.
        /// </summary>
        public static CCSprite spriteWithFile(string filename)
        {
			CCSprite sprite = node();
			sprite.initWithFile(filename);
			return sprite;
        }

        public static CCSprite spriteWithSpriteFrame(CCSpriteFrame spriteFrame)
        {
			CCSprite sprite = node();
			sprite.initWithSpriteFrame(spriteFrame);
			return sprite;
        }

        /// <summary>
        /// The frame name becomes both tk2dSpriteName and part of the GameObject name, and the
        /// frame comes from the shared frame cache.
        /// </summary>
        public static CCSprite spriteWithSpriteFrameName(string spriteFrameName)
        {
			CCSprite sprite = node();
			sprite.initWithSpriteFrameName(spriteFrameName);
			return sprite;
        }

        protected override void init()
        {
			base.init();
        }

		/// <summary>
		/// Shared init path. initTk2dSprite must run first because the flip setters read the tk2d
		/// sprite. It then resets the dirty and flip state, centres the anchor, zeroes the offset
		/// and assigns the texture. The rect is sized last, so the content size equals the rect
		/// size.
		/// </summary>
		void initWithTexture(CCTexture2D texture, Rect rect, bool rotated)
		{
			initTk2dSprite(texture);
			
			recursiveDirty_ = dirty_ = false;

			// If the sprite was already flipped, these setters rerun setTextureRect with the old
			// rect before the new one is applied.
			FlipX = FlipY = false;

			// default transform anchor: center
			anchorPoint = CGPointExtension.ccp(0.5f, 0.5f);

			// zwoptex default values
			offsetPosition_ = CGGeometry.CGPointZero;
			
			hasChildren_ = false;
			
			// Atlas: Texture
			this.texture = texture;
			// Atlas: TexCoords
			setTextureRect(rect, rotated, new CGSize(rect.width, rect.height));
		}

		protected virtual void initWithTexture(CCTexture2D texture, Rect rect)
        {
            initWithTexture(texture, rect, false);
        }

        /// <summary>
        /// Uses the whole texture as a rect at the origin; for example, a 128x64 texture gives
        /// (0,0,128,64).
        /// </summary>
        void initWithTexture(CCTexture2D texture)
        {
			Rect rect = CGGeometry.CGRectZero;
			rect.width = texture.contentSize().width;
			rect.height = texture.contentSize().height;
			initWithTexture(texture, rect);
        }

        void initWithFile(string filename)
        {
            CCTexture2D texture = CCTextureCache.sharedTextureCache().addImage(filename);
            if (texture != null)
                initWithTexture(texture);
        }

		void initWithFile(string filename, Rect rect)
		{
			CCTexture2D texture = CCTextureCache.sharedTextureCache().addImage(filename);
            if (texture != null)
				initWithTexture(texture, rect);
		}

        /// <summary>
        /// After init with the frame's texture and rect, applying the frame replaces the defaults
        /// with its rotation, original size and offset.
        /// </summary>
        protected void initWithSpriteFrame(CCSpriteFrame spriteFrame)
        {
            initWithTexture(spriteFrame.texture, spriteFrame.rect);
            setDisplayFrame(spriteFrame);
        }

        protected void initWithSpriteFrameName(string spriteFrameName)
        {
            // Set before init so initTk2dSprite keeps the frame name instead of falling back to
            // the texture path.
            tk2dSpriteName = spriteFrameName;
            
            // Set name of GameObject for easier debugging
            name = string.Format("{0} ({1})", this.GetType().Name, spriteFrameName.stringByDeletingPathExtension());

            CCSpriteFrame frame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(spriteFrameName);
            initWithSpriteFrame(frame);
        }

        #endregion
		
        /// <summary>
        /// Shows the rect, tag and atlas index for logging.
        /// </summary>
        public override string description()
        {
            return String.Format("<{0} = {1} | Rect = ({2},{3},{4},{5}) | tag = {6} | atlasIndex = {7}>", typeof(CCSprite), this, rect_.x, rect_.y, rect_.width, rect_.height, tag_, atlasIndex_);
        }

        #region Updaters

        /// <summary>
        /// updates the Sprite transform
        /// </summary>
		void updateTransform()
        {
			// Only a dirty sprite recomputes visibility: it is hidden when it is invisible itself
			// or its parent sprite is hidden. Children are visited either way, so a hidden parent
			// affects only children that are themselves dirty.
			if (Dirty)
			{
                if (!this.visible()|| (this.parent != null && (this.parent as CCSprite).shouldBeHidden_)) 
                {
                    shouldBeHidden_ = true;
                } 
                else
                {
                    shouldBeHidden_ = false;
                }

				recursiveDirty_ = dirty_ = false;
			}

			/* dirty_ is false and no child has dirty_ = true */
			if (hasChildren_)
			{
				// The loop casts each child to CCSprite, so every child must be a sprite here.
				foreach (CCSprite child in children)
					child.updateTransform();
			}
        }

        /// <summary>
        /// Assigns a new CCSpriteFrame as the currently display frame.
        /// </summary>
        public virtual void setDisplayFrame(CCSpriteFrame frame)
        {
            // A null frame is ignored and leaves the current display unchanged.
            if (frame == null)
            {
                return;
            }

            unflippedOffsetPositionFromCenter_	= frame.offsetInPixels;
			CCTexture2D	tex	= frame.texture;
			
			// Assigning through the property updates the opacity flag. A sprite still on its
			// default tk2d entry is then moved once to the frame texture's collection by name.
			this.texture	= tex;
			if (usingDefaultSprite) {
				setTk2dTexture(tex);
				usingDefaultSprite = false;
			}else if (tk2dSpriteRef_==null)
				initTk2dSprite(tex);
				
			this.rectRotated_ = frame.rotated;
			
			// The content size becomes the frame's original size, so offsetPosition_ centres the
			// trimmed rect inside it.
			setTextureRect(frame.rect, rectRotated_, frame.originalSize);
			
			// Need to set the name of the frame to the game object for it to update the uvs properly
            String name = CCSpriteFrameCache.sharedSpriteFrameCache().GetNameOfFrame(frame);
			if (!string.IsNullOrEmpty(name))
                tk2dSpriteRef_.tk2dSprite.SetSprite(name);
			else {
				// A frame the cache cannot name falls back to sprite id 0 in its texture's
				// collection.
				tk2dSpriteRef_.tk2dSprite.SetSprite(tk2dSpriteDataCache.Instance.Get(frame.texture),0);
			}
				
			currFrame = frame;
        }

		/// <summary>
		/// Looks up the named animation in the shared cache and shows the sprite frame stored at
		/// frameIndex.
		/// </summary>
		public void setDisplayFrameWithAnimationNameIndex(string animationName, int frameIndex)
		{
			CCAnimation a = CCAnimationCache.sharedAnimationCache().animationByName(animationName);
			CCAnimationFrame frame = (CCAnimationFrame)a.frames.objectAtIndex(frameIndex);
			
			setDisplayFrame(frame.spriteFrame);
		}
		
        /// <summary>
        /// returns YES if the sprite is currently displayed using tis texture and the same rect
        /// </summary>
        public bool isFrameDisplayed(CCSpriteFrame frame)
        {
			// Compares the stored unflipped offset, so the current flip state does not change the
			// result.
			return (frame.rect.Equals(rect_) && 
					frame.texture.Name == texture.Name && 
					frame.offset.Equals(unflippedOffsetPositionFromCenter_));
        }

        /// <summary>
        /// returns the current displayed CCSpriteFrame
        /// </summary>
        public CCSpriteFrame displayFrame()
        {
            return currFrame;
        }

        /// <summary>
        /// Premultiplied alpha turns the opacity-modifies-RGB flag on; no texture or straight alpha
        /// turns it off.
        /// </summary>
        public void updateBlendFunc()
        {
			// it's possible to have an untextured sprite
			if (texture_ == null || !texture_.HasPremultipliedAlpha) {
				setOpacityModifyRGB(false);
			}else{
				setOpacityModifyRGB(true);
			}
        }
        #endregion

		private void setTextureRect(Rect rect)
		{
			setTextureRect(rect, false, new CGSize(rect.width, rect.height));
		}
		
        /// <summary>
        /// The rotation flag and content size are stored first because offsetPosition_ is computed
        /// from them. Example: content 100x80, rect 90x60 and frame offset (4,-2) with FlipX give a
        /// relative offset of (-4,-2) and offsetPosition_ of (1,8).
        /// </summary>
        private void setTextureRect(Rect rect, bool rotated, CGSize size)
        {
            rectRotated_ = rotated;
            setContentSize(size);
            setVertexRect(rect);
            setTextureCoords(rect);
            
            Vector2 relativeOffset = unflippedOffsetPositionFromCenter_;

            if (FlipX)
                relativeOffset.x = -relativeOffset.x;
            if (FlipY)
                relativeOffset.y = -relativeOffset.y;
            
            offsetPosition_.x = relativeOffset.x + (contentSize_.width - rect_.width) / 2;
            offsetPosition_.y = relativeOffset.y + (contentSize_.height - rect_.height) / 2;

			// The world position is saved and restored around the rotation change, which is -90
			// degrees about CCNode.AXIS when rotated and 0 otherwise. The GameObject therefore
			// ends at the same world position.
			Vector3 pos = gameObject.transform.position;
			float zRot = -90 * (rectRotated_?1:0);
			gameObject.transform.position = Vector3.zero;
			gameObject.transform.localRotation = Quaternion.AngleAxis(zRot, CCNode.AXIS);
			gameObject.transform.position = pos;
			// drawOffset is the relative offset divided by the content scale factor: (4,0) at
			// factor 2 gives (2,0). For "menu/menu-hd" with low-res menus forced, the offset is
			// doubled first, giving (4,0).
			if (ccMacros.FORCE_LOWREZ_MENU() && texture.Path == "menu/menu-hd")
				drawOffset = (relativeOffset * 2) / ccMacros.CC_CONTENT_SCALE_FACTOR();
			else
				drawOffset = relativeOffset / ccMacros.CC_CONTENT_SCALE_FACTOR();
        }

        private void setVertexRect(Rect rect)
        {
            // TextureRect, description and isFrameDisplayed all read this rect.
            rect_ = rect;
        }

        private void setTextureCoords(Rect rect)
        {
        }

		private void draw()
		{
		}

		#region Children

		/// <summary>
		/// Sprite children go through the private overload so that hasChildren_ turns on. Other
		/// nodes are added without touching the flag.
		/// </summary>
		public override void addChild(CCNode child, int z, int aTag)
		{
			if (child is CCSprite) {
				addChild((CCSprite) child, z, aTag);
			}else{
				base.addChild(child, z, aTag);
			}
		}
		
		void addChild(CCSprite child, int z, int aTag)
		{
			base.addChild(child, z, aTag);
			hasChildren_ = true;
		}

		public override void reorderChild(CCNode child, int z)
		{
			// A z equal to the current one returns early, leaving the reorder state untouched.
			if (z == child.zOrder)
				return;

			base.reorderChild(child, z);
		}
		
		public override void removeChild(CCNode node, bool doCleanup)
		{
			if (node is CCSprite) {
				removeChild((CCSprite)node, doCleanup);
			}else{
				base.removeChild(node, doCleanup);
			}
		}
		
		void removeChild(CCSprite sprite, bool doCleanup)
		{
			base.removeChild(sprite, doCleanup);
			// Recomputed from the remaining count, so removing the last sprite child clears the
			// flag.
			hasChildren_ = children.count() > 0;
		}
		
		public override void removeAllChildrenWithCleanup(bool doCleanup)
		{
			base.removeAllChildrenWithCleanup(doCleanup);
			hasChildren_ = false;
		}

		/// <summary>
		/// Stable insertion sort by zOrder and then orderOfArrival, run only when
		/// isReorderChildDirty_ is set. For example, (z,arrival) pairs (2,1),(0,3),(0,2) become
		/// (0,2),(0,3),(2,1). The flag is then cleared and child z orders are updated.
		/// </summary>
		public override void sortAllChildren()
		{	
			if (isReorderChildDirty_) {
				int 	i=0,j=0,length=children.count();
				NSArray childrenArray = children;
				for (i = 1; i < length; i++) {
					CCNode tempItem = (CCNode)childrenArray[i];
					j = i - 1;
					// sort by zOrder, then by order of arrival
					while (j >= 0 && (tempItem.zOrder < ((CCNode)childrenArray[j]).zOrder ||
						(tempItem.zOrder == ((CCNode)childrenArray[j]).zOrder && tempItem.orderOfArrival < ((CCNode)childrenArray[j]).orderOfArrival))) {
						childrenArray[j + 1] = childrenArray[j];
						j--;
					}
					childrenArray[j + 1] = tempItem;
				}
				isReorderChildDirty_=false;
				updateZOrderOfChildren();
			}
		}
		#endregion
    }
}
