using System;
using System.Collections.Generic;
using UnityEngine;
using Foundation;
using Cocos2D;
using Box2D.Dynamics;
using Box2D.Collision;

/// <summary>
/// The bee leader: its physics body and sprites, the nectar it carries, the honey it has put in the
/// hive, the buddies that follow it and the hit counters that go into the stats at the end of a
/// run. The game layer adds the holders to its world and drives update from its fixed update.
/// </summary>
public class Player : NSBehaviour
{
	private const string PLAYER_ATLAS_NAME											= "player.plist";
	private const string PLAYER_IMAGE_NAME											= "bee_leader";
	private const int PLAYER_IMAGE_FRAMES											= 3;
	private const string PLAYER_STREAK_IMAGE_NAME									= "player_streak.png";

	// body (pixels)
	private const float PLAYER_BODY_RADIUS											= 16.0f;
	private const float PLAYER_SENSOR_RADIUS										= 36.0f;
	private const float PLAYER_DENSITY												= 3.0f;
	private const float PLAYER_FRICTION												= 0.3f;
	private const float PLAYER_RESTITUTION											= 0.3f;
	private const float PLAYER_LINEAR_DAMPING										= 4.0f;
	private const float PLAYER_ANGULAR_DAMPING										= 4.0f;

	/// <summary>
	/// The contact listener tells the bee apart by these: group -1 on every fixture (so its own
	/// fixtures never meet), category 8 on the flower sensor, which only looks for flowers (256).
	/// </summary>
	private const short PLAYER_GROUP_INDEX											= -1;
	private const ushort PLAYER_BODY_CATEGORY										= (ushort)ContactCategoryBits.CCB_BEE_LEADER;
	private const ushort PLAYER_BODY_MASK											= 0xFFFF;
	private const ushort PLAYER_SENSOR_CATEGORY										= 8;
	private const ushort PLAYER_SENSOR_MASK											= 256;

	/// <summary>
	/// The heading must pass this far (cosine against the local right) before the bee turns round,
	/// so it does not flicker when flying straight up or down.
	/// </summary>
	private const float PLAYER_FACING_HYSTERESIS									= 0.1f;

	private const float PLAYER_HIVE_TRANSFER_NECTAR_PER_SEC							= 20.0f;

	private const float PLAYER_MESSAGE_TIME											= 2.0f;
	private const float PLAYER_MESSAGE_DISTANCE										= 40.0f;

	private const float PLAYER_BUMP_MIN_SPEED										= 2.0f; // physics units/s
	private const float PLAYER_BUMP_DELAY											= 0.25f;

	// buddies follow the bee's past positions, one entry per update
	private const int PLAYER_POSITION_CACHE_SIZE									= 256;
	private const int PLAYER_BUDDY_CACHE_SPACING									= 8;
	private const float PLAYER_BUDDY_OSCILLATION									= 1.0f;

	private static Player sharedInstancePlayer_ = null;

	public static Player currentPlayer()
	{
		return sharedInstancePlayer_;
	}

	// sprites
	private CCSpriteBatchNode playerHolder_;
	private CCSpriteBatchNode buddyHolder_;
	private CCMotionStreakLocal playerMotionStreak_;
	private PhysicsSprite beeLeaderSprite_;
	private CCAnimation beeLeaderAnimation_;

	public CCSpriteBatchNode PlayerHolder { get { return this.playerHolder_; } }
	public CCSpriteBatchNode BuddyHolder { get { return this.buddyHolder_; } }
	public CCMotionStreakLocal PlayerMotionStreak { get { return this.playerMotionStreak_; } }
	public PhysicsSprite BeeLeaderSprite { get { return this.beeLeaderSprite_; } }
	public b2Body BeeLeaderBody { get { return this.beeLeaderSprite_.body; } }

	/// <summary>
	/// Position in pixels.
	/// </summary>
	public Vector2 Position { get { return this.beeLeaderSprite_.position; } }

	/// <summary>
	/// Velocity in physics units per second.
	/// </summary>
	public Vector2 BeeLeaderWorldVelocity { get { return this.beeLeaderSprite_.body.GetLinearVelocity(); } }

