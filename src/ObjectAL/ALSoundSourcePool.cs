/*
 * Keeps a list of sound sources and hands out free ones. getFreeSource returns the first idle
 * source or, when allowed, stops and returns the first interruptible one. Whichever source it
 * returns is moved to the end, so recently handed-out sources are tried last. Adding, removing and
 * reordering all lock the pool.
 */
using System;
using Foundation;
using UnityEngine;

namespace ObjectAL
{
	public class ALSoundSourcePool : NSBehaviour
	{
		public ALSoundSourcePool() {
			Debug.Log(String.Format("{0}: Init", this));
			sources = NSArray.arrayWithCapacity(10);
		}

		public NSArray sources
		{
			get { return m_Sources; }
			private set { m_Sources = value; }
		}
		
		[SerializeField]
		private NSArray m_Sources;

		public void addSource(ALSoundSource source)
		{
			lock (this) {
				sources.addObject(source);
			}
		}
		
		public void removeSource(ALSoundSource source)
		{
			lock (this) {
				sources.removeObject(source);
			}
		}
		
		/// <summary>
		/// Moves the source to the end of the list.
		/// </summary>
		private void moveToEnd(int index)
		{
			lock(this)
			{
				var source = sources.objectAtIndex(index);
				sources.removeObjectAtIndex(index);
				sources.addObject(source);
			}
		}

		/// <summary>
		/// </summary>
		/// <returns>A free source, or <c>null</c> if none is available.</returns>
		/// <param name="attemptToInterrupt">If set to <c>true</c> attempt to interrupt.</param>
		public ALSoundSource getFreeSource(bool attemptToInterrupt)
		{
			int sourceIndex = 0;
			lock (this) {
				foreach (ALSoundSource source in sources)
				{
					if(!source.playing)
					{
						// Returns right after moveToEnd, so the enumeration never continues over
						// the reordered list. moveToEnd's own lock(this) re-enters the lock this
						// thread already holds.
						moveToEnd(sourceIndex);
						return source;
					}
					++sourceIndex;
				}
				
				if(attemptToInterrupt)
				{
					sourceIndex = 0;
					foreach (ALSoundSource source in sources) {
						if(!source.playing || source.interruptible)
						{
							source.stop();
							moveToEnd(sourceIndex);
							return source;
						}
						++sourceIndex;
					}
				}
			}
			
			return null;
		}
	}
}
