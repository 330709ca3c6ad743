using System;
using System.Collections;
using UnityEngine;
using Foundation;

/// <summary>
/// Engine component base for the NSObject-style classes that live on a GameObject (nodes, caches,
/// timers, audio). Awake runs init(); dealloc releases the component. There is no OnDestroy hook:
/// CCNode.cleanup() already ends in dealloc(), so a destroy must not run it a second time.
/// </summary>
public class NSBehaviour : MonoBehaviour, NSObjectProtocol
{
	protected virtual void Awake()
	{
		init();
	}

	protected virtual void init()
	{
	}

	public virtual void dealloc()
	{
		Destroy(this);
	}

	public virtual string description()
	{
		return ToString();
	}

	/// <summary>
	/// True for aClass and for every class it derives from.
	/// </summary>
	public bool isKindOfClass(Type aClass)
	{
		return aClass != null && aClass.IsInstanceOfType(this);
	}

	/// <summary>
	/// Runs aSelector after delay seconds on this component; it never runs if the component is
	/// destroyed first.
	/// </summary>
	public void performSelector(Action aSelector, float delay)
	{
		StartCoroutine(performSelectorAfterDelay(aSelector, delay));
	}

	private IEnumerator performSelectorAfterDelay(Action aSelector, float delay)
	{
		yield return new WaitForSeconds(delay);
		aSelector();
	}

	/// <summary>
	/// A copy is a clone of the whole GameObject, as the engine instantiates it.
	/// </summary>
	public virtual object copy()
	{
		return Instantiate(this);
	}
}