	/// <summary>
	/// Velocity in pixels per second.
	/// </summary>
	public Vector2 BeeLeaderVelocity
	{
		get
		{
			Vector2 v = this.beeLeaderSprite_.body.GetLinearVelocity();
			return CGPointExtension.ccp(PhysicsSystem.PHYSICS_TO_PIXELS(v.x), PhysicsSystem.PHYSICS_TO_PIXELS(v.y));
		}
	}

	public bool beeLeaderFacingRight;

	/// <summary>
	/// Set by the contact listener when the bee's body touches something solid during a step.
	/// </summary>
	public bool hasSolidContact;

	// nectar and honey
	private uint nectarDroplets_;
	private uint hiveHoneyDroplets_;
	private float hiveTransferDroplets_;
	private bool isTransferringNectar_;

	public float Nectar { get { return BeeLeader.DROPLETS_TO_NECTAR(this.nectarDroplets_); } }
	public float HiveHoney { get { return BeeLeader.DROPLETS_TO_NECTAR(this.hiveHoneyDroplets_); } }

	// buddies
	private List<Buddy> buddies_ = new List<Buddy>();
	private Vector2[] positionCache_ = new Vector2[PLAYER_POSITION_CACHE_SIZE];
	private float[] rotationCache_ = new float[PLAYER_POSITION_CACHE_SIZE];
	private float[] scaleYCache_ = new float[PLAYER_POSITION_CACHE_SIZE];
	private int positionCacheIndex_;

	public int BuddiesFound { get { return this.buddies_.Count; } }

	// messages
	private GameMessages messages_;
	private GameMessages hiveMessages_;
	private GameMessage nectarMessage_;
	private GameMessage nectarBonusMessage_;
	private GameMessage nectarPenaltyMessage_;
	private GameMessage honeyBonusMessage_;
	private GameMessage timeBonusMessage_;
	private GameMessage timePenaltyMessage_;
	private GameMessage buddyBonusMessage_;
	private GameMessage hiveHoneyMessage_;

	private SimpleSoundEffect bumpSoundEffect_;
	private float bumpDelay_;

	private bool gameStarted_;
	private bool gameFinished_;
	private Vector2 lastPosition_;

	// stats
	private float distanceTravelled_;
	public float DistanceTravelled { get { return this.distanceTravelled_; } }
	public uint FlowersVisited { get; set; }
	private uint hivesVisited_;
	private uint honeyBonuses_;
	private uint timeBonuses_;
	private uint nectarBonuses_;

	public uint StatGroundHits { get; set; }
	public uint StatProjectileHits { get; set; }
	public uint StatHornetHits { get; set; }
	public uint StatCloudHits { get; set; }
	public uint StatBirdHits { get; set; }
	public uint StatTornadoHits { get; set; }
	public uint StatRainHits { get; set; }
	public uint StatLightningHits { get; set; }

	protected override void init()
	{
		base.init();

		sharedInstancePlayer_ = this;

		this.createBeeLeader();
		this.createMotionStreak();
		this.createMessages();

		this.bumpSoundEffect_ = new SimpleSoundEffect("bump", 0.4f, 0.6f, 0.9f, 1.1f, -0.1f, 0.1f);
	}

