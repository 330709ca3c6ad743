// The host's part of Unity, and no more: builds the scene object that holds EntryPoint, runs frames,
// feeds input from a script and prints the active objects' hierarchy. Run with --help for the options.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

public static class Program
{
	const string Usage = "usage: host [--size WxH] [--data DIR] [--development] [--frames N] [--input FILE] [--dump]\n" +
		"input lines: FRAME down|move|up X Y | FRAME key|keyup KEYCODE | FRAME scroll DELTA | FRAME tilt X Y Z | FRAME size W H | FRAME dump";

	public static int Main(string[] args)
	{
		int width = 1024, height = 768, frames = -1;
		string data = Path.Combine(Path.GetTempPath(), "beeleader-data"), input = null;
		bool development = false, dump = false;
		for (int i = 0; i < args.Length; i++) {
			switch (args[i]) {
			case "--size":
				string[] size = args[++i].Split('x');
				width = int.Parse(size[0]);
				height = int.Parse(size[1]);
				break;
			case "--data": data = args[++i]; break;
			case "--development": development = true; break;
			case "--frames": frames = int.Parse(args[++i]); break;
			case "--input": input = args[++i]; break;
			case "--dump": dump = true; break;
			default:
				Console.Error.WriteLine(Usage);
				return 2;
			}
		}
		List<string[]> events = new List<string[]>();
		if (input != null)
			foreach (string line in File.ReadAllLines(input))
				if (line.Trim().Length > 0 && !line.TrimStart().StartsWith("#"))
					events.Add(line.Split((char[]) null, StringSplitOptions.RemoveEmptyEntries));

		Directory.CreateDirectory(data);
		EngineHost.SetScreenSize(width, height);
		EngineHost.SetPersistentDataPath(data);
		EngineHost.SetDebugBuild(development);
		try {
			Start(width, height);
			for (int frame = 0; frames < 0 || frame < frames; frame++) {
				foreach (string[] e in events)
					if (int.Parse(e[0]) == frame)
						Feed(e);
				EngineHost.RunFrame();
				if (EngineHost.ExceptionCount > 0)
					return 1;
				if (EngineHost.QuitRequested)
					break;
			}
		} catch (Exception e) {
			Console.WriteLine(e);
			return 1;
		}
		if (dump)
			Dump();
		return 0;
	}

	/// <summary>
	/// What the scene does in the editor: the camera prefab that EntryPoint's inspector field holds, the
	/// SnapScreen prefab that Resources holds, and EntryPoint on an object whose Awake runs once the field is set.
	/// </summary>
	public static void Start(int width, int height)
	{
		GameObject cameraPrefab = new GameObject("Camera.Main (2DToolkit) prefab");
		cameraPrefab.AddComponent<Camera>();
		tk2dCamera camera = cameraPrefab.AddComponent<tk2dCamera>();
		camera.nativeResolutionWidth = width;
		camera.nativeResolutionHeight = height;

		// SnapScreen with its camera and one child, the snap marker (a blank placeholder). It stands under an
		// inactive object, so that like an asset it gets no messages.
		GameObject assets = new GameObject("Assets");
		assets.SetActive(false);
		GameObject snapPrefab = new GameObject("SnapScreen");
		snapPrefab.transform.parent = assets.transform;
		snapPrefab.AddComponent<SnapScreen>()._snapCamera = snapPrefab.AddComponent<Camera>();
		new GameObject("Snap marker").transform.parent = snapPrefab.transform;
		EngineHost.AddPrefab("QUAVIREX/SnapScreen", snapPrefab);

		GameObject scene = new GameObject("EntryPoint");
		scene.SetActive(false);
		EntryPoint entryPoint = scene.AddComponent<EntryPoint>();
		typeof(EntryPoint).GetField("cameraPrefab", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(entryPoint, camera);
		scene.SetActive(true);
		// A prefab is an asset, not a scene object: only the copies stay.
		UnityEngine.Object.Destroy(cameraPrefab);
		UnityEngine.Object.Destroy(assets);
	}

	static void Feed(string[] e)
	{
		switch (e[1]) {
		case "down": EngineHost.PointerDown(float.Parse(e[2]), float.Parse(e[3])); break;
		case "move": EngineHost.PointerMove(float.Parse(e[2]), float.Parse(e[3])); break;
		case "up": EngineHost.PointerUp(float.Parse(e[2]), float.Parse(e[3])); break;
		case "key": EngineHost.KeyDown((KeyCode) Enum.Parse(typeof(KeyCode), e[2])); break;
		case "keyup": EngineHost.KeyUp((KeyCode) Enum.Parse(typeof(KeyCode), e[2])); break;
		case "scroll": EngineHost.Scroll(float.Parse(e[2])); break;
		case "tilt": EngineHost.Tilt(float.Parse(e[2]), float.Parse(e[3]), float.Parse(e[4])); break;
		case "size": EngineHost.SetScreenSize(int.Parse(e[2]), int.Parse(e[3])); break;
		case "dump": Dump(); break;
		default: throw new FormatException("unknown input event: " + string.Join(" ", e));
		}
	}

	/// <summary>Prints the listener's volume and the active objects: name, world position, a label's text, a
	/// camera's zoom, a renderer turned off, an AudioSource's clip and pan.</summary>
	public static void Dump()
	{
		Console.WriteLine("== dump at frame " + EngineHost.FrameCount);
		Console.WriteLine("AudioListener volume=" + AudioListener.volume);
		foreach (GameObject root in EngineHost.RootObjects())
			Dump(root.transform, 0);
	}

	static void Dump(Transform t, int depth)
	{
		if (!t.gameObject.activeSelf)
			return;
		Vector3 p = t.position;
		string line = string.Format("{0}{1} ({2:0.#}, {3:0.#})", new string(' ', depth * 2), t.gameObject.name, p.x, p.y);
		Cocos2D.CCLabelProtocol label = t.gameObject.GetComponent(typeof(Cocos2D.CCLabelProtocol)) as Cocos2D.CCLabelProtocol;
		if (label != null)
			line += " text=\"" + label.String + "\"";
		tk2dCamera camera = t.gameObject.GetComponent<tk2dCamera>();
		if (camera != null)
			line += string.Format(" zoom={0:0.##}", camera.ZoomFactor);
		Renderer renderer = t.gameObject.GetComponent<Renderer>();
		if (renderer != null && !renderer.enabled)
			line += " hidden";
		AudioSource audio = t.gameObject.GetComponent<AudioSource>();
		if (audio != null)
			line += " audio=" + (audio.clip != null ? audio.clip.name : "none") + (audio.isPlaying ? " playing" : " stopped") +
				(audio.pan != 0 ? " pan=" + audio.pan : "");
		Console.WriteLine(line);
		foreach (Transform child in t)
			Dump(child, depth + 1);
	}
}
