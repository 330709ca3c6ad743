/*
 * Holds the application's delegate in one public field that callers set and read.
 */
using System;

namespace AppKit  {
    public class NSApplication:Foundation.NSObject
    {
        public NSApplicationDelegate Delegate;
    }
}