	private void createBeeLeader()
	{
		CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile(PLAYER_ATLAS_NAME);

		// wings up and down, like the buddies
		this.beeLeaderAnimation_ = CCAnimation.ccAnimation();
		this.beeLeaderAnimation_.delayPerUnit = 1.0f / 30.0f;
		for (int i = 1; i <= PLAYER_IMAGE_FRAMES; i++)
		{
			this.beeLeaderAnimation_.addSpriteFrame(CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(string.Format("{0}_{1}.png", PLAYER_IMAGE_NAME, i)));
		}
		for (int i = PLAYER_IMAGE_FRAMES - 1; i >= 2; i--)
		{
			this.beeLeaderAnimation_.addSpriteFrame(CCSpriteFrameCache.sharedSpriteFrameCache().spriteFrameByName(string.Format("{0}_{1}.png", PLAYER_IMAGE_NAME, i)));
		}

		CCSpriteFrame firstFrame = ((CCAnimationFrame)this.beeLeaderAnimation_.frames.objectAtIndex(0)).spriteFrame;
		this.beeLeaderSprite_ = PhysicsSprite.spriteWithSpriteFrame(firstFrame);

		this.playerHolder_ = CCSpriteBatchNode.batchNodeWithTexture(this.beeLeaderSprite_.texture);
		this.buddyHolder_ = CCSpriteBatchNode.batchNodeWithTexture(this.beeLeaderSprite_.texture);
		this.playerHolder_.addChild(this.beeLeaderSprite_);

		// The bee starts at its hive, upright on the planet.
		Vector2 startPosition = Level.currentLevel().Hive.position;
		float startAngle = MathUtils.angleRadsAtPoint(startPosition) - (Mathf.PI / 2.0f);
		this.beeLeaderFacingRight = true;

		b2BodyDef bodyDef = b2BodyDef.Allocate();
		bodyDef.type = b2BodyType.b2_dynamicBody;
		bodyDef.linearDamping = PLAYER_LINEAR_DAMPING;
		bodyDef.angularDamping = PLAYER_ANGULAR_DAMPING;
		bodyDef.position.Set(PhysicsSystem.PIXELS_TO_PHYSICS(startPosition.x), PhysicsSystem.PIXELS_TO_PHYSICS(startPosition.y));
		bodyDef.angle = startAngle;
		b2Body body = BeeLeaderGameLayer.currentPhysicsWorld().CreateBody(bodyDef);

		b2CircleShape bodyShape = new b2CircleShape();
		bodyShape.m_radius = PhysicsSystem.PIXELS_TO_PHYSICS(PLAYER_BODY_RADIUS);
		b2FixtureDef bodyFixtureDef = new b2FixtureDef();
		bodyFixtureDef.shape = bodyShape;
		bodyFixtureDef.density = PLAYER_DENSITY;
		bodyFixtureDef.friction = PLAYER_FRICTION;
		bodyFixtureDef.restitution = PLAYER_RESTITUTION;
		bodyFixtureDef.filter.groupIndex = PLAYER_GROUP_INDEX;
		bodyFixtureDef.filter.categoryBits = PLAYER_BODY_CATEGORY;
		bodyFixtureDef.filter.maskBits = PLAYER_BODY_MASK;
		body.CreateFixture(bodyFixtureDef);

		b2CircleShape sensorShape = new b2CircleShape();
		sensorShape.m_radius = PhysicsSystem.PIXELS_TO_PHYSICS(PLAYER_SENSOR_RADIUS);
		b2FixtureDef sensorFixtureDef = new b2FixtureDef();
		sensorFixtureDef.shape = sensorShape;
		sensorFixtureDef.isSensor = true;
		sensorFixtureDef.filter.groupIndex = PLAYER_GROUP_INDEX;
		sensorFixtureDef.filter.categoryBits = PLAYER_SENSOR_CATEGORY;
		sensorFixtureDef.filter.maskBits = PLAYER_SENSOR_MASK;
		body.CreateFixture(sensorFixtureDef);

		// The body's binding leads from contacts back to the bee (no binding type of its own, the
		// listener finds it by its group).
		this.beeLeaderSprite_.body = body;
		this.beeLeaderSprite_.physicsSystemBinding.gameObject = this;
		// The bee is torn down with the world, never one body at a time.
		this.beeLeaderSprite_.AutoDestroyBody = false;
		this.beeLeaderSprite_.synchronise();

		BeeLeaderGameLayer.currentGameLayer().gravityController.addBody(body);
		BeeLeaderGameLayer.currentPhysicsSystem().addBodySync(body);

		AnimationUtils.playSimpleAnimationWith_sprite_loop(this.beeLeaderAnimation_, this.beeLeaderSprite_, true);

		this.lastPosition_ = this.beeLeaderSprite_.position;
		this.resetPositionCache();
	}

