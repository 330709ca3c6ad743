using Foundation;

namespace OSServices
{
	/// <summary>
	/// Selects which activity figure is reported.
	/// </summary>
	public enum SystemActivitySelectors
	{
		Overall,
		// CPU time from userland plus system info
		Usr,
		Net,
		HD,
		Idle
	}
}
