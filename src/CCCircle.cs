/*
 * Builds a filled circle as a Unity mesh on the node's game object and keeps its colour in sync.
 * circleWithRadius creates the node and runs initWithRadius, which computes the rim points, adds
 * the renderer and then builds the mesh. The colour step inside the mesh build reads the
 * renderer's material, so the renderer has to exist first. Changing opacity, color or
 * colorVertices reapplies colour, either as per-vertex colours under Custom/FlatColour or as one
 * _Color tint under Custom/BlendColor.
 */
using UnityEngine;
using System;
using Cocos2D;

public class CCCircle : CCNode, CCRGBAProtocol
{
	MeshFilter				filter_;
	Mesh					mesh_;
	Color32[] colours;

	[SerializeField] ccVertex2F[]	vertexData_;
	[SerializeField] int	vertexCount_;
	[SerializeField] byte	opacity_;
	[SerializeField] ccColor3B color_;
	bool colorVertices_;

	public CCCircle()
	{}

	public static CCCircle circleWithRadius(float radius, ccColor4B colour, int segmentCount)
	{
		CCCircle circle = GameObjectExtension.Instantiate<CCCircle>();
		circle.initWithRadius(radius, colour, segmentCount);

		return circle;
	}

	/// <summary>
	/// Adds a MeshRenderer only when none is present. The starting shader follows colorVertices_,
	/// and the single-colour path sets the tint at once, with opacity scaled to 0..1 (128 becomes
	/// about 0.50).
	/// </summary>
	void initRenderer()
	{
		if (renderer == null)
		{
			gameObject.AddComponent<MeshRenderer>();

			if (colorVertices_) // per vertex color
			{
				renderer.material = new Material(Shader.Find("Custom/FlatColour"));
			}
			else // single colour
			{
				renderer.material = new Material(Shader.Find("Custom/BlendColor"));
				renderer.material.SetColor("_Color", color.ToUnityColor(opacity/255f));
			}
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
	/// Copies the points into the mesh in reverse order, so vertexData[last] becomes mesh vertex 0.
	/// It then builds segmentCount triangles that all share mesh vertex 0, each using the next two
	/// consecutive vertices.
	/// </summary>
	void updateMesh(ccVertex2F[] vertexData, int segmentCount)
	{
		if (filter_ == null)
		{
			initMesh();
		}
		
		var uvs = new Vector2[vertexData.Length];
		var vertices = new Vector3[vertexData.Length];
		
		for(int i = 0; i < vertexData.Length; i++)
		{
			// Z comes from the node's local z position, so every vertex lies in one plane.
			vertices[i] = new Vector3(vertexData[(vertexData.Length-1)-i].x, vertexData[(vertexData.Length-1)-i].y, this.transform.localPosition.z);
		}

		var triangles = new int[segmentCount*3];

		var index = 0;
		
		// For segmentCount 4 this gives (0,1,2), (0,2,3), (0,3,4) and (0,4,5), which uses all six
		// vertices.
		for(int i = 0; i < segmentCount; i++)
		{
			triangles[index]   = 0;
			triangles[index+1] = i+1;
			triangles[index+2] = i+2;
			index += 3;
		}

		mesh_.Clear();
		mesh_.vertices = vertices;
		mesh_.uv = uvs;
		mesh_.triangles = triangles;

		updateMeshColour();

		filter_.mesh = mesh_;
	}

	void updateMeshColour()
	{
		if (colorVertices_)
		{
			if(renderer.material.shader.name != "Custom/FlatColour")
			{
				renderer.material.shader = Shader.Find("Custom/FlatColour");
			}
			
			if (colours == null)
			{
				if (mesh_ == null)
				{
					initMesh();
				}
				
				// The buffer is sized from the mesh's vertex count and resized when that count
				// changes, then every entry gets the same colour and opacity.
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

	void initWithRadius(float radius, ccColor4B colour, int segmentCount)
	{
		this.opacity_ = colour.a;
		this.color_ = ccColor3B.ccc3(colour.r, colour.g, colour.b);

		// center point of circle on 0,0
		this.anchorPoint_ = CGPointExtension.ccp(0, 0);

		// Set before initRenderer so the renderer starts with the FlatColour shader.
		colorVertices_ = true;
		
		// Index 0 plus segmentCount+1 rim points, the last repeating the first to close the loop.
		// With segmentCount 4, theta is pi/2, indices 1..5 get angles 0, pi/2, pi, 3pi/2 and 2pi,
		// and index 0 keeps its default value.
		vertexCount_ = segmentCount+2;
		float theta = 2f * Mathf.PI / segmentCount;
		
		vertexData_ = new ccVertex2F[vertexCount_];
		
		for(int i = 0; i < vertexCount_; i++)
		{
			vertexData_[i] = new ccVertex2F();
		}
		
		for (int i = 0; i <= segmentCount; i++)
		{
			float angle = i * theta;
			float cosAngle = radius * MathUtils.cosf(angle);
			float sinAngle = radius * MathUtils.sinf(angle);
			
			vertexData_[i+1].x = cosAngle;
			vertexData_[i+1].y = sinAngle;
		}

		initRenderer();

		updateMesh(vertexData_, segmentCount);
	}

	public override void dealloc()
	{
		vertexData_ = null;
		base.dealloc();
	}

	public byte opacity
	{
		set 
		{
			opacity_ = value;
			updateMeshColour();
		}
		get 
		{ 
			return opacity_;
		}
	}
	
	public ccColor3B color
	{
		set 
		{
			color_ = value;
			updateMeshColour();
		}
		get 
		{ 
			return color_;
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
}