	private void createMotionStreak()
	{
		this.playerMotionStreak_ = CCMotionStreakLocal.streakWithFade(0.5f, 3.0f, PLAYER_STREAK_IMAGE_NAME, 8.0f, 32.0f, new ccColor4B(255, 255, 255, 128));
		this.playerMotionStreak_.position = this.beeLeaderSprite_.position;
	}

	private void createMessages()
	{
		this.messages_ = new GameMessages(this.beeLeaderSprite_);
		this.hiveMessages_ = new GameMessages(Level.currentLevel().Hive);

		this.nectarMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.PlayerNectar, GameMessageMode.Normal, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
		this.nectarBonusMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.PlayerNectarBonus, GameMessageMode.Good, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
		this.nectarPenaltyMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.PlayerNectarPenalty, GameMessageMode.Bad, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
		this.honeyBonusMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.PlayerHoneyBonus, GameMessageMode.Good, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
		this.timeBonusMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.PlayerTimeBonus, GameMessageMode.Good, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
		this.timePenaltyMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.PlayerTimePenalty, GameMessageMode.Bad, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
		this.buddyBonusMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.PlayerBuddyBonus, GameMessageMode.Special, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
		this.hiveHoneyMessage_ = GameMessage.gameMessageWithType(GameMessageType.Dynamic, GameMessageInfo.HiveHoney, GameMessageMode.Info, GameMessageLocation.Top, PLAYER_MESSAGE_DISTANCE);
	}

	/// <summary>
	/// Shows the running nectar total above the bee, e.g. while it drinks from a flower.
	/// </summary>
	public void showNectarMessage()
	{
		this.messages_.addMessageToFrontOfQueue_ShowForTime(this.nectarMessage_, PLAYER_MESSAGE_TIME);
	}

	public void onGameStart()
	{
		this.gameStarted_ = true;
		this.gameFinished_ = false;

		// Buddy messages need the level's buddy count, which is known now.
		Buddy.InitBuddyMessages();
	}

	public void onGameFinish()
	{
		this.gameFinished_ = true;
		this.stopNectarTransfer();

		this.messages_.clearQueue();
		this.hiveMessages_.clearQueue();
		foreach (Buddy buddy in this.buddies_)
		{
			buddy.hideMessage();
		}
	}

	// NECTAR AND HONEY

	public void addNectarDroplets(uint droplets)
	{
		this.nectarDroplets_ += droplets;
	}

	/// <summary>
	/// Takes up to the given droplets away (never below empty) and returns how many were lost.
	/// </summary>
	private uint removeNectarDroplets(uint droplets)
	{
		uint lost = Math.Min(droplets, this.nectarDroplets_);
		this.nectarDroplets_ -= lost;
		return lost;
	}

	private void applyNectarPenalty(uint droplets)
	{
		uint lost = this.removeNectarDroplets(droplets);
		if (lost > 0)
		{
			this.messages_.addMessageToFrontOfQueue_ShowForTimeValue(this.nectarPenaltyMessage_, PLAYER_MESSAGE_TIME, -Mathf.CeilToInt(BeeLeader.DROPLETS_TO_NECTAR(lost)));
			this.showBuddyWarning();
		}
	}

	private void updateHive(float dt)
	{
		if (!BeeLeaderGameLayer.currentGameLayer().hiveSensor.IsActive || this.nectarDroplets_ == 0)
		{
			this.stopNectarTransfer();
			return;
		}

		if (!this.isTransferringNectar_)
		{
			// a visit counts when nectar is brought in
			this.isTransferringNectar_ = true;
			this.hivesVisited_++;
			this.hiveTransferDroplets_ = 0.0f;

			CCParticleSystemQuad particles = Level.currentLevel().Hive.ParticlesBeeLeaderTransferNectar;
			if (particles != null)
			{
				particles.position = this.beeLeaderSprite_.position;
				particles.resetSystem();
			}
		}

		// Nectar becomes honey at a steady rate; the fraction of a droplet is kept for next time.
		this.hiveTransferDroplets_ += BeeLeader.NECTAR_TO_DROPLETS(PLAYER_HIVE_TRANSFER_NECTAR_PER_SEC * dt);
		uint droplets = Math.Min((uint)this.hiveTransferDroplets_, this.nectarDroplets_);
		this.hiveTransferDroplets_ -= droplets;
		this.nectarDroplets_ -= droplets;
		this.hiveHoneyDroplets_ += droplets;

		this.hiveMessages_.addMessageToFrontOfQueue_ShowForTime(this.hiveHoneyMessage_, PLAYER_MESSAGE_TIME);
		this.messages_.addMessageToFrontOfQueue_ShowForTime(this.nectarMessage_, PLAYER_MESSAGE_TIME);
	}

