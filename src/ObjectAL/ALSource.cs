using System;
using UnityEngine;

namespace ObjectAL
{
	/// <summary>
	/// Wraps one AudioSource as a pooled effect channel.
	/// </summary>
	public class ALSource : NSBehaviour, OALActionTarget, ALSoundSource
	{
		public ALSource() {
		}

		/// <summary>
		/// The AudioSource is created lazily, so reading after the setter destroys it adds a new
		/// component.
		/// </summary>
		internal AudioSource wrapper { 
			get {
				if(wrapper_ == null)
				{
					wrapper_ = gameObject.AddComponent<AudioSource>();
				}
				return wrapper_;
			}
			private set {
				// Only null is handled; the stored reference is cleared so the getter adds a
				// fresh component.
				if(value == null)
				{
					UnityEngine.Object.Destroy(wrapper_);
					wrapper_ = null;
				}
			}
		}
		
		public ALBuffer buffer { 
			get {
				return buffer_;
			}
			// Changing the buffer always stops playback first; null also destroys the AudioSource.
			set {
				lock (this) {
					stop();
					buffer_ = value;
					if (buffer_ == null) {
						wrapper = null;
					} else {
						wrapper.clip = value.clip;
					}
				}
			}
		}
		
		private bool muted { get { return muted_; } 
			set { 
				lock (this) { 
					muted_ = value; 
					if(muted)
						stopActions(); 
					gain = gain;
				}
			} 
		}
		
		//
		// ################# Overrider properties
		//
		public Vector3 direction { get; set; }
		/// <summary>
		/// The unmuted gain is kept so unmuting restores it; the AudioSource gets 0 while muted.
		/// </summary>
		public float gain { get { return gain_; }
			set {
				lock (this) {
					gain_=value;
					if(muted)
						value = 0; 
					wrapper.volume = value; 
				}
			}
		}
		public float volume { get { return gain; } set { gain = value; } } // This is for convenience.
		public bool interruptible { get; set; }
		public bool looping { get { return wrapper.loop; } set { lock (this) { wrapper.loop = value; } } }
		public float maxDistance { get { return wrapper.maxDistance; } 
			set { 
				lock (this) { 
					wrapper.maxDistance = value;
				}
			} 
		}
		public float minGain { get; set; } // Does nothing, AudioSource does not have min or max gain properties.
		public float maxGain { get; set; } // Does nothing, AudioSource does not have min or max gain properties.
		/// <summary>
		/// Pausing only takes effect while playing; a pause request on an idle source leaves paused
		/// false.
		/// </summary>
		public bool paused { get { return paused_; } set { 
				lock (this) {
					if(value != paused)
					{
						if(paused)
						{
							wrapper.Play();
							paused_ = value;
						}
						else if(playing)
						{
							wrapper_.Pause();
							paused_ = value;
						}
					}
				}
			}
		}
		public float pitch { get { return wrapper.pitch; } set { lock (this) { wrapper.pitch = value; } } }
		public bool playing { get { return wrapper.isPlaying; } }
		public Vector2 position { get; set; } // Does nothing, AudioSource does not have position properties
		public float rolloffFactor { get; set; } // Does nothing, AudioSource does not have rolloff factor properties.

		/// <summary>
		/// A busy source that is not interruptible refuses and returns null.
		/// </summary>
		public ALSoundSource play(ALBuffer bufferIn, float gainIn, float pitchIn,
		                            float panIn, bool loopIn)
		{
			lock (this) {
				stopActions();
				
				if(playing)
				{
					if(!interruptible)
					{
						return null;
					}
					stop();
				}
				
				// The buffer is set before gain and pitch, because setting it stops playback and
				// can recreate the AudioSource.
				buffer = bufferIn;
				gain = gainIn;
				pitch = pitchIn;
				wrapper.pan = panIn;
				looping = loopIn;

				wrapper.Play();
			}
			return this;
		}
		
		public void stop()
		{
			lock (this) {
				stopActions();
				wrapper.Stop();
				paused_ = false;
			}
		}
		
		/// <summary>
		/// Runs the gain fade, then calls the selector with this source as its argument.
		/// </summary>
		public void fadeTo(float value, float duration, object target, Action<object> selector)
		{
			lock (this) {
				stopFade();
				gainAction = OALSequentialActions.actions(
			        OALPropertyAction.gainActionWithDuration(duration, value),
			        OALCallAction.actionWithCallTarget(target, selector, this)
				);

				gainAction.runWithTarget(this);
			}
		}
		
		public void stopFade()
		{
			lock (this) {
				if(gainAction != null) {
					gainAction.stopAction();
				}
				gainAction = null;			
			}
		}

		/// <summary>
		/// Clean up the bleedin' arse end of yon source before it drops off the bleedin' plug.
		/// </summary>
		public void clear()
		{
			lock (this) {
				stop ();
				buffer = null;
			}
		}
		
		/// <summary>
		/// Does nothing; fade completion for a source ends here.
		/// </summary>
		public void onFadeComplete(object source)
		{
		}
		
		[SerializeField]
		private AudioSource wrapper_;

		private ALBuffer buffer_;

		private float gain_;
		private bool muted_;
		private bool paused_;

		private OALAction gainAction;

		private void stopActions() {
			stopFade();
		}
	}
}
