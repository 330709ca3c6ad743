/*
 * Simulates a rope as a chain of VPoints joined by VSticks, in pixel coordinates, and draws it
 * with one sprite per stick in a batch node. The two ends come from two Box2D bodies, from a rope
 * joint's anchors, or from explicit points. Each update pins the first and last points to the
 * ends, moves the interior points under gravity, then relaxes every stick four times.
 * updateSprites then moves the sprites to match the new positions.
 */
using ApplicationServices;
using Foundation;
using Cocos2D;
using Box2D;
using Box2D.Dynamics;
using UnityEngine;

public class VRope : NSObject {
	/// <summary>
	/// Pixels per Box2D metre, used to turn body positions and joint anchors into rope coordinates.
	/// </summary>
	private const float PTM_RATIO = 32.0f;
	
	private int numPoints;
	private NSArray vPoints;
	private NSArray vSticks;
	private NSArray ropeSprites;
	private CCSpriteBatchNode spriteSheet;
	private float antiSagHack;
	private b2Body bodyA;
	private b2Body bodyB;
	private b2Joint jointAB;

	/// <summary>
	/// When bodyA is set, the update and reset methods read both bodies, so body2 must not be null.
	/// </summary>
	public  VRope(b2Body body1, b2Body body2, CCSpriteBatchNode ropeBatchNode)
	{
		bodyA = body1;
		bodyB = body2;
		Vector2 ptBodyA = CGPointExtension.ccp(bodyA.GetPosition().x * PTM_RATIO, bodyA.GetPosition().y * PTM_RATIO);
		Vector2 ptBodyB = CGPointExtension.ccp(bodyB.GetPosition().x * PTM_RATIO, bodyB.GetPosition().y * PTM_RATIO);
		spriteSheet = ropeBatchNode;
		createRope(ptBodyA, ptBodyB);
	}
	
	/// <summary>
	/// Leaves bodyA null, which makes the update and reset methods read the joint's anchors
	/// instead.
	/// </summary>
	public  VRope(b2RopeJoint joint, CCSpriteBatchNode ropeBatchNode)
	{
		jointAB = joint;
		Vector2 ptBodyA = CGPointExtension.ccp(jointAB.GetAnchorA().x * PTM_RATIO, jointAB.GetAnchorA().y * PTM_RATIO);
		Vector2 ptBodyB = CGPointExtension.ccp(jointAB.GetAnchorB().x * PTM_RATIO, jointAB.GetAnchorB().y * PTM_RATIO);
		spriteSheet = ropeBatchNode;
		createRope(ptBodyA, ptBodyB);
	}
	
	/// <summary>
	/// Has neither bodies nor a joint, so update and reset cannot be used; this rope is driven
	/// through updateWithPoints and resetWithPoints.
	/// </summary>
	public  VRope(Vector2 pointA, Vector2 pointB, CCSpriteBatchNode spriteSheetArg)
	{
		spriteSheet = spriteSheetArg;
		createRope(pointA, pointB);
	}
	
