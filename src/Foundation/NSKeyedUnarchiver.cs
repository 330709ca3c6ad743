using Foundation;

namespace Foundation
{
    /// <summary>
    /// Reads back what NSKeyedArchiver wrote: a property list file.
    /// </summary>
    public class NSKeyedUnarchiver:NSCoder
    {
        /// <summary>
        /// Null when the file does not exist.
        /// </summary>
        public static object unarchiveObjectWithFile(string path)
        {
            return PropertyListSerializer.LoadPlistFromFile(path);
        }
    }
}
