/*
 * Resolves resource file names to full paths for the running display class. It inserts a suffix
 * such as -hd before the extension and checks that the result exists in the app bundle or on disk.
 * fullPathFromRelativePath picks which suffixes to try from runningDevice and
 * enableFallbackSuffixes, tries them through getPath, and caches every answer, misses included, in
 * fullPathCache_ until purgeCachedEntries is called. removeSuffixFromFile reverses the naming with
 * its own cache, and the fileExistsAtPath helpers test one suffix without caching.
 */
using System;
using System.IO;
using UnityEngine;
using ApplicationServices;
using Foundation;

namespace Cocos2D {
	public class CCFileUtils
	{	
		public enum Platform {
			kCCiPhone = 0,
			kCCiPhoneRetinaDisplay = 1,
			kCCiPad = 2,
			kCCiPadRetinaDisplay = 3
		};
		
		/// <summary>
		/// A value of -1 means the device is not yet detected; runningDevice fills it in on first
		/// use.
		/// </summary>
		private int runningDevice_ = -1;
		private NSDictionary fullPathCache_ = null;
		private NSDictionary removeSuffixCache_ = null;
		
		static private CCFileUtils sharedFileUtils_ = null;
		
		/// <summary>
		/// Fallback suffixes start off, so by default only the suffixes tied to the detected device
		/// are tried before the plain name.
		/// </summary>
		public CCFileUtils( ) {
			this.fileManager = new NSFileManager();
			
			this.fullPathCache_ = new NSDictionary(30);
			this.removeSuffixCache_ = new NSDictionary(30);
	
			this.bundle = NSBundle.mainBundle();
			this.enableFallbackSuffixes = false;
			
			this.iPhoneRetinaDisplaySuffix = "-hd";
			this.iPadSuffix = "-ipad";
			this.iPadRetinaDisplaySuffix = "-ipadhd";
		
		}
		
		public NSBundle bundle { get; set; }
		public NSFileManager fileManager { get; set; }
		public bool enableFallbackSuffixes { get; set; }
		
		public string iPhoneRetinaDisplaySuffix { get; set;}
		
		public string iPadSuffix { get; set; }
		public string iPadRetinaDisplaySuffix { get; set; }
				
		public static CCFileUtils sharedFileUtils( ) {

			if (sharedFileUtils_ == null ) {
				sharedFileUtils_ = new CCFileUtils();
			}
			return sharedFileUtils_;
		}
		
		public void purgeCachedEntries() {
			fullPathCache_.removeAllObjects();
			removeSuffixCache_.removeAllObjects();
		}

		
		int ccLoadFileIntoMemory(char filename, char Out)
		{
			return 0;
		}
		
		private string pathForResource(string resource, string ext, string subpath) {
			return this.bundle.pathForResource(resource, ext, subpath);
		}

		/// <summary>
		/// Builds the suffixed name and returns it only if that file exists, otherwise null. The
		/// suffix is skipped when the file name already contains it. For .gz and .ccz files both
		/// extensions are kept together, so sheet.pvr.ccz with -hd becomes sheet-hd.pvr.ccz.
		/// Relative paths are looked up in the bundle under the original directory, and absolute
		/// paths are checked with the file manager.
		/// </summary>
		private string getPath(string path,string suffix) {
					
			string pszNewFileName = path;
			if( !string.IsNullOrEmpty(suffix) ) {
				
				string pszPathWithoutExtension = path.stringByDeletingPathExtension();
				string nameWithoutExtension = pszPathWithoutExtension.lastPathComponent();
				if(!nameWithoutExtension.Contains(suffix)) {
					string pszFileExtension = path.pathExtension();
					
					// check if extension is .gz or .ccz
					if (pszFileExtension.isEqualToString("ccz") || pszFileExtension.isEqualToString("gz"))
					{						
						pszFileExtension = string.Format( "{0}.{1}",pszPathWithoutExtension.pathExtension(),pszFileExtension);
						pszPathWithoutExtension = pszPathWithoutExtension.stringByDeletingPathExtension();
					}						
									
					pszNewFileName = pszPathWithoutExtension.stringByAppendingString(suffix);
					pszNewFileName = pszNewFileName.stringByAppendingPathExtension(pszFileExtension);
				}
			}
	
			// if the file doesn't exist, return null
			string pRet = null;
			if (!path.isAbsolutePath()) {
				string directoryString = path.stringByDeletingLastPathComponent();
				pRet = this.pathForResource(pszNewFileName.stringByDeletingPathExtension().lastPathComponent(), pszNewFileName.pathExtension(), directoryString);
			} else if( this.fileManager.fileExistsAtPath(pszNewFileName) ) {
				pRet = pszNewFileName;
			}
			
			return pRet;
		}
		
