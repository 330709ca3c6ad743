/*
 * Builds a polyline from a list of points and answers "where is the point this far along it"
 * queries. The constructor expands the source points according to the path mode. It then
 * precomputes, for each point, its outgoing segment vector, a unit normal for that segment, the
 * cumulative distance, and that distance as a fraction of the total. Every lookup turns its input
 * into a fraction, wraps or clamps it, walks the fraction table to the enclosing segment and
 * interpolates. Each lookup also records the segment it landed on, and the normal getters read
 * that back, so they reflect whichever lookup ran last.
 */
using UnityEngine;
using Cocos2D;
using Foundation;

/// <summary>
/// Result of a path lookup. The delta methods read distance or distancePerc from it, then write
/// back the wrapped or clamped values, the position and the segment normal.
/// </summary>
public struct PathPosition	
{
	public Vector2 position;
	public float distance;
    public float distancePerc;
    public Vector2 normal;
	
	public PathPosition(Vector2 position, float distance, float distancePerc)
	{
		this.position = position;
		this.distance = distance;
		this.distancePerc = distancePerc;
        this.normal = Vector2.zero;
	}
}

public class LinearPath : NSObject
{
	/// <summary>
	/// Tolerance used both to snap a query onto a vertex and to treat a segment as zero length when
	/// choosing its normal.
	/// </summary>
	private const float K_EPSILON = 1e-05f;

	protected bool useWrap_;
	protected int pointCount_;
	protected int vectorCount_;
	protected float totalDistance_;
    protected Vector2[] points_;
    protected Vector2[] vectors_;
    protected Vector2[] normals_;
	protected float[] distances_;
	protected float[] percs_;
	
	/// <summary>
	/// Index of the segment or vertex found by the most recent lookup; the normal getters read it.
	/// </summary>
	protected int lastPositionRequestIndex_;
	
	public int PointCount { get { return pointCount_; } }
    public Vector2[] Points { get { return points_; } }
    public Vector2[] Normals { get { return normals_; } }
	public float TotalDistance { get { return totalDistance_; } }
	
	public static LinearPath linearPathWithPoints(NSArray sourcePoints, LinearPathMode mode)
	{
		return new LinearPath(sourcePoints, mode);
	}
	
