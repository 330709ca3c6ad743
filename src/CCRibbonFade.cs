using UnityEngine;
using Foundation;
using Cocos2D;

/// <summary>
/// Ribbon of fading quads held in segments of up to 50 points; finished segments are kept for
/// reuse.
/// </summary>
public class CCRibbonFade : CCNode, CCBlendProtocol, CCTextureProtocol
{	
	private NSArray segments_;
	private NSArray deletedSegments_;
	private Vector2 lastLocation_;
	private int	vertCount_;
	private float texVPos_;
	private float curTime_;
	private float fadeTime_;
	private float delta_;
	private float lastWidth_;
	private float lastSign_;
	private bool pastFirstPoint_;
	 
	private CCTexture2D texture_;
	private float textureLength_;
	
	private Color32 color_;
	
	public CCRibbonFade()
	{}

	void FixedUpdate()
	{
		if(isRunning)
        {
			update(Time.deltaTime);
        }
	}
	
	// "Public"
	
	// Properties
	public CCTexture2D texture
	{
		set 
		{ 
			texture_ = value;
			setContentSize(texture.contentSize());
		}
		get 
		{ 
			return texture_; 
		}
	}
	
	public float textureLength
	{
		set 
		{ 
			textureLength_ = value;
		}
		get 
		{ 
			return textureLength_; 
		}
	}
	
	public Color32 color
	{
		set 
		{ 
			color_ = value;
		}
		get 
		{ 
			return color_; 
		}
	}
	
	// Create and Init method
	public static CCRibbonFade ribbonWithWidth(float w, string path, float l, ccColor4B color, float fade)
	{
		CCRibbonFade ribbon = GameObjectExtension.Instantiate<CCRibbonFade>();
		ribbon.initWithWidth(w, path, l, color, fade);
		return ribbon;
	}
	
	// Overridden init method
	private void initWithWidth(float w, string path, float l, ccColor4B color, float fade)
	{
		base.init();

		segments_ = NSArray.array();
		deletedSegments_ = NSArray.array();
		
		texture = CCTextureCache.sharedTextureCache().addImage(path);
		
		CCRibbonFadeSegment segment = CCRibbonFadeSegment.SegmentForRibbon(this);
		
		segments_.addObject(segment);
		
		textureLength_ = l;
		color_ = color.color32;
		fadeTime_ = fade;
		lastLocation_ = Vector2.zero;
		
		// Stores half width, matching the half width addPointAt keeps for later points.
		lastWidth_ = w / 2;
		
		texVPos_ = 0;
		curTime_ = 0;
		pastFirstPoint_ = false;
	}
	
