/*
 * Wraps a Unity Texture2D as a cocos2d-style texture, recording its pixel width and height,
 * content size, pixel format and how much of the texture the content covers. initWithCGImage fills
 * these from a loaded image. The initWithString overloads look up a font, measure and lay out
 * text, then record power-of-two pixel dimensions with no Unity texture attached. Both paths end
 * in initWithData, which sets the fields together. A static default alpha pixel format is shared
 * by all instances.
 */
using UnityEngine;
using System;

using System.Runtime.CompilerServices;
using Foundation;
using System.Collections.Generic;
using ApplicationServices;
using AppKit;
using UIKit;
using Cocos2D;



public class CCTexture2D : NSObject
{
    const CCTexture2DPixelFormat LABEL_PIXEL_FORMAT = CCTexture2DPixelFormat.A8;
    [SerializeField]
    private Texture2D unityTexture;
    [SerializeField]
    private string unityTexturePath;

    // Resolve the internal texture to the unity side and pass by reference
    internal Texture2D texture2d { get { return unityTexture; } private set { unityTexture = value; } }

    // Retrive the path of the  Texture
    public string Path { get { return this.unityTexturePath; } private set { unityTexturePath = value; } }


    public override void dealloc()
    {

        tk2dSpriteDataCache.Instance.Remove(this);
        Resources.UnloadAsset(unityTexture);    
        base.dealloc();
    }

    protected uint name_;
    protected CGSize size_;
    protected uint width_, height_;
    protected CCTexture2DPixelFormat format_;
    /// <summary>
    /// Ratio of content size to texture pixel size on each axis, computed in initWithData.
    /// </summary>
    protected float maxS_,	maxT_;
    protected bool hasPremultipliedAlpha_,	hasMipmaps_;
    protected ccResolutionType resolutionType_;


    // opengl's texture Pixel format.
    public CCTexture2DPixelFormat PixelFormat { get { return format_; } }

    // width in pixels
    public uint PixelsWide { get { return width_; } }

    // height in pixels
    public uint PixelsHigh { get { return height_; } }

    // texture name
    public uint Name { get { return name_; } }

    // size in pixels
    public CGSize ContentSizeInPixels { get { return size_; } }

    // texture max S
    public float MaxS { get { return maxS_; } set { maxS_ = value; } }

    // texture max T
    public float MaxT { get { return maxT_; } set { maxT_ = value; } }

    // whether or not the texture has their Alpha premultiplied
    public bool HasPremultipliedAlpha { get { return hasPremultipliedAlpha_; } }

    // Resolution Type
    public ccResolutionType ResolutionType { get { return resolutionType_; } set { resolutionType_ = value; } }

    /// <summary>
    /// Sets the texture fields in one place. size is the content size, and width and height are the
    /// texture's pixel size, so maxS is size.width / width. Example: 100x60 content in a 128x64
    /// texture gives maxS 0.78125 and maxT 0.9375. The division is in float, so a zero width or
    /// height gives an infinite or NaN ratio rather than an exception. Premultiplied alpha, mipmaps
    /// and resolution type are reset on every call.
    /// </summary>
    private void initWithData(string path, Texture2D data, CCTexture2DPixelFormat pixelFormat, uint width, uint height, CGSize size)
    {

        texture2d = data;

        Path = path;

        size_ = size;

        width_ = width;

        height_ = height;

        format_ = pixelFormat;

        maxS_ = size.width / (float)width;

        maxT_ = size.height / (float)height;

        hasPremultipliedAlpha_ = false;

        hasMipmaps_ = false;

        resolutionType_ = ccResolutionType.Unknown;
    }


    public override String description()
    {
        return String.Format("<{0} = {1} | Name = {2} | Dimensions = {3}x{4} | Pixel format = {5} | Coordinates = ({6}, {7})>",
                     typeof(CCTexture2D), this, name_, width_, height_, stringForFormat(), maxS_, maxT_);
    }



    /// <summary>
    /// Converts the stored pixel content size to points by dividing by the content scale factor;
    /// 200x100 pixels at factor 2 gives 100x50 points.
    /// </summary>
    public CGSize contentSize()
    {
        CGSize ret = CGGeometry.CGSizeZero;
        ret.width = size_.width / ccMacros.CC_CONTENT_SCALE_FACTOR();
        ret.height = size_.height / ccMacros.CC_CONTENT_SCALE_FACTOR();

        return ret; 
    }


