// Stand-in for 2D Toolkit (tk2d): sprite collections made at run time from a texture and regions of it
// (tk2dSpriteCollectionData.CreateFromTexture), their sprite definitions and the size they are built at.
using System.Collections.Generic;
using UnityEngine;

public class tk2dSpriteDefinition
{
	public Material material;
	// The quad in local units around the anchor: lower left, lower right, upper left, upper right.
	public Vector3[] positions;
	public Vector2[] uvs;
}

public class tk2dSpriteCollectionSize
{
	internal float pixelsPerMeter;

	public static tk2dSpriteCollectionSize PixelsPerMeter(float pixelsPerMeter)
	{
		tk2dSpriteCollectionSize size = new tk2dSpriteCollectionSize();
		size.pixelsPerMeter = pixelsPerMeter;
		return size;
	}
}

public class tk2dSpriteCollectionData
{
	public tk2dSpriteDefinition[] spriteDefinitions;
	public Material[] materials;

	Dictionary<string, int> spriteNameLookupDict = new Dictionary<string, int>();

	/// <summary>
	/// One sprite per region, all sharing one material over the texture. Regions are in texture
	/// pixels from the top left corner; each anchor is in pixels from its region's top left corner.
	/// Where two names are the same, the first keeps the name.
	/// </summary>
	public static tk2dSpriteCollectionData CreateFromTexture(Texture texture, tk2dSpriteCollectionSize size, string[] names, Rect[] regions, Vector2[] anchors)
	{
		tk2dSpriteCollectionData collection = new tk2dSpriteCollectionData();
		Material material = new Material(Shader.Find("tk2d/BlendVertexColor"));
		material.mainTexture = texture;
		collection.materials = new Material[] { material };
		collection.spriteDefinitions = new tk2dSpriteDefinition[names.Length];

		float w = texture.width, h = texture.height;
		for (int i = 0; i < names.Length; i++)
		{
			Rect r = regions[i];
			float left = -anchors[i].x / size.pixelsPerMeter;
			float right = (r.width - anchors[i].x) / size.pixelsPerMeter;
			float top = anchors[i].y / size.pixelsPerMeter;
			float bottom = -(r.height - anchors[i].y) / size.pixelsPerMeter;
			float u0 = r.x / w, u1 = (r.x + r.width) / w;
			float v0 = 1 - (r.y + r.height) / h, v1 = 1 - r.y / h;

			tk2dSpriteDefinition def = new tk2dSpriteDefinition();
			def.material = material;
			def.positions = new Vector3[] { new Vector3(left, bottom, 0), new Vector3(right, bottom, 0), new Vector3(left, top, 0), new Vector3(right, top, 0) };
			def.uvs = new Vector2[] { new Vector2(u0, v0), new Vector2(u1, v0), new Vector2(u0, v1), new Vector2(u1, v1) };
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
