/*
 * Builds a textured ring, or a wedge of one, as a Unity mesh whose vertices alternate between an
 * outer and an inner arc. createDonut and createWedge fill in the vertex positions, number the
 * indices in order and compute texture coordinates from the pixel rectangle. They then hand
 * everything to updateMesh, which reads the index sequence as a triangle strip. The texture setter
 * takes its material from the tk2d sprite data cache, sets repeat wrapping and, through
 * updateBlendFunc, decides whether colour is premultiplied by opacity. Colour and opacity changes
 * flow through updateMeshColour, either as per-vertex colours or as one shader tint.
 */
using System;
using UnityEngine;
using Cocos2D;
using ApplicationServices;

public class CCDonut : CCNode, CCRGBAProtocol, CCBlendProtocol, CCTextureProtocol
{
	MeshFilter filter_;
	Mesh mesh_;
	Color32[] colours;

	
	/// <summary>
	/// One ring vertex: a 2D position plus its texture coordinate. Because this is a class, each
	/// array slot must hold an instance before its fields are written, so every buffer is filled
	/// right after allocation.
	/// </summary>
	[Serializable]
	protected class BL_V2F_T2F
	{
		public ccVertex2F vertices = new ccVertex2F();
		public ccTex2F texCoords = new ccTex2F();
	};
	
	/// <summary>
	/// Even indices hold the outer arc (subDivisions_+1 points) and odd indices the inner arc
	/// (subDivisions_ points), 2*subDivisions_+1 in all.
	/// </summary>
	[SerializeField] protected BL_V2F_T2F[] vertexData_;
	[SerializeField] protected int vertexCount_;
	
	// indices
	[SerializeField] protected short[] indices_;

	// is it a donut or not
	[SerializeField] protected bool isDonut_;
	
	// number of times to repeat the donut
	[SerializeField] protected int repeatCount_;
	
	// number of subdivisions, aka smoothness of outer and inner edges
	[SerializeField] protected int subDivisions_;
	
	[SerializeField] protected float outerDistance_;
	[SerializeField] protected float innerDistance_;
	
	[SerializeField] protected float startAngle_;
	[SerializeField] protected float endAngle_;

	[SerializeField] protected ccBlendFunc blendFunc_;
	[SerializeField] protected CCTexture2D texture_;

	[SerializeField] protected Rect rect_;
	[SerializeField] protected Rect rectInPixels_;
	
	[SerializeField] protected byte opacity_;
	[SerializeField] protected ccColor3B color_;   // color returned to the user
	/// <summary>
	/// The colour as the caller set it. color_ holds the premultiplied copy while opacityModifyRGB_
	/// is on.
	/// </summary>
	[SerializeField] protected ccColor3B colorUnmodified_;
	[SerializeField] protected bool opacityModifyRGB_;
	
	/// <summary>
	/// Set when texture coordinates change, and cleared once a create call has pushed them into the
	/// mesh.
	/// </summary>
	protected bool dirty_;

	bool colorVertices_;
	
	public CCDonut()
	{
	}
	
	public ccBlendFunc BlendFunc
	{
		set 
		{
			blendFunc_ = value;
		}
		get
		{
			return blendFunc_;
		}
	}

	void initRenderer()
	{
		if (renderer == null)
		{
			gameObject.AddComponent<MeshRenderer>();
		}
	}

	// init the mesh that will be used to apply the UV coordinates
	void initMesh()
	{
		if (filter_ == null)
		{
			filter_ = gameObject.AddComponent<MeshFilter>();
		}

		if (mesh_ == null)
		{
			mesh_ = new Mesh();
		}
	}