    internal void initWithCGImage(CGImageRef cgImage, ccResolutionType resolution)
    {
        // Size, width and height all come from the Unity texture, so content and texture sizes
        // match and MaxS and MaxT come out as 1.
        this.initWithData(cgImage.path,cgImage.texture, CCTexture2DPixelFormat.RGBA8888, (uint)cgImage.texture.width, (uint)cgImage.texture.height, new CGSize(cgImage.texture.width, cgImage.texture.height));
    }



internal void initWithString(String text)
{
	initWithString(text, string.Empty, 0);
}


/// <summary>
/// Draws the text into the requested box and records a texture whose pixel size is each dimension
/// rounded up by ccNextPOT, with an empty path and no Unity texture. Example: a 100x30 box is
/// recorded as 128x32, giving maxS 0.78125 and maxT 0.9375.
/// </summary>
private void initWithString (String text, CGSize dimensions, CCTextAlignment hAlignment, CCVerticalTextAlignment vAlignment, CCLineBreakMode lineBreakMode, UIFont uifont)
{
	// Indexed by (int)lineBreakMode, so this order must match the CCLineBreakMode values or text
	// wraps the wrong way.
	NSLineBreakMode[] linebreaks = new NSLineBreakMode[] {
	    NSLineBreakMode.WordWrapping,
	    NSLineBreakMode.CharWrapping,
	    NSLineBreakMode.Clipping,
	    NSLineBreakMode.TruncatingHead,
	    NSLineBreakMode.TruncatingTail,
	    NSLineBreakMode.TruncatingMiddle
	};

	uint POTWide_ = (uint)ccUtils.ccNextPOT((ulong)dimensions.width);
	uint POTHigh_ = (uint)ccUtils.ccNextPOT((ulong)dimensions.height);

	// Top alignment uses the whole box. Otherwise, the text's real height is measured with the
	// same font and wrapping, and the draw rect is moved down. Example: box height 100 and text
	// height 40 give y = 60 for Bottom and y = 30 for centred text.
	Rect drawArea;
	if (vAlignment == CCVerticalTextAlignment.Top)
	{
	    drawArea = CGGeometry.CGRectMake(0, 0, dimensions.width, dimensions.height);
	}
	else {
	    CGSize realDimensions = text.sizeWithFont(uifont, dimensions, linebreaks[(int)lineBreakMode]);
	    if (vAlignment == CCVerticalTextAlignment.Bottom)
	        drawArea = CGGeometry.CGRectMake(0, dimensions.height - realDimensions.height, dimensions.width, realDimensions.height);
	    else
	        drawArea = CGGeometry.CGRectMake(0, (dimensions.height - realDimensions.height) / 2, dimensions.width, realDimensions.height);
	}

	// Indexed by (int)hAlignment, so the Left, Right, Center order must match CCTextAlignment.
	NSTextAlignment[] alignments = new NSTextAlignment[] {
	    (NSTextAlignment)UITextAlignment.Left,
	    (NSTextAlignment)UITextAlignment.Right,
	    (NSTextAlignment)UITextAlignment.Center
	};


	text.drawInRect(drawArea, uifont, linebreaks[(int)lineBreakMode], alignments[(int)hAlignment]);
	this.initWithData(string.Empty, null, CCTexture2DPixelFormat.A8, POTWide_, POTHigh_, dimensions);
}

/// <summary>
/// Measures the text with no limit on either axis using word wrapping, so the box is the text's
/// natural size. It then lays the text out centred at the top. If the font is not found, it logs
/// and returns before any field is set.
/// </summary>
private void initWithString(string text, string name, float size)
{
	CGSize dimensions;
	UIFont uifont = UIFont.fontWithName(name, size);
	if (uifont == null)
	{
	    ccMacros.CCLOG("cocos2d: Unable to load font %@", name);
	    return;
	}

	CGSize constrain = CGGeometry.CGSizeMake(float.MaxValue, float.MaxValue);

	dimensions = text.sizeWithFont(uifont, constrain, NSLineBreakMode.WordWrapping);

	initWithString(text, dimensions, CCTextAlignment.Center, CCVerticalTextAlignment.Top, CCLineBreakMode.WordWrap, uifont);
}


private void initWithString(string text, string name, float size, CGSize dimensions, CCTextAlignment alignment, CCVerticalTextAlignment vAlignment)
{
	initWithString(text, name, size, dimensions, alignment, vAlignment, CCLineBreakMode.WordWrap);
}

/// <summary>
/// On a failed font lookup this logs and returns, so no texture field is initialised.
/// </summary>
private void initWithString(string text, string name, float size, CGSize dimensions, CCTextAlignment hAlignment, CCVerticalTextAlignment vAlignment, CCLineBreakMode lineBreakMode)
{
	UIFont uifont = UIFont.fontWithName(name, size);
	if (uifont == null)
	{
	    ccMacros.CCLOG("cocos2d: Texture2d: Invalid Font: %@. Verify the .ttf name", name);
	    return;
	}
	initWithString(text, dimensions, hAlignment, vAlignment, lineBreakMode, uifont);
}


