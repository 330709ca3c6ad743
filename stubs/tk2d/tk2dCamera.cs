// Stand-in for 2D Toolkit (tk2d): tk2dCamera and its settings, as far as the game reads and sets them.
// Headless, so nothing is projected: the camera holds its native resolution, zoom and settings.
using System.Collections.Generic;
using UnityEngine;

public class tk2dCamera : MonoBehaviour
{
	static readonly List<tk2dCamera> enabledCameras = new List<tk2dCamera>();

	public int nativeResolutionWidth = 960;
	public int nativeResolutionHeight = 640;

	tk2dCameraSettings cameraSettings = new tk2dCameraSettings();

	/// <summary>
	/// The camera enabled last of those still enabled.
	/// </summary>
	public static tk2dCamera Instance
	{
		get { return enabledCameras.Count > 0 ? enabledCameras[enabledCameras.Count - 1] : null; }
	}

	public Vector2 NativeResolution
	{
		get { return new Vector2(nativeResolutionWidth, nativeResolutionHeight); }
	}

	public tk2dCameraSettings CameraSettings
	{
		get { return cameraSettings; }
	}

	public float ZoomFactor { get; set; } = 1.0f;

	void OnEnable()
	{
		enabledCameras.Remove(this);
		enabledCameras.Add(this);
	}

	void OnDisable()
	{
		enabledCameras.Remove(this);
	}
}

public class tk2dCameraSettings
{
	public enum ProjectionType
	{
		Orthographic,
		Perspective
	}

	public enum OrthographicOrigin
	{
		BottomLeft,
		Center
	}

	public ProjectionType projection = ProjectionType.Orthographic;
	public OrthographicOrigin orthographicOrigin = OrthographicOrigin.BottomLeft;
}
