/*
 * Declares the contract for a sound source: spatial and gain properties, playback from a buffer
 * with gain, pitch, pan and looping, and fading with a completion callback.
 */
using System;
using UnityEngine;

namespace ObjectAL
{
	public interface ALSoundSource
	{
		Vector3 direction { get; set; }
		float gain { get; set; }
		float volume { get; set; }
		bool interruptible { get; set; }
		bool looping { get; set; }
		float maxDistance { get; set; }
		float maxGain { get; set; }
		float minGain { get; set; }
		bool paused { get; set; }
		float pitch { get; set; }
		/// <summary>
		/// Unlike paused, playing has only a getter, so it is read-only through this interface.
		/// </summary>
		bool playing { get; }
		Vector2 position { get; set; }
		float rolloffFactor { get; set; }

		ALSoundSource play(ALBuffer buffer, float gain, float pitch, float pan, bool loop);

		void stop();

		void fadeTo(float gain, float duration, object target, Action<object> selector);

		void stopFade();

		void clear();

		void onFadeComplete(object source);
	}
}