	public LinearPath(NSArray sourcePoints, LinearPathMode mode)
	{
		int pointItemsCount = sourcePoints.count();
		// Open paths keep the points as given and closed paths wrap queries over them. Auto-close
		// appends a copy of the first point. Ping-pong walks forward and then back, so n source
		// points become 2n-1; for example, 3 points give 5.
		switch (mode) {
		case LinearPathMode.LinearPathModeNormalOpen:
			pointCount_ = pointItemsCount;
			useWrap_ = false;
			break;
		case LinearPathMode.LinearPathModeNormalClosed:
			pointCount_ = pointItemsCount;
			useWrap_ = true;
			break;
		case LinearPathMode.LinearPathModeAutoClose:
			pointCount_ = pointItemsCount + 1;
			useWrap_ = true;
			break;
		case LinearPathMode.LinearPathModePingPong:
			pointCount_ = 2 * pointItemsCount - 1;
			useWrap_ = true;
			break;
		default:
			break;
		}
		
		vectorCount_ = pointCount_;
		totalDistance_ = 0.0f;
		points_ = new Vector2[pointCount_];
		vectors_ = new Vector2[vectorCount_];
		normals_ = new Vector2[vectorCount_];
		distances_ = new float[pointCount_];
		percs_ = new float[pointCount_];
		lastPositionRequestIndex_ = 0;
		
		switch (mode) {
		case LinearPathMode.LinearPathModeNormalOpen:
		case LinearPathMode.LinearPathModeNormalClosed:
			for (int i = 0; i < pointItemsCount; ++i) {
				points_[i] = (Vector2)sourcePoints[i];
			}
			break;
		case LinearPathMode.LinearPathModeAutoClose:
			for (int i = 0; i < pointItemsCount; ++i) {
				points_[i] = (Vector2)sourcePoints[i];
			}
			points_[pointItemsCount] = (Vector2)sourcePoints[0];
			break;
		case LinearPathMode.LinearPathModePingPong:
			for (int i = 0; i < pointCount_; ++i) {
				// On the return leg the index mirrors to 2n-2-i: with n = 3, i = 3 reads source
				// point 1 and i = 4 reads point 0, giving the order 0,1,2,1,0.
				int index = (i < pointItemsCount) ? i : (pointItemsCount - (i - (pointItemsCount - 2)));
				points_[i] = (Vector2)sourcePoints[index];
			}
			break;
		default:
			break;
		}
		
		// Each pass fills the vector and normal of the segment ending at point i, stored at i-1,
		// and the running distance at i; index 0 only seeds distance 0 and a default normal.
		for (int i = 0; i < pointCount_; ++i) {
			
			if (i == 0) {
				distances_[i] = 0.0f;
				normals_[i] = CGPointExtension.ccp(1, 0);
			} else {
				
				vectors_[i - 1] = CGPointExtension.ccpSub(points_[i], points_[i - 1]);
				
				float lengthDelta = CGPointExtension.ccpLength(vectors_[i - 1]);
				
				totalDistance_ += lengthDelta;
				distances_[i] = totalDistance_;
				
				if (i == pointCount_ - 1) {
					vectors_[i] = CGPointExtension.ccp(0, 0);
				}
				
				// A segment too short to give a direction takes the previous segment's normal, or
				// (1,0) if it is the first segment.
				if (lengthDelta <= K_EPSILON) {
					if (i == 1) {
						normals_[i - 1] = CGPointExtension.ccp(1, 0);
					} else {
						normals_[i - 1] = normals_[i - 2];
					}
				} else {
					Vector2 normalized = CGPointExtension.ccpNormalize(MathUtils.rightAtPoint(vectors_[i - 1]));
					normals_[i - 1] = normalized;
				}
				
				// Return-leg segments run opposite to the outward ones, so their normals are
				// negated to stay on the same side in world space.
				if (mode == LinearPathMode.LinearPathModePingPong && i >= pointItemsCount) {
					normals_[i - 1] = CGPointExtension.ccp(-normals_[i - 1].x, -normals_[i - 1].y);
				}
				
				if (i == pointCount_ - 1) {
					normals_[i] = normals_[i - 1];
				}
			}
		}
		
		for (int i = 0; i < pointCount_; ++i) {
			percs_[i] = distances_[i] / totalDistance_;
		}
		// The last fraction is forced to exactly 1, so division rounding cannot leave a
		// full-length query past the final entry.
		percs_[pointCount_ - 1] = 1.0f;
	}
	
	/// <summary>
	/// Wrapping paths take the fraction modulo 1 and add 1 to negatives, so on a 100-long path -25
	/// becomes 0.75 and 100 becomes 0; open paths clamp to the range 0 to 1.
	/// </summary>
	public Vector2 positionAtDistance(float distance)
	{
		float distancePerc;
		if (useWrap_) {
			distancePerc = (distance < 0) ? 1.0f + MathUtils.fmodf(distance / totalDistance_, 1.0f) :
											MathUtils.fmodf(distance / totalDistance_, 1.0f);
		} else {
			distancePerc = Mathf.Clamp(distance / totalDistance_, 0, 1);
		}
		
		// The start index assumes evenly spaced points, and the loop then steps down or up.
		// Example: with fractions 0, 0.25, 1 and a query of 0.5, the search starts at index 1.
		// Since 0.5 is below 1, it returns the point one third of the way from point 1 to point 2.
		int searchIndex = Mathf.FloorToInt(distancePerc * (pointCount_ - 1));
		while (true) {
			float compPerc = percs_[searchIndex];
			// Within K_EPSILON of a stored fraction, the vertex itself is returned.
			if (distancePerc + K_EPSILON >= compPerc && distancePerc - K_EPSILON <= compPerc) {
				lastPositionRequestIndex_ = searchIndex;
				return points_[searchIndex];
			}
			
			if (distancePerc < compPerc) {
				--searchIndex;
			} else if (distancePerc < percs_[searchIndex + 1]) {
				float percRange = (distancePerc - compPerc) / (percs_[searchIndex + 1] - compPerc);
				lastPositionRequestIndex_ = searchIndex;
				return CGPointExtension.ccpLerp(points_[searchIndex], points_[searchIndex + 1], percRange);
			} else {
				++searchIndex;
			}
		}
	}
	
