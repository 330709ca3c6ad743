using System;
using UnityEngine;
using ApplicationServices;

namespace Cocos2D
{
	/// <summary>
	/// A particle emitter (cocos2d's CCParticleSystem): while active it emits emissionRate
	/// particles a second, up to totalParticles alive, each living life ± lifeVar seconds from
	/// sourcePosition ± posVar, with its colour, size and spin moving from the start values to the
	/// end values over its life (each ± its Var). In Gravity mode a particle leaves at angle ±
	/// angleVar degrees with speed ± speedVar and is pulled by gravity and its radial and tangential
	/// accelerations; in Radius mode it circles the source at rotatePerSecond degrees a second while
	/// its radius goes from startRadius to endRadius. Positions are in points relative to the
	/// emitter. It steps every frame while running, and is usually a child of a CCParticleBatchNode.
	/// </summary>
	public class CCParticleSystem : CCNode, CCTextureProtocol
	{
		// Emission
		public float duration = Constants.kCCParticleDurationInfinity;	// seconds of emission, or infinity (-1)
		public float emissionRate;
		public Vector2 sourcePosition;
		public Vector2 posVar;
		public float life, lifeVar;
		public float angle, angleVar;
		public kCCParticleMode emitterMode = kCCParticleMode.Gravity;
		public tCCPositionType positionType = tCCPositionType.Free;
		/// <summary>When the last particle dies after the emission ends, the system removes itself from its parent.</summary>
		public bool autoRemoveOnFinish;
		public bool blendAdditive;

		// Gravity mode
		public Vector2 gravity;
		public float speed, speedVar;
		public float tangentialAccel, tangentialAccelVar;
		public float radialAccel, radialAccelVar;

		// Radius mode
		public float startRadius, startRadiusVar;
		public float endRadius = Constants.kCCParticleStartRadiusEqualToEndRadius, endRadiusVar;
		public float rotatePerSecond, rotatePerSecondVar;

		// Over a particle's life
		public float startSize, startSizeVar;
		public float endSize = Constants.kCCParticleStartSizeEqualToEndSize, endSizeVar;
		public ccColor4F startColor = new ccColor4F(), startColorVar = new ccColor4F();
		public ccColor4F endColor = new ccColor4F(), endColorVar = new ccColor4F();
		public float startSpin, startSpinVar;
		public float endSpin, endSpinVar;

		protected tCCParticle[] particles_;
		protected int particleCount_;
		private bool active_;
		private float elapsed_;
		private float emitCounter_;
		private CCTexture2D texture_;

		public int totalParticles		{ get { return particles_.Length; } }
		public int particleCount		{ get { return particleCount_; } }
		public bool active				{ get { return active_; } }
		public CCTexture2D texture		{ get { return texture_; } set { texture_ = value; } }
		public bool isFull()			{ return particleCount_ == particles_.Length; }

		protected virtual void initWithTotalParticles(int numberOfParticles)
		{
			particles_ = new tCCParticle[numberOfParticles];
			for (int i = 0; i < numberOfParticles; i++)
			{
				particles_[i] = new tCCParticle();
				particles_[i].mode.A = new tCCParticle.ModeA();
				particles_[i].mode.B = new tCCParticle.ModeB();
				particles_[i].atlasIndex = i;
			}
			particleCount_ = 0;
			active_ = true;
		}

		/// <summary>Restarts the emission; the living particles die at the next step.</summary>
		public void resetSystem()
		{
			active_ = true;
			elapsed_ = 0;
			for (int i = 0; i < particleCount_; i++)
				particles_[i].timeToLive = 0;
		}

		/// <summary>Ends the emission; the living particles live out their lives.</summary>
		public void stopSystem()
		{
			active_ = false;
			elapsed_ = duration;
			emitCounter_ = 0;
		}

		private static float RANDOM_MINUS1_1() { return UnityEngine.Random.Range(-1.0f, 1.0f); }

		private static float clamp01(float value) { return CGPointExtension.clampf(value, 0, 1); }

		private static ccColor4F randomColor(ccColor4F color, ccColor4F colorVar)
		{
			return new ccColor4F(clamp01(color.r + colorVar.r * RANDOM_MINUS1_1()), clamp01(color.g + colorVar.g * RANDOM_MINUS1_1()),
								 clamp01(color.b + colorVar.b * RANDOM_MINUS1_1()), clamp01(color.a + colorVar.a * RANDOM_MINUS1_1()));
		}

