// Stand-in for the Unity engine (UnityEngine): rendering and sound, inert holders of what is set on them
// (Mesh, MeshFilter, Renderer, MeshRenderer, Material, Shader, Camera, GUI, AudioSource, AudioListener).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Mesh : Object
	{
		Vector3[] vertices_ = new Vector3[0];
		Vector2[] uv_ = new Vector2[0];
		int[] triangles_ = new int[0];
		Color32[] colors32_ = new Color32[0];

		public Vector3[] vertices { get { return (Vector3[])vertices_.Clone(); } set { vertices_ = (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])uv_.Clone(); } set { uv_ = (Vector2[])value.Clone(); } }
		public int[] triangles { get { return (int[])triangles_.Clone(); } set { triangles_ = (int[])value.Clone(); } }
		public Color32[] colors32 { get { return (Color32[])colors32_.Clone(); } set { colors32_ = (Color32[])value.Clone(); } }

		public void Clear()
		{
			vertices_ = new Vector3[0];
			uv_ = new Vector2[0];
			triangles_ = new int[0];
			colors32_ = new Color32[0];
		}

		/// <summary>
		/// Does nothing here, so the arrays stay readable. In Unity it sends the mesh to the GPU,
		/// and with markNoLongerReadable true it frees the CPU copy so its data can no longer be
		/// read.
		/// </summary>
		public void UploadMeshData(bool markNoLongerReadable) { }
	}

	public sealed class MeshFilter : Component
	{
		Mesh mesh_;

		public Mesh mesh
		{
			get { if (mesh_ == null) mesh_ = new Mesh(); return mesh_; }
			set { mesh_ = value; }
		}
	}

	public class Renderer : Component
	{
		public bool enabled { get; set; }
		public Material material { get; set; }

		// Headless: nothing is ever drawn on a screen.
		public bool isVisible { get { return false; } }

		public Renderer() { enabled = true; }
	}

	public class MeshRenderer : Renderer { }

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();

		/// <summary>
		/// Any name yields a shader here, cached so that repeat calls return the same object. Unity
		/// returns null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			Shader s;
			if (!shaders.TryGetValue(name, out s))
			{
				s = new Shader();
				s.name = name;
				shaders[name] = s;
			}
			return s;
		}
	}

	public class Material : Object
	{
		public Shader shader { get; set; }
		public Texture mainTexture { get; set; }

		public Material(Shader shader)
		{
			this.shader = shader;
			name = shader != null ? shader.name : string.Empty;
		}

		// Nothing reads a colour back.
		public void SetColor(string propertyName, Color color) { }
	}

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	public sealed class Camera : Behaviour
	{
		public bool orthographic { get; set; }
		public float orthographicSize { get; set; }
		public int cullingMask { get; set; }
		public float nearClipPlane { get; set; }
		public float farClipPlane { get; set; }
		public CameraClearFlags clearFlags { get; set; }
		public float depth { get; set; }

		public Camera()
		{
			orthographicSize = 5f;
			cullingMask = -1;
			nearClipPlane = 0.3f;
			farClipPlane = 1000f;
			clearFlags = CameraClearFlags.Skybox;
		}

		/// <summary>
		/// Draws nothing in this stub, unlike Unity, which renders the camera's view when called.
		/// </summary>
		public void Render() { }
	}

	// OnGUI is never called headless; these hold or drop what they are given.
	public static class GUI
	{
		static GUI() { color = Color.white; }

		public static Color color { get; set; }

		public static void Label(Rect position, string text) { }
	}

	public static class AudioListener
	{
		static AudioListener() { volume = 1f; }

		public static float volume { get; set; }
	}

	// Plays nothing; isPlaying and time follow game time (unscaled) over the clip's length.
	public sealed class AudioSource : Behaviour
	{
		bool playing, paused;
		double startedAt;
		float pausedTime;

		public AudioClip clip { get; set; }
		public float volume { get; set; }
		public float pitch { get; set; }
		public float pan { get; set; }
		public bool mute { get; set; }
		public bool loop { get; set; }
		public bool playOnAwake { get; set; }
		public float maxDistance { get; set; }

		public AudioSource()
		{
			volume = 1f;
			pitch = 1f;
			maxDistance = 500f;
		}

		float Elapsed { get { return paused ? pausedTime : (float)((Engine.unscaledTime - startedAt) * Math.Abs(pitch)); } }

		public float time
		{
			get
			{
				if (!playing || clip == null) return pausedTime;
				float t = Elapsed;
				if (loop && clip.length > 0) t %= clip.length;
				return Math.Min(t, clip.length);
			}
			set
			{
				pausedTime = value;
				if (playing && !paused) startedAt = Engine.unscaledTime - value / Math.Max(Math.Abs(pitch), 1e-6f);
			}
		}

		public bool isPlaying { get { return playing && !paused && clip != null && (loop || Elapsed < clip.length); } }

		// Resumes after Pause, starts at the time set while stopped, restarts while playing.
		public void Play()
		{
			if (clip == null) return;
			if (playing && !paused) pausedTime = 0;
			playing = true;
			paused = false;
			startedAt = Engine.unscaledTime - pausedTime / Math.Max(Math.Abs(pitch), 1e-6f);
		}

		public void Pause()
		{
			if (!playing || paused) return;
			pausedTime = time;
			paused = true;
		}

		public void Stop()
		{
			playing = false;
			paused = false;
			pausedTime = 0;
		}
	}
}
