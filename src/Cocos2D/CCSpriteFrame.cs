/*
 * Describes one sprite inside a texture atlas: its rectangle, its offset from the sprite centre,
 * its original untrimmed size and whether it was packed rotated. The rectangle and offset are each
 * kept both in points and in pixels. The static factories create an instance and run a private
 * init, which stores pixel values and derives the point values through ccMacros conversions. A
 * frame either holds a CCTexture2D directly or only a texture filename, in which case the texture
 * property asks CCTextureCache for it.
 */
using UnityEngine;
using Foundation;
using ApplicationServices;
using System.Runtime.CompilerServices;

namespace Cocos2D
{
    //
    // A CCSpriteFrame has:
    //    - texture rectangle it belongs to
    //    - offset in

    // A CCSpriteFrame will contain the information about the frame of the texture atlas
    // that will be used.
    public class CCSpriteFrame : NSObject
    {
        protected Rect rect_;
        protected Rect rectInPixels_;

        protected bool rotated_;
        protected Vector2 offset_;
        protected Vector2 offsetInPixels_;

        protected CGSize originalSize_;
        protected CGSize originalSizeInPixels_;

        protected CCTexture2D texture_;
        protected string textureFilename_;

        /// <summary>
        /// Setting rect recomputes rectInPixels_ with the current content scale factor, and setting
        /// rectInPixels recomputes rect_, so either side can be the source.
        /// </summary>
        public Rect rect
        {
            get { return rect_; }
            set {
        
                rect_ = value;
                rectInPixels_ = ccMacros.CC_RECT_POINTS_TO_PIXELS(rect_);
            }
        }
        public Rect rectInPixels
        {
            get { return rectInPixels_; }
            set
        {
                rectInPixels_ = value;
                rect_ = ccMacros.CC_RECT_PIXELS_TO_POINTS(rectInPixels_);
        }
        }
        public bool rotated
        {
            get { return rotated_; }
            set { rotated_ = value; }
        }
        // true if the sprite is rotated (Pi/2 clockwise) when it is placed in the texture 
        public Vector2 offset
        {
            get { return offset_; }
            set
            {
                offset_ = value;
                offsetInPixels_ = ccMacros.CC_POINT_POINTS_TO_PIXELS(offset_);
            }
        }

        public Vector2 offsetInPixels
        {
            get { return offsetInPixels_; }
            set
            {
                offsetInPixels_ = value;
                offset_ = ccMacros.CC_POINT_PIXELS_TO_POINTS(offsetInPixels_);
            }
        }
        // offset from the sprite center
        public CGSize originalSize
        {
            get { return originalSize_; }
            set { originalSize_ = value; }
        }
        public CGSize originalSizeInPixels
        {
            get { return originalSizeInPixels_; }
            set
            {
                originalSizeInPixels_ = value;
            }
        }
        // size, unrotated, uncropped sprite was before it was packed into to the texture atlas
        // when the frame is in a .plist file. Otherwise, it is the same as rect.size

        public CCTexture2D texture
        {
            // Prefers the held texture. When none is held but a filename is, each read calls
            // CCTextureCache.sharedTextureCache().addImage without storing the result. When both
            // are null, it returns null.
            get {  CCTexture2D ret = null;

                if (texture_ != null) 
                {
                    ret = texture_;
                }
     
                if( ret == null && textureFilename_ != null )
                {
                    // reload texture
                    ret = CCTextureCache.sharedTextureCache().addImage(textureFilename_);
                }
                return ret;
            
            }
            set
            {
                if (texture_ != value)
                {
                    texture_ = value;
                }
            }
        }	// texture of the frame

        public string textureFilename
        {
            get { return textureFilename_; }
        }
        public static CCSpriteFrame frameWithTexture(CCTexture2D texture, Rect rect)
        {
            var spriteFrame = new CCSpriteFrame();
            spriteFrame.initWithTexture(texture, rect);
            return spriteFrame;
        }
        public static CCSpriteFrame frameWithTextureFilename(string filename, Rect rect)
        {
            CCSpriteFrame spriteFrame = new CCSpriteFrame();
            spriteFrame.initWithTextureFilename(filename, rect);
            return spriteFrame;
        }
        public static CCSpriteFrame frameWithTexture(CCTexture2D texture, Rect rect, bool rotated, Vector2 offset, CGSize originalSize)
        {
            CCSpriteFrame spriteFrame = new CCSpriteFrame();
            spriteFrame.initWithTexture(texture, rect, rotated, offset, originalSize);
            return spriteFrame;
        }
        public static CCSpriteFrame frameWithTextureFilename(string filename, Rect rect, bool rotated, Vector2 offset, CGSize originalSize)
        {
            CCSpriteFrame spriteFrame = new CCSpriteFrame();
            spriteFrame.initWithTextureFilename(filename, rect, rotated, offset, originalSize);
            return spriteFrame;
        }

