// Replaces Box2D, written from its callers: b2AABB, b2RayCastInput, b2RayCastOutput and b2MassData
// (src/Box2D/Collision/b2ChainShape.cs, Balloon, Crane, Structure), b2Manifold (GameContactListener,
// PhysicsSystemContactListener); b2Collision gives the world's contacts the touching points of two shapes.
using System;
using Box2D.Common;
using UnityEngine;

namespace Box2D.Collision
{
	public struct b2AABB
	{
		public Vector2 lowerBound;
		public Vector2 upperBound;

		internal bool Overlaps(b2AABB other)
		{
			return !(other.lowerBound.x > upperBound.x || other.lowerBound.y > upperBound.y ||
				lowerBound.x > other.upperBound.x || lowerBound.y > other.upperBound.y);
		}
	}

	/// <summary>
	/// A ray from p1 toward p2, cut at p1 + maxFraction * (p2 - p1).
	/// </summary>
	public struct b2RayCastInput
	{
		public Vector2 p1;
		public Vector2 p2;
		public float maxFraction;
	}

	/// <summary>
	/// The hit lies at p1 + fraction * (p2 - p1); normal is the surface normal there.
	/// </summary>
	public struct b2RayCastOutput
	{
		public Vector2 normal;
		public float fraction;
	}

	/// <summary>
	/// Mass, centre of mass relative to the body origin, and rotational inertia about the body origin.
	/// </summary>
	public struct b2MassData
	{
		public float mass;
		public Vector2 center;
		public float I;
	}

	/// <summary>
	/// Where two shapes touch, in world coordinates: normal points from shape A to shape B and a
	/// negative separation is an overlap. Points carry ids so the solver's impulses can follow a
	/// point from one step to the next.
	/// </summary>
	public struct b2Manifold
	{
		public int pointCount;
		internal Vector2 normal;
		internal Vector2[] points;
		internal float[] separations;
		internal int[] ids;
		internal float[] normalImpulses;
		internal float[] tangentImpulses;

		internal static b2Manifold Create()
		{
			b2Manifold m = new b2Manifold();
			m.points = new Vector2[2];
			m.separations = new float[2];
			m.ids = new int[2];
			m.normalImpulses = new float[2];
			m.tangentImpulses = new float[2];
			return m;
		}

		internal void AddPoint(Vector2 point, float separation, int id)
		{
			points[pointCount] = point;
			separations[pointCount] = separation;
			ids[pointCount] = id;
			pointCount++;
		}
	}

	/// <summary>
	/// One child of a shape placed in the world as a convex polygon with a skin radius: a circle
	/// has one vertex, an edge two (with its two facing normals), a polygon its counter-clockwise
	/// vertices.
	/// </summary>
	internal class b2Proxy
	{
		internal Vector2[] vertices = new Vector2[b2PolygonShape.b2_maxPolygonVertices];
		internal Vector2[] normals = new Vector2[b2PolygonShape.b2_maxPolygonVertices];
		internal int count;
		internal float radius;
		// An edge's neighbours when it belongs to a chain, so bodies slide across the joins.
		internal bool hasVertex0;
		internal bool hasVertex3;
		internal Vector2 vertex0;
		internal Vector2 vertex3;

		internal b2Proxy(b2Shape shape, int childIndex, b2Transform xf)
		{
			radius = shape.m_radius;
			switch (shape.m_type)
			{
			case b2Shape.Type.e_circle:
				count = 1;
				vertices[0] = b2Math.b2Mul(xf, ((b2CircleShape)shape).m_p);
				break;
			case b2Shape.Type.e_polygon:
				b2PolygonShape polygon = (b2PolygonShape)shape;
				count = polygon.m_count;
				for (int i = 0; i < count; i++)
				{
					vertices[i] = b2Math.b2Mul(xf, polygon.m_vertices[i]);
					normals[i] = b2Math.b2Mul(xf.q, polygon.m_normals[i]);
				}
				break;
			case b2Shape.Type.e_edge:
				SetEdge((b2EdgeShape)shape, xf);
				break;
			case b2Shape.Type.e_chain:
				b2EdgeShape edge = new b2EdgeShape();
				((b2ChainShape)shape).GetChildEdge(ref edge, childIndex);
				SetEdge(edge, xf);
				break;
			}
		}