	private void stopNectarTransfer()
	{
		if (this.isTransferringNectar_)
		{
			this.isTransferringNectar_ = false;

			CCParticleSystemQuad particles = Level.currentLevel().Hive.ParticlesBeeLeaderTransferNectar;
			if (particles != null)
			{
				particles.stopSystem();
			}
		}
	}

	// CONTACTS

	public void handlePickupContacts()
	{
		GameContactListener listener = BeeLeaderGameLayer.currentGameLayer().gameContactListener;
		foreach (Pickup pickup in listener.pickupContactList.ToArray())
		{
			if (!pickup.canBeConsumed)
			{
				continue;
			}

			// consume clears the pickup's contents, so they are read first
			int nectar = pickup.NectarDroplets;
			int honey = pickup.HoneyDroplets;
			int time = pickup.TimeDifference;
			int buddies = pickup.Buddies;

			pickup.consume();

			if (nectar > 0)
			{
				this.addNectarDroplets((uint)nectar);
				this.nectarBonuses_++;
				this.messages_.addMessageToFrontOfQueue_ShowForTimeValue(this.nectarBonusMessage_, PLAYER_MESSAGE_TIME, Mathf.RoundToInt(BeeLeader.DROPLETS_TO_NECTAR((uint)nectar)));
				this.showBuddyEncouragement();
			}
			else if (nectar < 0)
			{
				this.applyNectarPenalty((uint)(-nectar));
			}

			if (honey > 0)
			{
				// Honey goes straight into the hive.
				this.hiveHoneyDroplets_ += (uint)honey;
				this.honeyBonuses_++;
				this.messages_.addMessageToFrontOfQueue_ShowForTimeValue(this.honeyBonusMessage_, PLAYER_MESSAGE_TIME, Mathf.RoundToInt(BeeLeader.DROPLETS_TO_NECTAR((uint)honey)));
				this.showBuddyEncouragement();
			}

			if (time != 0)
			{
				Level.currentLevel().addDayTime((float)time);
				if (time > 0)
				{
					this.timeBonuses_++;
					this.messages_.addMessageToFrontOfQueue_ShowForTimeValue(this.timeBonusMessage_, PLAYER_MESSAGE_TIME, time);
					this.showBuddyEncouragement();
				}
				else
				{
					this.messages_.addMessageToFrontOfQueue_ShowForTimeValue(this.timePenaltyMessage_, PLAYER_MESSAGE_TIME, time);
					this.showBuddyWarning();
				}
			}

			for (int i = 0; i < buddies; i++)
			{
				this.addBuddy();
			}
		}
	}

	public void handleEnemyContacts()
	{
		GameContactListener listener = BeeLeaderGameLayer.currentGameLayer().gameContactListener;
		// A contact can end the enemy (and its contacts), so a copy of the list is walked.
		foreach (EnemyProtocol enemy in listener.enemyContactList.ToArray())
		{
			this.applyNectarPenalty(enemy.contactPlayer());
		}
	}

	public void handleProjectileContacts()
	{
		GameContactListener listener = BeeLeaderGameLayer.currentGameLayer().gameContactListener;
		foreach (ProjectileProtocol projectile in listener.projectilePlayerContactList.ToArray())
		{
			this.applyNectarPenalty(projectile.contactPlayer());
		}
	}

