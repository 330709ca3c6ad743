namespace ObjectAL {
/**
 * A protocol that classes must adopt in order to be controlled by an
 * OALActionManager.
 *
 * NOTE: This protocol requires that its receiving class implement the equals
 * comparison method and hashValue!
 */
public interface OALActionTarget: IOALSynthesizeSupport {
}

// Provides value access by key for property actions.
// Only the "gain" key is supported; other keys read as NaN and are
// ignored when written.
public static class OALActionTargetExtensions
{
	/// <summary>
	/// A NaN result leaves OALPropertyAction's startValue at NaN when no start value was given.
	/// </summary>
	public static float valueForKey( this OALActionTarget target, string key )
	{
		// Key-value coding is simulated by the extension methods in this class.
		if (key == "gain")
					return target.gain;
		return float.NaN;
	}
	
	public static void setValue(this OALActionTarget target, float value, string key)
	{
		if (key == "gain")
			target.gain = value;
	}
}

}