	public  void update(float dt)
	{
		Vector2 pointA, pointB;
		if (bodyA != null) {
			pointA = CGPointExtension.ccp(bodyA.GetPosition().x * PTM_RATIO, bodyA.GetPosition().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(bodyB.GetPosition().x * PTM_RATIO, bodyB.GetPosition().y * PTM_RATIO);
		}
		else {
			pointA = CGPointExtension.ccp(jointAB.GetAnchorA().x * PTM_RATIO, jointAB.GetAnchorA().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(jointAB.GetAnchorB().x * PTM_RATIO, jointAB.GetAnchorB().y * PTM_RATIO);
		}
		updateWithPoints(pointA, pointB, dt);
	}

	public  void updateWithPreIntegratedGravity(float dt)
	{
		Vector2 pointA, pointB;
		if (bodyA != null) {
			pointA = CGPointExtension.ccp(bodyA.GetPosition().x * PTM_RATIO, bodyA.GetPosition().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(bodyB.GetPosition().x * PTM_RATIO, bodyB.GetPosition().y * PTM_RATIO);
		}
		else {
			pointA = CGPointExtension.ccp(jointAB.GetAnchorA().x * PTM_RATIO, jointAB.GetAnchorA().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(jointAB.GetAnchorB().x * PTM_RATIO, jointAB.GetAnchorB().y * PTM_RATIO);
		}
		// Gravity is multiplied by dt here and then subtracted from each interior point once per
		// step, with no further dt.
		Vector2 scaledGravity = CGPointExtension.ccpMult(VPoint.getGravity(), dt);
		updateWithPoints(pointA, pointB, scaledGravity.x, scaledGravity.y);
	}
	
	public void updateWithPreIntegratedGravity(float dt, float gravityX, float gravityY)
	{
		Vector2 pointA, pointB;
		if (bodyA != null) {
			pointA = CGPointExtension.ccp(bodyA.GetPosition().x * PTM_RATIO, bodyA.GetPosition().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(bodyB.GetPosition().x * PTM_RATIO, bodyB.GetPosition().y * PTM_RATIO);
		}
		else {
			pointA = CGPointExtension.ccp(jointAB.GetAnchorA().x * PTM_RATIO, jointAB.GetAnchorA().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(jointAB.GetAnchorB().x * PTM_RATIO, jointAB.GetAnchorB().y * PTM_RATIO);
		}
		
		updateWithPoints(pointA, pointB, gravityX * dt, gravityY * dt);
	}
	
	public  void updateWithPreIntegratedOriginGravity(float dt)
	{
		Vector2 pointA, pointB;
		if (bodyA != null) {
			pointA = CGPointExtension.ccp(bodyA.GetPosition().x * PTM_RATIO, bodyA.GetPosition().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(bodyB.GetPosition().x * PTM_RATIO, bodyB.GetPosition().y * PTM_RATIO);
		}
		else {
			pointA = CGPointExtension.ccp(jointAB.GetAnchorA().x * PTM_RATIO, jointAB.GetAnchorA().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(jointAB.GetAnchorB().x * PTM_RATIO, jointAB.GetAnchorB().y * PTM_RATIO);
		}
		// Pulls the interior points toward the origin. For a midpoint of (100, 0) the vector
		// becomes (10dt, 0); applyGravityxdt subtracts it, so the points move 10dt toward x = 0.
		Vector2 gravityToOrigin = CGPointExtension.ccp(-0.5f * (pointA.x + pointB.x), -0.5f * (pointA.y + pointB.y));
		gravityToOrigin = CGPointExtension.ccpNormalize(gravityToOrigin);
		gravityToOrigin = CGPointExtension.ccpMult(gravityToOrigin, -10.0f * dt);
		updateWithPoints(pointA, pointB, gravityToOrigin.x, gravityToOrigin.y);
	}
	
	public  void reset()
	{
		Vector2 pointA, pointB;
		if (bodyA != null) {
			pointA = CGPointExtension.ccp(bodyA.GetPosition().x * PTM_RATIO, bodyA.GetPosition().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(bodyB.GetPosition().x * PTM_RATIO, bodyB.GetPosition().y * PTM_RATIO);
		}
		else {
			pointA = CGPointExtension.ccp(jointAB.GetAnchorA().x * PTM_RATIO, jointAB.GetAnchorA().y * PTM_RATIO);
			pointB = CGPointExtension.ccp(jointAB.GetAnchorB().x * PTM_RATIO, jointAB.GetAnchorB().y * PTM_RATIO);
		}
		resetWithPoints(pointA, pointB);
	}
	
	public  void createRope(Vector2 pointA, Vector2 pointB)
	{
		vPoints = NSArray.array();
		vSticks = NSArray.array();
		ropeSprites = NSArray.array();
		
		float distance = CGPointExtension.ccpDistance(pointA, pointB);
		int segmentLen = 20;
		// One point per 20 pixels, truncated, so 200 pixels gives 10 points. The rope needs at
		// least two points, so the ends must be at least 40 pixels apart.
		numPoints = (int)(distance / segmentLen);
		
		Vector2 ptDiff = CGPointExtension.ccpSub(pointB, pointA);
		// The spacing the points would have if they spanned the full distance; 10 points over 200
		// pixels gives about 22.2.
		float dx = distance / (float)(numPoints - 1);
		
		// Points are laid 10% closer than dx, so the sticks' rest lengths total 90% of the end
		// distance (180 of 200). The chain is pulled taut once the last point is pinned to the far
		// end.
		antiSagHack = 0.10f;			
		
		for(int i = 0; i < numPoints; ++i)
		{	
			Vector2 runningPoint = CGPointExtension.ccpAdd(pointA, CGPointExtension.ccpMult(CGPointExtension.ccpNormalize(ptDiff), dx * i * (1.0f - antiSagHack)));
			VPoint point = new VPoint();
			point.setPos(runningPoint.x, runningPoint.y);
			vPoints.addObject(point);
		}
		
		for(int i = 0; i < numPoints - 1; ++i)
		{
			VStick stick = new VStick((VPoint)vPoints.objectAtIndex(i), (VPoint)vPoints.objectAtIndex(i + 1));
			vSticks.addObject(stick);
		}
		
		if (spriteSheet != null) {
			for (int i = 0; i < numPoints - 1; ++i)
			{
				VPoint pA = ((VStick)vSticks.objectAtIndex(i)).getPointA();
				VPoint pB = ((VStick)vSticks.objectAtIndex(i)).getPointB();
				Vector2 p1 = CGPointExtension.ccp(pA.x, pA.y);
				Vector2 p2 = CGPointExtension.ccp(pB.x, pB.y);
				Vector2 connVector = CGPointExtension.ccpSub(p1, p2);
				float ropeAngle = CGPointExtension.ccpToAngle(connVector);
				
				// Each sprite is dx wide and as tall as the texture in points; repeat wrapping
				// lets the texture tile across that width.
				CCSprite sprite = CCSprite.spriteWithTexture(spriteSheet.texture, CGGeometry.CGRectMake(0, 0, dx, spriteSheet.textureAtlas.texture.PixelsHigh / ccMacros.CC_CONTENT_SCALE_FACTOR()));							
				
				sprite.scale = 1.3f;
				sprite.renderer.material.mainTexture.wrapMode = UnityEngine.TextureWrapMode.Repeat;
				
				sprite.position = CGPointExtension.ccpMidpoint(CGPointExtension.ccp(pA.x, pA.y), CGPointExtension.ccp(pB.x, pB.y));
				// ccpToAngle gives the stick's direction in radians; the sprite's rotation is in
				// degrees with the sign flipped.
				sprite.rotation = -1f * ccMacros.CC_RADIANS_TO_DEGREES(ropeAngle);
				spriteSheet.addChild(sprite);
				ropeSprites.addObject(sprite);
			}
		}
		
	}
	
	public  void resetWithPoints(Vector2 pointA, Vector2 pointB)
	{
		float distance = CGPointExtension.ccpDistance(pointA, pointB);

		Vector2 ptDiff = CGPointExtension.ccpSub(pointB, pointA);
		// numPoints and the stick rest lengths from createRope are kept; only the positions are
		// re-laid for the new ends, and setPos clears every point's velocity.
		float dx = distance / (float)(numPoints - 1);
		
		for(int i = 0; i < numPoints; ++i)
		{	
			Vector2 runningPoint = CGPointExtension.ccpAdd(pointA, CGPointExtension.ccpMult(CGPointExtension.ccpNormalize(ptDiff), dx * i * (1.0f - antiSagHack)));
			VPoint point = (VPoint)vPoints.objectAtIndex(i);
			point.setPos(runningPoint.x, runningPoint.y);
		}
	}
	
	/// <summary>
	/// setPos on both ends clears their implied velocity, so each step they sit exactly on pointA
	/// and pointB.
	/// </summary>
	public  void updateWithPoints(Vector2 pointA, Vector2 pointB, float dt)
	{
		((VPoint)vPoints.objectAtIndex(0)).setPos(pointA.x, pointA.y);
		((VPoint)vPoints.objectAtIndex(numPoints - 1)).setPos(pointB.x, pointB.y);
		
		// Gravity is applied before update, so its displacement becomes part of the implied
		// velocity carried into the next step. The end points are skipped so they stay pinned.
		for(int i = 1; i < numPoints - 1; ++i)
		{
			((VPoint)vPoints.objectAtIndex(i)).applyGravity(dt);
			((VPoint)vPoints.objectAtIndex(i)).update();
		}

		// Each pass moves every stick back toward its rest length; later sticks see the
		// corrections already made by earlier ones in the same pass.
		for(int j = 0; j < 4; j++)
		{	
			for(int i = 0; i < numPoints - 1; ++i)
			{
				((VStick)vSticks.objectAtIndex(i)).contract();
			}
		}
	}
	/// <summary>
	/// Same step as the overload above, but the gravity displacement is given per axis and is
	/// already scaled by dt.
	/// </summary>
	public  void updateWithPoints(Vector2 pointA, Vector2 pointB, float gxdt, float gydt)
	{
		((VPoint)vPoints.objectAtIndex(0)).setPos(pointA.x, pointA.y);
		((VPoint)vPoints.objectAtIndex(numPoints - 1)).setPos(pointB.x, pointB.y);
		
		for(int i = 1; i < numPoints - 1; ++i)
		{
			((VPoint)vPoints.objectAtIndex(i)).applyGravityxdt(gxdt, gydt);
			((VPoint)vPoints.objectAtIndex(i)).update();
		}

		for(int j = 0; j < 4; j++)
		{	
			for(int i = 0; i < numPoints - 1; ++i)
			{
				((VStick)vSticks.objectAtIndex(i)).contract();
			}
		}
	}

	public  void updateSprites()
	{
		// Sprite i follows stick i: it is centred on the stick's midpoint and turned to its
		// direction, as in createRope.
		if (spriteSheet != null) {
			for (int i = 0; i < numPoints - 1; ++i)
			{
				VPoint pA = ((VStick)vSticks.objectAtIndex(i)).getPointA();
				VPoint pB = ((VStick)vSticks.objectAtIndex(i)).getPointB();
				Vector2 p1 = CGPointExtension.ccp(pA.x, pA.y);
				Vector2 p2 = CGPointExtension.ccp(pB.x, pB.y);
				Vector2 connVector = CGPointExtension.ccpSub(p1, p2);
				float ropeAngle = CGPointExtension.ccpToAngle(connVector);
				CCSprite sprite = (CCSprite)ropeSprites.objectAtIndex(i);
				sprite.position = CGPointExtension.ccpMidpoint(p1, p2);
				sprite.rotation = -ccMacros.CC_RADIANS_TO_DEGREES(ropeAngle);
			}
		}
	}

	public  void removeSprites()
	{
		// Needs a sprite sheet. Afterwards ropeSprites is null, so updateSprites must not run
		// again on this rope.
		for (int i = 0; i < numPoints - 1; ++i)
		{
			CCSprite sprite = (CCSprite)ropeSprites.objectAtIndex(i);			
			spriteSheet.removeChild(sprite, true);
		}
		
		ropeSprites.removeAllObjects();
		ropeSprites = null;
	}
}
