using UnityEngine;

/// <summary>
/// Marks the tk2d camera that draws the interface: the main camera. Nodes moved to its object's
/// layer are drawn by it, above the world camera. Added to that camera on first use.
/// </summary>
public class tk2dExUICamera : MonoBehaviour
{
	static tk2dExUICamera instance;

	public static tk2dExUICamera Instance
	{
		get
		{
			if (instance == null)
			{
				GameObject go = tk2dCamera.Instance.gameObject;
				instance = go.GetComponent<tk2dExUICamera>();
				if (instance == null)
					instance = go.AddComponent<tk2dExUICamera>();
			}
			return instance;
		}
	}
}