	/// <summary>
	/// Sensor and vision contacts last as long as the overlap, so the lists the listener keeps are
	/// polled every update; the enemies' own delays space out the hits. A hidden bee is not seen.
	/// </summary>
	private void pollEnemySensors()
	{
		GameContactListener listener = BeeLeaderGameLayer.currentGameLayer().gameContactListener;

		if (listener.hasEnemySensorContacts)
		{
			foreach (EnemyProtocol enemy in listener.enemySensorContactList.ToArray())
			{
				this.applyNectarPenalty(enemy.sensorContactPlayer());
			}
		}

		if (listener.hasEnemyVisionContacts && !BeeLeaderGameLayer.currentGameLayer().hideSensor.IsActive)
		{
			foreach (EnemyProtocol enemy in listener.enemyVisionContactList.ToArray())
			{
				enemy.visionContactPlayer();
			}
		}
	}

	// BUDDIES

	private void addBuddy()
	{
		int buddyIndex = this.buddies_.Count;
		Buddy buddy = new Buddy((buddyIndex + 1) * PLAYER_BUDDY_CACHE_SPACING);
		this.buddyHolder_.addChild(buddy.Sprite);
		this.buddies_.Add(buddy);

		buddy.showAt_Rotation(this.beeLeaderSprite_.position, this.beeLeaderSprite_.rotation);
		buddy.showFoundMessage(buddyIndex);

		if (this.buddies_.Count == Level.currentLevel().TotalBuddies)
		{
			this.messages_.addMessageToFrontOfQueue_ShowForTime(this.buddyBonusMessage_, PLAYER_MESSAGE_TIME);
		}
	}

	private Buddy randomBuddy()
	{
		if (this.buddies_.Count == 0)
		{
			return null;
		}
		return this.buddies_[(int)MathUtils.MBRANDOM_0_N((uint)(this.buddies_.Count - 1))];
	}

	private void showBuddyEncouragement()
	{
		Buddy buddy = this.randomBuddy();
		if (buddy != null)
		{
			buddy.showEncouragementMessage();
		}
	}

	private void showBuddyWarning()
	{
		Buddy buddy = this.randomBuddy();
		if (buddy != null)
		{
			buddy.showWarningMessage();
		}
	}

	private void resetPositionCache()
	{
		for (int i = 0; i < PLAYER_POSITION_CACHE_SIZE; i++)
		{
			this.positionCache_[i] = this.beeLeaderSprite_.position;
			this.rotationCache_[i] = this.beeLeaderSprite_.rotation;
			this.scaleYCache_[i] = 1.0f;
		}
		this.positionCacheIndex_ = 0;
	}

	private void updateBuddies(float dt, float messageRotation)
	{
		this.positionCacheIndex_ = (this.positionCacheIndex_ + 1) % PLAYER_POSITION_CACHE_SIZE;
		this.positionCache_[this.positionCacheIndex_] = this.beeLeaderSprite_.position;
		this.rotationCache_[this.positionCacheIndex_] = this.beeLeaderSprite_.rotation;
		this.scaleYCache_[this.positionCacheIndex_] = this.beeLeaderSprite_.scaleY;

		foreach (Buddy buddy in this.buddies_)
		{
			// Each buddy flies where the bee was a few updates ago, so they trail in a line.
			int offset = Math.Min(buddy.CacheIndexOffset, PLAYER_POSITION_CACHE_SIZE - 1);
			int index = (this.positionCacheIndex_ - offset + PLAYER_POSITION_CACHE_SIZE) % PLAYER_POSITION_CACHE_SIZE;
			buddy.TargetPosition = this.positionCache_[index];
			buddy.TargetRotation = this.rotationCache_[index];
			// mirrored like the bee was, so a buddy turned half round stays upright
			buddy.Sprite.scaleY = this.scaleYCache_[index];
			buddy.update_OffsetRotationOscillationStrength(dt, Vector2.zero, messageRotation, PLAYER_BUDDY_OSCILLATION);
		}
	}

	// UPDATE

	private float messageRotation()
	{
		// Messages turn with the camera so they read upright on screen.
		return BeeLeader.WORLD_TO_NODE_ROTATION(BeeLeaderGameLayer.currentGameLayer().cameraTangentAngle);
	}

