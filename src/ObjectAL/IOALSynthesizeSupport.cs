namespace ObjectAL
{
	/// <summary>
	/// The properties an OALActionTarget exposes to property actions by key (see
	/// OALActionTargetExtensions).
	/// </summary>
	public interface IOALSynthesizeSupport
	{
		float gain { get; set; }
	}
}
