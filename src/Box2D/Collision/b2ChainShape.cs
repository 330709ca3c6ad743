/*
 * Describes a chain of line segments for collision as a vertex array, where child i is the edge
 * from vertex i to vertex i + 1. CreateLoop and CreateChain fill that array. A loop closes itself
 * by repeating its first vertex at the end and setting ghost vertices on both sides, while an open
 * chain gets ghosts only through SetPrevVertex and SetNextVertex. GetChildEdge turns one child
 * into an edge shape that carries its neighbours, and RayCast and ComputeAABB work on one child
 * segment at a time. The chain has no area, so point tests return false and its mass data is all
 * zero.
 */
using Box2D.Common;
using UnityEngine;

namespace Box2D.Collision
{
	public class b2ChainShape : b2Shape
	{
		// Fields
		internal Vector2[] m_vertices;
		internal int m_count;
		internal Vector2 m_prevVertex;
		internal Vector2 m_nextVertex;
		internal bool m_hasPrevVertex;
		internal bool m_hasNextVertex;

		// Constructors
		internal b2ChainShape()
		{
			m_type = b2Shape.Type.e_chain;
			m_radius = b2Settings.b2_polygonRadius;
			m_vertices = null;
			m_count = 0;
			m_hasPrevVertex = false;
			m_hasNextVertex = false;
		}

		// Methods
		internal void CreateLoop(Vector2[] vertices, int count)
		{
			// A loop of count points stores count + 1 vertices, so 4 points give m_count 5 and 4
			// child edges.
			m_count = count + 1;
			m_vertices = new Vector2[m_count];
			for (int i = 0; i < count; i++)
			{
				m_vertices[i] = vertices[i];
			}
			m_vertices[count] = m_vertices[0];
			// The ghost before the first edge is the last real point and the ghost after the last
			// edge is vertex 1, so the closing edge has neighbours on both ends.
			m_prevVertex = m_vertices[m_count - 2];
			m_nextVertex = m_vertices[1];
			m_hasPrevVertex = true;
			m_hasNextVertex = true;
		}

		internal void CreateChain(Vector2[] vertices, int count)
		{
			m_count = count;
			m_vertices = new Vector2[count];
			for (int i = 0; i < count; i++)
			{
				m_vertices[i] = vertices[i];
			}
			// Clearing the flags drops any ghosts left over from an earlier loop.
			m_hasPrevVertex = false;
			m_hasNextVertex = false;
		}

		internal void SetPrevVertex(Vector2 prevVertex)
		{
			m_prevVertex = prevVertex;
			m_hasPrevVertex = true;
		}

		internal void SetNextVertex(Vector2 nextVertex)
		{
			m_nextVertex = nextVertex;
			m_hasNextVertex = true;
		}

		internal override b2Shape Clone()
		{
			b2ChainShape clone = new b2ChainShape();
			clone.m_type = m_type;
			clone.m_radius = m_radius;
			// CreateChain copies the vertices but clears the ghost flags, so the ghosts are copied
			// back afterwards.
			clone.CreateChain(m_vertices, m_count);
			clone.m_prevVertex = m_prevVertex;
			clone.m_nextVertex = m_nextVertex;
			clone.m_hasPrevVertex = m_hasPrevVertex;
			clone.m_hasNextVertex = m_hasNextVertex;
			return clone;
		}

		internal override int GetChildCount()
		{
			// Each consecutive pair of vertices is one child, so n vertices give n - 1 children.
			return m_count - 1;
		}

		internal void GetChildEdge(ref b2EdgeShape edge, int index)
		{
			edge.m_type = b2Shape.Type.e_edge;
			edge.m_radius = m_radius;
			edge.m_vertex1 = m_vertices[index];
			edge.m_vertex2 = m_vertices[index + 1];
			// A neighbour inside the array is taken from the array; at either end the stored ghost
			// vertex and its flag are used instead.
			if (index > 0)
			{
				edge.m_vertex0 = m_vertices[index - 1];
				edge.m_hasVertex0 = true;
			}
			else
			{
				edge.m_vertex0 = m_prevVertex;
				edge.m_hasVertex0 = m_hasPrevVertex;
			}
			if (index < m_count - 2)
			{
				edge.m_vertex3 = m_vertices[index + 2];
				edge.m_hasVertex3 = true;
			}
			else
			{
				edge.m_vertex3 = m_nextVertex;
				edge.m_hasVertex3 = m_hasNextVertex;
			}
		}

		internal override bool TestPoint(b2Transform xf, Vector2 p)
		{
			return false;
		}

		internal override bool RayCast(out b2RayCastOutput output, b2RayCastInput input, b2Transform xf, int childIndex)
		{
			b2EdgeShape edgeShape = new b2EdgeShape();
			int i1 = childIndex;
			int i2 = childIndex + 1;
			if (i2 == m_count)
			{
				i2 = 0;
			}
			edgeShape.m_vertex1 = m_vertices[i1];
			edgeShape.m_vertex2 = m_vertices[i2];
			return edgeShape.RayCast(out output, input, xf, 0);
		}

		internal override void ComputeAABB(ref b2AABB aabb, b2Transform xf, int childIndex)
		{
			int i1 = childIndex;
			int i2 = childIndex + 1;
			if (i2 == m_count)
			{
				i2 = 0;
			}
			// The box spans the two end points of the segment after the transform.
			Vector2 v1 = b2Math.b2Mul(xf, m_vertices[i1]);
			Vector2 v2 = b2Math.b2Mul(xf, m_vertices[i2]);
			aabb.lowerBound = b2Math.b2Min(v1, v2);
			aabb.upperBound = b2Math.b2Max(v1, v2);
		}

		internal override void ComputeMass(out b2MassData massData, float density)
		{
			massData = new b2MassData();
			massData.mass = 0f;
			massData.center.Set(0f, 0f);
			massData.I = 0f;
		}
	}
}
