// Replaces Box2D, written from its callers: b2Shape (src/Box2D/Collision/b2ChainShape.cs), b2CircleShape (Flower,
// PhysicsUtils), b2EdgeShape (PhysicsUtils, b2ChainShape), b2PolygonShape with Set and SetAsBox (PhysicsUtils,
// PhysicsSystem, PhysicsSystemUtils, Rotator).
using System;
using Box2D.Common;
using UnityEngine;

namespace Box2D.Collision
{
	/// <summary>
	/// A shape in its body's frame. m_radius is a circle's radius, or the skin around polygons,
	/// edges and chains.
	/// </summary>
	public abstract class b2Shape
	{
		public enum Type
		{
			e_circle = 0,
			e_edge = 1,
			e_polygon = 2,
			e_chain = 3,
			e_typeCount = 4
		}

		internal Type m_type;
		internal float m_radius;

		internal abstract b2Shape Clone();
		internal abstract int GetChildCount();
		internal abstract bool TestPoint(b2Transform xf, Vector2 p);
		internal abstract bool RayCast(out b2RayCastOutput output, b2RayCastInput input, b2Transform xf, int childIndex);
		internal abstract void ComputeAABB(ref b2AABB aabb, b2Transform xf, int childIndex);
		internal abstract void ComputeMass(out b2MassData massData, float density);
	}

	public class b2CircleShape : b2Shape
	{
		internal Vector2 m_p;

		public b2CircleShape()
		{
			m_type = b2Shape.Type.e_circle;
			m_radius = 0.0f;
			m_p = Vector2.zero;
		}

		internal override b2Shape Clone()
		{
			b2CircleShape clone = new b2CircleShape();
			clone.m_radius = m_radius;
			clone.m_p = m_p;
			return clone;
		}

		internal override int GetChildCount()
		{
			return 1;
		}

		internal override bool TestPoint(b2Transform xf, Vector2 p)
		{
			return (p - b2Math.b2Mul(xf, m_p)).sqrMagnitude <= m_radius * m_radius;
		}

		internal override bool RayCast(out b2RayCastOutput output, b2RayCastInput input, b2Transform xf, int childIndex)
		{
			output = new b2RayCastOutput();
			// Solves |s + a * r| = radius for the smaller a, with s the ray start from the centre.
			Vector2 s = input.p1 - b2Math.b2Mul(xf, m_p);
			float b = b2Math.b2Dot(s, s) - m_radius * m_radius;
			Vector2 r = input.p2 - input.p1;
			float c = b2Math.b2Dot(s, r);
			float rr = b2Math.b2Dot(r, r);
			float sigma = c * c - rr * b;
			if (sigma < 0.0f || rr < float.Epsilon)
			{
				return false;
			}
			float a = -(c + (float)Math.Sqrt(sigma));
			if (0.0f <= a && a <= input.maxFraction * rr)
			{
				a /= rr;
				output.fraction = a;
				output.normal = (s + a * r).normalized;
				return true;
			}
			return false;
		}

		internal override void ComputeAABB(ref b2AABB aabb, b2Transform xf, int childIndex)
		{
			Vector2 p = b2Math.b2Mul(xf, m_p);
			aabb.lowerBound = new Vector2(p.x - m_radius, p.y - m_radius);
			aabb.upperBound = new Vector2(p.x + m_radius, p.y + m_radius);
		}

		internal override void ComputeMass(out b2MassData massData, float density)
		{
			massData = new b2MassData();
			massData.mass = density * (float)Math.PI * m_radius * m_radius;
			massData.center = m_p;
			massData.I = massData.mass * (0.5f * m_radius * m_radius + b2Math.b2Dot(m_p, m_p));
		}
	}

	/// <summary>
	/// A segment from m_vertex1 to m_vertex2, solid from both sides. m_vertex0 and m_vertex3 are
	/// its neighbours when it is a child of a chain.
	/// </summary>
	public class b2EdgeShape : b2Shape
	{
		internal Vector2 m_vertex0;
		internal Vector2 m_vertex1;
		internal Vector2 m_vertex2;
		internal Vector2 m_vertex3;
		internal bool m_hasVertex0;
		internal bool m_hasVertex3;

		public b2EdgeShape()
		{
			m_type = b2Shape.Type.e_edge;
			m_radius = b2Settings.b2_polygonRadius;
		}

		public void Set(Vector2 v1, Vector2 v2)
		{
			m_vertex1 = v1;
			m_vertex2 = v2;
			m_hasVertex0 = false;
			m_hasVertex3 = false;
		}