	/// <summary>
	/// Reads the indices the way a triangle strip is read: each window of three consecutive indices
	/// forms one triangle, so n indices give n-2 triangles. With subDivisions 4 there are 9 indices
	/// and 7 triangles, (0,1,2) through (6,7,8), each joining points from both arcs.
	/// </summary>
	void updateMesh(BL_V2F_T2F[] vertexData, short[] indices)
	{
		if (filter_ == null)
		{
			initMesh();
		}

		var uvs = new Vector2[vertexData.Length];
		var vertices = new Vector3[vertexData.Length];

		for(int i = 0; i < vertexData.Length; i++)
		{
			vertices[i] = new Vector3(vertexData[i].vertices.x, vertexData[i].vertices.y, this.transform.localPosition.z);

			var u = vertexData[i].texCoords.u; // x
			var v = 1f - vertexData[i].texCoords.v; // y, image coordinate system is reverted

			// After the flip, a v of exactly 0 or 1 is pulled in to 0.003 or 0.997, which keeps
			// samples just inside the image's edges.
			v = v == 0 ? 0.003f : v;
			v = v == 1 ? 0.997f : v;
			uvs[i].x = u;
			uvs[i].y = v;
		}

		var triangles = new int[indices.Length*3];

		var index = 0;

		for (int i = 0; i < indices.Length-2; i++)
		{
			triangles[index] = indices[i];
			triangles[index+1] = indices[i+1];
			triangles[index+2] = indices[i+2];
			index += 3;
		}

		mesh_.Clear();
		mesh_.vertices = vertices;
		mesh_.uv = uvs;
		mesh_.triangles = triangles;

		filter_.mesh = mesh_;

		updateMeshColour();
	}
	
	/// <summary>
	/// Replaces the material with the first material of the tk2d sprite collection found for
	/// texture_, the field rather than the argument, so texture_ must already be assigned. With a
	/// single tint the shader switches to Custom/BlendColor and the tint is applied. Otherwise the
	/// vertex-colour shader is set later by updateMeshColour.
	/// </summary>
	void updateRenderer(CCTexture2D tex)
	{
		if (tex == null)
		{
			return;
		}

		tk2dSpriteCollectionData spriteCollection = tk2dSpriteDataCache.Instance.Get(texture_);
		this.renderer.material = spriteCollection.materials[0];

		if(!colorVertices_)
		{
			renderer.material.shader = Shader.Find("Custom/BlendColor");
			renderer.material.SetColor("_Color", color.ToUnityColor(opacity/255f));
		}
	}

	/// <summary>
	/// The per-vertex branch switches to tk2d/BlendVertexColor and gives every mesh vertex the same
	/// colour and opacity. The other branch sets Custom/BlendColor with _Color, where opacity 255
	/// becomes alpha 1.0. The per-vertex branch reads renderer.material unguarded, so a renderer
	/// must already exist.
	/// </summary>
	void updateMeshColour()
	{
		if (colorVertices_)
		{
			if (renderer.material.shader.name != "tk2d/BlendVertexColor")
			{
				renderer.material.shader = Shader.Find("tk2d/BlendVertexColor");
			}
			
			if (colours == null)
			{
				if (mesh_ == null)
				{
					initMesh();
				}
				
				colours = new Color32[mesh_.vertices.Length];
			}
			else if (colours.Length != mesh_.vertices.Length)
			{
				Array.Resize<Color32>(ref colours, mesh_.vertices.Length);
			}
			
			for(int i = 0; i < colours.Length; i++)
			{
				colours[i].r = color.r;
				colours[i].g = color.g;
				colours[i].b = color.b;
				colours[i].a = opacity;
			}

			mesh_.colors32 = colours;
		}
		else
		{
			if (mesh_ == null)
			{
				initMesh();
			}

			if (renderer != null)
			{
				if (renderer.material.shader.name != "Custom/BlendColor")
				{
					renderer.material.shader = Shader.Find("Custom/BlendColor");
				}

				renderer.material.SetColor("_Color", color.ToUnityColor(opacity/255f));
			}
		}
	}
	
	// Node
	public static CCDonut node()
	{
		return GameObjectExtension.Instantiate<CCDonut>();
	}
	
	// from a texture
	public static CCDonut donutFromTexture(CCTexture2D texture)
	{
		CCDonut tmpDonut = GameObjectExtension.Instantiate<CCDonut>();
		tmpDonut.initWithTexture(texture);
		return tmpDonut;
	}

