using Foundation;

/// <summary>
/// Declared outside any namespace, unlike the other AppKit types here.
/// </summary>
public class NSCursor : NSObject
{
}
