/*
 * Wraps one directed half-edge of a triangulation as the vertex pair (A, B) with its squared
 * length, built by Create from a DelaunayTriangulation's triangle indices and points. Ordering
 * compares squared length only, so sorting edges puts the shortest first. GetBackEdge gives the
 * same segment from the twin half-edge, with A and B swapped.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Hull.DelaunayInternal
{
	/// <summary>
	/// Represents an edge in a Delaunay triangle net
	/// </summary>
	public readonly struct DelaunayEdge : IComparable<DelaunayEdge>
	{
		/// <summary>
		/// Index of the half-edge in the triangle index array whose start vertex is A.
		/// </summary>
		public readonly int HalfEdge;

		/// <summary>
		/// Index of edge vertice A into the list of vectors
		/// </summary>
		public readonly int A;

		/// <summary>
		/// Index of edge vertice B into the list of vectors.
		/// </summary>
		public readonly int B;

		/// <summary>
		/// Squared length avoids a square root and keeps the same order as the true length.
		/// </summary>
		public readonly double LengthSquared;

		/// <summary>
		/// Creates a <see cref="DelaunayEdge.HalfEdge"/> to queue
		/// </summary>
		internal static DelaunayEdge Create(DelaunayTriangulation delaunay, int e)
		{
			// B is the vertex stored at the half-edge that TriMesh.NextHalfEdge gives for e, so
			// the edge runs from the start of e to the start of that half-edge.
			int nextE = TriMesh.NextHalfEdge(e);
			var indices = delaunay.TriangleIndices;
			var points = delaunay.Points;
			int a = indices[e];
			int b = indices[nextE];
			double lenSquaredDA = Point2D.SquaredDistance(points[a], points[b]);
			return new DelaunayEdge(e, a, b, lenSquaredDA);
		}

		/// <summary>
		/// Creates a Delaunay edge between two point vertices at the given triangle halfedge
		/// </summary>
		/// <param name="halfEdge"></param>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <param name="lengthSquared"></param>
		internal DelaunayEdge(int halfEdge, int a, int b, double lengthSquared)
		{
			HalfEdge = halfEdge;
			A = a;
			B = b;
			LengthSquared = lengthSquared;
		}

		/// <summary>
		/// Creates <see cref="DelaunayEdge"/> for the same line (a,b) at the <see cref="TriMesh.HalfEdge.Opposite"/> half edge
		/// </summary>
		internal DelaunayEdge GetBackEdge(DelaunayTriangulation delaunay)
		{
			// LengthSquared is reused, since the twin joins the same two points.
			return new DelaunayEdge(delaunay.HalfEdgeIndices[HalfEdge], B, A, LengthSquared);
		}

		public int CompareTo(DelaunayEdge other)
		{
			// Edges of equal length compare as equal even when their endpoints differ.
			return LengthSquared.CompareTo(other.LengthSquared);
		}

		/// <summary>
		/// Converts the edge to <see cref="Brimeto.Rw.Core.VectorMath.Geometry.Edge"/>
		/// </summary>
		public Edge? ToSimpleEdge(IReadOnlyList<Point2D>? points)
		{
			// A null point list yields null rather than an exception.
			return (points is null ? null : new Edge(points[A], points[B]));
		}

		public override string ToString()
		{
			// Example: A = 3, B = 7, HalfEdge = 12 gives "3->7 e=12".
			StringBuilder builder = new StringBuilder();
			builder.Append(A);
			builder.Append('-');
			builder.Append('>');
			builder.Append(B);
			builder.Append(' ');
			builder.Append('e');
			builder.Append('=');
			builder.Append(HalfEdge);
			return builder.ToString();
		}
	}
}
