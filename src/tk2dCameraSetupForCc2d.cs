using UnityEngine;

/// <summary>
/// How the tk2d cameras lie over the cocos2d world. The main camera, the one EntryPoint made, shows
/// the whole width of its native resolution, so on a screen of another shape the height shown
/// changes, equally above and below. BottomEdge and TopEdge are the cocos2d y of the screen's bottom
/// and top: a 1024x768 native resolution on a 1280x720 screen shows 576 points, from 96 to 672.
/// </summary>
public static class tk2dCameraSetupForCc2d
{
	public static tk2dCamera Instance
	{
		get { return tk2dCamera.Instance; }
	}

	public static float BottomEdge
	{
		get
		{
			Vector2 native = Instance.NativeResolution;
			return (native.y - native.x * Screen.height / Screen.width) / 2.0f;
		}
	}

	public static float TopEdge
	{
		get { return Instance.NativeResolution.y - BottomEdge; }
	}

	/// <summary>
	/// A new tk2d camera with its Unity camera on an object of its own; the caller sets it up.
	/// </summary>
	public static tk2dCamera InstantiateCamera(string name)
	{
		GameObject go = new GameObject(name);
		go.AddComponent<Camera>();
		return go.AddComponent<tk2dCamera>();
	}
}