	// Overrides
	protected override void init()
	{
		base.init();
		
		this.opacity_ = 255;
		color_ = colorUnmodified_ = ccColor3B.ccWHITE;
		
		// Goes through the setter: updateRenderer returns at once for null, and updateBlendFunc
		// turns premultiplied colour off.
		this.texture = null;
		anchorPoint = CGPointExtension.ccp(0f, 0f);
		
		vertexData_ = null;
		vertexCount_ = 0;

		colorVertices_ = true;
		
		isDonut_ = true;
		
		repeatCount_ = 1;
		outerDistance_ = innerDistance_ = 0f;
		
		subDivisions_ = 0;
		
		startAngle_ = endAngle_ = 0f;
		
		setTextureRectInPixels(CGGeometry.CGRectZero, CGGeometry.CGSizeZero);

		initRenderer();
		
		dirty_ = false;
	}

	// Public
	void initWithTexture(CCTexture2D texture, Rect rect)
	{
		this.texture = texture;
		setTextureRect(rect);
	}
	
	/// <summary>
	/// The rectangle starts at the origin and covers the texture's content size, so a 128x64
	/// texture gives (0,0,128,64).
	/// </summary>
	void initWithTexture(CCTexture2D texture)
	{
		Rect rect = CGGeometry.CGRectZero;
		rect.width = texture.contentSize().width;
		rect.height = texture.contentSize().height;

		initWithTexture(texture, rect);
	}
	
	/// <summary>
	/// Loads through the shared texture cache. If no texture comes back, the node is left as it
	/// was.
	/// </summary>
	void initWithFile(string filename, Rect rect)
	{
		var texture = CCTextureCache.sharedTextureCache().addImage(filename);
		if (texture != null)
		{
			initWithTexture(texture, rect);
		}
	}

	void initWithFile(string filename)
	{
		var texture = CCTextureCache.sharedTextureCache().addImage(filename);
		if (texture != null)
		{
			Rect rect = CGGeometry.CGRectZero;
			rect.width = texture.contentSize().width;
			rect.height = texture.contentSize().height;

			initWithTexture(texture, rect);
		}
	}

	public override void dealloc()
	{
		if (vertexData_ != null)
		{
			vertexData_ = null;
		}
		
		if (indices_ != null)
		{
			indices_ = null;
		}
		
		base.dealloc();
	}
	
	// create donut
	public void createDonut(float outerDistance, float innerDistance, int subDivisions, int repeatCount)
	{
		// Builds a full ring from 90 degrees sweeping 360 clockwise to -270. With subDivisions 4,
		// the outer points at 90, 0, -90, -180 and -270 go to indices 0, 2, 4, 6 and 8. The inner
		// points, stepped by 360/3 = 120, fall at 90, -30, -150 and -270 and go to indices 1, 3, 5
		// and 7.
		outerDistance_ = outerDistance;
		innerDistance_ = innerDistance;
		subDivisions_ = subDivisions;
		repeatCount_ = repeatCount;
		startAngle_ = 90f;
		endAngle_ = -270f;
		
		int count = 2 * subDivisions + 1;

		// When the count is unchanged, the existing buffers are kept and only their contents are
		// overwritten. A different count, or no buffer at all, allocates fresh ones.
		if (vertexData_ != null && vertexCount_ != count)
		{
			vertexData_ = null;
			indices_ = null;
			vertexData_ = new BL_V2F_T2F[count];
			
			for(int i = 0; i < count; i++)
			{
				vertexData_[i] = new BL_V2F_T2F();
			}
			
			indices_ = new short[count];
		}
		else if (vertexData_ == null)
		{
			vertexData_ = new BL_V2F_T2F[count];
			
			for(int i = 0; i < count; i++)
			{
				vertexData_[i] = new BL_V2F_T2F();
			}
			
			indices_ = new short[count];
		}
		
		vertexCount_ = count;

		float spanDegrees = 360f;

		// distance to outer vertexes
		for (int i = 0; i < subDivisions_+1; i++)
		{
			float degrees = startAngle_ - i*(spanDegrees/subDivisions_);

			float x = outerDistance_ * MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			float y = outerDistance_ * MathUtils.sinf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			
			vertexData_[2*i].vertices = new ccVertex2F(){x = x, y = y};
		}

		// The inner arc has one point fewer, so its step divides by subDivisions_-1 and its last
		// point still falls on the end angle.
		for (int i = 0; i < subDivisions_; i++)
		{
			float degrees = startAngle_ - i*(spanDegrees/(subDivisions_-1));

			float x = innerDistance_ * MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			float y = innerDistance_ * MathUtils.sinf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			
			vertexData_[2*i+1].vertices = new ccVertex2F(){x = x, y = y};
		}
		
		// Order matters: updateMesh reads both the positions and the texture coordinates written
		// just before it.
		initIndices();
		
		updateTextureCoords(rectInPixels_);
		
		updateMesh(vertexData_, indices_);
		
		dirty_ = false;
	}
	
