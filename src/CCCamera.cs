/*
 * NSObject subclass whose only member is an empty constructor, so it holds no state.
 */
using UnityEngine;
using Foundation;

public class CCCamera : NSObject
{
	public CCCamera ()
	{
	}
}
