/*
 * Holds a shared step-interval constant equal to one thirtieth, about 0.0333.
 */
using UnityEngine;

namespace ObjectAL
{
	public static class ObjectALConfig
	{
		internal const float kActionStepInterval = 1.0f / 30;
	}
}