		private void SetEdge(b2EdgeShape edge, b2Transform xf)
		{
			count = 2;
			vertices[0] = b2Math.b2Mul(xf, edge.m_vertex1);
			vertices[1] = b2Math.b2Mul(xf, edge.m_vertex2);
			Vector2 normal = b2Math.b2Cross(vertices[1] - vertices[0], 1.0f);
			normal.Normalize();
			normals[0] = normal;
			normals[1] = -normal;
			hasVertex0 = edge.m_hasVertex0;
			hasVertex3 = edge.m_hasVertex3;
			vertex0 = b2Math.b2Mul(xf, edge.m_vertex0);
			vertex3 = b2Math.b2Mul(xf, edge.m_vertex3);
		}

		/// <summary>
		/// For a chain's edge: true when a point in the region beyond end vertex index belongs to
		/// the neighbouring edge, which then makes the contact instead.
		/// </summary>
		internal bool NeighbourOwns(int index, Vector2 point)
		{
			if (count != 2)
			{
				return false;
			}
			if (index == 0)
			{
				return hasVertex0 && b2Math.b2Dot(vertices[0] - vertex0, vertices[0] - point) > 0.0f;
			}
			return hasVertex3 && b2Math.b2Dot(vertex3 - vertices[1], point - vertices[1]) > 0.0f;
		}

		/// <summary>
		/// For a chain's edge: whether a contact normal m (pointing away from the edge, to the side
		/// front faces) can arise there. Beyond a join that is flat or bends toward the front only
		/// the edge's own normal can; beyond a join that bends away, normals up to the neighbour's.
		/// </summary>
		internal bool Admits(Vector2 m, Vector2 front)
		{
			Vector2 t = (vertices[1] - vertices[0]).normalized;
			float mt = b2Math.b2Dot(m, t);
			if (Math.Abs(mt) < 0.01f)
			{
				return true;
			}
			bool atStart = mt < 0.0f;
			if (!(atStart ? hasVertex0 : hasVertex3))
			{
				return true;
			}
			Vector2 join = atStart ? vertices[0] : vertices[1];
			Vector2 neighbour = atStart ? vertex0 : vertex3;
			if (b2Math.b2Dot(front, neighbour - join) >= 0.0f)
			{
				return false;
			}
			Vector2 neighbourNormal = b2Math.b2Cross(neighbour - join, 1.0f).normalized;
			if (b2Math.b2Dot(neighbourNormal, front) < 0.0f)
			{
				neighbourNormal = -neighbourNormal;
			}
			float limit = b2Math.b2Dot(neighbourNormal, t);
			return atStart ? mt >= limit : mt <= limit;
		}
	}

	/// <summary>
	/// Contact points between two shape children, as Box2D finds them: circles directly, a
	/// polygon or edge against a circle by its nearest face or vertex, and two polygons or a
	/// polygon and an edge by the axis of least overlap, clipping the other shape's face against
	/// the reference face.
	/// </summary>
	internal static class b2Collision
	{
		/// <summary>
		/// A circle is only ever shape B unless both are circles; two edges never collide.
		/// </summary>
		internal static b2Manifold Collide(b2Proxy A, b2Proxy B)
		{
			b2Manifold manifold = b2Manifold.Create();
			if (A.count == 1)
			{
				CollideCircles(ref manifold, A, B);
			}
			else if (B.count == 1)
			{
				CollidePolygonAndCircle(ref manifold, A, B);
			}
			else
			{
				CollidePolygons(ref manifold, A, B);
			}
			return manifold;
		}

		/// <summary>
		/// True when the shapes, skins included, overlap; sensors use this.
		/// </summary>
		internal static bool TestOverlap(b2Proxy A, b2Proxy B)
		{
			if (A.count > 1 && B.count > 1)
			{
				int edge;
				float totalRadius = A.radius + B.radius;
				return FindMaxSeparation(out edge, A, B) <= totalRadius && FindMaxSeparation(out edge, B, A) <= totalRadius;
			}
			return Collide(A, B).pointCount > 0;
		}