    public static void setDefaultAlphaPixelFormat(CCTexture2DPixelFormat format)
    {
        defaultAlphaPixelFormat_ = format;
    }

    /// <summary>
    /// Shared by every CCTexture2D; starts as RGBA8888 and changes only through
    /// setDefaultAlphaPixelFormat.
    /// </summary>
    static CCTexture2DPixelFormat defaultAlphaPixelFormat_ = CCTexture2DPixelFormat.RGBA8888;

    public static CCTexture2DPixelFormat defaultAlphaPixelFormat() { return defaultAlphaPixelFormat_; }
    
    uint bitsPerPixelForFormat() { return bitsPerPixelForFormat(this.format_); }
    
    /// <summary>
    /// Returns bits per pixel for a format, from 32 for RGBA8888 down to 2 for PVRTC2. An unlisted
    /// format logs a message and yields 0, so any size computed from it is zero.
    /// </summary>
    private static uint bitsPerPixelForFormat(CCTexture2DPixelFormat format)
    {
        uint ret = 0;
        
        switch (format) {
            case CCTexture2DPixelFormat.RGBA8888: ret = 32; break;
            case CCTexture2DPixelFormat.RGB888: ret = 32; break;
            case CCTexture2DPixelFormat.RGB565: ret = 16; break;
            case CCTexture2DPixelFormat.RGBA4444: ret = 16; break;
            case CCTexture2DPixelFormat.RGB5A1: ret = 16; break;
            case CCTexture2DPixelFormat.AI88: ret = 16; break;
            case CCTexture2DPixelFormat.A8: ret = 8; break;
            case CCTexture2DPixelFormat.I8: ret = 8; break;
            case CCTexture2DPixelFormat.PVRTC4: ret = 4; break;
            case CCTexture2DPixelFormat.PVRTC2: ret = 2; break;
            default:
                ret = 0;
                ccMacros.CCLOG(string.Format("bitsPerPixelForFormat: {0}, cannot give useful result", format), new object[] {});
                break;
        }
        return ret;
    }
    
    /// <summary>
    /// Supplies the format name for description(); an unlisted format logs and returns null.
    /// </summary>
    string stringForFormat()
    {
        switch (format_) {
            case CCTexture2DPixelFormat.RGBA8888: return "RGBA8888";
            case CCTexture2DPixelFormat.RGB888: return "RGB888";
            case CCTexture2DPixelFormat.RGB565: return "RGB565";
            case CCTexture2DPixelFormat.RGBA4444: return "RGBA4444";
            case CCTexture2DPixelFormat.RGB5A1: return "RGB5A1";
            case CCTexture2DPixelFormat.AI88: return "AI88";
            case CCTexture2DPixelFormat.A8: return "A8";
            case CCTexture2DPixelFormat.I8: return "I8";
                
            case CCTexture2DPixelFormat.PVRTC4: return "PVRTC4";
            case CCTexture2DPixelFormat.PVRTC2: return "PVRTC2";
            default:
                ccMacros.CCLOG(string.Format("stringForFormat: {0}, cannot give useful result", format_), new object[] {});
                break;
        }
        
        return null;
    }

}
