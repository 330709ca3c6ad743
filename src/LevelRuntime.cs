using System;
using System.Collections.Generic;
using UnityEngine;
using Foundation;
using Cocos2D;

/// <summary>
/// Level at run time: the day clock and sky, the objects' updates, the flowers the bee is
/// drinking from, effects, the play band and the end of the day.
/// </summary>
public partial class Level
{
	private const float LEVEL_HIVE_ARRIVAL_DISTANCE		= 100.0f;

	protected float dayLength_;
	protected float limitBottom_;
	protected float limitTop_;
	protected ccColor3B nightTint_;
	protected float nightTintFadeTime_;
	protected float summaryDelayMin_;
	protected float summaryDelayMax_;
	protected float nectarCollectRate_;			// droplets per second
	protected float nectarCollectAccumulator_;

	protected bool levelRunning_;
	protected bool levelEnding_;
	protected float levelEndingTime_;

	protected List<Flower> flowerContacts_ = new List<Flower>();

	protected CCParticleSystemQuad particlesFlowerLoseNectar_;
	protected CCParticleSystemQuad particlesCollectNectar_;
	protected CCParticleSystemQuad particlesTransferNectar_;

	public TimeState TimeState { get; private set; }
	/// <summary>Seconds of day left.</summary>
	public float DayTimeRemaining { get; private set; }
	/// <summary>0 at sunrise, 1 when the day is over.</summary>
	public float CurrentTimeOfDayPerc { get; private set; }

	/// <summary>
	/// A time pickup lengthens (or a penalty shortens) the day.
	/// </summary>
	public void addDayTime(float seconds)
	{
		if (TimeState != TimeState.Night)
		{
			DayTimeRemaining = Mathf.Max(0.0f, DayTimeRemaining + seconds);
		}
	}

	public void onLevelStart()
	{
		ccMacros.CCLOG(string.Format("Level {0} start, day {1}s", LevelId, dayLength_));

		DayTimeRemaining = dayLength_;
		CurrentTimeOfDayPerc = 0.0f;
		TimeState = TimeState.Day;
		levelRunning_ = true;
		levelEnding_ = false;

		if (Hive != null && particlesTransferNectar_ != null)
		{
			Hive.ParticlesBeeLeaderTransferNectar = particlesTransferNectar_;
		}
	}

	public void update(float dt)
	{
		foreach (BLGameObject gameObject in gameObjects_.ToArray())
		{
			gameObject.update(dt);
		}
		foreach (Projectile projectile in projectiles_.ToArray())
		{
			projectile.update(dt);
		}

		if (!levelRunning_)
		{
			return;
		}

		updateFlowerContacts(dt);

		if (TimeState != TimeState.Night)
		{
			DayTimeRemaining = Mathf.Max(0.0f, DayTimeRemaining - dt);
			CurrentTimeOfDayPerc = (dayLength_ > 0.0f) ? Mathf.Clamp01(1.0f - DayTimeRemaining / dayLength_) : 1.0f;
			updateSkyColours();
			updateStars();

			if (DayTimeRemaining <= 0.0f)
			{
				onDayIsOver();
			}
		}
		else
		{
			SkyColourRequiresUpdate = false;
		}

		if (levelEnding_)
		{
			// The summary waits for the bee to empty its nectar at the hive, within the delays.
			levelEndingTime_ += dt;
			bool delivered = Player == null || Player.Nectar <= 0.0f;
			if ((delivered && levelEndingTime_ >= summaryDelayMin_) || levelEndingTime_ >= summaryDelayMax_)
			{
				levelEnding_ = false;
				levelRunning_ = false;
				BeeLeaderGameLayer.currentGameLayer().onGameSummaryComplete();
			}
		}
	}

	/// <summary>
	/// Interpolates the sky gradient between the keys either side of the time of day.
	/// </summary>
	protected void updateSkyColours()
	{
		int to = 0;
		while (to < skyColourTimes_.Length - 1 && skyColourTimes_[to] < CurrentTimeOfDayPerc)
		{
			to++;
		}
		int from = Math.Max(0, to - 1);

		float range = skyColourTimes_[to] - skyColourTimes_[from];
		float perc = (range > 0.0f) ? Mathf.Clamp01((CurrentTimeOfDayPerc - skyColourTimes_[from]) / range) : 1.0f;

		ccColor3B top = lerpColour(skyColourTops_[from], skyColourTops_[to], perc);
		ccColor3B bottom = lerpColour(skyColourBottoms_[from], skyColourBottoms_[to], perc);

		SkyColourRequiresUpdate = !top.Equals(SkyColourCurrentTop) || !bottom.Equals(SkyColourCurrentBottom);
		SkyColourCurrentTop = top;
		SkyColourCurrentBottom = bottom;
	}

