using System;
using UnityEngine;
using ApplicationServices;

namespace Cocos2D
{
	/// <summary>
	/// A particle emitter (cocos2d's CCParticleSystem in its gravity mode, with no accelerations):
	/// while active it emits emissionRate particles a second, up to its total alive, each living
	/// life ± lifeVar seconds and leaving the emitter at angle ± angleVar degrees with speed ±
	/// speedVar, its colour and size moving from the start values to the end values over its life.
	/// Particles stay where they were born when the emitter moves. Positions are in points. It
	/// steps every frame while running, and is usually a child of a CCParticleBatchNode.
	/// </summary>
	public class CCParticleSystem : CCNode, CCTextureProtocol
	{
		public float emissionRate;
		public float life, lifeVar;
		public float angle, angleVar;
		public float speed, speedVar;
		public float startSize;
		public float endSize = Constants.kCCParticleStartSizeEqualToEndSize;
		public ccColor4F startColor = new ccColor4F();
		public ccColor4F endColor = new ccColor4F();

		protected tCCParticle[] particles_;
		protected int particleCount_;
		private bool active_;
		private float emitCounter_;
		private CCTexture2D texture_;

		public CCTexture2D texture		{ get { return texture_; } set { texture_ = value; } }

		protected virtual void initWithTotalParticles(int numberOfParticles)
		{
			particles_ = new tCCParticle[numberOfParticles];
			for (int i = 0; i < numberOfParticles; i++)
			{
				particles_[i] = new tCCParticle();
				particles_[i].mode.A = new tCCParticle.ModeA();
				particles_[i].atlasIndex = i;
			}
			particleCount_ = 0;
			active_ = true;
		}

		/// <summary>Restarts the emission; the living particles die at the next step.</summary>
		public void resetSystem()
		{
			active_ = true;
			for (int i = 0; i < particleCount_; i++)
				particles_[i].timeToLive = 0;
		}

		/// <summary>Ends the emission; the living particles live out their lives.</summary>
		public void stopSystem()
		{
			active_ = false;
			emitCounter_ = 0;
		}

		protected void initParticle(tCCParticle particle)
		{
			particle.timeToLive = Math.Max(0, life + lifeVar * MathUtils.MBRANDOM_MINUS1_1());
			particle.pos = CGGeometry.CGPointZero;

			// A copy: ccColor4F is a class, and the particle's colour changes as it lives.
			particle.color = new ccColor4F(startColor.r, startColor.g, startColor.b, startColor.a);
			particle.deltaColor = new ccColor4F((endColor.r - startColor.r) / particle.timeToLive, (endColor.g - startColor.g) / particle.timeToLive,
												(endColor.b - startColor.b) / particle.timeToLive, (endColor.a - startColor.a) / particle.timeToLive);

			particle.size = startSize;
			particle.deltaSize = endSize == Constants.kCCParticleStartSizeEqualToEndSize ? 0 : (endSize - startSize) / particle.timeToLive;

			// Where the emitter was at birth, so the particle stays behind when it moves.
			particle.startPos = convertToWorldSpace(CGGeometry.CGPointZero);

			float a = ccMacros.CC_DEGREES_TO_RADIANS(angle + angleVar * MathUtils.MBRANDOM_MINUS1_1());
			float s = speed + speedVar * MathUtils.MBRANDOM_MINUS1_1();
			particle.mode.A.dir = new Vector2((float) Math.Cos(a) * s, (float) Math.Sin(a) * s);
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
			}

			Vector2 current = convertToWorldSpace(CGGeometry.CGPointZero);
			int index = 0;
			while (index < particleCount_)
			{
				tCCParticle p = particles_[index];
				p.timeToLive -= dt;
				if (p.timeToLive > 0)
				{
					p.pos = CGPointExtension.ccpAdd(p.pos, CGPointExtension.ccpMult(p.mode.A.dir, dt));
					p.color.r += p.deltaColor.r * dt;
					p.color.g += p.deltaColor.g * dt;
					p.color.b += p.deltaColor.b * dt;
					p.color.a += p.deltaColor.a * dt;
					p.size = Math.Max(0, p.size + p.deltaSize * dt);

					updateQuadWithParticle(p, CGPointExtension.ccpSub(p.pos, CGPointExtension.ccpSub(current, p.startPos)));
					index++;
				}
				else
				{
					// The last living particle takes the dead one's place.
					particles_[index] = particles_[particleCount_ - 1];
					particles_[particleCount_ - 1] = p;
					particleCount_--;
				}
			}
		}

		protected virtual void updateQuadWithParticle(tCCParticle particle, Vector2 newPosition) { }
	}

	/// <summary>
	/// A particle system that keeps one quad per particle: its corners (its size about the
	/// particle's position) and its colour.
	/// </summary>
	public class CCParticleSystemQuad : CCParticleSystem
	{
		protected ccV3F_C4B_T2F_Quad[] quads_;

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
			quad.bl = corner(newPosition.x - half, newPosition.y - half, color);
			quad.br = corner(newPosition.x + half, newPosition.y - half, color);
			quad.tl = corner(newPosition.x - half, newPosition.y + half, color);
			quad.tr = corner(newPosition.x + half, newPosition.y + half, color);
		}

		private static ccV3F_C4B_T2F corner(float x, float y, ccColor4B color)
		{
			ccV3F_C4B_T2F vertex = new ccV3F_C4B_T2F();
			vertex.vertices = new ccVertex3F(x, y, 0);
			vertex.colors = color;
			return vertex;
		}
	}
}