	// create wedge
	public void createWedge(float outerDistance, float innerDistance, int subDivisions,
	                        int repeatCount, float startAngle, float endAngle)
	{
		outerDistance_ = outerDistance;
		innerDistance_ = innerDistance;
		subDivisions_ = subDivisions;
		repeatCount_ = repeatCount;
		
		startAngle_ = startAngle;
		endAngle_ = endAngle;

		int count = 2 * subDivisions + 1;

		if (vertexData_ != null && vertexCount_ != count)
		{
			vertexData_ = null;
			indices_ = null;
			vertexData_ = new BL_V2F_T2F[count];
			
			for(int i = 0; i < count; i++)
			{
				vertexData_[i] = new BL_V2F_T2F();
			}
			
			indices_ = new short[count];
		}
		else if (vertexData_ == null)
		{
			vertexData_ = new BL_V2F_T2F[count];
			
			for(int i = 0; i < count; i++)
			{
				vertexData_[i] = new BL_V2F_T2F();
			}
			
			indices_ = new short[count];
		}
		
		vertexCount_ = count;

		// The sweep runs from startAngle toward endAngle. Start 90, end 0 and subDivisions 3 put
		// the outer points at 90, 60, 30 and 0, and the inner points, stepped by 90/2 = 45, at 90,
		// 45 and 0. A start below the end gives a negative span and sweeps counter-clockwise.
		float spanDegrees = startAngle - endAngle;

		// distance to outer vertexes
		for (int i = 0; i < subDivisions_+1; i++)
		{
			float degrees = startAngle_ - i*(spanDegrees/subDivisions_);

			float x = outerDistance_ * MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			float y = outerDistance_ * MathUtils.sinf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			
			vertexData_[2*i].vertices = new ccVertex2F(){x = x, y = y};
		}
		
		for (int i = 0; i < subDivisions_; i++)
		{
			float degrees = startAngle_ - i*(spanDegrees/(subDivisions_-1));

			float x = innerDistance_ * MathUtils.cosf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			float y = innerDistance_ * MathUtils.sinf(ccMacros.CC_DEGREES_TO_RADIANS(degrees));
			
			vertexData_[2*i+1].vertices = new ccVertex2F(){x = x, y = y};
		}
		
		initIndices();
		
		updateTextureCoords(rectInPixels_);
		
		updateMesh(vertexData_, indices_);
		
		dirty_ = false;
	}
	
	/// <summary>
	/// Numbers the indices in storage order, so the strip alternates outer, inner, outer, matching
	/// the vertex buffer's layout.
	/// </summary>
	public void initIndices()
	{
		for(int i = 0; i < vertexCount_;i++)
		{
			indices_[i] = (short)i;
		}
	}
	