		/// <summary>
		/// A cached result returns at once with its stored resolution type. Without fallbacks, an
		/// iPad Retina device tries -ipadhd, then -hd, then the plain name, moving on only while
		/// nothing has been found. With fallbacks, -ipad and then -hd are also tried whenever
		/// nothing has been found yet. If nothing matches, a warning is logged and relPath itself
		/// is returned and cached, so later calls do not search again until purgeCachedEntries.
		/// </summary>
		public string fullPathFromRelativePath(string relPath,out ccResolutionType resolutionType) {
			
			CCCacheValue tmp = (CCCacheValue) fullPathCache_.objectForKey(relPath);
			if( tmp != null ) {
				
				
				resolutionType = tmp.ResolutionType;
				return tmp.Fullpath;
			}
			resolutionType = ccResolutionType.Unknown;
			
			string pRet = null;
			int device = runningDevice();
			
			if( ! enableFallbackSuffixes ) {
			
				if( device == (int) Platform.kCCiPadRetinaDisplay ) {
					// iPad Retina Display
					pRet = this.getPath(relPath, this.iPadRetinaDisplaySuffix);
					resolutionType = ccResolutionType.iPadRetinaDisplay;
				}
			
				// also iPhone Retina Display
				if( device == (int) Platform.kCCiPhoneRetinaDisplay || (device == (int) Platform.kCCiPadRetinaDisplay && pRet == null) ) {
					// iPhone Retina Display
					pRet = this.getPath( relPath, this.iPhoneRetinaDisplaySuffix );
					resolutionType = ccResolutionType.iPhoneRetinaDisplay;
				}
			
			
				if( device == (int) Platform.kCCiPad ) {
					// iPad
					pRet = this.getPath( relPath, this.iPadSuffix );
					resolutionType = ccResolutionType.iPad;
				}
			} else {

				bool foundLowRezMenu = false;
				// Under FORCE_LOWREZ_MENU, names that start with menu. skip the -ipadhd lookup and
				// begin at -ipad.
				if (ccMacros.FORCE_LOWREZ_MENU () && relPath.StartsWith("menu.")) {

					Debug.LogWarning("fullPathFromRelativePath FORCE_LOWREZ_MENU:" + relPath);
					foundLowRezMenu = true;
				} 

				if (!foundLowRezMenu && device == (int) Platform.kCCiPadRetinaDisplay) {
					// iPad Retina Display
					pRet = this.getPath(relPath, this.iPadRetinaDisplaySuffix);
					resolutionType = ccResolutionType.iPadRetinaDisplay;
				}
				
				if (device == (int) Platform.kCCiPad || (this.enableFallbackSuffixes && pRet == null)) {
					// iPad
					pRet = this.getPath(relPath, this.iPadSuffix);
					resolutionType = ccResolutionType.iPad;
				}
				
				
				if (device == (int) Platform.kCCiPhoneRetinaDisplay || (this.enableFallbackSuffixes && pRet == null)) {
					// iPhone Retina Display
					pRet = this.getPath(relPath, this.iPhoneRetinaDisplaySuffix);
					resolutionType = ccResolutionType.iPhoneRetinaDisplay;
				}
			}
			
			// iPhone ?
			if (device == (int) Platform.kCCiPhone || pRet == null ) {
				pRet = this.getPath(relPath, string.Empty);
				resolutionType = ccResolutionType.iPhone;
			}

			if (pRet == null ) {
				ccMacros.CCLOGWARN(string.Format( "cocos2d: Warning: File not found: {0}", relPath));
				pRet = relPath;
			}

			tmp = new CCCacheValue(pRet,resolutionType);
			fullPathCache_.setObject(tmp, relPath);
			return pRet;
		}
		
		public string fullPathFromRelativePath(string relPath) {			
			ccResolutionType resolutionType;
			return this.fullPathFromRelativePath(relPath, out resolutionType);
		}
		
		
		/// <summary>
		/// Detection only tells scale factor 2, which gives iPad Retina, apart from anything else,
		/// which gives iPad; the two iPhone values come only from setRunningDevice. The result is
		/// stored so that later calls skip detection.
		/// </summary>
		public int runningDevice()
		{
			int t = runningDevice_;

			if ( t == -1 ) {
				if (ccMacros.CC_CONTENT_SCALE_FACTOR() == 2 ) {
					t = (int) Platform.kCCiPadRetinaDisplay;
				} else {
					t = (int) Platform.kCCiPad;
				} 
				runningDevice_ = t;
			} 
			return t;
		}
		
