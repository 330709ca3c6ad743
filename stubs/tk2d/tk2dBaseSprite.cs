// Stand-in for 2D Toolkit (tk2d): tk2dBaseSprite and tk2dSprite. A sprite keeps the definition of its
// collection that it shows, its colour, scale and flips, and puts the definition's material on the
// MeshRenderer that tk2d requires (beside a MeshFilter); headless, no mesh is built.
using UnityEngine;

public abstract class tk2dBaseSprite : MonoBehaviour
{
	public enum Anchor
	{
		LowerLeft,
		LowerCenter,
		LowerRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		UpperLeft,
		UpperCenter,
		UpperRight
	}

	tk2dSpriteCollectionData collection;
	int spriteId_;
	Color color_ = Color.white;
	Vector3 scale_ = Vector3.one;

	public Color color
	{
		get { return color_; }
		set { color_ = value; }
	}

	public Vector3 scale
	{
		get { return scale_; }
		set { scale_ = value; }
	}

	/// <summary>
	/// A flip is a negative scale on that axis.
	/// </summary>
	public bool FlipX
	{
		get { return scale_.x < 0; }
		set { scale = new Vector3(Mathf.Abs(scale_.x) * (value ? -1 : 1), scale_.y, scale_.z); }
	}

	public bool FlipY
	{
		get { return scale_.y < 0; }
		set { scale = new Vector3(scale_.x, Mathf.Abs(scale_.y) * (value ? -1 : 1), scale_.z); }
	}

	/// <summary>
	/// Looks the name up in the current collection; an unknown name is logged and changes nothing.
	/// </summary>
	public bool SetSprite(string spriteName)
	{
		int id = collection.GetSpriteIdByName(spriteName, -1);
		if (id == -1)
		{
			Debug.LogError("SetSprite - Sprite not found in collection: " + spriteName);
			return false;
		}
		return SetSprite(collection, id);
	}

	public bool SetSprite(tk2dSpriteCollectionData newCollection, int newSpriteId)
	{
		collection = newCollection;
		spriteId_ = newSpriteId;
		GetComponent<MeshRenderer>().material = collection.spriteDefinitions[spriteId_].material;
		return true;
	}

	protected static T AddComponent<T>(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId) where T : tk2dBaseSprite
	{
		if (go.GetComponent<MeshFilter>() == null)
			go.AddComponent<MeshFilter>();
		if (go.GetComponent<MeshRenderer>() == null)
			go.AddComponent<MeshRenderer>();
		T sprite = go.AddComponent<T>();
		sprite.SetSprite(spriteCollection, spriteId);
		return sprite;
	}
}

public class tk2dSprite : tk2dBaseSprite
{
	public static tk2dSprite AddComponent(GameObject go, tk2dSpriteCollectionData spriteCollection, int spriteId)
	{
		return AddComponent<tk2dSprite>(go, spriteCollection, spriteId);
	}
}
