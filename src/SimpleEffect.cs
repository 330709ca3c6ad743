/*
 * Describes a visual effect by name, with a random scale range, a symmetric random rotation offset
 * and an optional tint, and shows it through Level.currentLevel(). Each constructor funnels into
 * SetProperties, which derives the ranges and the tint flag, and each show call draws a fresh
 * scale and rotation offset.
 */
using Box2D.Collision;
using Cocos2D;
using Foundation;
using System;
using UIKit;
using UnityEngine;


public class SimpleEffect : NSObject
{
	protected string name_;
	protected float scaleMin_;
	protected float scaleMax_;
	protected float scaleRange_;
	protected float rotationOffset_;
	protected float rotationOffsetRange_;
	protected bool useTint_;
	protected ccColor3B colour_;
	protected byte opacity_;

	public SimpleEffect(NSDictionary effectData)
	{
		string name = (string)effectData.objectForKey("effect_name");
		// An empty effect_name is stored as null.
		if (name == string.Empty) name = null;
		
		float scaleMin = 1.0f;
		float scaleMax = 1.0f;
		float rotationOffset = 0.0f;
		
		if (effectData.objectForKey("effect_scale") != null)
		{
			scaleMin = NSValueExtensions.floatValue(effectData.objectForKey("effect_scale"));
			scaleMax = scaleMin;
		}
		else if ((effectData.objectForKey("effect_scale_min") != null) && (effectData.objectForKey("effect_scale_max") != null))
		{
			scaleMin = NSValueExtensions.floatValue(effectData.objectForKey("effect_scale_min"));
			scaleMax = NSValueExtensions.floatValue(effectData.objectForKey("effect_scale_max"));
		}
		
		if (effectData.objectForKey("effect_rotation_offset") != null)
		{
			// The sign is dropped because the offset is applied in both directions.
			rotationOffset = Math.Abs(NSValueExtensions.floatValue(effectData.objectForKey("effect_rotation_offset")));
		}
		else
		{
			rotationOffset = 0.0f;
		}
		
		ccColor3B colour = ccColor3B.ccWHITE;
		byte opacity = 255;
		
		if (effectData.objectForKey("effect_colour") != null)
		{
			// The colour string is parsed into four channels and its alpha becomes the opacity;
			// without the key the effect stays white and fully opaque.
			ccColor4B col = ColourUtils.ccColor4BFromString((string)effectData.objectForKey("effect_colour"));
			colour = ccColor3B.ccc3(col.r, col.g, col.b);
			opacity = col.a;
		}

		SetProperties(name, scaleMin, scaleMax, rotationOffset, colour, opacity);
	}

	public SimpleEffect(string name, float scale, float rotationOffset, ccColor3B colour, byte opacity)
		: this(name, scale, scale, rotationOffset, colour, opacity)
	{
	}

	public SimpleEffect(string name, float scaleMin, float scaleMax, float rotationOffset, ccColor3B colour, byte opacity)
	{
		SetProperties(name, scaleMin, scaleMax, rotationOffset, colour, opacity);
	}

	/// <summary>
	/// Each read draws a new random value, so two reads usually differ.
	/// </summary>
	public float Scale
	{ 
		get { return scaleMin_ + MathUtils.MBRANDOM_0_1() * scaleRange_; }
	}

	public float RotationOffset
	{ 
		get { return rotationOffset_ - MathUtils.MBRANDOM_0_1() * rotationOffsetRange_; }
	}

	public string Name
	{
		get { return name_; }
	}

	public ccColor3B Colour
	{
		get { return colour_; }
	}

	public byte Opacity
	{
		get { return opacity_; }
	}

	public static SimpleEffect simpleEffectWithDictionary(NSDictionary effectData)
	{
		return new SimpleEffect(effectData);
	}


	private void SetProperties(string name, float scaleMin, float scaleMax, float rotationOffset, ccColor3B colour, byte opacity)
	{
		name_ = name;
		scaleMin_ = scaleMin;
		scaleMax_ = scaleMax;
		scaleRange_ = scaleMax_ - scaleMin_;
		rotationOffset_ = rotationOffset;
		// Twice the offset, so rotationOffset_ minus the draw times this range covers both sides.
		// An offset of 15 gives 15 minus 30 times the draw, which is 15, 0 and -15 for draws of 0,
		// 0.5 and 1.
		rotationOffsetRange_ = 2.0f * rotationOffset_;
		colour_ = colour;
		opacity_ = opacity;
		// A tint is applied only when it differs from plain white at full opacity, so untinted
		// sprites keep their own colour and opacity.
		useTint_ = (colour_.r != 255) || (colour_.g != 255) || (colour_.b != 255) || (opacity_ != 255);
	}

	public void showAt(Vector2 position)
	{
		showAtRotation(position, 0.0f);
	}

	public CCSprite showAtRotation(Vector2 position, float rotation)
	{
		float scale = scaleMin_ + MathUtils.MBRANDOM_0_1() * scaleRange_;
		float rotationOffset = rotationOffset_ - MathUtils.MBRANDOM_0_1() * rotationOffsetRange_;
		// The random offset is added to the caller's rotation.
		CCSprite effectSprite = Level.currentLevel().showEffect_position_rotation_scale(name_, position, rotation + rotationOffset, scale);
		
		if (useTint_)
		{
			effectSprite.color = colour_;
			effectSprite.opacity = opacity_;
		}

		return effectSprite;
	}

	/// <summary>
	/// Makes the same draws as showAtRotation, but passes the anchor point through and returns
	/// nothing; it keeps the sprite reference only when the sprite has to be tinted.
	/// </summary>
	public void showAtRotationAnchorPoint(Vector2 position, float rotation, Vector2 anchorPoint)
	{
		float scale = scaleMin_ + MathUtils.MBRANDOM_0_1() * scaleRange_;
		float rotationOffset = rotationOffset_ - MathUtils.MBRANDOM_0_1() * rotationOffsetRange_;
		
		if (useTint_)
		{
			CCSprite effectSprite = Level.currentLevel().showEffect_position_rotation_scale_anchorPoint(name_, position, rotation + rotationOffset, scale, anchorPoint);
			effectSprite.color = colour_;
			effectSprite.opacity = opacity_;
		}
		else
		{
			Level.currentLevel().showEffect_position_rotation_scale_anchorPoint(name_, position, rotation + rotationOffset, scale, anchorPoint);
		}
	}
}
