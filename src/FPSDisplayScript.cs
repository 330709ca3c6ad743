/*
 * On-screen timing overlay. Update measures the real time between frames and FixedUpdate samples
 * the fixed step. Each refreshes its cached text only every updateFrameInterval frames, and OnGUI
 * draws the cached strings in two labels. Start marks the object to survive scene loads.
 */
using UnityEngine;

public class FPSDisplayScript : MonoBehaviour
{
	public int updateFrameInterval = 15;
	public Rect updateTextRect = new Rect(10, 5, 150, 22);
	public Rect fixedUpdateTextRect = new Rect(10, 23, 150, 22);
	public Color textColour = Color.white;

	private float prevTime = 0.0f;
	private float delta = 0.0f;
	private float fixedDelta = 0.0f;
	private string deltaText = string.Empty;
	private string fpsText = string.Empty;
	private string fixedDeltaText = string.Empty;

	void Start()
	{
		prevTime = Time.timeSinceLevelLoad;

		DontDestroyOnLoad(this);
	}

	void Update()
	{
		UpdateTimings();
	}

	void FixedUpdate()
	{
		UpdateFixedTimings();
	}

	void OnGUI()
	{
		GUI.color = textColour;
		GUI.Label(updateTextRect, string.Format("{0}fps ({1}ms)", fpsText, deltaText));
		GUI.Label(fixedUpdateTextRect, string.Format("Fixed: {0}ms", fixedDeltaText));
	}

	private void UpdateTimings()
	{
		// Uses real time, so Time.timeScale does not affect the measured delta.
		delta = Time.realtimeSinceStartup - prevTime;
		prevTime = Time.realtimeSinceStartup;

		// With an interval of 15, the text refreshes on frames 15, 30, 45 and so on. It shows a
		// single frame's delta, not an average: a delta of 0.02 s shows "20" ms and 50 fps.
		if (Time.frameCount % updateFrameInterval == 0)
		{
			deltaText = string.Format("{0:#.##}", delta * 1000.0f);
			fpsText = string.Format("{0}", (int)(1.0f / delta));
		}
	}

	private void UpdateFixedTimings()
	{
		// Inside FixedUpdate, Time.deltaTime returns the fixed timestep.
		fixedDelta = Time.deltaTime;

		if (Time.frameCount % updateFrameInterval == 0)
		{
			fixedDeltaText = string.Format("{0:#.##}", fixedDelta * 1000.0f);
		}
	}
}
