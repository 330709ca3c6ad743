// Stand-in for the Unity engine (UnityEngine): the player loop. Messages (Awake, OnEnable, Start, FixedUpdate,
// Update, LateUpdate, OnDisable, OnDestroy) are found by name on the script's class and its bases whatever
// their access; coroutines, deferred destroys and level loads; and EngineHost, through which host/ drives it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal enum Wait { NextFrame, Seconds, FixedUpdate, EndOfFrame }

		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		internal bool done;
		internal Wait wait;
		internal int resumeFrame;
		internal double resumeTime;
		internal int resumeFixedStep;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			Engine.coroutines.Add(this);
		}

		internal void Stop()
		{
			if (done) return;
			done = true;
			owner.coroutines.Remove(this);
			Engine.coroutines.Remove(this);
		}

		internal void Step()
		{
			bool more;
			try { more = routine.MoveNext(); }
			catch (Exception e) { Engine.LogException(e); more = false; }
			if (done) return;
			if (!more)
			{
				Stop();
				return;
			}
			// Any yield other than the three wait types, a yielded Coroutine included, resumes on
			// the next frame here, whereas Unity waits for a yielded Coroutine to finish.
			object y = routine.Current;
			resumeFrame = Time.frameCount + 1;
			if (y is WaitForSeconds)
			{
				wait = Wait.Seconds;
				resumeTime = Engine.time + ((WaitForSeconds)y).seconds;
			}
			else if (y is WaitForFixedUpdate)
			{
				wait = Wait.FixedUpdate;
				resumeFixedStep = Engine.fixedSteps + 1;
			}
			else if (y is WaitForEndOfFrame) wait = Wait.EndOfFrame;
			else wait = Wait.NextFrame;
		}
	}

	internal static class Engine
	{
		internal sealed class Messages
		{
			internal Action awake, onEnable, start, fixedUpdate, update, lateUpdate, onDisable, onDestroy;
		}

		internal static readonly List<GameObject> gameObjects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static readonly List<Object> pendingDestroys = new List<Object>();
		internal static GameObject constructingFor;
		internal static string levelToLoad;
		internal static bool quitRequested;

		internal const double FrameTime = 1.0 / 60.0;
		internal static int frameCount, exceptionCount;
		internal static double time, unscaledTime, fixedTime, levelLoadTime;
		internal static int fixedSteps;
		internal static bool inFixedStep;

		static readonly Dictionary<Type, MethodInfo[]> messageCache = new Dictionary<Type, MethodInfo[]>();
		static readonly string[] MessageNames = { "Awake", "OnEnable", "Start", "FixedUpdate", "Update", "LateUpdate", "OnDisable", "OnDestroy" };

		static MethodInfo FindMessage(Type type, string name)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && m.GetParameters().Length == 0 && !m.IsGenericMethodDefinition) return m;
			return null;
		}

		static Action Bind(MonoBehaviour b, MethodInfo m)
		{
			if (m == null) return null;
			if (m.ReturnType == typeof(IEnumerator))
			{
				Func<IEnumerator> f = (Func<IEnumerator>)m.CreateDelegate(typeof(Func<IEnumerator>), b);
				return () => b.StartCoroutine(f());
			}
			if (m.ReturnType != typeof(void)) return () => m.Invoke(b, null);
			return (Action)m.CreateDelegate(typeof(Action), b);
		}

		static Messages MessagesFor(MonoBehaviour b)
		{
			MethodInfo[] ms;
			if (!messageCache.TryGetValue(b.GetType(), out ms))
			{
				ms = new MethodInfo[MessageNames.Length];
				for (int i = 0; i < ms.Length; i++) ms[i] = FindMessage(b.GetType(), MessageNames[i]);
				messageCache[b.GetType()] = ms;
			}
			Messages r = new Messages();
			r.awake = Bind(b, ms[0]);
			r.onEnable = Bind(b, ms[1]);
			r.start = Bind(b, ms[2]);
			r.fixedUpdate = Bind(b, ms[3]);
			r.update = Bind(b, ms[4]);
			r.lateUpdate = Bind(b, ms[5]);
			r.onDisable = Bind(b, ms[6]);
			r.onDestroy = Bind(b, ms[7]);
			return r;
		}

		// As Unity does, an exception in a message is logged and the frame goes on.
		internal static void LogException(Exception e)
		{
			exceptionCount++;
			if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
			Console.WriteLine(e.GetType().FullName + ": " + e.Message + Environment.NewLine + e.StackTrace);
		}

		static void Send(Action message)
		{
			if (message == null) return;
			try { message(); }
			catch (Exception e) { LogException(e); }
		}

		internal static void Added(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null) return;
			b.messages = MessagesFor(b);
			behaviours.Add(b);
			if (c.gameObject.activeInHierarchy) Activate(b);
		}

		static void Activate(MonoBehaviour b)
		{
			if (b.destroyed) return;
			if (!b.awoken)
			{
				b.awoken = true;
				Send(b.messages.awake);
			}
			if (b.enabled_ && !b.isEnabled && !b.destroyed && b.gameObject.activeInHierarchy)
			{
				b.isEnabled = true;
				Send(b.messages.onEnable);
			}
		}

		static void Deactivate(MonoBehaviour b, bool stopCoroutines)
		{
			if (b.isEnabled)
			{
				b.isEnabled = false;
				Send(b.messages.onDisable);
			}
			if (stopCoroutines) b.StopAllCoroutines();
		}

		internal static void EnabledChanged(Behaviour c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if (b == null || b.destroyed || !b.awoken || !b.gameObject.activeInHierarchy) return;
			if (b.enabled_) Activate(b);
			else Deactivate(b, false);
		}

		internal static void ActivationChanged(GameObject go, bool wasActive)
		{
			bool active = go.activeInHierarchy;
			if (active == wasActive) return;
			SetHierarchyActive(go, active);
		}

		static void SetHierarchyActive(GameObject go, bool active)
		{
			foreach (Component c in go.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null) continue;
				if (active) Activate(b);
				else Deactivate(b, true);
			}
			foreach (Transform child in go.transform.children.ToArray())
				if (child.gameObject.activeSelf_) SetHierarchyActive(child.gameObject, active);
		}

		static bool Runs(MonoBehaviour b) { return !b.destroyed && b.isEnabled; }

		static void CallStarts()
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (!b.started && Runs(b))
				{
					b.started = true;
					Send(b.messages.start);
				}
		}

		static void ResumeCoroutines(Coroutine.Wait wait)
		{
			foreach (Coroutine c in coroutines.ToArray())
			{
				if (c.done || (c.wait != wait && !(wait == Coroutine.Wait.NextFrame && c.wait == Coroutine.Wait.Seconds))) continue;
				bool due;
				switch (c.wait)
				{
				case Coroutine.Wait.NextFrame: due = c.resumeFrame <= frameCount; break;
				case Coroutine.Wait.FixedUpdate: due = c.resumeFixedStep <= fixedSteps; break;
				case Coroutine.Wait.Seconds: due = c.resumeFrame <= frameCount && c.resumeTime <= time; break;
				default: due = true; break;	// end of frame
				}
				if (due) c.Step();
			}
		}

		internal static void RunFrame()
		{
			frameCount++;
			// Each frame advances game time by a fixed 1/60 second, capped by
			// Time.maximumDeltaTime, however much real time has passed, whereas in Unity deltaTime
			// follows the measured frame time.
			double dt = Math.Min(FrameTime, Time.maximumDeltaTime);
			Time.deltaTime_ = (float)dt;
			time += dt;
			unscaledTime += FrameTime;
			Input.BeginFrame();

			CallStarts();
			float fixedStep = Time.fixedDeltaTime;
			while (fixedStep > 0 && fixedTime + fixedStep <= time + 1e-9)
			{
				fixedTime += fixedStep;
				fixedSteps++;
				inFixedStep = true;
				foreach (MonoBehaviour b in behaviours.ToArray())
					if (Runs(b) && b.started) Send(b.messages.fixedUpdate);
				ResumeCoroutines(Coroutine.Wait.FixedUpdate);
				inFixedStep = false;
			}
			CallStarts();
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Runs(b) && b.started) Send(b.messages.update);
			ResumeCoroutines(Coroutine.Wait.NextFrame);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (Runs(b) && b.started) Send(b.messages.lateUpdate);
			ResumeCoroutines(Coroutine.Wait.EndOfFrame);
			ProcessDestroys();
			if (levelToLoad != null) LoadLevel();
			Input.EndFrame();
		}

		static void ProcessDestroys()
		{
			while (pendingDestroys.Count > 0)
			{
				Object[] batch = pendingDestroys.ToArray();
				pendingDestroys.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
		}

		static void DestroyNow(Object o)
		{
			if (o.destroyed) return;
			GameObject go = o as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy) SetHierarchyActive(go, false);
				DestroyHierarchy(go);
				go.transform.SetParentKeepLocal(null);
				return;
			}
			Component c = o as Component;
			if (c != null)
			{
				DestroyComponent(c);
				c.gameObject.components.Remove(c);
				return;
			}
			o.destroyed = true;
		}

		static void DestroyHierarchy(GameObject go)
		{
			foreach (Component c in go.components.ToArray()) DestroyComponent(c);
			foreach (Transform child in go.transform.children.ToArray()) DestroyHierarchy(child.gameObject);
			go.destroyed = true;
			gameObjects.Remove(go);
		}

		static void DestroyComponent(Component c)
		{
			if (c.destroyed) return;
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				Deactivate(b, true);
				if (b.awoken) Send(b.messages.onDestroy);
				behaviours.Remove(b);
			}
			c.destroyed = true;
		}

		// Loading the (empty) level destroys every object not marked DontDestroyOnLoad.
		static void LoadLevel()
		{
			levelToLoad = null;
			foreach (GameObject go in gameObjects.ToArray())
				if (!go.destroyed && (object)go.transform.parent_ == null && !go.keepOnLoad) Object.Destroy(go);
			ProcessDestroys();
			levelLoadTime = time;
		}

		internal static List<GameObject> Roots()
		{
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject go in gameObjects)
				if (!go.destroyed && (object)go.transform.parent_ == null) roots.Add(go);
			return roots;
		}
	}

	/// <summary>What host/ uses to drive the stand-in engine.</summary>
	public static class EngineHost
	{
		static string resourcesPath;

		// Default: the first "Assets/Resources" found walking up from the program's folder, then from the
		// current folder.
		public static string ResourcesPath
		{
			get
			{
				if (resourcesPath == null)
					resourcesPath = FindResources(AppContext.BaseDirectory) ?? FindResources(Directory.GetCurrentDirectory());
				return resourcesPath;
			}
		}

		static string FindResources(string dir)
		{
			for (DirectoryInfo d = new DirectoryInfo(dir); d != null; d = d.Parent)
			{
				string p = Path.Combine(d.FullName, "Assets", "Resources");
				if (Directory.Exists(p)) return p;
			}
			return null;
		}

		public static void SetScreenSize(int width, int height) { Screen.width_ = width; Screen.height_ = height; }
		public static void SetPersistentDataPath(string path) { Application.persistentDataPath_ = path; }
		public static void SetDebugBuild(bool debugBuild) { Debug.isDebugBuild_ = debugBuild; }
		/// <summary>The prefab that Resources.Load gives for a path, as the editor's Resources folder would hold it.</summary>
		public static void AddPrefab(string path, GameObject prefab) { Resources.prefabs[Resources.Key(path)] = prefab; }

		/// <summary>One frame: the fixed steps due, Update, coroutines, LateUpdate, end-of-frame destroys.</summary>
		public static void RunFrame() { Engine.RunFrame(); }

		public static int FrameCount { get { return Engine.frameCount; } }
		public static bool QuitRequested { get { return Engine.quitRequested; } }
		// Exceptions printed so far; Unity goes on after one, the host may stop.
		public static int ExceptionCount { get { return Engine.exceptionCount; } }

		public static void PointerDown(float x, float y) { Input.mouseButton0 = true; Input.mousePosition_ = new Vector3(x, y, 0); }
		public static void PointerMove(float x, float y) { Input.mousePosition_ = new Vector3(x, y, 0); }
		public static void PointerUp(float x, float y) { Input.mouseButton0 = false; Input.mousePosition_ = new Vector3(x, y, 0); }
		public static void KeyDown(KeyCode key) { if (Input.keysHeld.Add(key)) Input.keysDown.Add(key); }
		public static void KeyUp(KeyCode key) { Input.keysHeld.Remove(key); }
		public static void Scroll(float delta) { Input.scroll += delta; }
		/// <summary>The device's acceleration in g: from the first tilt on, each frame has one event with the last value.</summary>
		public static void Tilt(float x, float y, float z) { Input.acceleration_ = new Vector3(x, y, z); Input.accelerationEventCount_ = 1; }

		/// <summary>The root GameObjects alive, in creation order.</summary>
		public static GameObject[] RootObjects() { return Engine.Roots().ToArray(); }
	}
}