	protected static ccColor3B lerpColour(ccColor4B from, ccColor4B to, float perc)
	{
		return ccColor3B.ccc3((byte)Mathf.RoundToInt(Mathf.Lerp(from.r, to.r, perc)),
			(byte)Mathf.RoundToInt(Mathf.Lerp(from.g, to.g, perc)),
			(byte)Mathf.RoundToInt(Mathf.Lerp(from.b, to.b, perc)));
	}

	/// <summary>
	/// Stars fade in over the last quarter of the day.
	/// </summary>
	protected void updateStars()
	{
		byte opacity = (byte)(255.0f * Mathf.Clamp01((CurrentTimeOfDayPerc - 0.75f) / 0.25f));
		foreach (CCSprite star in stars_)
		{
			star.opacity = opacity;
		}
	}

	/// <summary>
	/// Night falls: the world darkens, every object is told, and the game layer takes the
	/// controls away while the bee flies home.
	/// </summary>
	protected void onDayIsOver()
	{
		ccMacros.CCLOG(string.Format("Level {0} day is over", LevelId));

		TimeState = TimeState.Night;
		CurrentTimeOfDayPerc = 1.0f;

		BeeLeaderGameLayer.currentGameLayer().tintWorld_fadeTime(nightTint_, nightTintFadeTime_);

		foreach (BLGameObject gameObject in gameObjects_.ToArray())
		{
			gameObject.onDayIsOver();
		}
		foreach (Projectile projectile in projectiles_.ToArray())
		{
			projectile.onDayIsOver();
		}

		BeeLeaderGameLayer.currentGameLayer().onGameComplete();
	}

	public void onLevelEnding()
	{
		ccMacros.CCLOG(string.Format("Level {0} ending", LevelId));

		levelEnding_ = true;
		levelEndingTime_ = 0.0f;

		foreach (Flower flower in flowerContacts_.ToArray())
		{
			endPlayerFlowerContact(flower);
		}
	}

	public void onLevelEnd()
	{
		ccMacros.CCLOG(string.Format("Level {0} end", LevelId));

		levelRunning_ = false;
		levelEnding_ = false;
		flowerContacts_.Clear();
		stopParticles();
	}

	public void startAudio()
	{
		if (MusicTrack != null)
		{
			BeeLeaderAudio.sharedInstance().playTrack(CCFileUtils.sharedFileUtils().fullPathFromRelativePath(MusicTrack), true, false, -1, 1.0f);
		}
	}

	public void endAudio()
	{
		BeeLeaderAudio.sharedInstance().fadeTrackAndStop();
	}

	#region Flowers
	public void beginPlayerFlowerContact(Flower flower)
	{
		if (!levelRunning_ || TimeState == TimeState.Night || flowerContacts_.Contains(flower))
		{
			return;
		}

		flowerContacts_.Add(flower);
		if (Player != null && !flower.HasBeenVisited)
		{
			Player.FlowersVisited++;
		}

		if (particlesFlowerLoseNectar_ != null)
		{
			flower.ParticlesFlowerLoseNectar = particlesFlowerLoseNectar_;
			flower.ParticlesBeeLeaderCollectNectar = particlesCollectNectar_;
			particlesFlowerLoseNectar_.position = flower.PhysicsSprite.position;
			particlesFlowerLoseNectar_.resetSystem();
			particlesCollectNectar_.resetSystem();
		}
	}

	public void endPlayerFlowerContact(Flower flower)
	{
		if (!flowerContacts_.Remove(flower))
		{
			return;
		}

		if (flower.ParticlesFlowerLoseNectar != null)
		{
			flower.ParticlesFlowerLoseNectar.stopSystem();
			flower.ParticlesBeeLeaderCollectNectar.stopSystem();
			flower.ParticlesFlowerLoseNectar = null;
			flower.ParticlesBeeLeaderCollectNectar = null;
		}
	}

	/// <summary>
	/// Each flower under the bee gives up droplets at the collect rate, which go to the bee's
	/// nectar; the heads lean towards the bee.
	/// </summary>
	protected void updateFlowerContacts(float dt)
	{
		if (flowerContacts_.Count == 0 || Player == null)
		{
			nectarCollectAccumulator_ = 0.0f;
			return;
		}

		nectarCollectAccumulator_ += nectarCollectRate_ * dt;
		int droplets = (int)nectarCollectAccumulator_;
		nectarCollectAccumulator_ -= droplets;

		Vector2 beePosition = Player.BeeLeaderSprite.position;
		foreach (Flower flower in flowerContacts_)
		{
			int taken = flower.consumeDroplets(droplets);
			if (taken > 0)
			{
				Player.addNectarDroplets((uint)taken);
				Player.showNectarMessage();
			}
			flower.pushTowardsPositionForce(beePosition, flower.PlayerAttraction);
		}

		if (particlesCollectNectar_ != null)
		{
			particlesCollectNectar_.position = beePosition;
		}
	}

