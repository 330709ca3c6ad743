/*
 * Keeps one shared registry mapping sprite frame names to CCSpriteFrame objects, filled from atlas
 * plist dictionaries or by adding single frames. Loading a plist resolves its path, reads the
 * dictionary and picks a texture path or object. It then parses each frame entry in one of four
 * layouts and stores it by name. Alongside the frame table it keeps plist names already loaded, so
 * repeats are skipped, and full paths of referenced textures. It also keeps a per-texture memo of
 * frame dictionaries that bulk removals clear. The instance is created on first access.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Foundation;
using ApplicationServices;
namespace Cocos2D
{
    //
    // Singleton that handles the loading of the sprite frames
    public class CCSpriteFrameCache : NSBehaviour
    {
        const string SingletonName = "Sprite Frame Cache (Cocos2D)";

        static CCSpriteFrameCache sharedSpriteFrameCache_ = null;
        [SerializeField]
        NSDictionary spriteFrames_;
        [SerializeField]
        NSSet loadedFilenames_;

        [SerializeField]
        NSDictionary framesForTexture = new NSDictionary(30);

        [SerializeField]
        List<string> loadedTextureFilenames = new List<string>();

        /// <summary>
        /// Returns the frames whose textureFilename equals the texture's resource name, with or
        /// without its extension. That name comes from a reverse lookup of texturePath in
        /// NSResources.SharedListing, with the suffix removed by CCFileUtils. Each built dictionary
        /// is stored under texturePath, so later calls skip the scan until the memo is cleared.
        /// </summary>
        public NSDictionary getFramesForTexture(string texturePath)
        {

            if (!loadedTextureFilenames.Contains(texturePath))
                return null;

            NSDictionary set = (NSDictionary)framesForTexture.objectForKey(texturePath);
            if (set != null)
            {
                return set;
            }

            set = new NSDictionary();


            string name = NSResources.SharedListing.firstKeyForObject(texturePath);
            string nameWithoutExtension = CCFileUtils.sharedFileUtils().removeSuffixFromFile(name);
            foreach (string key in spriteFrames_.allKeys())
            {
                CCSpriteFrame frame = (CCSpriteFrame)spriteFrames_.valueForKey(key);
                if (frame.textureFilename == name || frame.textureFilename == nameWithoutExtension)
                {
                    set.setObject(frame, key);
                }
            }

            framesForTexture.setObject(set, texturePath);

            if (set.count() == 0)
                return null;

            return set;
        }

        /// <summary>
        /// Finds a name by the frame object itself, so a frame registered under several names
        /// yields only the first key found.
        /// </summary>
        public string GetNameOfFrame(CCSpriteFrame frame)
        {
            string key = spriteFrames_.firstKeyForObject(frame);

            return key;
        }

        /** Retruns ths Shared instance of the Sprite Frame Cache */
        public static CCSpriteFrameCache sharedSpriteFrameCache()
        {
            // Built on first request, so any call reaching the instance constructs it if needed.
            if (sharedSpriteFrameCache_ == null)
            {
                sharedSpriteFrameCache_ = GameObjectExtension.InstantiateAndAddTo<CCSpriteFrameCache>(SingletonName, true);
            }
            return sharedSpriteFrameCache_;
        }

        /// <summary>
        /// Purges the cache. It releases the retained instance.
        /// </summary>
        public static void purgeSharedSpriteFrameCache()
        {
            // Needs an existing instance; after the field is reset, the next
            // sharedSpriteFrameCache call builds a fresh one.
            sharedSpriteFrameCache_.dealloc();
            sharedSpriteFrameCache_ = null;

        }

        /// <summary>
        /// framesForTexture and loadedTextureFilenames are created by their field initialisers, so
        /// only these two need building here.
        /// </summary>
        protected override void init()
        {
            base.init();
            spriteFrames_ = new NSDictionary(100);
            loadedFilenames_ = NSSet.setWithCapacity(30);

         

        }

        // Adds multiple Sprite Frames from a CCNSDictionary.
        // The CCNSDictionary is a create by the Tex    Packer application
        void addSpriteFramesWithDictionary(NSDictionary dictionary, object textureReference)
        {
            NSDictionary metadataDict = (NSDictionary)dictionary.objectForKey("metadata");
            NSDictionary framesDict = (NSDictionary)dictionary.objectForKey("frames");
            // Stays 0 when the dictionary has no metadata entry, so such lists are parsed as
            // format 0.
            int format = 0;

            // get the format
            if (metadataDict != null)
            {
                format = metadataDict.objectForKey("format").intValue();
            }

            Rect frameRect = CGGeometry.CGRectZero;
            bool rotated = false;
            Vector2 offset = CGGeometry.CGPointZero;
            CGSize originalSize = CGGeometry.CGSizeZero;
            CCSpriteFrame spriteFrame;
  
            string textureName = string.Empty;
            foreach (string frameDictKey in framesDict.allKeys())
            {
                NSDictionary frameDict = (NSDictionary)framesDict.objectForKey(frameDictKey);
 
                spriteFrame = null;
                // Format 0 stores each value under its own numeric key. A zero original width or
                // height only triggers a warning, and negative values are made positive with
                // Mathf.Abs.
                if (format == 0)
                {
                    float tx = frameDict.objectForKey("x").floatValue();
                    float ty = frameDict.objectForKey("y").floatValue();
                    float tw = frameDict.objectForKey("width").floatValue();
                    float th = frameDict.objectForKey("height").floatValue();
                    float ox = frameDict.objectForKey("offsetX").floatValue();
                    float oy = frameDict.objectForKey("offsetY").floatValue();
                    int ow = frameDict.objectForKey("originalWidth").intValue();
                    int oh = frameDict.objectForKey("originalHeight").intValue();
                    // check ow/oh
                    if (ow == 0 || oh == 0)
                    {
                        ccMacros.CCLOGWARN("cocos2d: WARNING: originalWidth/Height not found on the CCSpriteFrame. AnchorPoint won't work as expected. Regenerate the .plist");
                    }
                    // abs ow/oh
					ow = Mathf.Abs(ow);
					oh = Mathf.Abs(oh);
                    // create frame 
                    frameRect = CGGeometry.CGRectMake(tx, ty, tw, th);
                    rotated = false;
                    offset = CGGeometry.CGPointMake(ox, oy);
                    originalSize = CGGeometry.CGSizeMake(ow, oh);

                }
                else if (format == 1 || format == 2)
                {

                // Formats 1 and 2 store frame, offset and sourceSize as ready values. Only format
                // 2 carries a rotated flag, so format 1 frames stay unrotated.
                Rect frame = (Rect)frameDict.objectForKey("frame");
                    rotated = false;
                if (format == 2)
                {
                    rotated = frameDict.objectForKey("rotated").boolValue();
                }
            Vector2 pointOffset = (Vector2)frameDict.objectForKey("offset");
                    // originalSize
            CGSize pointOriginalSize = (CGSize)frameDict.objectForKey("sourceSize");

                    frameRect = frame;

                    offset = pointOffset;

                    originalSize = pointOriginalSize;
                }
                else if (format == 3)
                {
                    // get values
                CGSize nsSpriteSize= CCNS.CCSizeFromString(((string)frameDict.objectForKey("spriteSize")));
                    
            Vector2 spriteOffset = CCNS.CCPointFromString((string)frameDict.objectForKey("spriteOffset"));
                CGSize spriteSourceSize = CCNS.CCSizeFromString((string)frameDict.objectForKey("spriteSourceSize"));
                    Rect textureRect = CCNS.CCRectFromString((string)frameDict.objectForKey("textureRect"));

                    bool textureRotated = frameDict.objectForKey("textureRotated").boolValue();

                    // Format 3 takes the origin from textureRect but the width and height from
                    // spriteSize. Example: textureRect {{10,20},{64,64}} with spriteSize {60,62}
                    // gives a rect at 10,20 sized 60x62.
                    frameRect = CGGeometry.CGRectMake(textureRect.x, textureRect.y, nsSpriteSize.width, nsSpriteSize.height);
                    rotated = textureRotated;
                    offset = spriteOffset;
                    originalSize = spriteSourceSize;
                }

                string str = null;
                CCTexture2D texture = null;

                // textureReference must be a string or a CCTexture2D. A string gives frames that
                // load their texture by filename, and a texture gives frames bound to that object.
                // With anything else, texture stays null and texture.texture2d throws below.
                if (textureReference is string)
                {
                    str = textureReference as string;
                }
                else if (textureReference is CCTexture2D)
                {
                    texture = textureReference as CCTexture2D;
                }

                if (str != null)
                {
                    spriteFrame = CCSpriteFrame.frameWithTextureFilename(str, frameRect, rotated, offset, originalSize);


                    textureName = str;
                }
                else
                {
                    spriteFrame = CCSpriteFrame.frameWithTexture(texture, frameRect, rotated, offset, originalSize);

                    textureName = texture.texture2d.name;
                }

                spriteFrames_.setObject(spriteFrame, frameDictKey);
            }

            // Records the texture name from the last frame processed, which is the same for all
            // frames of one call, as a full path.
            loadedTextureFilenames.Add(CCFileUtils.sharedFileUtils().fullPathFromRelativePath(textureName));

        }

        void addSpriteFramesWithDictionary(NSDictionary dictionary, string textureFilename)
        {
            addSpriteFramesWithDictionary(dictionary, (object)textureFilename);
        }
        void addSpriteFramesWithDictionary(NSDictionary dictionary, CCTexture2D texture)
        {
            addSpriteFramesWithDictionary(dictionary, (object)texture);

        }

        // Code Coco2d fixed the memory management issue, but we still need to obey the Unity API magament strategy, instead of cocos2d for ios, we handle the object with reference
        public void addSpriteFramesWithFile(string plist)
        {
            // The duplicate check compares the plist string as passed, not its resolved path.
            if (loadedFilenames_.member(plist) == null)
            {
                string path = CCFileUtils.sharedFileUtils().fullPathFromRelativePath(plist);

                NSDictionary dict = NSDictionary.dictionaryWithContentsOfFile(path);


                string texturePath = null;

                NSDictionary metadataDict = (NSDictionary)dict.objectForKey("metadata");
                if (metadataDict != null)
                {
                    // try to read  texture file name from meta data
                    texturePath = (string)metadataDict.objectForKey("textureFileName");
                }

                // A metadata textureFileName is taken relative to the plist's folder, e.g.
                // sheets/hero.plist naming hero.png gives sheets/hero.png. Without one, the
                // plist's extension is swapped for png, which also gives sheets/hero.png.
                if (texturePath != null)
                {
                    // build texture path relative to plist file
                    string directoryName = plist.stringByDeletingLastPathComponent();
                    texturePath = directoryName.stringByAppendingPathComponent(texturePath);
                }
                else
                {
                    // build texture path by replacing file extension

                    texturePath = plist.stringByDeletingPathExtension();
                    texturePath = texturePath.stringByAppendingPathExtension("png");
                    ccMacros.CCLOG(string.Format("cocos2d: CCSpriteFrameCache: Trying to use file '{0}' as texture", texturePath), new object[] { });

                }

                addSpriteFramesWithDictionary(dict, texturePath);


                // Marked as loaded only after parsing finishes, so a load that throws part way can
                // be retried.
                loadedFilenames_.addObject(plist);
            }
            else
            {
                ccMacros.CCLOG(string.Format("cocos2d: CCSpriteFrameCache: file already loaded: {0}",plist), new object[]{});
            }
        }

        public void addSpriteFramesWithFile(string plist, string filename)
        {
            addSpriteFramesWithFile(plist, (object)filename);

        }

        public void addSpriteFramesWithFile(string plist, CCTexture2D texture)
        {
            addSpriteFramesWithFile(plist, (object)texture);
        }


        /// <summary>
        /// Same duplicate check as the one-argument form, but the caller supplies the texture, so
        /// metadata's textureFileName is not read.
        /// </summary>
        void addSpriteFramesWithFile(string plist, object textureReference)
        {
            if (loadedFilenames_.member(plist) == null)
            {
                string path = CCFileUtils.sharedFileUtils().fullPathFromRelativePath(plist);
                NSDictionary dict = NSDictionary.dictionaryWithContentsOfFile(path);
                addSpriteFramesWithDictionary(dict, textureReference);
                loadedFilenames_.addObject(plist);
            }
            else
            {
                ccMacros.CCLOG(string.Format("cocos2d: CCSpriteFrameCache: file already loaded: {0}", plist), new object[] { });
            }
        }

        /// <summary>
        /// Registers one frame and records its texture's full path once, so getFramesForTexture can
        /// find frames added this way.
        /// </summary>
        public void addSpriteFrame(CCSpriteFrame frame, string frameName)
        {
            spriteFrames_.setObject(frame, frameName);
            string filePath = CCFileUtils.sharedFileUtils().fullPathFromRelativePath(frame.textureFilename);

            if (!loadedTextureFilenames.Contains(filePath))
                loadedTextureFilenames.Add(filePath);
        }

        /// <summary>
        /// Clearing loadedFilenames_ lets the same plists be loaded again; loadedTextureFilenames
        /// is kept.
        /// </summary>
        public void removeSpriteFrames()
        {
            spriteFrames_.removeAllObjects();
            framesForTexture.removeAllObjects();
            loadedFilenames_.removeAllObjects();

        }

        public void removeUnusedSpriteFrames()
        {
            bool removed = false;

            IEnumerable<string> keys = spriteFrames_.allKeys();
            foreach (string key in keys)
            {

                ccMacros.CCLOG(string.Format("cocos2d: CCSpriteFrameCache: removing unused frame: {0}", key), new object[] { });

                spriteFrames_.removeObjectForKey(key);
                removed = true;
            }

            if (removed)
            {
                framesForTexture.removeAllObjects();
                loadedFilenames_.removeAllObjects();
            }
        }

        public void removeSpriteFrameByName(string name)
        {

            // explicit nil handling
            if (name == null)
                return;

            spriteFrames_.removeObjectForKey(name);
            // Every plist is forgotten, so reloading whichever plist held this frame restores it.
            loadedFilenames_.removeAllObjects();
        }

        /// <summary>
        /// The plist is read again only to learn the frame names it defines. Those names are
        /// removed, and then the plist is dropped from loadedFilenames_ so it can be loaded anew.
        /// </summary>
        public void removeSpriteFramesFromFile(string plist)
        {

            string path = CCFileUtils.sharedFileUtils().fullPathFromRelativePath(plist);
            NSDictionary dictionary = NSDictionary.dictionaryWithContentsOfFile(path);
            removeSpriteFramesFromDictionary(dictionary);

            object plistRef = loadedFilenames_.member(plist);

            if (plistRef != null)
            {
                loadedFilenames_.removeObject(plistRef);
            }
        }
        void removeSpriteFramesFromDictionary(NSDictionary dictionary)
        {

            NSDictionary framesDict = (NSDictionary)dictionary.objectForKey("frames");
            NSArray framesToRemove = NSArray.array();

            // Only names currently registered are collected, and they are removed in one call
            // after the loop.
            foreach (string key_ in framesDict.allKeys())
            {
                if (spriteFrames_.objectForKey(key_) != null)
                {
                    framesToRemove.addObject(key_);
                }
            }

            spriteFrames_.removeObjectsForKeys(framesToRemove);
            framesForTexture.removeAllObjects();
        }

        public void removeSpriteFramesFromTexture(CCTexture2D texture)
        {
            // Keys are collected first and removed after the walk, so spriteFrames_ is not changed
            // while its keys are enumerated. Each comparison reads the texture property, so frames
            // holding only a filename go through CCTextureCache.addImage here.
            NSArray keysToRemove = NSArray.array();

            foreach (string key_ in spriteFrames_.allKeys())
            {
                if (((CCSpriteFrame)spriteFrames_.valueForKey(key_)).texture == texture)
                {
                    keysToRemove.addObject(key_);
                }
            }

            spriteFrames_.removeObjectsForKeys(keysToRemove);
            framesForTexture.removeAllObjects();
        }

        public CCSpriteFrame spriteFrameByName(string spriteName)
        {
            // A missing name logs a message and the method returns null.
            CCSpriteFrame frame = (CCSpriteFrame)spriteFrames_.objectForKey(spriteName);

            if (frame == null)
            {
                ccMacros.CCLOG(string.Format("cocos2d: CCSpriteFrameCache: Frame '{0}' not found", spriteName), new object[] { });
            }

            return (frame);
        }

    }
}