        // Initializes a CCSpriteFrame with a texture and a rect in points
        // Optional arguments are the rotated, offset and originalSize
        private void initWithTexture(CCTexture2D texture, Rect rect)
        {
            // The rect arrives in points and is converted here because the full overload treats
            // its rect as pixels. The offset is zero and the original size equals the pixel rect,
            // so the frame is untrimmed. Example: at scale factor 2, a 50x40 point rect becomes
            // 100x80 pixels with original size 100x80.
            Rect pixelRect = ccMacros.CC_RECT_POINTS_TO_PIXELS(rect);
            initWithTexture(texture, pixelRect, false, CGGeometry.CGPointZero, new CGSize(pixelRect.width, pixelRect.height));
        }
        private void initWithTextureFilename(string filename, Rect rect)
        {
            // Same conversion as above, but the resulting frame keeps only the filename and loads
            // its texture later.
            Rect pixelRect = ccMacros.CC_RECT_POINTS_TO_PIXELS(rect);
            initWithTextureFilename(filename, pixelRect, false, CGGeometry.CGPointZero, new CGSize(pixelRect.width, pixelRect.height));
        }
        /// <summary>
        /// Stores the pixel inputs and derives each point value from them. textureFilename_ is read
        /// from the Unity texture's name, so texture and its texture2d must be non-null here.
        /// </summary>
        private void initWithTexture(CCTexture2D texture, Rect rect, bool rotated, Vector2 offset, CGSize originalSize)
        {
            this.texture = texture;

		    rectInPixels_		= rect;
		    rect_				= ccMacros.CC_RECT_PIXELS_TO_POINTS(rect);
		    offsetInPixels_		= offset;
		    offset_				= ccMacros.CC_POINT_PIXELS_TO_POINTS(offsetInPixels_);
		    originalSizeInPixels_= originalSize;
		    originalSize_		= ccMacros.CC_SIZE_PIXELS_TO_POINTS(originalSizeInPixels_);
		    rotated_			= rotated;
            
            textureFilename_ = texture.texture2d.name;
            
        }

        private void initWithTextureFilename(string filename, Rect rect, bool rotated, Vector2 offset, CGSize originalSize)
        {
            // Saves the current scale factor so it can be restored at the end. Under
            // FORCE_LOWREZ_MENU, menu-hd.png is converted with a factor of 1, so its point values
            // equal its pixel values.
            float scaleFactor = ccMacros.CC_CONTENT_SCALE_FACTOR();

		// rects, texture offsets are all in "Pixels" coordinates
		// That means that we need to make sure the content scale factor is at the correct value
		// so CCSpriteFrameCache loads the correct sprite.
		if (ccMacros.FORCE_LOWREZ_MENU() && filename == "menu-hd.png")
		{
			ccMacros.HACK_SetCachedScaleFactor(1);
		}

        // No texture is held, so the texture property loads it by filename when read.
        texture_ = null;
        textureFilename_ = filename;

        rectInPixels_ = rect;
        rect_ = ccMacros.CC_RECT_PIXELS_TO_POINTS(rect);
        offsetInPixels_ = offset;
        offset_ = ccMacros.CC_POINT_PIXELS_TO_POINTS(offsetInPixels_);
        originalSizeInPixels_ = originalSize;
        originalSize_ = ccMacros.CC_SIZE_PIXELS_TO_POINTS(originalSizeInPixels_);
        rotated_ = rotated;
		// Restores the saved factor so the forced value of 1 only affects the conversions above.
		ccMacros.HACK_SetCachedScaleFactor(scaleFactor);
    }
   
        public override string description()
        {
            return string.Format("<{0} = {1} | Texture={2}, Rect = ({3},{4},{5},{6})> rotated:{7} offset=({8},{9})",
                    typeof(CCSpriteFrame),
                    this,
                    textureFilename_,
            rect_.x, rect_.y, rect_.width, rect_.height,
                                  rotated_,
            offsetInPixels_.x, offsetInPixels_.y);
        }

        public override void dealloc()
        {
            ccMacros.CCLOG(string.Format("cocos2d: deallocing {0}", this), new object[] { });
            base.dealloc();
        }

        public override object copy()
        {
            // Rebuilds the copy from the filename and pixel values, then gives it the same
            // CCTexture2D object. When this frame holds no texture, the copy also loads by
            // filename.
            CCSpriteFrame copy = new CCSpriteFrame();
            copy.initWithTextureFilename(textureFilename_, rectInPixels_, rotated_, offsetInPixels_, originalSizeInPixels_);
            copy.texture = texture_;
            return copy;
        }
    }
}
