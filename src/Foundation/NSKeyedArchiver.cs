using Foundation;

namespace Foundation
{
    /// <summary>
    /// Archives are written as XML property lists, so only property-list values can be archived.
    /// </summary>
    public class NSKeyedArchiver:NSCoder
    {
        public static bool archiveRootObject(object rootObject, string path)
        {
            return PropertyListSerializer.SavePlistToFile(path, rootObject);
        }
    }
}
