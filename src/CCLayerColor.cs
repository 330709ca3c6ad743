using UnityEngine;

using Cocos2D;
using UIKit;
using ApplicationServices;

/** CCLayerColor is a subclass of CCLayer that implements the CCRGBAProtocol protocol.
 
 All CCNode objects can be added as a children to a CCLayer.
 CCSprite is a faster alternative to the CCColorLayer.
 So if you need to show a size with no more than a solid color, use CCColorLayer.
 */
public class CCLayerColor : CCLayer, CCRGBAProtocol, CCBlendProtocol
{
	//
	// Unity rendering references
	//
	private MeshFilter filter_;
	
	//
	// Public properties
	//

	[SerializeField]
	protected byte opacity_;
	[SerializeField]
	protected ccColor3B color_ = ccColor3B.ccBLACK;
	[SerializeField]
	protected ccVertex2F[] squareVertices_     = new ccVertex2F[4];
	[SerializeField]
	protected ccColor4F[] squareColors_        = new ccColor4F[4];

	//
	// Constructor
	//
	public CCLayerColor()
	{
	}

	private void initRendering()
	{
		// Adds each component only when it is missing, so repeated calls reuse the same mesh and
		// renderer.
		if (filter_ == null) {
			filter_ = gameObject.AddComponent<MeshFilter>();
		}

		if (filter_.mesh == null) {
			filter_.mesh = new Mesh();
		}

		if (this.renderer == null) {
			this.gameObject.AddComponent<MeshRenderer>();
			// The shader is found by name and must be included in the build.
			this.renderer.material = new Material(Shader.Find("Custom/FlatColour"));
		}
	}
	
	protected void updateMeshColors()
	{
		if(filter_ != null) {
			Color32[] newColours = new Color32[squareColors_.Length];
			
			for(int i = 0; i < squareColors_.Length; ++i)
			{
				// Channels are scaled from 0–1 to bytes and truncated: 0.5 becomes 127.
				newColours[i] = new Color32((byte) (squareColors_[i].r * 255), (byte) (squareColors_[i].g * 255), (byte) (squareColors_[i].b * 255), (byte) (squareColors_[i].a * 255));
			}
			
			// Unity requires as many colours as vertices; the quad has 4.
			filter_.mesh.colors32 = newColours;
		}
	}
	
	public ccColor3B color
	{
		get
		{
			return color_;
		}
		
		set
		{
			color_ = value;
			updateColor();
		}
	}
	
	//
	// CCRGBAProtocol methods
	//
	public byte opacity
	{
		get
		{
			return opacity_;
		}
		
		set
		{
			opacity_ = value;
			updateColor();
		}
	}

	//
	// LayerRGBA Public Methods
	//
	public static CCLayerColor node()
	{
		return GameObjectExtension.Instantiate<CCLayerColor>(false);
	}
	
	public static CCLayerColor layerWithColor(ccColor4B color)
	{
		CCLayerColor pRet = CCLayerColor.node();
		pRet.initWithColor(color);
		return pRet;
	}
	
	protected override void init()
	{
		// Filled before base.init, whose setContentSize call writes into squareVertices_.
		for (uint i = 0; i < squareVertices_.Length; ++i) {
			squareVertices_[i] = new ccVertex2F();
		}

		for (uint i = 0; i < squareColors_.Length; ++i) {
			squareColors_[i] = new ccColor4F();
		}

		base.init();
	}
	
	protected virtual void initWithColor(ccColor4B color, float w, float h)
	{
		this.color = new ccColor3B(color.r, color.g, color.b);
		opacity = color.a;
		
		for (uint i = 0; i < squareVertices_.Length; ++i) {
			squareVertices_[i] = new ccVertex2F();
		}

		initRendering();
		setContentSize(CGGeometry.CGSizeMake(w, h));
	}
	
	protected virtual void initWithColor(ccColor4B color)
	{		
		// default content size
		CGSize s = CCDirector.sharedDirector().winSize();
		initWithColor(color, s.width, s.height);
	}
	
	public override void setContentSize(CGSize value)
	{
		// Corner layout: 0 at (0,0), 1 at (w,0), 2 at (0,h) and 3 at (w,h). Corner 0 never moves.
		squareVertices_[1].x = value.width;
		squareVertices_[2].y = value.height;
		squareVertices_[3].x = value.width;
		squareVertices_[3].y = value.height;
		
		if(filter_ != null)
		{
			// Remove previous mesh data
			filter_.mesh.Clear();

			Vector3[] vertexPositions = new Vector3[squareVertices_.Length];
			
			for(int i = 0; i < squareVertices_.Length; ++i)
			{
				// The anchor shift uses the new size; base.setContentSize stores it only at the end.
				vertexPositions[i] = new Vector3(
					squareVertices_[i].x - value.width * anchorPoint.x,
					squareVertices_[i].y - value.height * anchorPoint.y,
					0);
			}
			
			filter_.mesh.vertices = vertexPositions;

			Vector2[] uvs = {new Vector2(0, 0), 
				new Vector2(0, 1), 
				new Vector2(1, 0),
				new Vector2(1, 1)};
			filter_.mesh.uv = uvs;
			
			// Two triangles sharing the 1–2 diagonal cover the quad; the index order sets which
			// side faces the camera.
			int[] triangles = { 2, 1, 0, 1, 2, 3 };
			filter_.mesh.triangles = triangles;
			// Clear dropped the vertex colours too.
			updateMeshColors();
		}
		
		base.setContentSize(value);
	}
	
	public void changeWidth(float w)
	{
		setContentSize(CGGeometry.CGSizeMake(w, contentSize_.height));
	}
	
	public void changeHeight(float h)
	{
		setContentSize(CGGeometry.CGSizeMake(contentSize_.width, h));
	}
	
	/// <summary>
	/// This overload sets both width and height.
	/// </summary>
	public void changeWidth(float w, float h)
	{
		setContentSize(CGGeometry.CGSizeMake(w, h));
	}
	
	/// <summary>
	/// All four corners get the same colour, with opacity as alpha, so the layer is one flat
	/// colour.
	/// </summary>
	protected virtual void updateColor()
	{
		
		//Works in such a way that each vertices is set to a color. The rest of the mesh is then interpolated between each vertex color.
		for(uint i=0; i<4; i++)
		{
			squareColors_[i].r = color_.r / 255.0f;
			squareColors_[i].g = color_.g / 255.0f;
			squareColors_[i].b = color_.b / 255.0f;
			squareColors_[i].a = opacity_ / 255.0f;
		}
		
		updateMeshColors();
	}
}
