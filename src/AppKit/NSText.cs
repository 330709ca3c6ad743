/*
 * Empty text type that derives from NSView and adds no members of its own.
 */
using Foundation;

namespace AppKit
{
    public class NSText:NSView
    {
        
    }
}
