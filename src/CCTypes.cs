/*
 * Plain value types for colours, vertices, texture coordinates and quads, plus conversion of byte
 * colours into Unity Color values. ccColor3B holds three byte channels and scales each one by
 * 1/255 when it is converted. ccColor4B keeps its four channels inside a single Color32.
 * ccV3F_C4B_T2F bundles a position, a ccColor4B and a ccTex2F, and ccV3F_C4B_T2F_Quad groups four
 * of those as named corners.
 */
using System;
using UnityEngine;

public struct ccColor3B {
	public byte r;
	public byte g;
	public byte b;
	
	
	public ccColor3B(byte r, byte g, byte b) {
		
		this.r = r;
		this.g = g;
		this.b = b;
	}
	
	public static ccColor3B ccWHITE = new ccColor3B(255, 255, 255);
	public static ccColor3B ccYELLOW = new ccColor3B(255, 255, 0);
	public static ccColor3B ccBLUE = new ccColor3B(0, 0, 255);
	public static ccColor3B ccGREEN = new ccColor3B(0, 255, 0);
	public static ccColor3B ccRED = new ccColor3B(255, 0, 0);
	public static ccColor3B ccMAGENTA = new ccColor3B(255, 0, 255);
	public static ccColor3B ccBLACK = new ccColor3B(0, 0, 0);
	public static ccColor3B ccORANGE = new ccColor3B(255, 127, 0);
	public static ccColor3B ccGRAY = new ccColor3B(166, 166, 166);
	
	
	public override string ToString () {
		
		return string.Format("(r={0}, g={1}, b={2})",r,g,b);
	}
	
	
	public Color ToUnityColor () {
		
		return ToUnityColor(1.0f);
	}
	
	/// <summary>
	/// A byte opacity is mapped onto 0..1 the same way as the colour channels, so 255 gives 1.0 and
	/// 128 gives about 0.502.
	/// </summary>
	public Color ToUnityColor ( byte opacity) {
		
		return ToUnityColor(opacity / 255.0f);
	}
	
	/// <summary>
	/// The float opacity is passed to Color as it is, so callers must supply a value already in
	/// 0..1; for example, ccORANGE at opacity 0.5 becomes (1, 0.498, 0, 0.5).
	/// </summary>
	public Color ToUnityColor ( float opacity) {
		
		return new Color(r / 255.0f,g / 255.0f,b / 255.0f, opacity);
	}
	 
	public static ccColor3B ccc3(byte r,byte g,byte b) {
		return new ccColor3B(r,g,b);
	}
}


[Serializable]
public struct ccColor4B {
	
	
	/// <summary>
	/// All four channels are stored in this one Color32, and the channel getters read them back
	/// through color32.
	/// </summary>
	private Color32 color_;
	
	public ccColor4B(byte r, byte g, byte b, byte a) {
		
		
		color_ = new Color32(r,g,b,a);
	}
	
	//convient
	public Color32 color32 {
		get { return color_; }
	}

	/// <summary>
	/// The setters write to color_ directly because color32 returns a copy of the struct, so a
	/// change made through it would never reach the stored colour.
	/// </summary>
	public byte r {
		get { return color32.r; }
		set { color_.r = value; }
	}
	
	public byte g {
		get { return color32.g; }
		set { color_.g = value; }
	}

	public byte b{
		get { return color32.b; }
		set { color_.b = value; }
	}
	
	public byte a  {
		get { return color32.a; }
		set { color_.a = value; }
	}
	
	public static ccColor4B ccc4( byte r, byte g, byte b, byte a ) {
		return new ccColor4B( r, g, b, a );
	}	
}

[Serializable]
public class ccVertex2F {
	
	public float x;
	public float y;
	
	
	public override string ToString() {
		return string.Format("({0}, {1})", x , y);
	}	
}

[Serializable]
public struct ccVertex3F {
	
	public float x;
	public float y;
	public float z;
	
	public ccVertex3F(float x, float y, float z) {
		
		this.x = x;
		this.y = y;
		this.z = z;
	}
}

[Serializable]
public class ccTex2F {
	
	public float u;
	public float v;
}

/// <summary>
/// One vertex of a quad: position, colour and texture coordinates.
/// </summary>
[Serializable]
public struct ccV3F_C4B_T2F {
	
	public ccVertex3F vertices;
	public ccColor4B colors;
	public ccTex2F texCoords;
}

[Serializable]
public class ccV3F_C4B_T2F_Quad {
	
	public ccV3F_C4B_T2F  tl;
	public ccV3F_C4B_T2F  bl;
	public ccV3F_C4B_T2F  tr;
	public ccV3F_C4B_T2F  br;
}


[Serializable]
public class ccColor4F {
	
	public float r;	
	public float g;
	public float b;
	public float a;

	/// <summary>
	/// Leaves every channel at zero.
	/// </summary>
	public ccColor4F() {
		
	}
	
	//for internal use only
	public ccColor4F(float r, float g, float b, float a) {
		
		this.r = r;
		this.g = g;
		this.b = b;
		this.a = a;
	}
	
	public override string ToString() {
		
		return string.Format("(r={0}, g={1}, b={2}, a={3})",
			new object[] {r,g,b,a});
	}
}