		public void setRunningDevice( Platform platform) {
			runningDevice_ = (int) platform;
		}
		
		/// <summary>
		/// Any int is stored. With fallback suffixes off, a value that matches no Platform member
		/// makes fullPathFromRelativePath try only the plain name, and -1 makes the next
		/// runningDevice call detect the device again.
		/// </summary>
		public void setRunningDevice( int platform) {
			runningDevice_ = platform;
		}
		
		/// <summary>
		/// Returns null, not the input, when the last path component lacks the suffix;
		/// removeSuffixFromFile relies on that null to move on to the next suffix. Every occurrence
		/// of the suffix in the file name is removed.
		/// </summary>
		public string removeSuffixFromPath(string suffix, string path) {
			if( string.IsNullOrEmpty(suffix) ) {
				
				return path;
			}
			
			string pathWithoutSuffix = null;
			string last = path.lastPathComponent();
			if(last.Contains(suffix)){

				// strip off suffix from path
				// path = /full/path/to/HelloWorld-hd.png -> HelloWorld.png
				string lastWithoutSuffix = last.stringByReplacingOccurrencesOfString(suffix,string.Empty);
				// strip off last component from path
				// path = /full/path/to/HelloWorld.png -> /full/path/to
				string pathWithoutLastComponent = path.stringByDeletingLastPathComponent();
				// append the last path component (without suffix) to the path
				// path = /full/path/to -> /full/path/to/HelloWorld.png
				pathWithoutSuffix = pathWithoutLastComponent.stringByAppendingPathComponent(lastWithoutSuffix);
			}
			return pathWithoutSuffix;
		}
		
		/// <summary>
		/// Follows the same suffix order as fullPathFromRelativePath; for example, /a/Hello-hd.png
		/// on an iPhone Retina device gives /a/Hello.png. When no suffix applies, the input path
		/// comes back unchanged, and results are cached by input path.
		/// </summary>
		public string removeSuffixFromFile(string path) {
			
			// quick lookup
			string tmp = (string) removeSuffixCache_.objectForKey(path);
			if(tmp != null) {
				
				return tmp;
			}
			string ret = null;
			int device = runningDevice();

			// iPad Retina ?
			if( device == (int) Platform.kCCiPadRetinaDisplay ) {
				ret = this.removeSuffixFromPath( this.iPadRetinaDisplaySuffix, path );
			}
			
			// iPad ?
			if( device == (int) Platform.kCCiPad || (this.enableFallbackSuffixes && ret == null) ) {
				ret = removeSuffixFromPath( this.iPadSuffix, path );
			}
			
			// iPhone Retina ?
			if( device == (int) Platform.kCCiPhoneRetinaDisplay || (this.enableFallbackSuffixes && ret == null) ) {
				ret = this.removeSuffixFromPath( this.iPhoneRetinaDisplaySuffix, path );
			}
			
			// if all previous methods failed, Return original path
			if( device == (int) Platform.kCCiPhone || ret == null ) {
				
				ret = path;
			}
			
			if( ret != null ) {
				this.removeSuffixCache_.setObject(ret,path);
			}
			
			return ret;
		}
		
		
		/// <summary>
		/// A relative path is first resolved to a bundle path with no extension filter, falling
		/// back to relPath when the bundle has no match. getPath then applies the suffix and checks
		/// that the file exists. Nothing is cached here.
		/// </summary>
		public bool fileExistsAtPath( string relPath, string suffix) {
			string fullpath = null;
			if (!relPath.isAbsolutePath()) {
				
				string file = relPath.lastPathComponent();
				string directory = relPath.stringByDeletingLastPathComponent();
				fullpath = this.bundle.pathForResource(file,null,directory);
			}
			if (fullpath == null) {
				fullpath = relPath;
			}
			
			string path = this.getPath(fullpath, suffix);
			return( path != null );
		}
		
		public bool iPhoneRetinaDisplayFileExistsAtPath(string path) {
			return this.fileExistsAtPath(path, this.iPhoneRetinaDisplaySuffix);
		}
		
		public bool iPadFileExistsAtPath(string path) {
			return this.fileExistsAtPath(path, this.iPadSuffix);

		}
		
		public bool iPadRetinaDisplayFileExistsAtPath(string path){
			return this.fileExistsAtPath(path, this.iPadRetinaDisplaySuffix);

		}
	}

}