		private Vector2 currentPosition()
		{
			if (positionType == tCCPositionType.Free)
				return convertToWorldSpace(CGGeometry.CGPointZero);
			return positionType == tCCPositionType.Relative ? position : CGGeometry.CGPointZero;
		}

		protected void initParticle(tCCParticle particle)
		{
			particle.timeToLive = Math.Max(0, life + lifeVar * RANDOM_MINUS1_1());
			particle.pos = new Vector2(sourcePosition.x + posVar.x * RANDOM_MINUS1_1(), sourcePosition.y + posVar.y * RANDOM_MINUS1_1());

			ccColor4F start = randomColor(startColor, startColorVar);
			ccColor4F end = randomColor(endColor, endColorVar);
			particle.color = start;
			particle.deltaColor = new ccColor4F((end.r - start.r) / particle.timeToLive, (end.g - start.g) / particle.timeToLive,
												(end.b - start.b) / particle.timeToLive, (end.a - start.a) / particle.timeToLive);

			float startS = Math.Max(0, startSize + startSizeVar * RANDOM_MINUS1_1());
			particle.size = startS;
			if (endSize == Constants.kCCParticleStartSizeEqualToEndSize)
				particle.deltaSize = 0;
			else
				particle.deltaSize = (Math.Max(0, endSize + endSizeVar * RANDOM_MINUS1_1()) - startS) / particle.timeToLive;

			float startA = startSpin + startSpinVar * RANDOM_MINUS1_1();
			float endA = endSpin + endSpinVar * RANDOM_MINUS1_1();
			particle.rotation = startA;
			particle.deltaRotation = (endA - startA) / particle.timeToLive;

			// Where the emitter was at birth, so Free and Relative particles stay behind when it moves.
			particle.startPos = currentPosition();

			float a = ccMacros.CC_DEGREES_TO_RADIANS(angle + angleVar * RANDOM_MINUS1_1());
			if (emitterMode == kCCParticleMode.Gravity)
			{
				float s = speed + speedVar * RANDOM_MINUS1_1();
				particle.mode.A.dir = new Vector2((float) Math.Cos(a) * s, (float) Math.Sin(a) * s);
				particle.mode.A.radialAccel = radialAccel + radialAccelVar * RANDOM_MINUS1_1();
				particle.mode.A.tangentialAccel = tangentialAccel + tangentialAccelVar * RANDOM_MINUS1_1();
			}
			else
			{
				float startR = startRadius + startRadiusVar * RANDOM_MINUS1_1();
				float endR = endRadius + endRadiusVar * RANDOM_MINUS1_1();
				particle.mode.B.radius = startR;
				particle.mode.B.deltaRadius = endRadius == Constants.kCCParticleStartRadiusEqualToEndRadius ? 0 : (endR - startR) / particle.timeToLive;
				particle.mode.B.angle = a;
				particle.mode.B.degreesPerSecond = ccMacros.CC_DEGREES_TO_RADIANS(rotatePerSecond + rotatePerSecondVar * RANDOM_MINUS1_1());
			}
		}

		private void Update()
		{
			if (isRunning)
				update(Time.deltaTime);
		}

		public void updateWithNoTime() { update(0); }

