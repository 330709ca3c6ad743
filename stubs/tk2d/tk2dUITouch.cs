// Stand-in for 2D Toolkit (tk2d): tk2dUITouch, one touch as the game builds it from the pointer.
using UnityEngine;

public struct tk2dUITouch
{
	public TouchPhase phase;
	public int fingerId;
	public Vector2 position;
	public Vector2 deltaPosition;
	public float deltaTime;

	public tk2dUITouch(TouchPhase _phase, int _fingerId, Vector2 _position, Vector2 _deltaPosition, float _deltaTime)
	{
		phase = _phase;
		fingerId = _fingerId;
		position = _position;
		deltaPosition = _deltaPosition;
		deltaTime = _deltaTime;
	}
}
