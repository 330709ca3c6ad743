/*
 * Groups a pool of ALSource objects behind the ALSoundSource interface so they act as one channel.
 * channelWithSources creates the GameObject, adds an ALSoundSourcePool to it and fills the pool
 * with child sources. play asks the pool for a free source, while stop, fadeTo, stopFade and clear
 * go to every source in the pool. The first source added seeds the channel's default property
 * values, and each later source receives the channel's current values. Every operation locks on
 * the pool, and that lock also guards the fade counters shared by fadeTo and onFadeComplete.
 */
using System;
using Foundation;
using UnityEngine;

namespace ObjectAL
{
	// A wrapper for multiple sounds
	public class ALChannelSource : NSBehaviour, ALSoundSource
	{
		public ALChannelSource() {
		}

		protected override void init()
		{
			base.init ();
			// Parents the channel under the object named "Audio Manager (ObjectAL)", which is the
			// same name OpenALManager uses for its singleton.
			gameObject.ParentTo("Audio Manager (ObjectAL)");
		}

		public static ALChannelSource channelWithSources(int reservedSources)
		{
			var instance = GameObjectExtension.Instantiate<ALChannelSource>(false);
			instance.initWithSources(reservedSources);
			return instance;
		}
	
		private void initWithSources(int reservedSources)
		{
			// The pool lives on the channel's own GameObject and must exist before addSource runs,
			// because addSource locks on it and adds to it.
			sourcePool = GameObjectExtension.InstantiateAndAddTo<ALSoundSourcePool>(gameObject, false);

			for (int i = 0; i < reservedSources; ++i)
			{
				ALSource source = GameObjectExtension.Instantiate<ALSource>(false);
				source.gameObject.transform.parent = gameObject.transform;

				// Each source is created with playOnAwake off so it stays silent until play is
				// called.
				source.wrapper.playOnAwake = false;

				addSource(source);
			}
		}
			
		public ALSoundSourcePool sourcePool { get; private set; }

		//
		// ################################################# Custom Properties that only ChannelSource has to override
		//
		public UnityEngine.Vector3 direction { get { return m_Direction; } set {m_Direction = value;} }
		public float gain { get { return m_Gain; } set {m_Gain = value;} }
		public float volume { get { return gain; } set {gain = value;} }
		public bool interruptible { get { return m_Interruptible; } set {m_Interruptible = value;} }
		public bool looping { get { return m_Looping; } set {m_Looping = value;} }
		public float maxDistance { get { return m_MaxDistance; } set {m_MaxDistance = value;} }
		public float minGain { get { return m_MinGain; } set {m_MinGain = value;} }
		public float maxGain { get { return m_MaxGain; } set {m_MaxGain = value;} }
		public bool paused { get { return m_Paused; } set {m_Paused = value;} }
		public float pitch { get { return m_Pitch; } set {m_Pitch = value;} }
		public bool playing { get; private set; }
		public UnityEngine.Vector2 position { get { return m_Position; } set {m_Position = value;} }
		public float rolloffFactor { get { return m_RolloffFactor; } set {m_RolloffFactor = value;} }
		
		/// <summary>
		/// The number of reserved sources. Valid range is [0-ALDevice.maxMixerSources]
		/// </summary>
		public int reservedSources
		{
			get {
				return sourcePool.sources.count();
			}
			set {
				// Grows by creating fresh sources through addSource(null) until the pool count
				// reaches the value.
				while(reservedSources < value)
					addSource(null);

				// Shrinks by taking free sources. When removeSource finds none it returns null and
				// the loop stops, so the count can stay above the value. Example: with 8 sources,
				// 6 of them playing and not interruptible, and a value of 2, two sources are
				// removed and the count stays at 6.
				while(reservedSources > value)
				{
					if(removeSource(null) == null)
						break;
				}
			}
		}
		
		//
		// ############################ Defaults
		//

		[SerializeField]
		private ALSoundSourcePool m_SourcePool;
		[SerializeField]
		UnityEngine.Vector3 m_Direction;
		[SerializeField]
		float m_Gain;
		[SerializeField]
		bool m_Interruptible;
		[SerializeField]
		bool m_Looping;
		[SerializeField]
		float m_MaxDistance;
		[SerializeField]
		float m_MinGain;
		[SerializeField]
		float m_MaxGain;
		[SerializeField]
		bool m_Paused;
		[SerializeField]
		float m_Pitch;
		[SerializeField]
		UnityEngine.Vector2 m_Position;
		[SerializeField]
		float m_RolloffFactor;
		
		private UnityEngine.Vector3 defaultDirection { get; set; }
		public float defaultGain { get; set; }
		public bool defaultLooping { get; set; }
		public float defaultMaxDistance { get; set; }
		public float defaultMinGain { get; set; }
		public float defaultMaxGain { get; set; }
		public float defaultPitch { get; set; }
		public UnityEngine.Vector2 defaultPosition { get; set; }
		public float defaultRolloffFactor { get; set; }

		//
		// ######################################## Public Behaviour
		//

		public ALSoundSource play(ALBuffer buffer, float gainIn, float pitchIn,
		                                             float panIn, bool loop)
		{
			lock (sourcePool) {
				// The channel's interruptible flag decides whether a busy but interruptible source
				// may be stopped and reused. A null from the pool means no source is available,
				// and the sound is dropped.
				var source = sourcePool.getFreeSource(interruptible);
				if (source == null) {
					return null;
				}
				return source.play(buffer, gainIn, pitchIn, panIn, loop);
			}
		}
		