		public virtual void update(float dt)
		{
			if (active_ && emissionRate != 0)
			{
				float rate = 1.0f / emissionRate;
				if (particleCount_ < particles_.Length)
					emitCounter_ += dt;
				while (particleCount_ < particles_.Length && emitCounter_ > rate)
				{
					initParticle(particles_[particleCount_++]);
					emitCounter_ -= rate;
				}
				elapsed_ += dt;
				if (duration != Constants.kCCParticleDurationInfinity && duration < elapsed_)
					stopSystem();
			}

			Vector2 current = currentPosition();
			int index = 0;
			while (index < particleCount_)
			{
				tCCParticle p = particles_[index];
				p.timeToLive -= dt;
				if (p.timeToLive > 0)
				{
					if (emitterMode == kCCParticleMode.Gravity)
					{
						// Radial acceleration points away from the source, tangential a quarter turn from it.
						Vector2 radial = (p.pos.x != 0 || p.pos.y != 0) ? CGPointExtension.ccpNormalize(p.pos) : CGGeometry.CGPointZero;
						Vector2 tangential = CGPointExtension.ccpMult(CGPointExtension.ccpPerp(radial), p.mode.A.tangentialAccel);
						radial = CGPointExtension.ccpMult(radial, p.mode.A.radialAccel);
						Vector2 accel = CGPointExtension.ccpAdd(CGPointExtension.ccpAdd(radial, tangential), gravity);
						p.mode.A.dir = CGPointExtension.ccpAdd(p.mode.A.dir, CGPointExtension.ccpMult(accel, dt));
						p.pos = CGPointExtension.ccpAdd(p.pos, CGPointExtension.ccpMult(p.mode.A.dir, dt));
					}
					else
					{
						p.mode.B.angle += p.mode.B.degreesPerSecond * dt;
						p.mode.B.radius += p.mode.B.deltaRadius * dt;
						p.pos = new Vector2(-(float) Math.Cos(p.mode.B.angle) * p.mode.B.radius, -(float) Math.Sin(p.mode.B.angle) * p.mode.B.radius);
					}

					p.color.r += p.deltaColor.r * dt;
					p.color.g += p.deltaColor.g * dt;
					p.color.b += p.deltaColor.b * dt;
					p.color.a += p.deltaColor.a * dt;
					p.size = Math.Max(0, p.size + p.deltaSize * dt);
					p.rotation += p.deltaRotation * dt;

					Vector2 newPos = p.pos;
					if (positionType != tCCPositionType.Grouped)
						newPos = CGPointExtension.ccpSub(p.pos, CGPointExtension.ccpSub(current, p.startPos));
					updateQuadWithParticle(p, newPos);
					index++;
				}
				else
				{
					// The last living particle takes the dead one's place.
					particles_[index] = particles_[particleCount_ - 1];
					particles_[particleCount_ - 1] = p;
					particleCount_--;
					if (particleCount_ == 0 && autoRemoveOnFinish && !active_)
					{
						parent.removeChild(this, true);
						return;
					}
				}
			}
		}

		protected virtual void updateQuadWithParticle(tCCParticle particle, Vector2 newPosition) { }
	}

	/// <summary>
	/// A particle system that keeps one quad per particle: its corners (size and spin about the
	/// particle's position) and its colour.
	/// </summary>
	public class CCParticleSystemQuad : CCParticleSystem
	{
		protected ccV3F_C4B_T2F_Quad[] quads_;
		public ccV3F_C4B_T2F_Quad[] quads { get { return quads_; } }

		public static CCParticleSystemQuad particleWithTotalParticles(int numberOfParticles)
		{
			CCParticleSystemQuad system = GameObjectExtension.Instantiate<CCParticleSystemQuad>(false);
			system.initWithTotalParticles(numberOfParticles);
			return system;
		}

		protected override void initWithTotalParticles(int numberOfParticles)
		{
			base.initWithTotalParticles(numberOfParticles);
			quads_ = new ccV3F_C4B_T2F_Quad[numberOfParticles];
			for (int i = 0; i < numberOfParticles; i++)
				quads_[i] = new ccV3F_C4B_T2F_Quad();
		}

		protected override void updateQuadWithParticle(tCCParticle particle, Vector2 newPosition)
		{
			ccV3F_C4B_T2F_Quad quad = quads_[particle.atlasIndex];
			ccColor4B color = new ccColor4B((byte) (particle.color.r * 255), (byte) (particle.color.g * 255), (byte) (particle.color.b * 255), (byte) (particle.color.a * 255));
			float half = particle.size / 2;
			float r = -ccMacros.CC_DEGREES_TO_RADIANS(particle.rotation);
			quad.bl = corner(-half, -half, r, newPosition, color);
			quad.br = corner(half, -half, r, newPosition, color);
			quad.tl = corner(-half, half, r, newPosition, color);
			quad.tr = corner(half, half, r, newPosition, color);
		}

		private static ccV3F_C4B_T2F corner(float x, float y, float r, Vector2 centre, ccColor4B color)
		{
			ccV3F_C4B_T2F vertex = new ccV3F_C4B_T2F();
			float cr = (float) Math.Cos(r), sr = (float) Math.Sin(r);
			vertex.vertices = new ccVertex3F(x * cr - y * sr + centre.x, x * sr + y * cr + centre.y, 0);
			vertex.colors = color;
			return vertex;
		}
	}
}