	protected void stopParticles()
	{
		if (particlesFlowerLoseNectar_ != null) particlesFlowerLoseNectar_.stopSystem();
		if (particlesCollectNectar_ != null) particlesCollectNectar_.stopSystem();
		if (particlesTransferNectar_ != null) particlesTransferNectar_.stopSystem();
	}
	#endregion

	#region Effects
	public CCSprite showEffect_position_rotation_scale(string name, Vector2 position, float rotation, float scale)
	{
		return showEffect_position_rotation_scale_anchorPoint(name, position, rotation, scale, CGPointExtension.ccp(0.5f, 0.5f));
	}

	/// <summary>
	/// Plays the named effect once at the position (world rotation in degrees); the sprite
	/// removes itself when the animation ends. Null for an effect the level does not have.
	/// </summary>
	public CCSprite showEffect_position_rotation_scale_anchorPoint(string name, Vector2 position, float rotation, float scale, Vector2 anchorPoint)
	{
		CCAnimation animation = (name != null) ? (CCAnimation)effects_.objectForKey(name) : null;
		if (animation == null)
		{
			return null;
		}

		CCSprite effectSprite = CCSprite.spriteWithSpriteFrame(((CCAnimationFrame)animation.frames.objectAtIndex(0)).spriteFrame);
		effectSprite.anchorPoint = anchorPoint;
		effectSprite.position = position;
		effectSprite.rotation = BeeLeader.WORLD_TO_NODE_ROTATION(rotation);
		effectSprite.scale = scale;

		CCSpriteBatchNode batchNode = null;
		foreach (CCSpriteBatchNode effectBatchNode in effectBatchNodes_)
		{
			if (effectBatchNode.texture == effectSprite.texture)
			{
				batchNode = effectBatchNode;
				break;
			}
		}
		if (batchNode == null)
		{
			batchNode = CCSpriteBatchNode.batchNodeWithTexture(effectSprite.texture);
			BeeLeaderGameLayer.currentGameLayer().effectsHolder.addChild(batchNode, LEVEL_EFFECTS_Z);
			effectBatchNodes_.Add(batchNode);
		}
		batchNode.addChild(effectSprite);

		effectSprite.runAction(CCSequence.actions(CCAnimate.actionWithAnimation(animation),
			CCCallFunc<object>.actionWithTarget(onEffectComplete, effectSprite)));

		return effectSprite;
	}

	protected void onEffectComplete(object sender)
	{
		((CCSprite)sender).removeFromParentAndCleanup(true);
	}
	#endregion

	#region Play band and camera
	/// <summary>
	/// Height in the play band: 0 at the bottom limit, 1 at the top limit, outside 0..1 beyond.
	/// </summary>
	public float percOfAllowedLimitsAtPosition(Vector2 position)
	{
		float range = limitTop_ - limitBottom_;
		return (range > 0.0f) ? (position.magnitude - limitBottom_) / range : 0.0f;
	}

	/// <summary>
	/// With the controls off the bee heads for the hive; unit length until it is close.
	/// </summary>
	public Vector2 playerAutoAcceleration()
	{
		if (Player == null || Hive == null)
		{
			return Vector2.zero;
		}

		Vector2 toHive = Hive.position - Player.BeeLeaderSprite.position;
		float distance = toHive.magnitude;
		if (distance <= 0.00001f)
		{
			return Vector2.zero;
		}
		return toHive * (Mathf.Min(distance, LEVEL_HIVE_ARRIVAL_DISTANCE) / (LEVEL_HIVE_ARRIVAL_DISTANCE * distance));
	}

	/// <summary>
	/// The camera floor (a radius) at the position's angle, interpolated between the level's
	/// samples and wrapping round the planet; only for a level with samples (HasCameraInfo).
	/// </summary>
	public float getCameraBottomAtPosition(Vector2 position)
	{
		float angle = MathUtils.normaliseAngleDegs(MathUtils.angleDegsAtPoint(position));
		int count = cameraInfoAngles_.Length;
		int next = 0;
		while (next < count && cameraInfoAngles_[next] < angle)
		{
			next++;
		}
		int prev = (next + count - 1) % count;
		next %= count;

		float span = MathUtils.normaliseAngleDegs(cameraInfoAngles_[next] - cameraInfoAngles_[prev]);
		float perc = (span > 0.0f) ? MathUtils.normaliseAngleDegs(angle - cameraInfoAngles_[prev]) / span : 0.0f;
		return Mathf.Lerp(cameraInfoBottoms_[prev], cameraInfoBottoms_[next], perc);
	}
	#endregion
}
