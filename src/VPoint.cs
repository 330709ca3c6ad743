/*
 * A point moved by Verlet integration: its velocity is implied by the gap between its current and
 * previous position, and gravity is subtracted directly from the position.
 */
using Foundation;
using ApplicationServices;
using UnityEngine;

public class VPoint : NSObject {
	private static float vPointGravityX = 0.00f;
	private static float vPointGravityY = 9.8f;

    public float x {get; set;}
    public float y {get; set;}
	
	float oldx;
	float oldy;
	
	public static void setGravity(float gx, float gy) {
		vPointGravityX = gx;
		vPointGravityY = gy;
	}
	
	public static Vector2 getGravity() {
		return CGGeometry.CGPointMake(vPointGravityX, vPointGravityY);
	}
	
	public void setPos(float argX, float argY)
	{
		x = oldx = argX;
		y = oldy = argY;
	}
	
	public void update()
	{
		float px = x, py = y;
		// For example, oldx 10 and x 12 give x 14 and oldx 12.
		x += x - oldx;
		y += y - oldy;
		oldx = px;
		oldy = py;
	}
	
	public void applyGravity(float dt)
	{
		x -= vPointGravityX * dt;
		y -= vPointGravityY * dt;
	}
	
	public void applyGravity(float dt, float gx, float gy)
	{
		x -= gx * dt;
		y -= gy * dt;
	}
	
	public void applyGravityxdt(float gxdt, float gydt)
	{
		x -= gxdt;
		y -= gydt;
	}
}
