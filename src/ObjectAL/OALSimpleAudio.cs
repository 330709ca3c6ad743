/*
 * Singleton front end that owns a shared effects channel, a background track and a cache of
 * preloaded effect buffers. init reserves 32 sources: it creates an ALContext, makes it
 * OpenALManager's current context, builds the channel and track, enables the cache and sets both
 * volumes to 1. Effects are loaded once through OpenALManager and cached by their resolved URL
 * text. unloadAllEffects drops only the cached buffers that the channel could detach from idle
 * sources.
 */
using System;
using Foundation;
using UnityEngine;

namespace ObjectAL
{
	public class OALSimpleAudio : NSBehaviour
	{
		public OALSimpleAudio()
		{
		}

		[NonSerialized]
		private const string SingletonName = "Simple Audio (ObjectAL)";

		[NonSerialized]
		private const int kDefaultReservedSources = 32;
		[NonSerialized]
		static OALSimpleAudio sharedInstance_ = null;
		
		// ALContext, ivar mContext.
		private ALContext context;
		
		public uint preloadCacheCount { get { return (uint)preloadCache.count(); } }
		
		private bool preloadCacheEnabled
		{ 
			get { return preloadCache != null; }
			set {
				lock (this) {
					// Enabling creates the dictionary, sized for twice the default source count
					// (64). Disabling is refused with a warning while loads are pending. Setting
					// the current state again does nothing.
					if(preloadCacheEnabled != value)
					{
						if(value)
						{
							preloadCache = new NSDictionary(kDefaultReservedSources * 2);
						}
						else
						{
							if(pendingLoadCount > 0)
							{
								Debug.LogWarning("Attempted to turn off preload cache while pending loads are queued.");
								return;
							}
							
							preloadCache = null;
						}	
					}
				}
			}
		}
		
		public int reservedSources
		{
			get { return channel.reservedSources; }
			set { channel.reservedSources = value; }
		}
		
		private float bgVolume
		{
			get { return backgroundTrack.gain; }
			set {
				lock (this) {
					backgroundTrack.gain = value;
				}
			}
		}
		
		private float effectsVolume
		{
			// Effects volume is the gain of the current context's listener held by OpenALManager,
			// not a value on the channel.
			get { return OpenALManager.sharedInstance().currentContext.listener.gain; }
			set {
				lock (this) {
					OpenALManager.sharedInstance().currentContext.listener.gain = value;
				}
			}
		}
		
		public static OALSimpleAudio sharedInstance()
		{
			lock (typeof(OALSimpleAudio)) {
				if (sharedInstance_ == null)
				{
					sharedInstance_ = GameObjectExtension.InstantiateAndAddTo<OALSimpleAudio>(SingletonName, true);
				}
				return sharedInstance_;
			}
		}
		
		public static void purgeSharedInstance()
		{
			// Clearing the field lets the next sharedInstance call create a fresh instance.
			sharedInstance_.dealloc();
			sharedInstance_ = null;
		}

		//
		// ############################# Initialisation
		//
		
		protected override void init()
		{
			base.init();
			initWithSources(kDefaultReservedSources);
		}
		
		private void initCommon(int reservedSources)
		{
			// The context must be current before the effects volume is set below, since that
			// setter reads the context from OpenALManager.
			OpenALManager.sharedInstance().currentContext = context;
			
			// Reserve sources on the shared channel
			channel = ALChannelSource.channelWithSources(reservedSources);

			// Create background track
			backgroundTrack = GameObjectExtension.InstantiateAndAddTo<OALAudioTrack>(SingletonName, false);
			
			pendingLoadCount = 0;
			// The cache is enabled here, before any effect can be preloaded, because
			// internalPreloadEffect expects the dictionary to exist.
			preloadCacheEnabled = true;

			bgVolume = 1.0f;
			effectsVolume = 1.0f;
		}
		
		private void initWithSources(int reservedSources)
		{
			// Create the OAL context
			context = new ALContext();
			initCommon(reservedSources);
		}

		private void stopBg()
		{
			Debug.Log("Stop bg");
			backgroundTrack.stop();
		}

		private string cacheKeyForBuffer(ALBuffer buffer)
		{
			return buffer.alName;
		}
		
		private string cacheKeyForEffectPath(string filePath)
		{
			// Keys use the resolved URL's description, so path strings that resolve to the same
			// URL text share one entry.
			return OALTools.urlForPath(filePath).description();
		}
		
		/// <summary>
		/// Returns the cached buffer for an effect, loading and caching it if necessary
		/// </summary>
		/// <param name="filePath">File path.</param>
		/// <param name="reduceToMono">Whether to reduce the effect to mono.</param>
		private ALBuffer internalPreloadEffect(string filePath, bool reduceToMono)
		{
			var key = cacheKeyForEffectPath(filePath);
			ALBuffer buffer;
			
			// The lock covers only the cache lookup and the store; the file load runs outside it.
			lock (this) {
				buffer = (ALBuffer)preloadCache.objectForKey(key);
			}
			
			if (buffer == null) {
				Debug.Log(String.Format("Effect not in cache. Loading {0}", filePath));
				buffer = OpenALManager.sharedInstance().bufferFromFile(filePath, reduceToMono);
				if(buffer == null){
					Debug.Log(String.Format("Could not load effect {0}", filePath));
					return null;
				}
				// Renaming the buffer to the key lets cacheKeyForBuffer find this same entry when
				// unloadAllEffects removes it.
				buffer.alName = key;
				lock (this) {
					preloadCache.setObject(buffer, key);
				}
			}
			return buffer;
		}
		

		
		public ALBuffer preloadEffect(string filePath)
		{
			return preloadEffect(filePath, false); 
		}
		
		public ALBuffer preloadEffect(string filePath, bool reduceToMono)
		{
			if(filePath == null)
			{
				Debug.LogError("filePath was NULL");
				return null;
			}

			// This only logs; the load still goes ahead.
			if(pendingLoadCount > 0)
			{
				Debug.LogError("You are loading an effect synchronously, but have pending async loads that have not completed. Your load will happen after those finish. Your thread is now stuck waiting. Next time just load everything async please.");
			}
			
			return internalPreloadEffect(filePath, reduceToMono);
		}
		
		public void unloadAllEffects()
		{
			Debug.Log("Remove all effects from cache");
			lock (this) {
				// Let all currently playing effects finish (they already have a retain count on their buffers, which are unloaded now)
				// but unload everything in the preloadCache that's pointless to have (if there's only one Ref).
				var unusedBuffers = channel.clearUnusedBuffers();
				
				// Only buffers detached from idle sources are removed. Buffers on playing sources,
				// and cached buffers not attached to any source, stay in the cache.
				foreach (ALBuffer buffer in unusedBuffers)
				{
					preloadCache.removeObjectForKey(cacheKeyForBuffer(buffer));
				}
			}
		}
		
		public void stopAllEffects()
		{
			Debug.Log("Stop all effects");
			channel.stop();
			// The detached buffers are discarded here, and their cache entries are kept.
			channel.clearUnusedBuffers();
		}
		
		public void stopEverything()
		{
			stopAllEffects();
			stopBg();
		}

		[SerializeField]
		private ALChannelSource channel;

		[SerializeField]
		private NSDictionary preloadCache;

		private uint pendingLoadCount;
		[SerializeField]
		private OALAudioTrack backgroundTrack;
	}
}
