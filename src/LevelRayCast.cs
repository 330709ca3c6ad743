using UnityEngine;

using Box2D.Common;
using Box2D.Collision;
using Box2D.Dynamics;

public class LevelCameraRayCast : b2RayCastCallback
{
    public Vector2 m_start;
    public Vector2 m_end;

	// Results report
	public b2Fixture m_fixture = null;
	public Vector2 m_point = new Vector2(0,0);
	public Vector2 m_normal = new Vector2(0,0);
	/// <summary>
	/// -1 marks "no hit yet", since reported fractions lie between 0 and 1.
	/// </summary>
	public float m_fraction = -1.0f;
	
    public LevelCameraRayCast()
    {
        m_start.Set(0,0);
        m_end.Set(0,0);
		reset();
	}
	
	/// <summary>
	/// Call before each cast; otherwise a cast that hits nothing leaves the previous results in
	/// place.
	/// </summary>
	public void reset() {
		m_fixture = null;
        m_fraction = -1;
	}
	
	public float ReportFixture(b2Fixture fixture, Vector2 point, Vector2 normal, float fraction)
	{
		m_fixture = fixture;
		m_point = point;
        m_normal = normal;
        m_fraction = fraction;
		
		// Returning the hit's fraction clips the ray at this point, so Box2D only reports nearer
		// fixtures afterwards and the last stored hit is the closest.
		return fraction;
	}
}

public class LevelRayCastClosest : b2RayCastCallback
{
    public Vector2 m_start;
    public Vector2 m_end;
	
    public bool m_findsensors;

	// Results report
	public b2Fixture m_fixture = null;
	public Vector2 m_point = new Vector2(0,0);
	public Vector2 m_normal = new Vector2(0,0);
	public float m_fraction = -1.0f;
	
    public LevelRayCastClosest()
    {
        m_start.Set(0,0);
        m_end.Set(0,0);
		
		m_findsensors = false;
		
		reset();
	}
	
	public void reset() {
		m_fixture = null;
        m_fraction = -1;
	}
	
	public float ReportFixture(b2Fixture fixture, Vector2 point, Vector2 normal, float fraction)
	{
		if (!m_findsensors && fixture.IsSensor())
		{
			// The is a return value to Box2D's raycast function, namely the following:
			// 0.0f: terminate raycast, 1.0f: continue, -1.0f: use current clipped ray.
			// Clipping the current ray would exclude the sensors from showing up in most cases,
			// so we here simply return -1.0f to discard this fixture and continue with the raycast.
			return -1.0f;
		}
		
		m_fixture = fixture;
		m_point = point;
        m_normal = normal;
        m_fraction = fraction;
		
		// Clipping here makes later reports nearer, so the final stored hit is the closest one.
		return fraction;
	}
}
