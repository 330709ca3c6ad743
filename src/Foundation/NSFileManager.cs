using Foundation;

namespace Foundation{
    public class NSFileManager : NSObject {
        private static NSFileManager defaultManager_;
        /// <summary>
        /// Created lazily on first access and shared afterwards.
        /// </summary>
        public static NSFileManager defaultManager {
            get {
                if (defaultManager_ == null) { 
                    defaultManager_ = new NSFileManager();
                }
                return defaultManager_;
            }
        }
        public NSArray URLsForDirectoryInDomains(NSSearchPathDirectory directory, NSSearchPathDomainMask domainMask) {
            return NSPathUtilities.NSSearchPathForDirectoriesInDomains(directory, domainMask, true);
        }
        
        /// <summary>
        /// createIntermediates, attributes and error are ignored. CreateDirectory always creates
        /// missing parents and does nothing when the directory exists. Failures throw instead of
        /// returning false.
        /// </summary>
        public bool createDirectoryAtPath(string path, bool createIntermediates, NSDictionary attributes, NSError error) {
            System.IO.Directory.CreateDirectory(path);
            return true;
        }

        internal bool fileExistsAtPath(string path) {
            return System.IO.File.Exists(path);
        }
    }
}