	public Vector2 positionAtDistancePerc(float distancePerc)
	{
		if (useWrap_) {
			distancePerc = (distancePerc < 0) ? 1.0f + MathUtils.fmodf(distancePerc, 1.0f) :
				MathUtils.fmodf(distancePerc, 1.0f);
		} else {
			distancePerc = Mathf.Clamp(distancePerc, 0, 1);
		}
		
		int searchIndex = Mathf.FloorToInt(distancePerc * (pointCount_ - 1));
		while (true) {
			float compPerc = percs_[searchIndex];
			if (distancePerc + K_EPSILON >= compPerc && distancePerc - K_EPSILON <= compPerc) {
				lastPositionRequestIndex_ = searchIndex;
				return points_[searchIndex];
			}
			
			if (distancePerc < compPerc) {
				--searchIndex;
			} else if (distancePerc < percs_[searchIndex + 1]) {
				float percRange = (distancePerc - compPerc) / (percs_[searchIndex + 1] - compPerc);
				lastPositionRequestIndex_ = searchIndex;
				return CGPointExtension.ccpLerp(points_[searchIndex], points_[searchIndex + 1], percRange);
			} else {
				++searchIndex;
			}
		}
	}
	
	/// <summary>
	/// Returns the normal for the segment found by the last lookup of any kind, so it must follow a
	/// position call.
	/// </summary>
	public Vector2 normalForLastPositionRequest()
	{
		return normals_[lastPositionRequestIndex_];
	}
	
	/// <summary>
	/// Runs a position lookup only to update lastPositionRequestIndex_, then reads that segment's
	/// normal.
	/// </summary>
	public Vector2 normalAtDistance(float distance)
	{
		positionAtDistance(distance);
		return normals_[lastPositionRequestIndex_];
	}
	
	public Vector2 normalAtDistancePerc(float distancePerc)
	{
		positionAtDistancePerc(distancePerc);
		return normals_[lastPositionRequestIndex_];
	}

	/// <summary>
	/// Seeds a PathPosition and runs the delta version with a zero step.
	/// </summary>
	public PathPosition pathPositionAtDistance(float distance)
	{
		PathPosition pathPosition = new PathPosition(CGPointExtension.ccp(0, 0), distance, 0.0f);
		positionAtDistance_DeltaPathPosition(0.0f, ref pathPosition);
		return pathPosition;
	}
	
	public PathPosition pathPositionAtDistancePerc(float distancePerc)
	{
		PathPosition pathPosition = new PathPosition(CGPointExtension.ccp(0, 0), 0.0f, distancePerc);
		positionAtDistance_PercDeltaPathPosition(0.0f, ref pathPosition);
		return pathPosition;
	}
	
	public void positionAtDistance_PathPosition(float distance, ref PathPosition pathPosition)
	{
		pathPosition.distance = distance;
		positionAtDistance_DeltaPathPosition(0.0f, ref pathPosition);
	}
	public void positionAtDistance_PercPathPosition(float distancePerc, ref PathPosition pathPosition)
	{
		pathPosition.distancePerc = distancePerc;
		positionAtDistance_PercDeltaPathPosition(0.0f, ref pathPosition);
	}
	
