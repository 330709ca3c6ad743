/*
 * Singleton that stores the current ALContext and loads audio buffers. bufferFromFile resolves a
 * path with OALTools.urlForPath, and logs an error and returns null when no URL comes back.
 * Otherwise it logs the URL and passes it to OALAudioFile.bufferFromUrl. The one-argument
 * overloads pass reduceToMono as false.
 */
using System;
using Foundation;
using UnityEngine;

namespace ObjectAL
{
	// This is an instantiable, serializable MonoBehaviour
	public class OpenALManager : NSBehaviour
	{
		internal const string SingletonName = "Audio Manager (ObjectAL)";

		public OpenALManager()
		{
		}

		private static OpenALManager sharedInstance_;


		public static OpenALManager sharedInstance() {
			lock (typeof(OpenALManager)) {
				if (sharedInstance_ == null) {
					sharedInstance_ = GameObjectExtension.InstantiateAndAddTo<OpenALManager>(
						OpenALManager.SingletonName, true);
				}
				return sharedInstance_;
			}	
		}
		
		public ALContext currentContext {
			get {
				// The context is read and written under a lock on the manager, so an assignment on
				// one thread is seen by a later read on another.
				lock (this) {
					return realCurrentContext;
				}
			}
			set {
				lock (this) {
					realCurrentContext = value;
				}
			}
		}

		private ALContext realCurrentContext { get; set; }

		protected override void init()
		{
			base.init ();
			Debug.Log(String.Format("{0}: Init", typeof(OpenALManager)));
		}
		
    	public ALBuffer bufferFromFile(string filePath)
		{
			return bufferFromFile(filePath, false);
		}
		
    	public ALBuffer bufferFromFile(string filePath, bool reduceToMono)
		{
			var url = OALTools.urlForPath(filePath);
			if (url == null) {
				Debug.LogError(String.Format("Could not find file {0}", filePath));
				return null;
			}
    	    return bufferFromUrl(url, reduceToMono);
    	}
		
		public ALBuffer bufferFromUrl(NSURL url)
		{
    	    return bufferFromUrl(url, false);
    	}
		
    	private ALBuffer bufferFromUrl(NSURL url, bool reduceToMono)
		{
			Debug.Log(String.Format("Load buffer from {0}", url.description()));
			return OALAudioFile.bufferFromUrl(url, reduceToMono);
    	}
	}
}