		internal override b2Shape Clone()
		{
			b2EdgeShape clone = new b2EdgeShape();
			clone.m_radius = m_radius;
			clone.m_vertex0 = m_vertex0;
			clone.m_vertex1 = m_vertex1;
			clone.m_vertex2 = m_vertex2;
			clone.m_vertex3 = m_vertex3;
			clone.m_hasVertex0 = m_hasVertex0;
			clone.m_hasVertex3 = m_hasVertex3;
			return clone;
		}

		internal override int GetChildCount()
		{
			return 1;
		}

		internal override bool TestPoint(b2Transform xf, Vector2 p)
		{
			// A segment encloses no area.
			return false;
		}

		internal override bool RayCast(out b2RayCastOutput output, b2RayCastInput input, b2Transform xf, int childIndex)
		{
			output = new b2RayCastOutput();
			// The ray in the edge's frame: p1 + t * d meets the edge's line at t.
			Vector2 p1 = b2Math.b2MulT(xf, input.p1);
			Vector2 d = b2Math.b2MulT(xf, input.p2) - p1;
			Vector2 r = m_vertex2 - m_vertex1;
			Vector2 normal = b2Math.b2Cross(r, 1.0f).normalized;
			float numerator = b2Math.b2Dot(normal, m_vertex1 - p1);
			float denominator = b2Math.b2Dot(normal, d);
			if (denominator == 0.0f)
			{
				return false;
			}
			float t = numerator / denominator;
			if (t < 0.0f || input.maxFraction < t)
			{
				return false;
			}
			// The crossing must lie between the end points.
			float rr = b2Math.b2Dot(r, r);
			if (rr == 0.0f)
			{
				return false;
			}
			float s = b2Math.b2Dot(p1 + t * d - m_vertex1, r) / rr;
			if (s < 0.0f || 1.0f < s)
			{
				return false;
			}
			output.fraction = t;
			// The normal faces the side the ray comes from.
			output.normal = numerator > 0.0f ? -b2Math.b2Mul(xf.q, normal) : b2Math.b2Mul(xf.q, normal);
			return true;
		}

		internal override void ComputeAABB(ref b2AABB aabb, b2Transform xf, int childIndex)
		{
			Vector2 v1 = b2Math.b2Mul(xf, m_vertex1);
			Vector2 v2 = b2Math.b2Mul(xf, m_vertex2);
			Vector2 r = new Vector2(m_radius, m_radius);
			aabb.lowerBound = b2Math.b2Min(v1, v2) - r;
			aabb.upperBound = b2Math.b2Max(v1, v2) + r;
		}

		internal override void ComputeMass(out b2MassData massData, float density)
		{
			massData = new b2MassData();
			massData.mass = 0.0f;
			massData.center = 0.5f * (m_vertex1 + m_vertex2);
			massData.I = 0.0f;
		}
	}

	/// <summary>
	/// A convex polygon of up to eight vertices, kept counter-clockwise with an outward normal per
	/// face (face i runs from vertex i to vertex i + 1).
	/// </summary>
	public class b2PolygonShape : b2Shape
	{
		internal const int b2_maxPolygonVertices = 8;

		internal Vector2[] m_vertices = new Vector2[b2_maxPolygonVertices];
		internal Vector2[] m_normals = new Vector2[b2_maxPolygonVertices];
		internal int m_count;

		public b2PolygonShape()
		{
			m_type = b2Shape.Type.e_polygon;
			m_radius = b2Settings.b2_polygonRadius;
			m_count = 0;
		}

		/// <summary>
		/// Takes the first count vertices; clockwise input is turned around.
		/// </summary>
		public void Set(Vector2[] vertices, int count)
		{
			m_count = count;
			float area = 0.0f;
			for (int i = 0; i < count; i++)
			{
				area += b2Math.b2Cross(vertices[i], vertices[i + 1 < count ? i + 1 : 0]);
			}
			for (int i = 0; i < count; i++)
			{
				m_vertices[i] = area < 0.0f ? vertices[count - 1 - i] : vertices[i];
			}
			for (int i = 0; i < count; i++)
			{
				Vector2 edge = m_vertices[i + 1 < count ? i + 1 : 0] - m_vertices[i];
				m_normals[i] = b2Math.b2Cross(edge, 1.0f).normalized;
			}
		}