	/// <summary>
	/// Both terms are divided by the total before summing, and the wrapped fraction is written back
	/// into distance as well. On a closed path of length 100, a position at 90 moved by 20 ends at
	/// 10.
	/// </summary>
	public void positionAtDistance_DeltaPathPosition(float distanceDelta, ref PathPosition pathPosition)
	{
		float distancePerc = pathPosition.distance / totalDistance_ + distanceDelta / totalDistance_;
		if (useWrap_) {
			distancePerc = (distancePerc < 0) ? 1.0f + MathUtils.fmodf(distancePerc, 1.0f) : 
						   MathUtils.fmodf(distancePerc, 1.0f);
		} else {
			distancePerc = Mathf.Clamp(distancePerc, 0, 1);
		}
		pathPosition.distancePerc = distancePerc;
		pathPosition.distance = distancePerc * totalDistance_;
		
		int searchIndex = Mathf.FloorToInt(distancePerc * (pointCount_ - 1));
		while (true) {
			float compPerc = percs_[searchIndex];
			if (distancePerc + K_EPSILON >= compPerc && distancePerc - K_EPSILON <= compPerc) {
				pathPosition.position = points_[searchIndex];
				pathPosition.normal = normals_[searchIndex];
				lastPositionRequestIndex_ = searchIndex;
				return;
			}
			
			if (distancePerc < compPerc) {
				--searchIndex;
			} else if (distancePerc < percs_[searchIndex + 1]) {
				float percRange = (distancePerc - compPerc) / (percs_[searchIndex + 1] - compPerc);
				pathPosition.position = CGPointExtension.ccpLerp(points_[searchIndex], points_[searchIndex + 1], percRange);
				// The normal is the containing segment's own normal, not a blend between
				// neighbouring segments.
				pathPosition.normal = normals_[searchIndex];
				lastPositionRequestIndex_ = searchIndex;
				return;
			} else {
				++searchIndex;
			}
		}
	}
	
	/// <summary>
	/// Same as the distance version, but the step is given as a fraction of the total length.
	/// </summary>
	public void positionAtDistance_PercDeltaPathPosition(float distancePercDelta, ref PathPosition pathPosition)
	{
		float distancePerc = pathPosition.distancePerc + distancePercDelta;
		if (useWrap_) {
			distancePerc = (distancePerc < 0) ? 1.0f + MathUtils.fmodf(distancePerc, 1.0f) :
						   MathUtils.fmodf(distancePerc, 1.0f);
		} else {
			distancePerc = Mathf.Clamp(distancePerc, 0, 1);
		}
		pathPosition.distancePerc = distancePerc;
		pathPosition.distance = distancePerc * totalDistance_;
		
		int searchIndex = Mathf.FloorToInt(distancePerc * (pointCount_ - 1));
		while (true) {
			float compPerc = percs_[searchIndex];
			if (distancePerc + K_EPSILON >= compPerc && distancePerc - K_EPSILON <= compPerc) {
				pathPosition.position = points_[searchIndex];
				pathPosition.normal = normals_[searchIndex];
				lastPositionRequestIndex_ = searchIndex;
				return;
			}
			
			if (distancePerc < compPerc) {
				--searchIndex;
			} else if (distancePerc < percs_[searchIndex + 1]) {
				float percRange = (distancePerc - compPerc) / (percs_[searchIndex + 1] - compPerc);
				pathPosition.position = CGPointExtension.ccpLerp(points_[searchIndex], points_[searchIndex + 1], percRange);
				pathPosition.normal = normals_[searchIndex];
				lastPositionRequestIndex_ = searchIndex;
				return;
			} else {
				++searchIndex;
			}
		}
	}
	
	/// <summary>
	/// Logs each point, the vector and normal of the segment ending there, and the point's
	/// cumulative distance and fraction.
	/// </summary>
	public void dump()
	{
		ccMacros.CCLOG(string.Format("points:{0}, total distance:{1}", pointCount_, totalDistance_));
		
		for (int i = 0; i < pointCount_; ++i) {
			ccMacros.CCLOG(string.Format("p{0} {1},{2}", i, points_[i].x, points_[i].y));
			if (i > 0) {
				int index = i - 1;
				ccMacros.CCLOG(string.Format("  v{0}-{1} {2},{3} tangent:{4},{5}", i - 1, i, 
                    vectors_[index].x, vectors_[index].y, 
                    normals_[index].x, normals_[index].y));
			}
			ccMacros.CCLOG(string.Format("   d{0} {1} ({2})", i, distances_[i], percs_[i]));
		}
	}
}
