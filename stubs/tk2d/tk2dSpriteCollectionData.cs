// Stand-in for 2D Toolkit (tk2d): sprite collections made at run time from a texture and regions of it
// (tk2dSpriteCollectionData.CreateFromTexture), their sprite definitions (a material each) and the size they are built at.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public Material material;
}

// No mesh is built, so the size a collection is built at is not kept.
public class tk2dSpriteCollectionSize
{
	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		return new tk2dSpriteCollectionSize();
	}
}

public class tk2dSpriteCollectionData
{
	public tk2dSpriteDefinition[] spriteDefinitions;
	public Material[] materials;

	Dictionary<string, int> spriteNameLookupDict = new Dictionary<string, int>();

	/// <summary>
	/// One sprite per region, all sharing one material over the texture; no mesh is built, so the
	/// regions and anchors are not kept. Where two names are the same, the first keeps the name.
	/// </summary>
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		tk2dSpriteCollectionData collection = new tk2dSpriteCollectionData();
		Material material = new Material(Shader.Find("tk2d/BlendVertexColor"));
		material.mainTexture = texture;
		collection.materials = new Material[] { material };
		collection.spriteDefinitions = new tk2dSpriteDefinition[names.Length];

		for (int i = 0; i < names.Length; i++)
		{
			tk2dSpriteDefinition def = new tk2dSpriteDefinition();
			def.material = material;
			collection.spriteDefinitions[i] = def;
			if (!collection.spriteNameLookupDict.ContainsKey(names[i]))
				collection.spriteNameLookupDict.Add(names[i], i);
		}
		return collection;
	}

	public int GetSpriteIdByName(string name)
	{
		return GetSpriteIdByName(name, 0);
	}

	public int GetSpriteIdByName(string name, int defaultValue)
	{
		int id;
		if (name == null || !spriteNameLookupDict.TryGetValue(name, out id))
			return defaultValue;
		return id;
	}
}