	// Adds a new Segment at the passed in x and y values and with the passed in width
	public void addPointAt(Vector2 location, float w)
	{
		w *= 0.5f;

		// The first point only records position and width; quads need a previous point to span
		// from.
		if (!pastFirstPoint_)
		{
			lastWidth_ = w;
			lastLocation_ = location;
			pastFirstPoint_ = true;
			return;
		}
		
		Vector2 disVector = CGPointExtension.ccpSub(lastLocation_, location);
		
		// get the tangent of the current point
		float radians = CGPointExtension.ccpToAngle(disVector) + (Mathf.PI/2); // + for the ccw of the ribbon to the tangent, because theta values are counterclockwise from the +X axis
		
		// since we have removed the global rotation effect from the ribbon, we need to position the ribbon's vertices locally
		Vector2 vertAdd = rotatePoint(CGPointExtension.ccp(-w,0), radians);
		Vector2 vert2Add = rotatePoint(CGPointExtension.ccp(w,0), radians);
		
		Vector2 pt1 = CGPointExtension.ccpAdd(vertAdd, location);
		Vector2 pt2 = CGPointExtension.ccpAdd(vert2Add, location);
		
		
		float distance = Mathf.Sqrt(Mathf.Pow(lastLocation_.x - location.x, 2) + Mathf.Pow(lastLocation_.y - location.y, 2));
		// v advances by distance over texture length, so a textureLength of 100 covers one texture
		// repeat every 100 units.
		float texVPos = texVPos_ + (distance / textureLength_);
		
		// search our segments for used segments (everything except the last segment). set them to deleted if finished
		CCRibbonFadeSegment lastSegment = (CCRibbonFadeSegment)segments_.lastObject();
		foreach(CCRibbonFadeSegment segment in segments_)
		{
			if (segment != lastSegment && segment.finished)
			{
				deletedSegments_.addObject(segment);
			}
		}

		segments_.removeObjectsInArray(deletedSegments_);
		
		// if the last segment is full
		if (lastSegment.end >= 50)
		{
			segments_.removeObjectsInArray(deletedSegments_);
		}

		lastSegment = (CCRibbonFadeSegment)segments_.lastObject();
		
		// create our segment if the last one is full
		if (lastSegment.end >= 50)
		{
			// if we have a deleted segment to recycle
			CCRibbonFadeSegment newSegment;
			if (deletedSegments_.count() > 0)
			{
				newSegment = (CCRibbonFadeSegment)deletedSegments_.objectAtIndex(0);
				deletedSegments_.removeObject(newSegment);
				newSegment.reset();
			} // else we create a new segment
			else
			{
				newSegment = CCRibbonFadeSegment.SegmentForRibbon(this);
			}
			
			// move the last quad from the old last Segment to the new one
			newSegment.creationTime[0] = lastSegment.creationTime[lastSegment.end-1];
			
			int lastIndex = (lastSegment.end-1)*2;
			int lastTexIndex = (lastSegment.end-1)*2;
			
			newSegment.verts[0].Set(lastSegment.verts[lastIndex].x, lastSegment.verts[lastIndex].y, lastSegment.verts[lastIndex].z);
			newSegment.verts[1].Set(lastSegment.verts[lastIndex+1].x,lastSegment.verts[lastIndex+1].y,lastSegment.verts[lastIndex+1].z);
			newSegment.coords[0].Set(lastSegment.coords[lastTexIndex].x, lastSegment.coords[lastTexIndex].y);
			newSegment.coords[1].Set(lastSegment.coords[lastTexIndex+1].x, lastSegment.coords[lastTexIndex+1].y);
			
			newSegment.end = newSegment.end + 1;

			lastSegment = newSegment;
			segments_.addObject(lastSegment);
		}
		
		// An empty segment first gets the previous point's edge, timed one frame earlier, so the
		// first quad has a start.
		if (lastSegment.end == 0)
		{
			Vector2 lastVertAdd2 = rotatePoint(CGPointExtension.ccp(-lastWidth_, 0), radians);
			Vector2 lastVert2Add2 = rotatePoint(CGPointExtension.ccp(lastWidth_,0), radians);

			
			Vector2 prev1 = CGPointExtension.ccpAdd(lastVertAdd2, lastLocation_);
			Vector2 prev2 = CGPointExtension.ccpAdd(lastVert2Add2, lastLocation_);
			
			lastSegment.creationTime[0] = curTime_ - delta_;
			lastSegment.verts[0] = new Vector3(prev1.x, prev1.y, 0f);
			lastSegment.verts[1] = new Vector3(prev2.x, prev2.y, 0f);
			lastSegment.coords[0] = new Vector2(0, texVPos_);
			lastSegment.coords[1] = new Vector2(1, texVPos_);
			
			lastSegment.end = lastSegment.end + 1;
		}
		
		// Each point stores two vertices and two texture coordinates, so point n uses entries 2n
		// and 2n+1.
		int index1 = lastSegment.end*2;
		int index2 = lastSegment.end*2;

		lastSegment.creationTime[lastSegment.end] = curTime_;
		lastSegment.verts[index1].Set(pt1.x, pt1.y, 0);
		lastSegment.verts[index1+1].Set(pt2.x, pt2.y, 0);
		lastSegment.coords[index2].Set(0,texVPos);
		lastSegment.coords[index2+1].Set(1,texVPos);
		
		texVPos_ = texVPos;
		lastLocation_ = location;
		lastWidth_ = w;
		
		lastSegment.end = lastSegment.end + 1;
	}
	
	public void update(float delta)
	{
		curTime_ += delta;
		delta_ = delta;

		draw();
	}
	
	// "Private"
	public float sideOfLine(Vector2 p, Vector2 l1, Vector2 l2)
	{
		Vector2 dirVector = CGPointExtension.ccpPerp(CGPointExtension.ccpSub(l1,l2));
		Vector2 testVector = CGPointExtension.ccpSub(p, l1);

		return CGPointExtension.ccpDot(testVector, dirVector);
	}

	public void draw()
	{
		if(segments_.count() > 0)
		{
			foreach(CCRibbonFadeSegment segment in segments_)
			{
				segment.draw(curTime_, fadeTime_, color_);
			}
		}
	}

	/// <summary>
	/// Rotates counterclockwise by a radians; x is saved first because y needs the unrotated x.
	/// </summary>
	Vector2 rotatePoint(Vector2 vec, float a) 
	{
		float xp = vec.x * MathUtils.cosf(a) - vec.y * MathUtils.sinf(a);
		vec.y = vec.x * MathUtils.sinf(a) + vec.y * MathUtils.cosf(a);
		vec.x = xp;
		
		return vec;
	}
}
