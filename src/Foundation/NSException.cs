/*
 * NSAssert logs an error rather than throwing. Because of the Conditional attribute, calls to it,
 * including evaluation of their arguments, are removed from builds outside the Unity editor.
 */
using System.Diagnostics;

namespace Foundation {
    public class NSException {
        [Conditional("UNITY_EDITOR")]
        public static void NSAssert(bool condition, string desc) {
            if(condition)
                return;
            UnityEngine.Debug.LogError("ASSERT:" + desc);
        }
    }
}