	private void updateFacing()
	{
		// Local right at the bee is the planet's tangent, clockwise from up.
		Vector2 right = MathUtils.rightAtPoint(this.beeLeaderSprite_.position);
		float heading = CGPointExtension.ccpDot(MathUtils.upAtAngleRads(this.beeLeaderSprite_.body.GetAngle()), right);

		if (this.beeLeaderFacingRight && heading < -PLAYER_FACING_HYSTERESIS)
		{
			this.beeLeaderFacingRight = false;
		}
		else if (!this.beeLeaderFacingRight && heading > PLAYER_FACING_HYSTERESIS)
		{
			this.beeLeaderFacingRight = true;
		}

		// Facing left the body is turned half round, so the art is mirrored to stay upright.
		this.beeLeaderSprite_.scaleY = this.beeLeaderFacingRight ? 1.0f : -1.0f;
	}

	public void update(float dt)
	{
		if (!this.gameStarted_)
		{
			return;
		}

		Vector2 position = this.beeLeaderSprite_.position;
		this.distanceTravelled_ += PhysicsSystem.PIXELS_TO_PHYSICS(CGPointExtension.ccpDistance(position, this.lastPosition_));
		this.lastPosition_ = position;

		this.playerMotionStreak_.position = position;

		this.updateFacing();

		if (this.hasSolidContact)
		{
			this.hasSolidContact = false;
			if (this.bumpDelay_ <= 0.0f && this.BeeLeaderWorldVelocity.magnitude > PLAYER_BUMP_MIN_SPEED)
			{
				this.bumpSoundEffect_.play();
				this.bumpDelay_ = PLAYER_BUMP_DELAY;
			}
		}
		if (this.bumpDelay_ > 0.0f)
		{
			this.bumpDelay_ -= dt;
		}

		if (!this.gameFinished_)
		{
			this.pollEnemySensors();
			this.updateHive(dt);
		}

		float rotation = this.messageRotation();
		this.updateBuddies(dt, rotation);
		this.messages_.update_Rotation(dt, rotation);
		this.hiveMessages_.update_Rotation(dt, rotation);
	}

	/// <summary>
	/// While paused the world stands still; the messages only follow the camera.
	/// </summary>
	public void updatePaused(float dt)
	{
		float rotation = this.messageRotation();
		this.messages_.update_Rotation(0.0f, rotation);
		this.hiveMessages_.update_Rotation(0.0f, rotation);
	}

	// STATS

	/// <summary>
	/// Adds this run to the stats kept across runs and saves them.
	/// </summary>
	public void updateStats()
	{
		Stats stats = Stats.sharedInstance();
		stats.incrementStatUIntValue("distance_travelled", (uint)this.distanceTravelled_);
		stats.incrementStatUIntValue("hives_visited", this.hivesVisited_);
		stats.incrementStatUIntValue("flowers_visited", this.FlowersVisited);
		stats.incrementStatUIntValue("buddies_found", (uint)this.buddies_.Count);
		stats.incrementStatUIntValue("honey_bonuses", this.honeyBonuses_);
		stats.incrementStatUIntValue("time_bonuses", this.timeBonuses_);
		stats.incrementStatUIntValue("nectar_bonuses", this.nectarBonuses_);
		stats.incrementStatUIntValue("honey", (uint)this.HiveHoney);
		stats.incrementStatUIntValue("ground_hits", this.StatGroundHits);
		stats.incrementStatUIntValue("projectile_hits", this.StatProjectileHits);
		stats.incrementStatUIntValue("hornet_hits", this.StatHornetHits);
		stats.incrementStatUIntValue("cloud_hits", this.StatCloudHits);
		stats.incrementStatUIntValue("bird_hits", this.StatBirdHits);
		stats.incrementStatUIntValue("tornado_hits", this.StatTornadoHits);
		stats.incrementStatUIntValue("rain_hits", this.StatRainHits);
		stats.incrementStatUIntValue("lightning_hits", this.StatLightningHits);
		stats.saveStats();
	}
}
