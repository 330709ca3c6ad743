/*
 * Pairs a name with a Unity AudioClip. bufferWithName builds one, ALSource reads the clip through
 * the internal getter, and OALSimpleAudio reuses alName as its cache key.
 */
using Foundation;
using UnityEngine;

namespace ObjectAL
{
	public class ALBuffer : NSObject
	{
		public ALBuffer ()
		{
		}
		
		[SerializeField]
		private AudioClip clip_;
		
		[SerializeField]
		public string alName;

		internal AudioClip clip { get {
				return clip_;
			}
		}
		
		public static ALBuffer bufferWithName(string name, UnityEngine.AudioClip data)
		{
			var instance = new ALBuffer();
			instance.initWithName(name, data);
			return instance;
		}
		
		private void initWithName(string name, AudioClip data)
		{
			alName = name;
			clip_ = data;
		}	
	}
}
