// Stand-in for the Unity engine (UnityEngine): the object model (Object, GameObject, Component, Behaviour,
// MonoBehaviour) and the attributes the game's scripts carry. Messages and the frame loop are in Engine.cs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		static int nextInstanceID = 1;

		int instanceID = nextInstanceID++;
		internal bool destroyed;
		internal bool destroyPending;
		string name_ = string.Empty;

		public virtual string name { get { return name_; } set { name_ = value; } }

		internal static bool IsAlive(Object o) { return (object)o != null && !o.destroyed; }

		public static bool operator ==(Object x, Object y)
		{
			if ((object)y == null) return !IsAlive(x);
			if ((object)x == null) return !IsAlive(y);
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y) { return !(x == y); }

		public static implicit operator bool(Object o) { return IsAlive(o); }

		public override bool Equals(object other)
		{
			if (other == null) return !IsAlive(this);
			return ReferenceEquals(this, other);
		}

		public override int GetHashCode() { return instanceID; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		// Done at the end of the frame, together with the children of a GameObject.
		public static void Destroy(Object obj)
		{
			if (!IsAlive(obj) || obj.destroyPending) return;
			obj.destroyPending = true;
			Engine.pendingDestroys.Add(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component) go = ((Component)target).gameObject;
			if (go != null) go.keepOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			// A component is copied with its whole GameObject; a script's references into the copied
			// hierarchy point at the copies before the copies get their messages.
			Dictionary<Object, Object> copies = new Dictionary<Object, Object>();
			(original is GameObject ? (GameObject)original : ((Component)original).gameObject).Clone(copies);
			foreach (Object copy in copies.Values)
				for (Type t = copy.GetType(); copy is MonoBehaviour && t != typeof(MonoBehaviour); t = t.BaseType)
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						// Only fields that directly hold an Object are pointed at the copies, so
						// references held inside lists or arrays keep pointing at the originals,
						// which Unity would remap as well.
						Object value = f.GetValue(copy) as Object, mapped;
						if ((object)value != null && copies.TryGetValue(value, out mapped)) f.SetValue(copy, mapped);
					}
			foreach (Object copy in copies.Values)
				if (copy is Component) Engine.Added((Component)copy);
			return copies[original];
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		internal Object CloneObject()
		{
			// MemberwiseClone copies every field of a script, public or private, serialized or
			// not, and shares any list or array with the original, whereas Unity's Instantiate
			// copies only serialized fields, and gives the copy its own lists and arrays.
			Object copy = (Object)MemberwiseClone();
			copy.instanceID = nextInstanceID++;
			copy.destroyPending = false;
			return copy;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelf_ = true;
		internal bool keepOnLoad;
		Transform transform_;

		public int layer { get; set; }

		public GameObject() : this("New Game Object") { }

		public GameObject(string name)
		{
			this.name = name;
			Engine.gameObjects.Add(this);
			transform_ = (Transform)AddComponent(typeof(Transform));
		}

		public Transform transform { get { return transform_; } }
		public GameObject gameObject { get { return this; } }

		public bool activeSelf { get { return activeSelf_; } }

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = transform_; t != null; t = t.parent_)
					if (!t.gameObject.activeSelf_) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			bool wasActive = activeInHierarchy;
			activeSelf_ = value;
			Engine.ActivationChanged(this, wasActive);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			Engine.constructingFor = this;
			Component c;
			try { c = (Component)Activator.CreateInstance(componentType, true); }
			finally { Engine.constructingFor = null; }
			c.gameObject_ = this;
			components.Add(c);
			Engine.Added(c);
			return c;
		}

		public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components)
				if (!c.destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}

		public T[] GetComponents<T>() where T : class
		{
			List<T> found = new List<T>();
			foreach (Component c in components)
				if (!c.destroyed && c is T) found.Add(c as T);
			return found.ToArray();
		}

		// The first active object with this name.
		public static GameObject Find(string name)
		{
			// This matches the whole name only, whereas Unity also reads a name containing '/' as
			// a path through the hierarchy.
			foreach (GameObject go in Engine.gameObjects)
				if (!go.destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}

		internal GameObject Clone(Dictionary<Object, Object> copies)
		{
			// Every copied GameObject gets "(Clone)" appended, children included, whereas Unity
			// appends it to the root copy only.
			GameObject copy = new GameObject(name + "(Clone)");
			copies[this] = copy;
			copies[transform_] = copy.transform_;
			copy.layer = layer;
			copy.activeSelf_ = activeSelf_;
			Transform t = copy.transform_;
			t.localPosition_ = transform_.localPosition_;
			t.localRotation_ = transform_.localRotation_;
			t.localScale_ = transform_.localScale_;
			foreach (Component c in components)
			{
				if (c is Transform || c.destroyed) continue;
				Component cc = c.CloneFor(copy);
				copies[c] = cc;
				copy.components.Add(cc);
			}
			foreach (Transform child in transform_.children.ToArray())
				child.gameObject.Clone(copies).transform.SetParentKeepLocal(t);
			return copy;
		}
	}

	public class Component : Object
	{
		internal GameObject gameObject_;

		protected Component() { gameObject_ = Engine.constructingFor; }

		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_.transform; } }
		public Renderer renderer { get { return gameObject_.GetComponent<Renderer>(); } }
		public Camera camera { get { return gameObject_.GetComponent<Camera>(); } }

		public override string name { get { return gameObject_.name; } set { gameObject_.name = value; } }

		public T GetComponent<T>() where T : class { return gameObject_.GetComponent<T>(); }

		internal virtual Component CloneFor(GameObject go)
		{
			Component c = (Component)CloneObject();
			c.gameObject_ = go;
			return c;
		}
	}

	public class Behaviour : Component
	{
		internal bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				Engine.EnabledChanged(this);
			}
		}
	}

	public class MonoBehaviour : Behaviour
	{
		internal Engine.Messages messages;
		internal bool awoken;
		internal bool started;
		internal bool isEnabled;		// OnEnable sent and OnDisable not yet
		internal List<Coroutine> coroutines = new List<Coroutine>();

		// Runs at once up to the first yield.
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (!gameObject_.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, routine);
			coroutines.Add(c);
			c.Step();
			return c;
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine c in coroutines.ToArray()) c.Stop();
		}

		internal override Component CloneFor(GameObject go)
		{
			MonoBehaviour c = (MonoBehaviour)base.CloneFor(go);
			c.coroutines = new List<Coroutine>();
			c.messages = null;
			c.awoken = c.started = c.isEnabled = false;
			return c;
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute { }
}
