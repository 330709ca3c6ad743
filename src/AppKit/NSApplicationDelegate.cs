namespace AppKit
{
	/// <summary>
	/// Marker interface for the application's delegate.
	/// </summary>
	public interface NSApplicationDelegate
	{
	}
}
