/*
 * Helpers that create or find a GameObject by name, attach a component and optionally mark the
 * object to survive scene loads. ParentTo moves an object under a named parent, creating that
 * parent if it is not found.
 */
using UnityEngine;

public static class GameObjectExtension
{
	public static T Instantiate<T>(bool makePersistent = false) where T : Behaviour
	{
		var gameObject = new GameObject(typeof(T).Name);
		if(makePersistent)
			Object.DontDestroyOnLoad(gameObject);

		return gameObject.AddComponent<T>();
	}

	public static T InstantiateAndAddTo<T>(GameObject go, bool makePersistent = false) where T : Behaviour
	{
		if(go == null)
			return null;

		// Marks the whole given object as persistent, including any components it already had.
		if(makePersistent)
			Object.DontDestroyOnLoad(go);

		return go.AddComponent<T>();
	}

	public static T InstantiateAndAddTo<T>(string name, bool makePersistent = false) where T : Behaviour
	{
		// GameObject.Find sees only active objects. An inactive object with this name therefore
		// leads to a second object being created.
		var go = GameObject.Find(name);
		if(go == null)
			go = new GameObject(name);

		return InstantiateAndAddTo<T>(go, makePersistent);
	}

	public static GameObject ParentTo(this GameObject go, string name)
	{
		var parentGO = GameObject.Find(name);
		if(parentGO == null)
			parentGO = new GameObject(name);

		// Assigning transform.parent keeps the world position and adjusts the local values.
		go.transform.parent = parentGO.transform;

		return parentGO;
	}
}