		private static void CollideCircles(ref b2Manifold manifold, b2Proxy A, b2Proxy B)
		{
			Vector2 d = B.vertices[0] - A.vertices[0];
			float distance = d.magnitude;
			float separation = distance - A.radius - B.radius;
			if (separation > 0.0f)
			{
				return;
			}
			Vector2 normal = distance > float.Epsilon ? d / distance : new Vector2(0.0f, 1.0f);
			Vector2 surfaceA = A.vertices[0] + A.radius * normal;
			Vector2 surfaceB = B.vertices[0] - B.radius * normal;
			manifold.normal = normal;
			manifold.AddPoint(0.5f * (surfaceA + surfaceB), separation, 0);
		}

		private static void CollidePolygonAndCircle(ref b2Manifold manifold, b2Proxy polygon, b2Proxy circle)
		{
			Vector2 c = circle.vertices[0];
			float radius = polygon.radius + circle.radius;

			// The face the centre lies furthest in front of.
			int normalIndex = 0;
			float separation = float.MinValue;
			for (int i = 0; i < polygon.count; i++)
			{
				float s = b2Math.b2Dot(polygon.normals[i], c - polygon.vertices[i]);
				if (s > radius)
				{
					return;
				}
				if (s > separation)
				{
					separation = s;
					normalIndex = i;
				}
			}

			int i2 = normalIndex + 1 < polygon.count ? normalIndex + 1 : 0;
			Vector2 v1 = polygon.vertices[normalIndex];
			Vector2 v2 = polygon.vertices[i2];
			Vector2 normal;
			Vector2 pointOnPolygon;
			if (separation < float.Epsilon)
			{
				// The centre is inside: push out through that face.
				normal = polygon.normals[normalIndex];
				pointOnPolygon = c - separation * normal;
			}
			else if (b2Math.b2Dot(c - v1, v2 - v1) <= 0.0f)
			{
				if ((c - v1).sqrMagnitude > radius * radius || polygon.NeighbourOwns(normalIndex, c))
				{
					return;
				}
				normal = (c - v1).normalized;
				pointOnPolygon = v1;
			}
			else if (b2Math.b2Dot(c - v2, v1 - v2) <= 0.0f)
			{
				if ((c - v2).sqrMagnitude > radius * radius || polygon.NeighbourOwns(i2, c))
				{
					return;
				}
				normal = (c - v2).normalized;
				pointOnPolygon = v2;
			}
			else
			{
				normal = polygon.normals[normalIndex];
				pointOnPolygon = c - separation * normal;
			}

			Vector2 surfaceA = pointOnPolygon + polygon.radius * normal;
			Vector2 surfaceB = c - circle.radius * normal;
			manifold.normal = normal;
			manifold.AddPoint(0.5f * (surfaceA + surfaceB), b2Math.b2Dot(c - pointOnPolygon, normal) - radius, 0);
		}

		/// <summary>
		/// The largest separation of poly2 from a face of poly1; edgeIndex names that face.
		/// </summary>
		private static float FindMaxSeparation(out int edgeIndex, b2Proxy poly1, b2Proxy poly2)
		{
			edgeIndex = 0;
			float maxSeparation = float.MinValue;
			for (int i = 0; i < poly1.count; i++)
			{
				Vector2 n = poly1.normals[i];
				Vector2 v1 = poly1.vertices[i];
				float si = float.MaxValue;
				for (int j = 0; j < poly2.count; j++)
				{
					si = Math.Min(si, b2Math.b2Dot(n, poly2.vertices[j] - v1));
				}
				if (si > maxSeparation)
				{
					maxSeparation = si;
					edgeIndex = i;
				}
			}
			return maxSeparation;
		}

