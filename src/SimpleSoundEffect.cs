/*
 * Plays one preloaded sound on a shared audio channel, with volume, pitch and pan each drawn from
 * a range or given by the caller. Every constructor ends in SetProperties, which stores the ranges
 * and also loads the sound file, so building an instance calls into the audio system. The play
 * methods differ only in which of the three values they take from the caller and which they draw
 * at random.
 */
using Foundation;


public class SimpleSoundEffect : NSObject
{
	private string soundName_;
	private float volumeMin_;
	private float volumeMax_;
	private float volumeRange_;
	private float pitchMin_;
	private float pitchMax_;
	private float pitchRange_;
	private float panMin_;
	private float panMax_;
	private float panRange_;
	private ObjectAL.ALBuffer soundBuffer;
	private ObjectAL.ALChannelSource soundChannel;

	public SimpleSoundEffect(NSDictionary soundEffectData)
	{
		// A null dictionary is rejected before any key lookup.
		if (soundEffectData == null)
			throw new System.ArgumentNullException("soundEffectData");

		string soundName = (string)soundEffectData.objectForKey("sound_name");

		// With no volume keys both limits stay zero; pitch defaults to one and pan to zero.
		float volumeMin = 0.0f;
		float volumeMax = 0.0f;

		if (soundEffectData.objectForKey("volume") != null)
		{
			volumeMin = NSValueExtensions.floatValue(soundEffectData.objectForKey("volume"));
			volumeMax = volumeMin;
		}
		else if ((soundEffectData.objectForKey("volume_min") != null) && (soundEffectData.objectForKey("volume_max") != null))
		{
			volumeMin = NSValueExtensions.floatValue(soundEffectData.objectForKey("volume_min"));
			volumeMax = NSValueExtensions.floatValue(soundEffectData.objectForKey("volume_max"));
		}

		float pitchMin = 1.0f;
		float pitchMax = 1.0f;
		
		if (soundEffectData.objectForKey("pitch") != null)
		{
			pitchMin = NSValueExtensions.floatValue(soundEffectData.objectForKey("pitch"));
			pitchMax = pitchMin;
		}
		else if ((soundEffectData.objectForKey("pitch_min") != null) && (soundEffectData.objectForKey("pitch_max") != null))
		{
			pitchMin = NSValueExtensions.floatValue(soundEffectData.objectForKey("pitch_min"));
			pitchMax = NSValueExtensions.floatValue(soundEffectData.objectForKey("pitch_max"));
		}

		float panMin = 0.0f;
		float panMax = 0.0f;
		
		if (soundEffectData.objectForKey("pan") != null)
		{
			panMin = NSValueExtensions.floatValue(soundEffectData.objectForKey("pan"));
			panMax = panMin;
		}
		else if ((soundEffectData.objectForKey("pan_min") != null) && (soundEffectData.objectForKey("pan_max") != null))
		{
			panMin = NSValueExtensions.floatValue(soundEffectData.objectForKey("pan_min"));
			panMax = NSValueExtensions.floatValue(soundEffectData.objectForKey("pan_max"));
		}

		SetProperties(soundName, volumeMin, volumeMax, pitchMin, pitchMax, panMin, panMax);
	}

	public SimpleSoundEffect(string soundName, float volume, float pitch, float pan)
		: this(soundName, volume, volume, pitch, pitch, pan, pan)
	{
	}

	public SimpleSoundEffect(string soundName, float volumeMin, float volumeMax, float pitchMin, float pitchMax, float panMin, float panMax)
	{
		SetProperties(soundName, volumeMin, volumeMax, pitchMin, pitchMax, panMin, panMax);
	}

	public static SimpleSoundEffect simpleSoundEffectWithDictionary(NSDictionary soundEffectData)
	{
		return new SimpleSoundEffect(soundEffectData);
	}


	private void SetProperties(string soundName, float volumeMin, float volumeMax, float pitchMin, float pitchMax, float panMin, float panMax)
	{
		soundName_ = soundName;
		volumeMin_ = volumeMin;
		volumeMax_ = volumeMax;
		volumeRange_ = volumeMax_ - volumeMin_;
		pitchMin_ = pitchMin;
		pitchMax_ = pitchMax;
		pitchRange_ = pitchMax_ - pitchMin_;
		panMin_ = panMin;
		panMax_ = panMax;
		panRange_ = panMax_ - panMin_;
		// The buffer is preloaded from soundName_ plus a .wav suffix, resolved to a full path by
		// CCFileUtils, so construction depends on the shared audio instance and the file
		// utilities.
		soundBuffer = BeeLeaderAudio.sharedInstance().simpleAudio.preloadEffect(Cocos2D.CCFileUtils.sharedFileUtils().fullPathFromRelativePath(string.Format("{0}.wav", soundName_)));
		// Each sound effect plays on the same general channel fetched here instead of owning a
		// channel of its own.
		soundChannel = BeeLeaderAudio.sharedInstance().generalChannel;
	}

	public void play()
	{
		// Draws volume, pitch and pan in that order, each as min plus the draw times its range; a
		// volume range of 0.5 to 1 gives 0.5 plus half the draw.
		soundChannel.play(soundBuffer,
		                  volumeMin_ + MathUtils.MBRANDOM_0_1() * volumeRange_,
		                  pitchMin_ + MathUtils.MBRANDOM_0_1() * pitchRange_,
		                  panMin_ + MathUtils.MBRANDOM_0_1() * panRange_, false);
	}

	/// <summary>
	/// The caller sets the volume; pitch and pan are still drawn.
	/// </summary>
	public void play(float volume)
	{
		soundChannel.play(soundBuffer,
		                  volume,
		                  pitchMin_ + MathUtils.MBRANDOM_0_1() * pitchRange_,
		                  panMin_ + MathUtils.MBRANDOM_0_1() * panRange_, false);
	}

	/// <summary>
	/// Only pan is drawn.
	/// </summary>
	public void playPitch(float volume, float pitch)
	{
		soundChannel.play(soundBuffer,
		                  volume,
		                  pitch,
		                  panMin_ + MathUtils.MBRANDOM_0_1() * panRange_, false);
	}

	/// <summary>
	/// All three values come from the caller and no ranges are used.
	/// </summary>
	public void playPitchPan(float volume, float pitch, float pan)
	{
		soundChannel.play(soundBuffer,
		                  volume,
		                  pitch,
		                  pan, false);
	}

	/// <summary>
	/// Fixed pan with random volume and pitch.
	/// </summary>
	public void playAt(float pan)
	{
		soundChannel.play(soundBuffer,
		                  volumeMin_ + MathUtils.MBRANDOM_0_1() * volumeRange_,
		                  pitchMin_ + MathUtils.MBRANDOM_0_1() * pitchRange_, 
		                  pan, false);
	}

	/// <summary>
	/// The caller sets pan and volume; only pitch is drawn.
	/// </summary>
	public void playAtVolume(float pan, float volume)
	{
		soundChannel.play(soundBuffer,
		                  volume,
		                  pitchMin_ + MathUtils.MBRANDOM_0_1() * pitchRange_, 
		                  pan, false);
	}
}
