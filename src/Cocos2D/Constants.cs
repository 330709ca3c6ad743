using System;
using UnityEngine;

namespace Cocos2D
{
	/**
	 * A universal class for constant values 
	 */
	public class Constants
	{
		public const float kDefaultFPS = 60.0f;
		
		// particle
		public const int kCCParticleDurationInfinity = -1;
		/// <summary>
		/// A value of -1 is a marker meaning the end size follows the start size. It is not a real
		/// size.
		/// </summary>
		public const int kCCParticleStartSizeEqualToEndSize = -1;
		public const int kCCParticleStartRadiusEqualToEndRadius = -1;
		
		// CCParticleSystem
		public const int kParticleStartSizeEqualToEndSize = -1;
		public const int kParticleDurationInfinity = -1;
		
		// Priorities (the smaller, the higher)
		public const int kCCPrioritySystem = System.Int32.MinValue; // 0x80000000
		/// <summary>
		/// This is one above kCCPrioritySystem, so non-system priorities can never take the system
		/// slot.
		/// </summary>
		public const int kCCPriorityNonSystemMin = -2147483647;
		
		/// <summary>
		/// This is the repeat-forever marker, so real repeat counts must stay below it.
		/// </summary>
		public const uint kCCRepeatForever = System.UInt32.MaxValue - 1;
		
	}
}
