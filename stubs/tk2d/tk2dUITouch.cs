// Stand-in for 2D Toolkit (tk2d): tk2dUITouch, one touch as the game builds it from the pointer.
using UnityEngine;

// The game reads back only the position.
public struct tk2dUITouch
{
	public Vector2 position;

	public tk2dUITouch(TouchPhase _phase, int _fingerId, Vector2 _position, Vector2 _deltaPosition, float _deltaTime)
	{
		position = _position;
	}
}