		/// <summary>
		/// A box of half extents hx and hy centred on center (body frame), turned by angle radians.
		/// </summary>
		public void SetAsBox(float hx, float hy, Vector2 center, float angle)
		{
			m_count = 4;
			b2Transform xf = new b2Transform(center, angle);
			m_vertices[0] = b2Math.b2Mul(xf, new Vector2(-hx, -hy));
			m_vertices[1] = b2Math.b2Mul(xf, new Vector2(hx, -hy));
			m_vertices[2] = b2Math.b2Mul(xf, new Vector2(hx, hy));
			m_vertices[3] = b2Math.b2Mul(xf, new Vector2(-hx, hy));
			m_normals[0] = b2Math.b2Mul(xf.q, new Vector2(0.0f, -1.0f));
			m_normals[1] = b2Math.b2Mul(xf.q, new Vector2(1.0f, 0.0f));
			m_normals[2] = b2Math.b2Mul(xf.q, new Vector2(0.0f, 1.0f));
			m_normals[3] = b2Math.b2Mul(xf.q, new Vector2(-1.0f, 0.0f));
		}

		internal override b2Shape Clone()
		{
			b2PolygonShape clone = new b2PolygonShape();
			clone.m_radius = m_radius;
			clone.m_count = m_count;
			Array.Copy(m_vertices, clone.m_vertices, m_count);
			Array.Copy(m_normals, clone.m_normals, m_count);
			return clone;
		}

		internal override int GetChildCount()
		{
			return 1;
		}

		internal override bool TestPoint(b2Transform xf, Vector2 p)
		{
			Vector2 pLocal = b2Math.b2MulT(xf, p);
			for (int i = 0; i < m_count; i++)
			{
				if (b2Math.b2Dot(m_normals[i], pLocal - m_vertices[i]) > 0.0f)
				{
					return false;
				}
			}
			return true;
		}

		internal override bool RayCast(out b2RayCastOutput output, b2RayCastInput input, b2Transform xf, int childIndex)
		{
			output = new b2RayCastOutput();
			// Cuts the ray's fraction range [lower, upper] by each face's half plane.
			Vector2 p1 = b2Math.b2MulT(xf, input.p1);
			Vector2 d = b2Math.b2MulT(xf, input.p2) - p1;
			float lower = 0.0f;
			float upper = input.maxFraction;
			int index = -1;
			for (int i = 0; i < m_count; i++)
			{
				float numerator = b2Math.b2Dot(m_normals[i], m_vertices[i] - p1);
				float denominator = b2Math.b2Dot(m_normals[i], d);
				if (denominator == 0.0f)
				{
					if (numerator < 0.0f)
					{
						return false;
					}
				}
				else if (denominator < 0.0f && numerator < lower * denominator)
				{
					// The ray enters this face's half plane.
					lower = numerator / denominator;
					index = i;
				}
				else if (denominator > 0.0f && numerator < upper * denominator)
				{
					upper = numerator / denominator;
				}
				if (upper < lower)
				{
					return false;
				}
			}
			if (index >= 0)
			{
				output.fraction = lower;
				output.normal = b2Math.b2Mul(xf.q, m_normals[index]);
				return true;
			}
			return false;
		}

		internal override void ComputeAABB(ref b2AABB aabb, b2Transform xf, int childIndex)
		{
			Vector2 lower = b2Math.b2Mul(xf, m_vertices[0]);
			Vector2 upper = lower;
			for (int i = 1; i < m_count; i++)
			{
				Vector2 v = b2Math.b2Mul(xf, m_vertices[i]);
				lower = b2Math.b2Min(lower, v);
				upper = b2Math.b2Max(upper, v);
			}
			Vector2 r = new Vector2(m_radius, m_radius);
			aabb.lowerBound = lower - r;
			aabb.upperBound = upper + r;
		}

		/// <summary>
		/// Sums the triangles fanned out from vertex 0.
		/// </summary>
		internal override void ComputeMass(out b2MassData massData, float density)
		{
			massData = new b2MassData();
			Vector2 s = m_vertices[0];
			Vector2 center = Vector2.zero;
			float area = 0.0f;
			float I = 0.0f;
			const float k_inv3 = 1.0f / 3.0f;
			for (int i = 0; i < m_count; i++)
			{
				Vector2 e1 = m_vertices[i] - s;
				Vector2 e2 = m_vertices[i + 1 < m_count ? i + 1 : 0] - s;
				float D = b2Math.b2Cross(e1, e2);
				float triangleArea = 0.5f * D;
				area += triangleArea;
				center += triangleArea * k_inv3 * (e1 + e2);
				float intx2 = e1.x * e1.x + e2.x * e1.x + e2.x * e2.x;
				float inty2 = e1.y * e1.y + e2.y * e1.y + e2.y * e2.y;
				I += (0.25f * k_inv3 * D) * (intx2 + inty2);
			}
			massData.mass = density * area;
			center *= 1.0f / area;
			massData.center = center + s;
			// Inertia about the body origin, moved from vertex 0.
			massData.I = density * I + massData.mass * (b2Math.b2Dot(massData.center, massData.center) - b2Math.b2Dot(center, center));
		}
	}
}
