/*
 * Lazily created shared file manager over System.IO. Directory URLs come from NSPathUtilities,
 * creation and existence checks call Directory and File directly, and moves check both paths
 * before calling File.Move.
 */
using Foundation;

namespace Foundation{
    public class NSFileManager : NSObject {
        private static NSFileManager defaultManager_;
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
        
        public bool createDirectoryAtPath(string path, bool createIntermediates, NSDictionary attributes, NSError error) {
            // CreateDirectory also makes missing parent folders and does nothing if the folder
            // exists. Failures throw rather than returning false.
            System.IO.Directory.CreateDirectory(path);
            return true;
        }

        internal bool fileExistsAtPath(string path) {
            // File.Exists returns false for directories and for invalid or inaccessible paths
            // instead of throwing.
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// Moves a file; false when the source is missing, the destination already exists or the
        /// destination folder is missing. error is ignored.
        /// </summary>
        public bool moveItemAtURL(NSURL srcURL, NSURL dstURL, NSError error) {
            // Other IOExceptions from File.Move, such as a missing destination folder, also give
            // false. Exceptions outside IOException, such as UnauthorizedAccessException,
            // propagate.
            if (!System.IO.File.Exists(srcURL.path) || System.IO.File.Exists(dstURL.path)) {
                return false;
            }
            try {
                System.IO.File.Move(srcURL.path, dstURL.path);
            }
            catch (System.IO.IOException) {
                return false;
            }
            return true;
        }
    }
}
