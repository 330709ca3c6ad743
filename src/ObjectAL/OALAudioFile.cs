using UnityEngine;
using Foundation;

namespace ObjectAL
{
	public class OALAudioFile : NSObject
	{
		private AudioClip clip{ get; set;}
		public NSURL url{ get; private set;}
		
		/**
		 * Opens the audio clip that the url names in the resources.
		 *
		 * @param url NSURL pointing to the file to open.
		 * @param reduceToMono Currently ignored.
		 */
		public OALAudioFile(NSURL url, bool reduceToMono)
		{
			if(url == null)
			{
				Debug.LogError("Cannot open NULL file / url");
				return;
			}
			
			this.url = url;
			
			// The url's description is used as the resource path. A missing resource leaves clip
			// null rather than throwing, so later reads return null.
			clip = (AudioClip)Resources.Load(url.description());
			
			if(clip == null)
			{
				Debug.Log(string.Format("Could not open url {0}", url.description()));
				return;
			}
		}
		
		/// <summary>
		/// startFrame and numFrames are not read: the whole clip backs the buffer. Locked on this
		/// so concurrent callers see the same clip.
		/// </summary>
		public ALBuffer bufferNamed(string name, long startFrame, long numFrames)
		{
			lock(this)
			{
				if(clip == null)
				{
					Debug.Log(string.Format("Attempted to read from closed file. Returning nil (url = {0})", url.description()));
					return null;
				}
				return ALBuffer.bufferWithName(name, clip);
			}	
		}

		/**
		 * All-in-one method to create a buffer from a file/url
		 *
		 * @param url The url to load audio from.
		 * @param reduceToMono Currently ignored.
		 * @return An ALBuffer, or nil if there was a problem reading the file.
		 */
		public static ALBuffer bufferFromUrl(NSURL url, bool reduceToMono)
		{
			OALAudioFile file = new OALAudioFile(url, reduceToMono);
			// The url's description doubles as the buffer name.
			ALBuffer buffer = file.bufferNamed(url.description(), 0, -1);
			return buffer;
		}
	}
}
