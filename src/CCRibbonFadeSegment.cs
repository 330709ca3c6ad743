/*
 * Builds and fades one piece of a ribbon trail as a Unity mesh made of 50 slots. Each slot is a
 * pair of vertices in verts, coords and colors, plus one entry in creationTime. The arrays and the
 * begin/end slot range are filled from outside. Each draw fades every slot by its age and pushes
 * the arrays into the mesh, and sets finished once begin reaches 50.
 */
using UnityEngine;

public static class ArrayExtensions {
	/// <summary>
	/// Copies source[start..end] with both ends included, so start 2 and end 4 gives three
	/// elements; when end &lt; start it returns null, not an empty array.
	/// </summary>
	public static T[] Slice <T>(this T[] source , int start , int end){
 		int len = end - start +1;
 
 		T[] res = null;
 
 		if (len > 0){
			res = new T[len];

			for (int i=start; i<=end; i++){
				res[i-start] = source[i];
			}
		}
 		return res;
	}
}

public class CCRibbonFadeSegment: NSBehaviour {
	private MeshFilter filter_;
	
	private Mesh mesh_;
	
	public bool finished;
	
	public int end;
	
	public int begin;
	
	[SerializeField]
	private int[] indices = new int[ 294 ];
	
	public Vector3[] verts = new Vector3[ 100 ];
	
	public Vector2[] coords = new Vector2[ 100 ];
	
	public Color32[] colors = new Color32[ 100 ];
	
	/// <summary>
	/// Slot x owns vertices 2x and 2x+1, so 50 slots match the 100 vertices.
	/// </summary>
	public float[] creationTime = new float[ 50 ];
	
	private void initWithRibbon(CCRibbonFade ribbon) {
		init();
		
		transform.parent = ribbon.transform.parent;
		
		gameObject.layer = (int) BeeLeaderLayer.Game;
		
		initRenderer(ribbon.texture);
		initMesh();
	}
	
	private void initRenderer(CCTexture2D texture) {
		if(renderer == null) {
			gameObject.AddComponent <MeshRenderer>();
			
			renderer.material = new Material(Shader.Find("Custom/FlatColour"));
		}
		
		tk2dSpriteCollectionData spriteData = tk2dSpriteDataCache.Instance.Get(texture);
		renderer.material = spriteData.materials[0];
		renderer.material.mainTexture.wrapMode = TextureWrapMode.Repeat;
	}
	
	private void initMesh() {
		if(filter_ == null) {
			filter_ = gameObject.AddComponent <MeshFilter>();
		}
		
		if(mesh_ == null) {
			mesh_ = new Mesh();
			
			filter_.mesh = mesh_;
		}
		
		
		int i = 0;
		// Each triangle joins three consecutive vertices, so the slots form one continuous strip.
		for(int x = 0; x < verts.Length - 2; x++) {
			indices[i] = x;
			indices[i + 1] = x + 1;
			indices[i + 2] = x + 2;
			
			i += 3;
		}
	}
	
	private void updateMesh() {
		// Clearing first lets the new vertices be assigned before the triangles that index them.
		mesh_.Clear();
		
		mesh_.vertices = verts;
		mesh_.uv = coords;
		mesh_.colors32 = colors;
		
		mesh_.triangles = indices;
	}
	
	
	public static CCRibbonFadeSegment SegmentForRibbon(CCRibbonFade ribbon) {
		CCRibbonFadeSegment segment = GameObjectExtension.Instantiate <CCRibbonFadeSegment>(false);
		segment.initWithRibbon(ribbon);
		
		return segment;
	}
	
	public override string description() {
		return string.Format ("<{0} = {1} | end = {2}, begin = {3}>", GetType(), this, end, begin);
	}
	
	public void reset() {
		end = 0;
		begin = 0;
		finished = false;
	}
	
	public void draw(float curTime, float fadeTime, Color32 color) {
		transform.localPosition = Vector3.zero;
		
		byte red = color.r;
		byte green = color.g;
		byte blue = color.b;
		
		byte alpha = color.a;
		
		if(begin < 50) {
			for(int x = begin; x < end; x++) {
				int i = x * 2;
				
				colors[i].r = red;
				colors[i].g = green;
				colors[i].b = blue;
				
				colors[i + 1].r = red;
				colors[i + 1].g = green;
				colors[i + 1].b = blue;
				
				// Age as a fraction of fadeTime: with alpha 255 and t 0.5 the slot's alpha becomes
				// 127; once t passes 1 the slot is hidden and begin moves past it.
				float t = (curTime - creationTime[x]) / fadeTime;
				
				if(t > 1) {
					begin++;
					
					colors[i].a = 0;
					colors[i + 1].a = 0;
				} else {
					colors[i].a = (byte)(alpha - t * alpha);
					colors[i + 1].a = colors[i].a;
				}
				
				// Unless all 50 slots are in use, the last slot pair stays fully transparent.
				if(end != 50) {
					colors[(end - 1) * 2].a = 0;
					colors[(end - 1) * 2 + 1].a = 0;
				}
			}
		} else {
			finished = true;
		}
		
		updateMesh();
	}
}
