/*
 * Caches parsed bitmap-font configurations by file and registers a sprite frame for each glyph in
 * the shared sprite frame cache, under a name made from the file and the character.
 * FNTConfigLoadFile creates one instance lazily. That instance holds three per-file maps: parsed
 * configurations, glyph frames and glyph frame names. The static lookups read that instance, so
 * FNTConfigLoadFile must run before GetFrame or GetFrameName.
 */
using System.Collections.Generic;
using Foundation;
using ApplicationServices;
using UnityEngine;

namespace Cocos2D
{
    class FNTConfigCache : NSBehaviour {
        [SerializeField] private NSDictionary configurations;
        /// <summary>
        /// Maps each font file to its glyph sprite frames; GetFrame fills it lazily.
        /// </summary>
        private Dictionary<string, Dictionary<char, CCSpriteFrame>> fontFrames;
        /// <summary>
        /// Maps each font file to its generated glyph frame names; AddConfiguration and GetFrame
        /// fill it through GetFrameName.
        /// </summary>
        private Dictionary<string, Dictionary<char, string>> fontFrameNames;

        FNTConfigCache()
        {
            
        }
		
        protected override void init()
        {
            base.init();
			
			this.configurations = new NSDictionary(3);
            this.fontFrames = new Dictionary<string, Dictionary<char, CCSpriteFrame>>();
            this.fontFrameNames = new Dictionary<string, Dictionary<char, string>>();
        }

        /** returns a configuration that was already parsed */
        static FNTConfigCache instance = null;
        public static CCBMFontConfiguration FNTConfigLoadFile(string fntFile)
        {
            CCBMFontConfiguration config = null;
            // This is the only place the instance is created, so every other static member depends
            // on this call.
            if (instance == null) { instance = GameObjectExtension.Instantiate<FNTConfigCache>(true); }
            config = (CCBMFontConfiguration)instance.configurations.objectForKey(fntFile);

            // On a miss the file is parsed; a null result is returned but not cached, so the next
            // call parses again.
            if (config == null)
            {
                config = CCBMFontConfiguration.configurationWithFNTFile(fntFile);

                if (config != null)
                {
                    instance.AddConfiguration(config, fntFile);
                }
            }
            return config;
        }

        /** removes the cache. It will be purged on the next dealloc */
        public static void FNTConfigRemoveCache()
        {
            // All three maps are emptied before dealloc, so lookups afterwards start from empty
            // memo tables.
            instance.configurations.removeAllObjects();
            instance.fontFrameNames.Clear();
            instance.fontFrames.Clear();
            instance.dealloc();
        }

        private void AddConfiguration(CCBMFontConfiguration config, string file)
        {
            // The atlas is resolved to a full path and then mapped back to its resource listing
            // key, which is the name frameWithTextureFilename receives.
            var fullPath = CCFileUtils.sharedFileUtils().fullPathFromRelativePath(config.atlasName);
            var textureFile = NSResources.SharedListing.firstKeyForObject(fullPath);
            // Each glyph becomes a frame cut from the atlas at its rect and is registered under
            // its generated name, which GetFrame later looks up.
            foreach (tCCFontDefHashElement currentFontDef in config.fontDefDictionary_.Values)
            {
                CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFrame(
                    CCSpriteFrame.frameWithTextureFilename(
                        textureFile,
                        currentFontDef.fontDef.rect,
                        false,
                        CGGeometry.CGPointZero,
                        CGGeometry.CGSizeZero),
                    GetFrameName(file, currentFontDef.fontDef.charID)
                );
            }
            configurations.setObject(config, file);
            // This replaces any entry for this file that GetFrame created on a
            // miss.
            fontFrames[file] = new Dictionary<char, CCSpriteFrame>();
        }

        public static CCSpriteFrame GetFrame(string fntFile, char charID)
        {
            Dictionary<char, CCSpriteFrame> fontDict;
            if (instance.fontFrames.TryGetValue(fntFile, out fontDict))
            {
                CCSpriteFrame frame;
                if (fontDict.TryGetValue(charID, out frame))
                {
                    return frame;
                }
            }
            else
            {
                fontDict = new Dictionary<char, CCSpriteFrame>();
                instance.fontFrames.Add(fntFile, fontDict);
            }

            // On a memo miss the frame is fetched from the shared sprite frame cache by its
            // generated name.
            var spriteFrame = CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(GetFrameName(fntFile, charID));
            // The result is stored even when it is null, so later calls return it without asking
            // the cache again.
            fontDict.Add(charID, spriteFrame);
            return spriteFrame;
        }
		
		public static CCSpriteFrame GetFrame(CCLabelBMFont font, ccBMFontDef fontDef)
		{
			// A null label gives null and no lookup.
			if (font == null) { return null; }
			return GetFrame(font.fntFile, fontDef.charID);
		}

        public static string GetFrameName(string fntFile, char charID)
        {
            Dictionary<char, string> fontDict;
            if (instance.fontFrameNames.TryGetValue(fntFile, out fontDict))
            {
                string frameName;
                if (fontDict.TryGetValue(charID, out frameName))
                {
                    return frameName;
                }
            }
            else
            {
                fontDict = new Dictionary<char, string>();
                instance.fontFrameNames.Add(fntFile, fontDict);
            }
            
            // The name is the file path followed directly by the character, so 'A' in "font.fnt"
            // becomes "font.fntA".
            string name = fntFile + charID;
            fontDict.Add(charID, name);
            return name;
        }
		
		public static string GetFrameName(CCLabelBMFont font, ccBMFontDef fontDef)
		{
			if (font == null) { return null; }
			return GetFrameName(font.fntFile, fontDef.charID);
		}
    }
}
