using UnityEngine;

/// <summary>
/// The view onto the round world: the point it looks at, its tangent angle in degrees, and its
/// zoom, read as scale. The layers turn and scale their world and camera objects from it.
/// </summary>
public class BLCamera : MonoBehaviour
{
	[SerializeField] Vector2 position_;
	[SerializeField] float rotation_;
	[SerializeField] float scale_;

	public Vector2 position
	{
		get { return position_; }
	}

	public float rotation
	{
		get { return rotation_; }
	}

	public float scale
	{
		get { return scale_; }
	}

	public static BLCamera CameraWithPosition(Vector2 position, float rotation, float scale)
	{
		BLCamera camera = GameObjectExtension.Instantiate<BLCamera>();
		camera.setPosition(position, rotation, scale);
		return camera;
	}

	public void setPosition(Vector2 position, float rotation, float scale)
	{
		position_ = position;
		rotation_ = rotation;
		scale_ = scale;
	}
}
