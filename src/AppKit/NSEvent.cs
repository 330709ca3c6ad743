/*
 * Empty event type that derives from NSObject and adds no members of its own.
 */
namespace AppKit  {
    public class NSEvent:Foundation.NSObject
    {
    }
}