		private static void CollidePolygons(ref b2Manifold manifold, b2Proxy polyA, b2Proxy polyB)
		{
			float totalRadius = polyA.radius + polyB.radius;
			int edgeA;
			float separationA = FindMaxSeparation(out edgeA, polyA, polyB);
			if (separationA > totalRadius)
			{
				return;
			}
			int edgeB;
			float separationB = FindMaxSeparation(out edgeB, polyB, polyA);
			if (separationB > totalRadius)
			{
				return;
			}

			// The reference face is A's unless B's is clearly better, which keeps the choice steady.
			b2Proxy poly1 = polyA;
			b2Proxy poly2 = polyB;
			int edge1 = edgeA;
			bool flip = false;
			if (separationB > separationA + 0.1f * b2Settings.b2_linearSlop && AdmitsFace(polyA, polyB, edgeB))
			{
				poly1 = polyB;
				poly2 = polyA;
				edge1 = edgeB;
				flip = true;
			}

			// The incident face is poly2's face most opposed to the reference normal.
			Vector2 normal1 = poly1.normals[edge1];
			int index = 0;
			float minDot = float.MaxValue;
			for (int i = 0; i < poly2.count; i++)
			{
				float dot = b2Math.b2Dot(normal1, poly2.normals[i]);
				if (dot < minDot)
				{
					minDot = dot;
					index = i;
				}
			}
			int i2 = index + 1 < poly2.count ? index + 1 : 0;
			int idBase = (flip ? 1 << 12 : 0) | (edge1 << 8);
			Vector2[] incident = new Vector2[] { poly2.vertices[index], poly2.vertices[i2] };
			int[] incidentIds = new int[] { idBase | index, idBase | i2 };

			Vector2 v11 = poly1.vertices[edge1];
			Vector2 v12 = poly1.vertices[edge1 + 1 < poly1.count ? edge1 + 1 : 0];
			Vector2 tangent = (v12 - v11).normalized;
			Vector2 normal = b2Math.b2Cross(tangent, 1.0f);
			float frontOffset = b2Math.b2Dot(normal, v11);
			float sideOffset1 = -b2Math.b2Dot(tangent, v11) + totalRadius;
			float sideOffset2 = b2Math.b2Dot(tangent, v12) + totalRadius;

			// Clip the incident face to the sides of the reference face.
			if (!ClipSegmentToLine(incident, incidentIds, -tangent, sideOffset1, idBase | 16) ||
				!ClipSegmentToLine(incident, incidentIds, tangent, sideOffset2, idBase | 32))
			{
				return;
			}

			manifold.normal = flip ? -normal : normal;
			for (int i = 0; i < 2; i++)
			{
				float separation = b2Math.b2Dot(normal, incident[i]) - frontOffset;
				if (separation <= totalRadius)
				{
					Vector2 onReference = incident[i] + (poly1.radius - separation) * normal;
					Vector2 onIncident = incident[i] - poly2.radius * normal;
					manifold.AddPoint(0.5f * (onReference + onIncident), separation - totalRadius, incidentIds[i]);
				}
			}
		}

		/// <summary>
		/// Whether polyB's face may be the reference against polyA: always, unless polyA is a
		/// chain's edge that cannot give that normal.
		/// </summary>
		private static bool AdmitsFace(b2Proxy polyA, b2Proxy polyB, int edgeB)
		{
			if (polyA.count != 2)
			{
				return true;
			}
			Vector2 centroid = Vector2.zero;
			for (int i = 0; i < polyB.count; i++)
			{
				centroid += polyB.vertices[i];
			}
			centroid *= 1.0f / polyB.count;
			Vector2 front = b2Math.b2Dot(polyA.normals[0], centroid - polyA.vertices[0]) >= 0.0f ? polyA.normals[0] : polyA.normals[1];
			return polyA.Admits(-polyB.normals[edgeB], front);
		}

		/// <summary>
		/// Keeps the part of the segment behind the line dot(normal, v) = offset; false when less
		/// than the two end points would remain.
		/// </summary>
		private static bool ClipSegmentToLine(Vector2[] v, int[] ids, Vector2 normal, float offset, int clipId)
		{
			float distance0 = b2Math.b2Dot(normal, v[0]) - offset;
			float distance1 = b2Math.b2Dot(normal, v[1]) - offset;
			if (distance0 > 0.0f && distance1 > 0.0f)
			{
				return false;
			}
			if (distance0 > 0.0f || distance1 > 0.0f)
			{
				Vector2 cut = v[0] + (distance0 / (distance0 - distance1)) * (v[1] - v[0]);
				int outside = distance0 > 0.0f ? 0 : 1;
				v[outside] = cut;
				ids[outside] = clipId | (ids[1 - outside] & 0xff);
			}
			return true;
		}
	}
}
