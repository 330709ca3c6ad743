/*
 * Plays one background track through an AudioSource that the player getter adds on first use.
 * playUrl and playFile load a clip with Resources.Load, apply the stored gain, loop and pan
 * settings, then start playback. gain, muted and fadeTo all feed the AudioSource volume, and mute
 * forces that volume to zero. Fades run as an action sequence targeting this track, and stop,
 * clear and the preload step cancel any running fade or pan action first.
 */
using System;
using Foundation;
using UnityEngine;

namespace ObjectAL
{
	public class OALAudioTrack : NSBehaviour, OALActionTarget
	{
		public OALAudioTrack() {
		}

		public static OALAudioTrack Instantiate() {
			return GameObjectExtension.InstantiateAndAddTo<OALAudioTrack>("Audio Manager (ObjectAL)", false);
		}
		
		private AudioSource player
		{
			get {
				if(m_Player == null)
				{
				  m_Player = gameObject.AddComponent<AudioSource>();
				  // playOnAwake is turned off so the new AudioSource does not start before a clip
				  // is chosen.
				  m_Player.playOnAwake = false;
				}
				return m_Player;
			}
		}
					
		public NSURL currentlyLoadedUrl { get { return m_CurrentlyLoadedUrl; } private set { m_CurrentlyLoadedUrl = value;} }
		/// <summary>
		/// m_Gain keeps the requested level while muted; only the AudioSource volume drops to zero.
		/// </summary>
		public float gain { get { return m_Gain; } set { m_Gain = value; if(muted) value = 0; player.volume = value; } }
		public float volume { get { return gain; } set { gain = value; } }
		
		public float pan { get { return player.pan; } set { player.pan = value; } }

		public bool muted { get { return player.mute; } 
			set { 
				lock (this) {
					player.mute = value; 
					if(muted)
						stopActions(); 
					// Reassigning gain reapplies the volume, giving zero when muted and the stored
					// gain after unmuting.
					gain = gain;
				}
			} 
		}
		
		
		public int numberOfLoops { get {return m_NumberOfLoops; } set {m_NumberOfLoops = value;} }
		
		// Note meanings are inverted.	
		public bool paused { 
			// Reports paused whenever the player is not playing, which includes a stopped track.
			get { return !player.isPlaying; } 
			set { if(value) player.Pause(); else player.Play(); }
		}
		
		public bool playing { get { return player.isPlaying; } }
		
		public float currentTime { get { return player.time; } private set { player.time = value; } }

		protected override void init()
		{
			base.init ();
			Debug.Log(String.Format("{0}: Init", typeof(OALAudioTrack)));
			gain = 1.0f;
			numberOfLoops = 0;
			// currentTime goes through the player getter, so init also creates the AudioSource.
			currentTime = 0;
		}
		
		public override void dealloc ()
		{
			Debug.Log(String.Format("{0}: Dealloc", this), this);
			player.Stop();
			if (gainAction != null)
				gainAction.stopAction();
			if (panAction != null)
				panAction.stopAction();
			base.dealloc ();
		}
		
		private bool preloadUrl(NSURL url)
		{
			return preloadUrl(url, 0);
		}
		
		private bool preloadUrl(NSURL url, float seekTime)
		{
			if (url == null) {
				Debug.LogError(String.Format("{0}: Cannot open NULL file / url", this));
				return false;
			}
			
			lock (this) {
				stopActions();

				if(playing || paused)
					player.Stop();
				
				// The URL's description is used as a Resources path. A missing resource leaves
				// clip null and fails the preload.
				player.clip = (AudioClip)Resources.Load(url.description(), typeof(AudioClip));
				
				if (player.clip == null) {
					Debug.LogError(String.Format("{0}: Could not load URL {1}", this, url.description()));
					return false;
				}
				
				player.volume = muted ? 0 : gain;
				// Only -1 loops forever; any other numberOfLoops plays once.
				player.loop = numberOfLoops == -1;
				player.pan  = pan;
				currentTime = seekTime;
				m_Paused = false;
				player.playOnAwake = false;

				return true;
			}
		}
		
		public bool playUrl(NSURL url, int loops)
		{
			lock (this) {
				if(preloadUrl(url))
				{
					// numberOfLoops is set after the preload and before play, and play re-reads it
					// for the loop flag. Example: playUrl(url, -1) loops, while playUrl(url, 3)
					// plays once.
					numberOfLoops = loops;
					return play();
				}
				return false;
			}
		}
		
		public bool playFile(string path, int loops)
		{
    		NSURL url = OALTools.urlForPath(path);
			return playUrl (url, loops);
		}
		
		private bool play()
		{
			lock (this) {
				stopActions();
				player.Stop();
				player.time = currentTime;
				player.volume = muted ? 0 : gain;
				player.loop = numberOfLoops == -1;
				m_Paused = false;
				player.Play();
				
				// Returns isPlaying right after Play, so false means playback did not start.
				return playing;
			}
		}
		
		public void stop()
		{
			lock (this) {
				stopActions();
				player.Stop();
				// Resetting both times makes the next play start from the beginning.
				currentTime = 0;
				player.time = 0;
				m_Paused = false;
			}
		}

		public void fadeTo(float value, float duration, object target, Action<object> selector)
		{
			lock (this) {
				stopFade ();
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
				if(gainAction != null)
				{
					gainAction.stopAction();
					gainAction = null;
				}
			}
		}
		
		private void stopPan() {
			lock(this) {
				if(panAction != null) {
					panAction.stopAction();
					panAction = null;
				}
			}
		}
		
		public void clear()
		{
			lock (this) {
				stopActions ();
				currentlyLoadedUrl = null;
				player.Stop();
				// With m_Player cleared, the later muted and currentTime assignments go through
				// the player getter, which adds a new AudioSource.
				m_Player = null;
				m_Paused = false;
				muted = false;
				currentTime = 0;
			}
		}
		
		private void stopActions() {
			stopFade();
			stopPan();
		}
		
		[SerializeField]
		private AudioSource m_Player;
		
		[SerializeField]
		private NSURL m_CurrentlyLoadedUrl;
		
		[SerializeField]
		private int m_NumberOfLoops;
		
		[SerializeField]
		private bool m_Paused;

		[SerializeField]
		private float m_Gain;


		private OALAction gainAction;
		private OALAction panAction;
	}
}
