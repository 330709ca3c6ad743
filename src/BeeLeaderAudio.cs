using System;
using UnityEngine;
using Foundation;
using Cocos2D;
using ObjectAL;

/// <summary>
/// The game's sound: one music track and the effect channels, over ObjectAL. Effects are loaded
/// through simpleAudio's cache and played on generalChannel (game objects) or interfaceChannel
/// (buttons), so pausing the game can pause the game's sounds and leave the buttons alone.
/// </summary>
public class BeeLeaderAudio : NSObject
{
	private const int GENERAL_CHANNEL_SOURCES = 16;
	private const int INTERFACE_CHANNEL_SOURCES = 4;
	private const float TRACK_FADE_TIME = 1.0f;

	#region Singleton
	private static BeeLeaderAudio sharedInstanceAudio_ = null;

	public static BeeLeaderAudio sharedInstance()
	{
		if (sharedInstanceAudio_ == null)
		{
			sharedInstanceAudio_ = new BeeLeaderAudio();
		}
		return sharedInstanceAudio_;
	}
	#endregion

	public OALSimpleAudio simpleAudio { get; private set; }
	public ALChannelSource generalChannel { get; private set; }
	public ALChannelSource interfaceChannel { get; private set; }
	private OALAudioTrack track_;

	private bool gamePaused_;
	private bool trackPaused_;

	public BeeLeaderAudio()
	{
		// The simple audio comes first: it sets up the persistent "Audio Manager (ObjectAL)" object
		// the channels and the track are put under.
		this.simpleAudio = OALSimpleAudio.sharedInstance();

		this.generalChannel = ALChannelSource.channelWithSources(GENERAL_CHANNEL_SOURCES);
		this.generalChannel.interruptible = true;

		this.interfaceChannel = ALChannelSource.channelWithSources(INTERFACE_CHANNEL_SOURCES);
		this.interfaceChannel.interruptible = true;

		this.track_ = OALAudioTrack.Instantiate();
	}

	// MUSIC

	/// <summary>
	/// Plays a music file, looping for ever when loop is set (otherwise numberOfLoops applies), at
	/// the given gain, faded in from silence when fadeIn is set.
	/// </summary>
	public bool playTrack(string filePath, bool loop, bool fadeIn, int numberOfLoops, float gain)
	{
		ccMacros.CCLOG(string.Format("Audio play track {0}", filePath));

		this.track_.stopFade();
		this.track_.gain = fadeIn ? 0.0f : gain;

		if (!this.track_.playFile(filePath, loop ? -1 : numberOfLoops))
		{
			ccMacros.CCLOGWARN(string.Format("Audio could not play track {0}", filePath));
			return false;
		}

		if (fadeIn)
		{
			this.track_.fadeTo(gain, TRACK_FADE_TIME, this, this.onTrackFadeComplete);
		}
		return true;
	}

	/// <summary>
	/// Fades the music out and stops it, e.g. before a scene change.
	/// </summary>
	public void fadeTrackAndStop()
	{
		if (this.track_.playing)
		{
			this.track_.fadeTo(0.0f, TRACK_FADE_TIME, this, this.onTrackFadedOut);
		}
		else
		{
			// e.g. left paused: nothing to hear, so it stops at once
			this.track_.stop();
		}
	}

	private void onTrackFadeComplete(object sender)
	{
	}

	private void onTrackFadedOut(object sender)
	{
		this.track_.stop();
	}

	// EFFECTS

	/// <summary>
	/// Drops the cached effects no source is playing, between scenes.
	/// </summary>
	public void purgeCachedBuffers()
	{
		this.simpleAudio.unloadAllEffects();
	}

	private void setChannelPaused(ALChannelSource channel, bool paused)
	{
		foreach (ALSoundSource source in channel.sourcePool.sources)
		{
			source.paused = paused;
		}
	}

	// GAME

	public void onGamePause()
	{
		if (!this.gamePaused_)
		{
			this.gamePaused_ = true;
			this.setChannelPaused(this.generalChannel, true);
			// Only a playing track is paused, so resuming never starts a stopped one.
			this.trackPaused_ = this.track_.playing;
			if (this.trackPaused_)
			{
				this.track_.paused = true;
			}
		}
	}

	public void onGameResume()
	{
		if (this.gamePaused_)
		{
			this.gamePaused_ = false;
			this.setChannelPaused(this.generalChannel, false);
			if (this.trackPaused_)
			{
				this.trackPaused_ = false;
				this.track_.paused = false;
			}
		}
	}

	/// <summary>
	/// The level is over: the game's effects stop (a pause no longer holds).
	/// </summary>
	public void onGameOver()
	{
		this.gamePaused_ = false;
		this.trackPaused_ = false;
		// A source stays marked paused through a stop, and the next level's resume would restart
		// it, so the paused ones are resumed first and then everything stops.
		this.setChannelPaused(this.generalChannel, false);
		this.generalChannel.stop();
	}
}
