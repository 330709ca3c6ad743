using UnityEngine;

/// <summary>
/// Holds the tk2d sprite and the mesh filter on a CCSprite's game object, so they are looked up
/// once and not on every flip, colour or frame change. Either is looked up again once destroyed.
/// </summary>
public class tk2dSpriteRef
{
	readonly GameObject gameObject;
	tk2dSprite sprite_;
	MeshFilter filter_;

	public tk2dSpriteRef(GameObject gameObject)
	{
		this.gameObject = gameObject;
	}

	public tk2dSprite tk2dSprite
	{
		get
		{
			if (sprite_ == null)
				sprite_ = gameObject.GetComponent<tk2dSprite>();
			return sprite_;
		}
		set { sprite_ = value; }
	}

	public MeshFilter filter
	{
		get
		{
			if (filter_ == null)
				filter_ = gameObject.GetComponent<MeshFilter>();
			return filter_;
		}
	}
}