	/// <summary>
	/// Maps the pixel rectangle into 0..1 texture space and spreads it along the ring. Outer points
	/// take v = posY and inner points take posY plus the height, while u advances by repeatCount_ *
	/// width / subDivisions_ per outer step. A 64-pixel rect at x 0 on a 256-wide texture, with
	/// repeat 2 and subDivisions 4, gives width 0.25, a step of 0.125 and outer u from 0 to 0.5.
	/// </summary>
	public void updateTextureCoords(Rect rect)
	{
		var tex = texture_;
		// With no texture there is nothing to map, and zero subdivisions would divide by zero
		// below.
		if (tex == null || subDivisions_ == 0)
		{
			return;
		}

		float imageWidth = tex.PixelsWide;
		float imageHeight = tex.PixelsHigh;

		float deltaWidth = rect.width / imageWidth;
		float deltaHeight = rect.height / imageHeight;

		float posX = rect.x / imageWidth;
		float posY = rect.y / imageHeight;

		float deltaY = posY + deltaHeight;

		for (int i = 0; i < subDivisions_+1; i++)
		{
			float x = posX + repeatCount_*i*(deltaWidth/subDivisions_);
			
			vertexData_[2*i].texCoords = new ccTex2F(){u = x, v = posY};
		}
		
		for (int i = 0; i < subDivisions_; i++)
		{
			// Dividing by subDivisions_-1 makes the last inner u equal the last outer u, posX +
			// repeatCount_ * width.
			float x = posX + repeatCount_*i*(deltaWidth/(subDivisions_-1));
			
			vertexData_[2*i+1].texCoords = new ccTex2F(){u = x, v = deltaY};
		}
		
		dirty_ = true;
	}
	
	public void setTextureRectInPixels(Rect rect, CGSize untrimmedSize)
	{
		rectInPixels_ = rect;
		// Keeps both a points copy and the pixel rectangle, and texture coordinates are always
		// computed from the pixels.
		rect_ = ccMacros.CC_RECT_PIXELS_TO_POINTS(rect);
		
		updateTextureCoords(rectInPixels_);
	}
	
	// This is the function meant to be used by the user
	public void setTextureRect(Rect rect)
	{
		// Takes the rectangle in points: it becomes the node's content size and is then converted
		// to pixels for the texture coordinates.
		setContentSize(new CGSize(rect.width, rect.height));
		
		Rect toPixels = ccMacros.CC_RECT_POINTS_TO_PIXELS(rect);
		setTextureRectInPixels(toPixels, new CGSize(toPixels.width, toPixels.height));
	}
	
	public byte opacity
	{
		set 
		{
			opacity_ = value;
			if(opacityModifyRGB_)
			{
				// Reapplying the caller's colour recomputes the premultiplied color_ for the new
				// opacity.
				color = colorUnmodified_;
			}

			updateMeshColour();
		}
		get 
		{ 
			return opacity_;
		}
	}
	
	public ccColor3B color
	{
		get 
		{
			// Returns the caller's colour rather than the premultiplied copy, so reading color and
			// writing it back round-trips.
			if (opacityModifyRGB_)
			{ 
				return colorUnmodified_;
			}
			return color_;
		}
		set 
		{
			color_ = colorUnmodified_ = value;

			if (opacityModifyRGB_)
			{
				// Integer premultiply by opacity: r 200 at opacity 128 gives 200*128/255 = 100.
				color_.r = (byte)(value.r * opacity_/255);
				color_.g = (byte)(value.g * opacity_/255);
				color_.b = (byte)(value.b * opacity_/255);
			}

			updateMeshColour();
		}
	}
	
	void setOpacityModifyRGB(bool modify)
	{
		// The colour is read before the flag changes, so the same caller colour is reapplied under
		// the new mode.
		ccColor3B oldColor = this.color;
		opacityModifyRGB_ = modify;
		this.color = oldColor;
	}

	bool doesOpacityModifyRGB()
	{
		return opacityModifyRGB_;
	}
	
	public void updateBlendFunc()
	{
		// Opacity premultiplies RGB only when a texture is set and that texture has premultiplied
		// alpha.
		if ( texture_ == null || !texture_.HasPremultipliedAlpha )
		{
			setOpacityModifyRGB(false);
		}
		else
		{
			setOpacityModifyRGB(true);
		}
	}

	public bool colorVertices
	{
		set
		{
			colorVertices_ = value;
			updateMeshColour();
		}
		
		get
		{
			return colorVertices_;
		}
	}
	
	public CCTexture2D texture
	{
		set 
		{
			texture_ = value;
			updateRenderer(value);
			if (renderer != null)
			{
				// Repeat wrapping makes u values beyond 1, which repeatCount_ can produce, tile
				// the texture around the ring.
				renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
			}
			updateBlendFunc();
		}
		get 
		{ 
			return texture_;
		}
	}
}