		public void stop()
		{
			lock (sourcePool) {
				// Because ALSource and ALChannelSource are 2 cases of ALSoundSource, this works
				foreach (ALSoundSource source in sourcePool.sources)
				{
					source.stop();
				}
			}
		}
		
		public void fadeTo(float value, float duration, object target, Action<object> selector)
		{
			lock (sourcePool) {
				// Since we're doing all the sources, we need to manually keep track of all the fades that complete
				// Then perform the fade as usual.
				stopFade();
				fadeCompleteSelector = selector;
				
				currentFadeCallbackCount = 0;
				// The expected count is the pool size when the fade starts, and each source's fade
				// reports to onFadeComplete. With 32 sources the caller's selector runs on the
				// 32nd callback; with an empty pool it never runs.
				expectedFadeCallbackCount = sourcePool.sources.count();

				foreach (ALSoundSource source in sourcePool.sources) {
					// Each source's completion goes to this channel's counter.
					source.fadeTo(value, duration, this, new Action<object>(onFadeComplete));
				}
			}
		}
		
		public void onFadeComplete(object source)
		{
			lock (sourcePool) {
				++currentFadeCallbackCount;
				if(currentFadeCallbackCount == expectedFadeCallbackCount)
				{
					// The selector fires on the callback that brings the count to the expected
					// value, and it receives this channel rather than a source.
					fadeCompleteSelector(this);
				}
			}
		}
		
		public void stopFade()
		{
			lock (sourcePool) {
				foreach (ALSoundSource source in sourcePool.sources)
				{
					source.stopFade();
				}
			}
		}
		
		/// <summary>
		/// Clean up all entries and detach buffers from any sources using them
		/// </summary>
		public void clear()
		{
			lock (sourcePool) {
				foreach (ALSoundSource source in sourcePool.sources)
				{
					source.clear();
				}
			}
		}
		
		// Helpers
		private void setDefaultsFromSource(ALSoundSource source)
		{
			lock (sourcePool) {
				defaultPitch = source.pitch;
				defaultGain = source.gain;
				defaultMaxDistance = source.maxDistance;
				defaultRolloffFactor = source.rolloffFactor;
				defaultMinGain = source.minGain;
				defaultMaxGain = source.maxGain;
				defaultPosition = source.position;
				defaultDirection = source.direction;
				defaultLooping = source.looping;
				// Marks the defaults as taken, so later calls to addSource copy the channel's
				// values instead.
				defaultsInitialized = true;
			}
		}
		
		private void resetToDefault()
		{
			lock (sourcePool) {
				pitch = defaultPitch;
				gain = defaultGain;
				maxDistance = defaultMaxDistance;
				rolloffFactor = defaultRolloffFactor;
				minGain = defaultMinGain;
				maxGain = defaultMaxGain;
				position = defaultPosition;
				direction = defaultDirection;
				looping = defaultLooping;
			}
		}
		
		private void addSource(ALSoundSource source)
		{
			lock (sourcePool) {
				// A null source means a new child ALSource is created with playOnAwake off, set up
				// the same way as those made in initWithSources.
				if (source == null) {
					ALSource newSource = GameObjectExtension.Instantiate<ALSource>(false);
					newSource.gameObject.transform.parent = gameObject.transform;

					newSource.wrapper.playOnAwake = false;
					source = newSource;
				}

				// After the first source, each new source takes the channel's current pitch, gain,
				// distance, rolloff, gain limits, position and direction.
				if(defaultsInitialized)
				{
					source.pitch = pitch;
					source.gain = gain;
					source.maxDistance = maxDistance;
					source.rolloffFactor = rolloffFactor;
					source.minGain = minGain;
					source.maxGain = maxGain;
					source.position = position;
					source.direction = direction;
				}
				else
				{
					// The first source added seeds the defaults from its own values, and
					// resetToDefault then copies those defaults into the channel's properties.
					setDefaultsFromSource(source);
					resetToDefault();
				}
				
				sourcePool.addSource(source);
			}
		}
		
		public ALSoundSource removeSource(ALSoundSource source)
		{
			lock (sourcePool) {
				// With null, the pool picks a source that is idle or, failing that, interruptible.
				// getFreeSource(true) may stop an interruptible source before it is removed.
				if(source == null)
				{
					// Try to remove a non-playing source
					source = sourcePool.getFreeSource(true);

					if(source == null)
					{
						return null;
					}
				}

				// An explicit source is removed without being stopped, and it is returned either
				// way.
				sourcePool.removeSource(source);
			}
			return source;
		}
		
		public NSArray clearUnusedBuffers()
		{
			var buffersToUnload = NSArray.arrayWithCapacity(sourcePool.sources.count());
			lock (sourcePool) {
				foreach (var s in sourcePool.sources)
				{
					var source = s as ALSource;
					// Only ALSource entries count. An idle source's buffer is collected and then
					// detached, which through the ALSource buffer setter stops the source and
					// destroys its AudioSource. A buffer shared by several idle sources appears
					// once per source in the result.
					if (source != null && !source.playing && source.buffer != null) {
						buffersToUnload.addObject(source.buffer);
						source.buffer = null;
					}
				}
			}
			return buffersToUnload;
		}
		
		private Action<object> fadeCompleteSelector;
		private int expectedFadeCallbackCount;
		private int currentFadeCallbackCount;
		/// <summary>
		/// Set by setDefaultsFromSource, and serialized with the component alongside the m_
		/// property fields.
		/// </summary>
		[SerializeField]
		private bool defaultsInitialized;
	}
}
