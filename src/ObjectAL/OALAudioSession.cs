using Foundation;

namespace ObjectAL
{
	/// <summary>
	/// Singleton holding audio session preferences; the flags are stored here and nothing in this
	/// class acts on them.
	/// </summary>
	public class OALAudioSession : NSObject
	{
		/// <summary>
		/// Private so instances come only from sharedInstance.
		/// </summary>
		private OALAudioSession()
		{
			// Assume that any app using ObjectAL wants to allow mixing (most should).
			// Any pure game apps that don't want mixing can set that after init.
			allowIpod = true;
			useHardwareIfAvailable = true;
			honorSilentSwitch = true;
			handleInterruptions = true;
			ipodPlaying = false;
		}

		private static OALAudioSession sharedInstance_ = null;

		/// <summary>
		/// If set to <c>true</c> allow background ipod music to mix with the game's audio.
		/// Set this to <c>false</c> if your game needs to use the iPod (unlikely)
		/// and you don't want ipod music affecting the game.
		/// If you don't call this method or pass YES, background iPod music
		/// could override the game's audio.
		/// </summary>
		public bool allowIpod {get; set;} // Assigned to YES on init
		
		/// <summary>
		/// If set to <c>true</c> use the external iPod decoder if available.
		/// Hardware decoding is faster and offloads the decoding
		/// process to a codec intended for converting compressed audio data
		/// into an uncompressed form.
		/// Play sounds with Apple Lossless encoding using the external iPod decoder.
		/// Turn this off if you intend to allow iPod music to play in the background,
		/// as apps can only use one external iPod decoder at a time.
		/// </summary>
		public bool useHardwareIfAvailable {get; set;} // Assigned to YES on init

		/// <summary>
		/// If set to <c>true</c> honor the silent switch on devices that have it.
		/// Otherwise play sound regardless of the silent switch setting.
		/// </summary>
		public bool honorSilentSwitch {get; set;} // Assigned to YES on init

		/// <summary>
		/// If set to <c>true</c> stop playback when an audio interrupt occurs, such as receiving a phone call.
		/// This will also restart a sound after an interrupt if it was playing prior to the iterrupt.
		/// </summary>
		public bool handleInterruptions {get; set;} // Assigned to YES on init
		
		/// <summary>
		/// True if iPod music/audio is playing.
		/// You can and should play audio if this is true.
		/// Otherwise background music will be stopped.
		/// </summary>
		public bool ipodPlaying {get; private set;}
		
		/// <summary>
		/// Creates the instance lazily under a type lock so concurrent first calls share one
		/// instance.
		/// </summary>
		public static OALAudioSession sharedInstance() { 
			lock (typeof(OALAudioSession)) {
				if (sharedInstance_ == null) {
					sharedInstance_ = new OALAudioSession();
				}
				return sharedInstance_;
			}
		}
	
		/// <summary>
		/// Throws when no shared instance exists yet; the next sharedInstance call makes a fresh
		/// one with the default flags.
		/// </summary>
		public static void purgeSharedInstance() {
			sharedInstance_.dealloc();
			sharedInstance_ = null;
		}
	}
}
