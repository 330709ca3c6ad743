/*
 * Lazily created shared bundle. It resolves a resource to a path by looking up name plus extension
 * in the shared NSResources listing, after renaming .plist to .xml and .fnt to .txt. Info
 * dictionary lookups read a private NSDictionary that starts empty.
 */
namespace Foundation  {   
    public class NSBundle : NSObject
    {
        private static NSBundle mainBundle_;
        private NSDictionary data = new NSDictionary();

        public static NSBundle mainBundle()
        {
            if(mainBundle_ == null)
                mainBundle_ = new NSBundle();
            return mainBundle_;
        }

        /// <summary>
        /// If given name is null or empty, will return null
        /// Assumption: Resources are converted to XML, TXT and JPG extensions
        /// </summary>
        public string pathForResource(string name, string extension, string subpath)
        {
            if(string.IsNullOrEmpty(name))
                return null;

            // The extension includes its leading dot. For example, ("font", ".fnt") looks up the
            // key "font.txt".
            if(extension == ".plist")
                extension = ".xml";
            else if (extension == ".fnt")
                extension = ".txt";

            var resources = NSResources.SharedListing; 
            // Returns null when the key is absent, as objectForKey does. The cast throws
            // InvalidCastException if the stored value is not a string.
            return (string)resources.objectForKey(name + extension);
        }
        
        public string pathForResource(string name, string extension)
        {
            return this.pathForResource(name, extension, null);
        }

        public string bundleIdentifier()
        {
            return string.Empty;
        }
        
        public object objectForInfoDictionaryKey(string key)
        {
            return data.objectForKey(key);
        }
    }
}
