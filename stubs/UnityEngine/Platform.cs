// Stand-in for the Unity engine (UnityEngine): Time, Screen, Input (fed by EngineHost), Application,
// SystemInfo, PlayerPrefs and Debug, for a headless run that repeats frame by frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace UnityEngine
{
	// Every frame advances a fixed 1/60 s of game time (scaled by timeScale).
	public static class Time
	{
		internal static float deltaTime_;
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;

		// Inside FixedUpdate, the fixed step and the fixed time.
		public static float deltaTime { get { return Engine.inFixedStep ? fixedDeltaTime : deltaTime_; } }
		public static float time { get { return (float)(Engine.inFixedStep ? Engine.fixedTime : Engine.time); } }
		public static float timeSinceLevelLoad { get { return (float)(Engine.time - Engine.levelLoadTime); } }
		public static float realtimeSinceStartup { get { return (float)Engine.unscaledTime; } }
		public static int frameCount { get { return Engine.frameCount; } }
	}

	public static class Screen
	{
		internal static int width_ = 1024, height_ = 768;
		public static int width { get { return width_; } }
		public static int height { get { return height_; } }
		public static int sleepTimeout { get; set; }
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
		Delete = 127,
		UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
		RightShift = 303, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
	}

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

	public enum DeviceOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, FaceUp, FaceDown }

	public struct Touch
	{
		public Vector2 position { get; set; }
	}

	// The pointer is the mouse (button 0 and mousePosition); no touches reach the game; the host feeds the tilt (EngineHost.Tilt).
	public static class Input
	{
		internal static bool mouseButton0;
		internal static Vector3 mousePosition_;
		internal static float scroll, scrollThisFrame;
		internal static Vector3 acceleration_;
		internal static int accelerationEventCount_;
		internal static readonly HashSet<KeyCode> keysHeld = new HashSet<KeyCode>();
		internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

		public static bool simulateMouseWithTouches { get; set; }
		public static bool multiTouchEnabled { get; set; }
		public static bool mousePresent { get { return true; } }
		public static Vector3 mousePosition { get { return mousePosition_; } }
		public static int touchCount { get { return 0; } }
		public static Touch GetTouch(int index) { throw new ArgumentException("Index out of bounds."); }
		public static DeviceOrientation deviceOrientation { get { return DeviceOrientation.Unknown; } }
		public static Vector3 acceleration { get { return acceleration_; } }
		public static int accelerationEventCount { get { return accelerationEventCount_; } }

		public static bool GetMouseButton(int button) { return button == 0 && mouseButton0; }
		public static bool GetKey(KeyCode key) { return keysHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return keysDown.Contains(key); }

		public static float GetAxis(string axisName)
		{
			if (axisName == "Mouse ScrollWheel") return scrollThisFrame;
			throw new ArgumentException("Input Axis " + axisName + " is not setup.");
		}

		// Events fed by the host between frames count for the next frame.
		internal static void BeginFrame()
		{
			scrollThisFrame = scroll;
			scroll = 0;
		}

		internal static void EndFrame()
		{
			keysDown.Clear();
		}
	}

	public static class Application
	{
		internal static string persistentDataPath_ = Path.Combine(Path.GetTempPath(), "unity-persistent");

		public static string persistentDataPath { get { return persistentDataPath_; } }

		// The player settings' bundle version; no settings exist here, so one later than every version
		// ApplicationPreferences migrates from (1.0, 1.1, 1.1.1).
		public static string version { get { return "1.2"; } }

		// Ends the run once the frame is over (EngineHost.QuitRequested).
		public static void Quit()
		{
			PlayerPrefs.Save();
			Engine.quitRequested = true;
		}

		// Done at the end of the frame: every object not marked DontDestroyOnLoad is destroyed.
		public static void LoadLevel(string name) { Engine.levelToLoad = name; }
	}

	public static class SystemInfo
	{
		public static int systemMemorySize { get { return 4096; } }
		public static int maxTextureSize { get { return 8192; } }
	}

	// Kept in PlayerPrefs.xml under persistentDataPath, written by Save (and on Quit).
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); } }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (prefs == null)
				{
					prefs = new Dictionary<string, object>();
					if (File.Exists(FilePath))
						foreach (XElement e in XDocument.Load(FilePath).Root.Elements())
						{
							string key = (string)e.Attribute("key");
							if (e.Name == "int") prefs[key] = int.Parse(e.Value);
							else prefs[key] = e.Value;
						}
				}
				return prefs;
			}
		}

		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); }
		public static void SetInt(string key, int value) { Prefs[key] = value; }
		public static void SetString(string key, string value) { Prefs[key] = value; }
		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Prefs.TryGetValue(key, out v) && v is int ? (int)v : defaultValue;
		}

		public static string GetString(string key)
		{
			object v;
			return Prefs.TryGetValue(key, out v) && v is string ? (string)v : string.Empty;
		}

		public static void Save()
		{
			if (prefs == null) return;
			XElement root = new XElement("prefs");
			foreach (KeyValuePair<string, object> p in prefs)
			{
				root.Add(new XElement(p.Value is int ? "int" : "string", new XAttribute("key", p.Key), p.Value.ToString()));
			}
			Directory.CreateDirectory(Application.persistentDataPath);
			new XDocument(root).Save(FilePath);
		}
	}

	// Logs go to standard output.
	public static class Debug
	{
		internal static bool isDebugBuild_;
		public static bool isDebugBuild { get { return isDebugBuild_; } }

		public static void Log(object message) { Console.WriteLine(message); }
		public static void Log(object message, Object context) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}
}
