using System;
using UnityEngine;
using Foundation;

namespace ObjectAL
{
		public static class OALTools
		{
				/**
		 * Creates an NSURL from the specified path
		 *
		 * @param path If the path contains a "/", it is used as it is. Otherwise, it is assumed to be
		 * a loose file within the default bundle.
		 * @return An NSURL representing the specified path, or nil if the path is not valid
		 */
				public static NSURL urlForPath (String path)
				{
						// Reads g_defaultBundle at call time, so a bundle assigned to
						// defaultBundle later applies to every following call.
						return urlForPath (path, g_defaultBundle);
				}
		
		/**
		 * Creates an NSURL from the specified path
		 *
		 * @param path If the path contains a "/", it is used as it is. Otherwise, it is assumed to be
		 * a loose file within the given bundle.
		 * @param bundle The bundle in question.
		 * @return An NSURL representing the specified path, or nil if the path is not valid
		 */
				public static NSURL urlForPath (string path, NSBundle bundle)
				{
						if (path == null) {
								return null;
						}
			
						string fullPath = path;
						// A path with no "/" is treated as a resource name and resolved through
						// the bundle. Any path containing "/" is passed through unchanged.
						if (!fullPath.Contains ("/") && fullPath [0] != '/') {
								fullPath = bundle.pathForResource (path, null);
								if (fullPath == null) {
										Debug.LogError (string.Format ("Could not find full path of file {0}", path));
										return null;
								}
						}
			
						return new NSURL (fullPath);
				}
				
				/** The bundle to use when looking for sounds. Defaults to mainBundle.
					 */
						
				static NSBundle g_defaultBundle;
		
				public static NSBundle defaultBundle {
						get { return g_defaultBundle; }
						set { g_defaultBundle = value; }
				}
			
				static OALTools ()
				{
						// mainBundle stays the default until defaultBundle is assigned.
						g_defaultBundle = NSBundle.mainBundle ();
				}
		}

}
