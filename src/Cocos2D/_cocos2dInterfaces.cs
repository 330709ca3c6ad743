using System;
using UIKit;
using Foundation;

namespace Cocos2D
{
	public enum tCCPositionType { Free, Relative, Grouped }

	public interface CCLabelProtocol
	{
		string String { get; set; }
	}

	public interface CCRGBAProtocol
	{
		ccColor3B color { get; set; }

		// opacity: conforms to CCRGBAProtocol protocol
		byte opacity { get; set; }
	}

	public interface CCStandardTouchDelegate
	{
		// multi touch delegates
		void ccTouchesBegan(NSSet touches, UIEvent Event);
		/// <summary>
		/// Same argument contract as ccTouchesBegan; each receives the set of touches for that
		/// phase.
		/// </summary>
		void ccTouchesMoved(NSSet touches, UIEvent Event);
		void ccTouchesEnded(NSSet touches, UIEvent Event);
		void ccTouchesCancelled(NSSet touches, UIEvent Event);
	}

	public interface CCTargetedTouchDelegate
	{
		// Object that implement the CCTargetedTouchDelegate protocol will only receive one touch at a time, and the corresponding UITouch object.
		// No simultaneous multi-touches.

		// Return YES to claim the touch. Event: what event is it?
		bool ccTouchBegan(UITouch touch, UIEvent Event);

		/// <summary>
		/// Only called for a touch that ccTouchBegan claimed by returning true.
		/// </summary>
		void ccTouchMoved(UITouch touch, UIEvent Event);
		void ccTouchEnded(UITouch touch, UIEvent Event);
		void ccTouchCancelled(UITouch touch, UIEvent Event);
	}

	public interface CCTextureProtocol : CCBlendProtocol
	{
		CCTexture2D texture { get; set; }
	}

	/// <summary>
	/// Bit flags, so phases combine with OR; AllBits is 15.
	/// </summary>
	public enum ccTouchSelectorFlag
	{
		BeganBit = (1 << 0),
		MovedBit = (1 << 1),
		EndedBit = (1 << 2),
		CancelledBit = (1 << 3),
		AllBits = (BeganBit | MovedBit | EndedBit | CancelledBit)
	};

	public interface CCTouchDelegate
	{
		void touchesBeganWithEvent(NSSet touches, UIEvent Event);
		void touchesEndedWithEvent(NSSet touches, UIEvent Event);
		void touchesMovedWithEvent(NSSet touches, UIEvent Event);
		void touchesCancelledWithEvent(NSSet touches, UIEvent Event);
	}


	[Serializable]
	public struct ccBMFontPadding
	{
		/// <summary>
		/// Character padding from a bitmap font file, in pixels on each side.
		/// </summary>
		public int left, top, right, bottom;
	}

	public struct tCCFontDefHashElement
	{
		/// <summary>
		/// Links a font definition to its character id as the lookup key.
		/// </summary>
		public int key; // fontdefid
		public ccBMFontDef fontDef;
	}

	public enum kCCParticleMode
	{
		Gravity,
		Radius
	};

	//  backward compatible
	public enum kPositionType
	{
		//! Living particles are attached to the world and are unaffected by emitter repositioning.
		kPositionTypeFree,
		//! Living particles are attached to the world but will follow the emitter repositioning.
		//! Use case: Attach an emitter to an sprite, and you want that the emitter follows the sprite.
		kPositionTypeGrouped = 2,
	};

	/// <summary>
	/// The key packs the first and second character of a pair and amount is the advance adjustment.
	/// </summary>
	[Serializable]
	public struct tCCKerningHashElement
	{
		public int key;
		public int amount;
	}

	/// <summary>
	/// Max equals the number of phases and can size per-phase arrays.
	/// </summary>
	enum kCCTouch
	{
		Began = 0,
		Moved = 1,
		Ended = 2,
		Cancelled = 3,
		Max = 4
	}
}
