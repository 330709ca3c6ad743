using UnityEngine;

public class EntryPoint : MonoBehaviour
{
	const string CameraName = "Camera.Main (2DToolkit)";
	[SerializeField]
	tk2dCamera cameraPrefab;

	void Awake()
	{
		if(cameraPrefab == null)
		{
			Debug.LogError(string.Format("No camera assigned in '{0}' inspector, game won't start", name));
			return;
		}

		// The camera and physics timing are set up before AppController.Run. Then this bootstrap
		// object removes itself, while the camera persists across scene loads.
		SnapScreen.Initialize();
		var go = Instantiate(cameraPrefab);
		DontDestroyOnLoad(go);
		go.name = CameraName;

		SetFixedUpdateInterval();

		AppController.Run();
		Destroy(gameObject);
	}

	void ShowFPS()
	{
		var go = new GameObject();
		DontDestroyOnLoad(go);
		go.AddComponent<FPSDisplayScript>();
	}

	/// <summary>
	/// Set fixed update interval dependent on systm memory size
	/// 512 Mb device - set minimum fixed update rate to 45 fps
	/// otherwise - 60 fps
	/// </summary>
	void SetFixedUpdateInterval()
	{
		// 0.022222 s is one 45 Hz step. In both branches a frame may advance at most two fixed
		// steps.
		if(SystemInfo.systemMemorySize <= 512)
		{
			Time.fixedDeltaTime = 0.022222f;
			Time.maximumDeltaTime = 0.044444f;
		}
		else
		{
			Time.fixedDeltaTime = 0.016667f;
			Time.maximumDeltaTime = 0.033333f;
		}
	}
}
