/*
 * Keeps two VPoints at the distance they had when the stick was made, moving both ends equally to
 * restore it.
 */
using Foundation;
using Cocos2D;

public class VStick : NSObject {
	
	private VPoint pointA;
	
	private VPoint pointB;
	
	private float hypotenuse;

	public VStick(VPoint argA, VPoint argB)
	{
		pointA = argA;
		pointB = argB;
		hypotenuse = CGPointExtension.ccpDistance(CGPointExtension.ccp(pointA.x, pointA.y), CGPointExtension.ccp(pointB.x, pointB.y));
	}
	
	public VPoint getPointA()
	{
		return pointA;
	}

	public VPoint getPointB()
	{
		return pointB;
	}

	public void contract()
	{
		float dx = pointB.x - pointA.x;
		float dy = pointB.y - pointA.y;
		
		float dist = CGPointExtension.ccpDistance(CGPointExtension.ccp(pointA.x, pointA.y), CGPointExtension.ccp(pointB.x, pointB.y));
		
		
		// For example, rest length 20 and current distance 24 give diff -4, so each end moves 2
		// toward the other and the distance returns to 20.
		float diff = hypotenuse - dist;
		
		float offsetX = diff * dx / dist * 0.5f;
		float offsetY = diff * dy / dist * 0.5f;
		
		pointA.x -= offsetX;
		pointA.y -= offsetY;
		pointB.x += offsetX;
		pointB.y += offsetY;
	}
}
