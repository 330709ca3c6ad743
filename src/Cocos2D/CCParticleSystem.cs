using System;
using UnityEngine;
using ApplicationServices;

namespace Cocos2D
{
	/// <summary>
	/// A particle emitter (cocos2d's CCParticleSystem in its gravity mode, with no accelerations):
	/// while active it emits emissionRate particles a second, up to its total alive, each living
	/// life ± lifeVar seconds and leaving the emitter at angle ± angleVar degrees with speed ±
	/// speedVar. Positions are in points. It steps every frame while running, and is usually a child
	/// of a CCParticleBatchNode; particles are not drawn.
	/// </summary>
	public class CCParticleSystem : CCNode, CCTextureProtocol
	{
		public float emissionRate;
		public float life, lifeVar;
		public float angle, angleVar;
		public float speed, speedVar;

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

			int index = 0;
			while (index < particleCount_)
			{
				tCCParticle p = particles_[index];
				p.timeToLive -= dt;
				if (p.timeToLive > 0)
				{
					p.pos = CGPointExtension.ccpAdd(p.pos, CGPointExtension.ccpMult(p.mode.A.dir, dt));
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
	}

	/// <summary>The particle system the game creates: cocos2d's quad variant, here with no quads.</summary>
	public class CCParticleSystemQuad : CCParticleSystem
	{
		public static CCParticleSystemQuad particleWithTotalParticles(int numberOfParticles)
		{
			CCParticleSystemQuad system = GameObjectExtension.Instantiate<CCParticleSystemQuad>(false);
			system.initWithTotalParticles(numberOfParticles);
			return system;
		}
	}
}
