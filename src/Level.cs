/*
 * Reads a level's property list into typed settings and drives the build of its world in the order
 * the game layer calls: atlases, stars, effects, particles, planet chain, geometry, objects.
 * levelFromFile parses the file, fills the properties through initWithData and only then makes the
 * level the shared current one. The build steps read their sections from the kept dictionary and
 * hand their results to the current game layer and physics system. loadTextureAtlases must run
 * before anything asks for a batch node by texture and layer, and loadLevelObjects sets Hive
 * before it builds the hive sensor. dealloc releases every registered object and clears the shared
 * instance only when it is still this level.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Foundation;
using Cocos2D;
using Box2D.Collision;
using Box2D.Dynamics;
using ApplicationServices;

/// <summary>
/// One level of the game, read from "&lt;levelId&gt;.plist". The game layer builds the world from
/// it step by step (atlases, sky, effects, particles, planet, geometry, objects) and then drives
/// it every frame through update (see LevelRuntime.cs).
/// </summary>
public partial class Level : NSObject
{
	/// <summary>
	/// Vertex count of the planet's ground loop; 128 vertices put neighbours 360 / 128 = 2.8125
	/// degrees apart round the centre.
	/// </summary>
	private const int LEVEL_GROUND_CHAIN_SEGMENTS		= 128;
	private const int LEVEL_EFFECTS_Z					= 0;

	/// <summary>
	/// Set by levelFromFile and cleared by dealloc only while it still points at the level being
	/// released, so a newer level loaded before an old one is freed stays current.
	/// </summary>
	private static Level sharedInstanceLevel_ = null;

	/// <summary>
	/// The whole parsed file, kept after initWithData because each build step reads its own section
	/// later (texture_atlases, stars, effects, particles, geometry, objects, hive_sensor_radius).
	/// </summary>
	protected NSDictionary levelData_;

	// objects
	protected List<BLGameObject> gameObjects_ = new List<BLGameObject>();
	/// <summary>
	/// Unlike the object list, this has no duplicate check; removeProjectile takes out one entry.
	/// </summary>
	protected List<Projectile> projectiles_ = new List<Projectile>();

	// sprite layers: the batch nodes made for each layer, looked up by texture
	protected Dictionary<int, List<CCSpriteBatchNode>> spriteLayerBatchNodes_ = new Dictionary<int, List<CCSpriteBatchNode>>();
	protected List<CCSpriteBatchNode> effectBatchNodes_ = new List<CCSpriteBatchNode>();
	/// <summary>
	/// Effect name to its built animation, filled by createEffects.
	/// </summary>
	protected NSDictionary effects_ = new NSDictionary();

	// sky
	protected List<CCSprite> stars_ = new List<CCSprite>();
	/// <summary>
	/// Parallel arrays with one entry per sky_colours key; index i is the same key in all three.
	/// </summary>
	protected float[] skyColourTimes_;
	protected ccColor4B[] skyColourTops_;
	protected ccColor4B[] skyColourBottoms_;

	// camera floor samples, in increasing angle (degrees)
	protected float[] cameraInfoAngles_;
	/// <summary>
	/// Parallel to cameraInfoAngles_; both stay null when HasCameraInfo is false.
	/// </summary>
	protected float[] cameraInfoBottoms_;

	/// <summary>
	/// Null before any levelFromFile succeeds and after the current level is released.
	/// </summary>
	public static Level currentLevel()
	{
		return sharedInstanceLevel_;
	}

	/// <summary>
	/// Reads the level file (a property list under the resources) and makes it the current level.
	/// Nothing is built yet; the game layer calls the create and load steps in order.
	/// </summary>
	public static Level levelFromFile(string fileName)
	{
		NSDictionary data = NSDictionary.dictionaryWithContentsOfFile(CCFileUtils.sharedFileUtils().fullPathFromRelativePath(fileName));
		// A missing or unreadable file returns null without touching the shared instance, so the
		// previous current level stays current.
		if (data == null)
		{
			ccMacros.CCLOGWARN(string.Format("Level file {0} not found!", fileName));
			return null;
		}

		Level level = new Level();
		level.initWithData(data);
		// The level becomes current only after its data has been read.
		sharedInstanceLevel_ = level;

		ccMacros.CCLOG(string.Format("Level {0} loaded from {1}", level.LevelId, fileName));
		return level;
	}

	protected void initWithData(NSDictionary data)
	{
		levelData_ = data;

		LevelId = (string)data.objectForKey("level_id");
		ReferenceHoney = data.objectForKey("reference_honey").intValue();
		// Starts at zero; loadLevelObjects adds each pickup's buddies.
		TotalBuddies = 0;

		dayLength_ = data.objectForKey("day_length").floatValue();
		// The day starts with its full length remaining.
		DayTimeRemaining = dayLength_;
		CurrentTimeOfDayPerc = 0.0f;
		TimeState = TimeState.Day;
		TimeImageName = (string)data.objectForKey("time_image");

		SkyRadius = data.objectForKey("sky_radius").floatValue();
		GroundRadius = data.objectForKey("ground_radius").floatValue();
		GroundInFront = data.objectForKey("ground_in_front").boolValue();
		// Limits are absolute radii: with ground_radius 1000 and limit_bottom_offset -50 the
		// bottom limit is 950; the top limit builds on the sky radius in the same way.
		limitBottom_ = GroundRadius + data.objectForKey("limit_bottom_offset").floatValue();
		limitTop_ = SkyRadius + data.objectForKey("limit_top_offset").floatValue();

		// The sky gradient is keyed over the day ("time" 0..1); the first key is the start colour.
		NSArray skyColours = (NSArray)data.objectForKey("sky_colours");
		// sky_colours needs at least one key, because index 0 is read below as the start colour;
		// with none, that read throws.
		skyColourTimes_ = new float[skyColours.count()];
		skyColourTops_ = new ccColor4B[skyColours.count()];
		skyColourBottoms_ = new ccColor4B[skyColours.count()];
		for (int i = 0; i < skyColours.count(); i++)
		{
			NSDictionary key = (NSDictionary)skyColours.objectAtIndex(i);
			skyColourTimes_[i] = key.objectForKey("time").floatValue();
			skyColourTops_[i] = ColourUtils.ccColor4BFromString((string)key.objectForKey("top"));
			skyColourBottoms_[i] = ColourUtils.ccColor4BFromString((string)key.objectForKey("bottom"));
		}
		SkyColourStartTop = skyColourTops_[0];
		SkyColourStartBottom = skyColourBottoms_[0];
		// The current colours begin as the start colours with their alpha dropped.
		SkyColourCurrentTop = ccColor3B.ccc3(SkyColourStartTop.r, SkyColourStartTop.g, SkyColourStartTop.b);
		SkyColourCurrentBottom = ccColor3B.ccc3(SkyColourStartBottom.r, SkyColourStartBottom.g, SkyColourStartBottom.b);
		SkyColourRequiresUpdate = false;

		nightTint_ = ColourUtils.ccColor3BFromString((string)data.objectForKey("night_tint"));
		nightTintFadeTime_ = data.objectForKey("night_tint_fade_time").floatValue();
		summaryDelayMin_ = data.objectForKey("summary_delay_min").floatValue();
		summaryDelayMax_ = data.objectForKey("summary_delay_max").floatValue();
		// Stored in droplet units, converted once here.
		nectarCollectRate_ = BeeLeader.NECTAR_TO_DROPLETS(data.objectForKey("nectar_collect_rate").floatValue());
		MusicTrack = (string)data.objectForKey("music");

		// terrain rings: radii are offsets from the ground radius
		NSDictionary ground = (NSDictionary)data.objectForKey("ground");
		GroundImageName = (string)ground.objectForKey("image");
		// Ring radii are absolute: ground_radius 1000 with outer_offset 20 gives 1020, and
		// inner_offset -200 gives 800.
		GroundRadiusWithOffset = GroundRadius + ground.objectForKey("outer_offset").floatValue();
		GroundInnerRadiusWithOffset = GroundRadius + ground.objectForKey("inner_offset").floatValue();
		GroundSubdivisions = ground.objectForKey("subdivisions").intValue();
		GroundImageRepeat = ground.objectForKey("image_repeat").intValue();
		// The fill builds on the inner ring radius, not the ground radius: inner radius 800 with
		// fill_overlap 10 gives 810.
		GroundFillRadius = GroundInnerRadiusWithOffset + ground.objectForKey("fill_overlap").floatValue();
		GroundFillColour = ColourUtils.ccColor4BFromString((string)ground.objectForKey("fill_colour"));
		GroundFillSubdivisions = ground.objectForKey("fill_subdivisions").intValue();

		NSDictionary near = (NSDictionary)data.objectForKey("background_near");
		BgNearImageName = (string)near.objectForKey("image");
		BgNearLowQualityImageName = (string)near.objectForKey("low_quality_image");
		BgNearOuterRadiusWithOffset = GroundRadius + near.objectForKey("outer_offset").floatValue();
		BgNearInnerRadiusWithOffset = GroundRadius + near.objectForKey("inner_offset").floatValue();
		BgNearSubdivisions = near.objectForKey("subdivisions").intValue();
		BgNearImageRepeat = near.objectForKey("image_repeat").intValue();
		BgNearRatio = near.objectForKey("parallax_ratio").floatValue();

		NSDictionary far = (NSDictionary)data.objectForKey("background_far");
		BgFarImageName = (string)far.objectForKey("image");
		BgFarOuterRadiusWithOffset = GroundRadius + far.objectForKey("outer_offset").floatValue();
		BgFarInnerRadiusWithOffset = GroundRadius + far.objectForKey("inner_offset").floatValue();
		BgFarSubdivisions = far.objectForKey("subdivisions").intValue();
		BgFarImageRepeat = far.objectForKey("image_repeat").intValue();
		BgFarRatio = far.objectForKey("parallax_ratio").floatValue();

		// camera floor samples {angle, bottom} in increasing angle (degrees round the planet)
		NSArray cameraInfo = (NSArray)data.objectForKey("camera_info");
		// camera_info is optional; when it is absent or empty the sample arrays stay null.
		HasCameraInfo = cameraInfo != null && cameraInfo.count() > 0;
		if (HasCameraInfo)
		{
			cameraInfoAngles_ = new float[cameraInfo.count()];
			cameraInfoBottoms_ = new float[cameraInfo.count()];
			for (int i = 0; i < cameraInfo.count(); i++)
			{
				NSDictionary sample = (NSDictionary)cameraInfo.objectAtIndex(i);
				cameraInfoAngles_[i] = sample.objectForKey("angle").floatValue();
				cameraInfoBottoms_[i] = sample.objectForKey("bottom").floatValue();
			}
		}
	}

	#region Properties
	public string LevelId { get; private set; }
	public int ReferenceHoney { get; private set; }
	public int TotalBuddies { get; set; }
	public string MusicTrack { get; private set; }

	public Player Player { get; set; }
	public Hive Hive { get; private set; }

	public float SkyRadius { get; private set; }
	public float GroundRadius { get; private set; }
	public bool GroundInFront { get; private set; }

	public ccColor4B SkyColourStartTop { get; private set; }
	public ccColor4B SkyColourStartBottom { get; private set; }
	public ccColor3B SkyColourCurrentTop { get; private set; }
	public ccColor3B SkyColourCurrentBottom { get; private set; }
	public bool SkyColourRequiresUpdate { get; private set; }
	public string TimeImageName { get; private set; }

	public string GroundImageName { get; private set; }
	public float GroundRadiusWithOffset { get; private set; }
	public float GroundInnerRadiusWithOffset { get; private set; }
	public int GroundSubdivisions { get; private set; }
	public int GroundImageRepeat { get; private set; }
	public float GroundFillRadius { get; private set; }
	public ccColor4B GroundFillColour { get; private set; }
	public int GroundFillSubdivisions { get; private set; }

	public string BgNearImageName { get; private set; }
	public string BgNearLowQualityImageName { get; private set; }
	public float BgNearOuterRadiusWithOffset { get; private set; }
	public float BgNearInnerRadiusWithOffset { get; private set; }
	public int BgNearSubdivisions { get; private set; }
	public int BgNearImageRepeat { get; private set; }
	public float BgNearRatio { get; private set; }

	public string BgFarImageName { get; private set; }
	public float BgFarOuterRadiusWithOffset { get; private set; }
	public float BgFarInnerRadiusWithOffset { get; private set; }
	public int BgFarSubdivisions { get; private set; }
	public int BgFarImageRepeat { get; private set; }
	public float BgFarRatio { get; private set; }

	public bool HasCameraInfo { get; private set; }
	#endregion

	#region Build steps
	/// <summary>
	/// Loads every atlas of the level and makes one batch node for it on each sprite layer it
	/// lists, so objects find their batch node by texture and layer.
	/// </summary>
	public void loadTextureAtlases()
	{
		// Each atlas entry names a frames file, its texture and the sprite layers it draws on.
		foreach (NSDictionary atlas in (NSArray)levelData_.objectForKey("texture_atlases"))
		{
			// The frames name their texture (metadata textureFileName); the batch nodes share it.
			CCSpriteFrameCache.sharedSpriteFrameCache().addSpriteFramesWithFile((string)atlas.objectForKey("file"));
			CCTexture2D texture = CCTextureCache.sharedTextureCache().addImage((string)atlas.objectForKey("texture"));

			foreach (object layerObject in (NSArray)atlas.objectForKey("sprite_layers"))
			{
				int layer = layerObject.intValue();
				// One batch node per atlas and layer; a layer listed by two atlases gets two
				// nodes, told apart later by texture.
				CCSpriteBatchNode batchNode = CCSpriteBatchNode.batchNodeWithTexture(texture);
				// Layers sharing a holder keep their order through the z value.
				getSpriteLayerNode(layer).addChild(batchNode, layer);
				getSpriteLayerBatchNodes(layer).Add(batchNode);
			}
		}
	}

	/// <summary>
	/// Scatters the stars between the ground and beyond the sky radius; they show as night falls.
	/// </summary>
	public void createSkyBackground()
	{
		NSDictionary stars = (NSDictionary)levelData_.objectForKey("stars");
		if (stars == null)
		{
			return;
		}

		// stars is optional; without it the level has no stars.
		string imageName = (string)stars.objectForKey("image");
		int count = stars.objectForKey("count").intValue();
		CCSpriteBatchNode batchNode = null;
		for (int i = 0; i < count; i++)
		{
			CCSprite star = CCSprite.spriteWithSpriteFrameName(imageName);
			// The batch node is made from the first star's texture, so a count of zero adds no
			// node; every star uses the same frame and shares it.
			if (batchNode == null)
			{
				batchNode = CCSpriteBatchNode.batchNodeWithTexture(star.texture);
				BeeLeaderGameLayer.currentGameLayer().skyHolder.addChild(batchNode);
			}
			float angle = MathUtils.MBRANDOM_0_1() * 2.0f * Mathf.PI;
			// Radius runs from the ground radius up to half the ground-to-sky gap past the sky
			// radius: ground 1000 and sky 2000 give 1000 to 2500.
			float radius = GroundRadius + MathUtils.MBRANDOM_0_1() * 1.5f * (SkyRadius - GroundRadius);
			star.position = CGPointExtension.ccpMult(MathUtils.upAtAngleRads(angle), radius);
			// Scale falls between 0.5 and 1.
			star.scale = 0.5f + 0.5f * MathUtils.MBRANDOM_0_1();
			// Stars start invisible.
			star.opacity = 0;
			batchNode.addChild(star);
			stars_.Add(star);
		}
	}

	/// <summary>
	/// Builds the animation of each effect the objects name; showEffect_* plays them.
	/// </summary>
	public void createEffects()
	{
		NSDictionary effects = (NSDictionary)levelData_.objectForKey("effects");
		if (effects == null)
		{
			return;
		}

		foreach (string name in effects.allKeys())
		{
			NSDictionary effectData = (NSDictionary)effects.objectForKey(name);
			// image_name is optional and falls back to the effect's own name.
			CCAnimation animation = AnimationUtils.createSimpleAnimation_animationData_baseImageName(name, effectData, (string)effectData.objectForKey("image_name") ?? name);
			// An effect the utility cannot build is left out, so looking up its name finds
			// nothing.
			if (animation != null)
			{
				// Effects disappear after one run instead of going back to the first frame.
				animation.restoreOriginalFrame = false;
				effects_.setObject(animation, name);
			}
		}
	}

	/// <summary>
	/// The nectar particle systems shared by the flowers being visited and the hive, drawn with
	/// the game layer's generic particle image.
	/// </summary>
	public void createParticles()
	{
		NSDictionary particles = (NSDictionary)levelData_.objectForKey("particles");
		if (particles == null)
		{
			return;
		}

		CCParticleBatchNode holder = BeeLeaderGameLayer.currentGameLayer().particlesGenericHolder;
		// Each entry is optional; a missing one leaves that system null.
		particlesFlowerLoseNectar_ = createParticleSystem((NSDictionary)particles.objectForKey("flower_lose_nectar"), holder);
		particlesCollectNectar_ = createParticleSystem((NSDictionary)particles.objectForKey("collect_nectar"), holder);
		particlesTransferNectar_ = createParticleSystem((NSDictionary)particles.objectForKey("transfer_nectar"), holder);
	}

	protected CCParticleSystemQuad createParticleSystem(NSDictionary data, CCParticleBatchNode holder)
	{
		if (data == null)
		{
			return null;
		}

		CCParticleSystemQuad system = CCParticleSystemQuad.particleWithTotalParticles(data.objectForKey("total_particles").intValue());
		// Uses the holder's texture, since a particle batch node draws children that share its
		// texture.
		system.texture = holder.texture;
		system.emissionRate = data.objectForKey("emission_rate").floatValue();
		system.life = data.objectForKey("life").floatValue();
		system.lifeVar = data.objectForKey("life_var").floatValue();
		system.angle = data.objectForKey("angle").floatValue();
		system.angleVar = data.objectForKey("angle_var").floatValue();
		system.speed = data.objectForKey("speed").floatValue();
		system.speedVar = data.objectForKey("speed_var").floatValue();
		// Stopped at once so a system emits only once something starts it.
		system.stopSystem();
		holder.addChild(system);
		return system;
	}

	/// <summary>
	/// The planet: a closed chain on the ground body at the ground radius.
	/// </summary>
	public void createPlanetGeometry()
	{
		Vector2[] vertices = new Vector2[LEVEL_GROUND_CHAIN_SEGMENTS];
		// The pixel radius is converted once; every vertex lies on this circle in physics units.
		float radius = PhysicsSystem.PIXELS_TO_PHYSICS(GroundRadius);
		for (int i = 0; i < LEVEL_GROUND_CHAIN_SEGMENTS; i++)
		{
			// Even steps round the circle: i = 32 gives 2π·32/128 = π/2, a quarter turn.
			float angle = (2.0f * Mathf.PI * i) / LEVEL_GROUND_CHAIN_SEGMENTS;
			vertices[i] = CGPointExtension.ccpMult(MathUtils.upAtAngleRads(angle), radius);
		}

		b2ChainShape chainShape = new b2ChainShape();
		// CreateLoop joins the last vertex back to the first, so the ring closes without a
		// repeated vertex.
		chainShape.CreateLoop(vertices, LEVEL_GROUND_CHAIN_SEGMENTS);

		b2FixtureDef fixtureDef = new b2FixtureDef();
		fixtureDef.shape = chainShape;
		fixtureDef.friction = 0.5f;
		// Group 0 leaves the decision to the bits: this fixture meets every fixture whose mask
		// includes the level geometry category bit.
		fixtureDef.filter.groupIndex = (short)CollisionType.CollisionTypeLevelGeometry;
		fixtureDef.filter.categoryBits = (ushort)CollisionCategory.CollisionCategoryLevelGeometry;
		fixtureDef.filter.maskBits = (ushort)CollisionCategory.CollisionCategoryAll;
		BeeLeaderGameLayer.currentPhysicsSystem().GroundBody.CreateFixture(fixtureDef);
	}

	/// <summary>
	/// Fixed level shapes (in the fixture format of PhysicsUtils) on the ground body.
	/// </summary>
	public void loadLevelGeometry()
	{
		NSArray geometry = (NSArray)levelData_.objectForKey("geometry");
		if (geometry != null)
		{
			// Uses the same group, category and mask as the planet chain.
			PhysicsUtils.parseFixturesForBody(BeeLeaderGameLayer.currentPhysicsSystem().GroundBody, geometry, null, 1.0f, 0.5f, 0.0f, (short)CollisionType.CollisionTypeLevelGeometry, (ushort)CollisionCategory.CollisionCategoryLevelGeometry, (ushort)CollisionCategory.CollisionCategoryAll);
		}
	}

	public void loadLevelObjects()
	{
		foreach (NSDictionary objectData in (NSArray)levelData_.objectForKey("objects"))
		{
			// The factory's null results are skipped and not counted.
			BLGameObject gameObject = GameObjectFactory.gameObjectWithGameData(objectData);
			if (gameObject == null)
			{
				continue;
			}

			// Added before the type checks, so the hive is in the registry too.
			addGameObject(gameObject);
			// Buddies waiting in the level; the structures count the ones they carry.
			if (gameObject is Pickup)
			{
				// Negative buddy counts count as zero.
				TotalBuddies += Math.Max(0, ((Pickup)gameObject).Buddies);
			}
			else if (gameObject is Hive)
			{
				// A second hive would replace the first as Hive and get its own sensor; both
				// sensors stay on the ground body.
				Hive = (Hive)gameObject;
				// Must follow the Hive assignment, since the sensor reads Hive.position.
				createHiveSensor();
			}
		}

		ccMacros.CCLOG(string.Format("Level {0} objects loaded: {1}, buddies {2}", LevelId, gameObjects_.Count, TotalBuddies));
	}

	/// <summary>
	/// The bee delivers its nectar inside this circle round the hive (the game layer's hive sensor).
	/// </summary>
	protected void createHiveSensor()
	{
		Vector2 position = Hive.position;
		b2CircleShape circleShape = new b2CircleShape();
		circleShape.m_radius = PhysicsSystem.PIXELS_TO_PHYSICS(levelData_.objectForKey("hive_sensor_radius").floatValue());
		// The hive's position, converted to physics units, is the circle's centre on the ground
		// body.
		circleShape.m_p = new Vector2(PhysicsSystem.PIXELS_TO_PHYSICS(position.x), PhysicsSystem.PIXELS_TO_PHYSICS(position.y));

		b2FixtureDef fixtureDef = new b2FixtureDef();
		fixtureDef.shape = circleShape;
		// A sensor reports contacts without pushing anything.
		fixtureDef.isSensor = true;
		fixtureDef.filter.groupIndex = (short)CollisionType.CollisionTypeLevelGeometry;
		fixtureDef.filter.categoryBits = (ushort)CollisionCategory.CollisionCategoryLevelGeometry;
		fixtureDef.filter.maskBits = (ushort)CollisionCategory.CollisionCategoryAll;
		b2Fixture fixture = BeeLeaderGameLayer.currentPhysicsSystem().GroundBody.CreateFixture(fixtureDef);
		// The binding tells this fixture apart from the plain geometry that shares its filter.
		fixture.SetUserData(BeeLeaderGameLayer.currentGameLayer().hiveSensor.PhysicsSystemBinding);
	}
	#endregion

	#region Sprite layers
	/// <summary>
	/// The node a sprite layer draws in: 0 and 1 behind the ground, 2 and 3 in the foreground,
	/// 4 in front of everything.
	/// </summary>
	public CCNode getSpriteLayerNode(int spriteLayer)
	{
		BeeLeaderGameLayer gameLayer = BeeLeaderGameLayer.currentGameLayer();
		switch (spriteLayer)
		{
		// Layers 2 and 3, and any other number such as a negative one or 5, fall to the foreground
		// holder.
		case 0:
		case 1:
			return gameLayer.backgroundHolder;
		case 4:
			return gameLayer.frontHolder;
		default:
			return gameLayer.foregroundHolder;
		}
	}

	protected List<CCSpriteBatchNode> getSpriteLayerBatchNodes(int spriteLayer)
	{
		List<CCSpriteBatchNode> batchNodes;
		// The first request for a layer stores an empty list, so a lookup on a layer no atlas
		// listed leaves an empty entry behind.
		if (!spriteLayerBatchNodes_.TryGetValue(spriteLayer, out batchNodes))
		{
			batchNodes = new List<CCSpriteBatchNode>();
			spriteLayerBatchNodes_[spriteLayer] = batchNodes;
		}
		return batchNodes;
	}

	/// <summary>
	/// The batch node made for this texture on this layer, or null when the level has none.
	/// </summary>
	public CCSpriteBatchNode getSpriteBatchNodeForTextureSpriteLayer(CCTexture2D texture, int spriteLayer)
	{
		foreach (CCSpriteBatchNode batchNode in getSpriteLayerBatchNodes(spriteLayer))
		{
			// Textures are compared by reference; the first matching node wins.
			if (batchNode.texture == texture)
			{
				return batchNode;
			}
		}
		return null;
	}
	#endregion

	#region Object registries
	public void addGameObject(BLGameObject gameObject)
	{
		// Null and objects already registered are ignored.
		if (gameObject != null && !gameObjects_.Contains(gameObject))
		{
			gameObjects_.Add(gameObject);
		}
	}

	public void addPickup(Pickup pickup)
	{
		// Pickups share the one object registry.
		addGameObject(pickup);
	}

	public void addProjectile(Projectile projectile)
	{
		if (projectile != null)
		{
			projectiles_.Add(projectile);
		}
	}

	public void removeGameObject(BLGameObject gameObject)
	{
		gameObjects_.Remove(gameObject);
		if (gameObject is Flower)
		{
			// Removing a flower also ends any player contact with it.
			endPlayerFlowerContact((Flower)gameObject);
		}
	}

	public void removePickup(Pickup pickup)
	{
		removeGameObject(pickup);
	}

	public void removeEnemy(BLGameObject enemy)
	{
		// Enemies share the one object registry.
		removeGameObject(enemy);
	}

	public void removeDestructable(Destructable destructable)
	{
		removeGameObject(destructable);
	}

	public void removeProjectile(Projectile projectile)
	{
		projectiles_.Remove(projectile);
	}
	#endregion

	public override void dealloc()
	{
		ccMacros.CCLOG(string.Format("Level {0} dealloc", LevelId));

		// Flower contacts go before the objects are released.
		flowerContacts_.Clear();
		// Iterates over a copy so the lists can change during each dealloc without breaking the
		// loop.
		foreach (Projectile projectile in projectiles_.ToArray())
		{
			projectile.dealloc();
		}
		foreach (BLGameObject gameObject in gameObjects_.ToArray())
		{
			gameObject.dealloc();
		}
		projectiles_.Clear();
		gameObjects_.Clear();
		spriteLayerBatchNodes_.Clear();
		effectBatchNodes_.Clear();
		effects_.removeAllObjects();
		stars_.Clear();

		Hive = null;
		Player = null;

		// Clears the shared instance only while this level is still current.
		if (sharedInstanceLevel_ == this)
		{
			sharedInstanceLevel_ = null;
		}

		base.dealloc();
	}
}
