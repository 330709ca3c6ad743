using System.Collections.Generic;
using UnityEngine;
using Cocos2D;
using Foundation;

/// <summary>
/// The tk2d sprite collection of each cocos2d texture, built on first use and kept until the
/// texture is removed. Sprite 0 is the whole texture, named by its path. After it come the sprite
/// frames the frame cache holds for that texture, named by their frame names, so a sprite switches
/// frames by name. Frames loaded after the collection was built are not in it.
/// </summary>
public class tk2dSpriteDataCache
{
	static tk2dSpriteDataCache instance;

	readonly Dictionary<CCTexture2D, tk2dSpriteCollectionData> collections = new Dictionary<CCTexture2D, tk2dSpriteCollectionData>();

	public static tk2dSpriteDataCache Instance
	{
		get
		{
			if (instance == null)
				instance = new tk2dSpriteDataCache();
			return instance;
		}
	}

	public tk2dSpriteCollectionData Get(CCTexture2D texture)
	{
		tk2dSpriteCollectionData collection;
		if (!collections.TryGetValue(texture, out collection))
		{
			collection = build(texture);
			collections.Add(texture, collection);
		}
		return collection;
	}

	public void Remove(CCTexture2D texture)
	{
		if (texture != null)
			collections.Remove(texture);
	}

	/// <summary>
	/// Regions are the frames' pixel rects, which like tk2d's count from the texture's top left. Each
	/// sprite is anchored at its centre and sized in points, so at a content scale factor of 2 a
	/// 64x32 pixel frame gives a 32x16 sprite.
	/// </summary>
	tk2dSpriteCollectionData build(CCTexture2D texture)
	{
		List<string> names = new List<string>();
		List<Rect> regions = new List<Rect>();
		names.Add(texture.Path);
		regions.Add(new Rect(0, 0, texture.PixelsWide, texture.PixelsHigh));

		NSDictionary frames = CCSpriteFrameCache.sharedSpriteFrameCache().getFramesForTexture(texture.Path);
		if (frames != null)
		{
			foreach (string name in frames.allKeys())
			{
				CCSpriteFrame frame = (CCSpriteFrame)frames.objectForKey(name);
				Rect r = frame.rectInPixels;
				names.Add(name);
				// A rotated frame lies in the texture a quarter turn round, width and height swapped.
				regions.Add(frame.rotated ? new Rect(r.x, r.y, r.height, r.width) : r);
			}
		}

		Vector2[] anchors = new Vector2[regions.Count];
		for (int i = 0; i < anchors.Length; i++)
			anchors[i] = new Vector2(regions[i].width / 2, regions[i].height / 2);

		return tk2dSpriteCollectionData.CreateFromTexture(texture.texture2d,
			tk2dSpriteCollectionSize.PixelsPerMeter(ccMacros.CC_CONTENT_SCALE_FACTOR()),
			names.ToArray(), regions.ToArray(), anchors);
	}
}
