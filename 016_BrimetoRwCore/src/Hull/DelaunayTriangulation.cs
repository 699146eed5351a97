/*
 * Builds and queries a Delaunay triangulation of 2D points and a checked 3D triangle mesh. Both
 * store triangles as flat index arrays, where triangle t owns slots 3t, 3t+1 and 3t+2. A parallel
 * half-edge array holds, for each slot, its twin slot in the neighbouring triangle, or -1 where
 * there is none. DelaunayTriangulation.Create gets these arrays and the hull from DelaunayUtils
 * and wraps them; its hull and concave-outline queries read them, and ConcaveHullBuilder traces
 * the outlines. Mesh3D builds its own twin array in its constructor, and Read passes through that
 * constructor, so every loaded mesh is checked. TriMesh holds the index arithmetic both classes
 * share, and GraphML writes a triangulation out as a graph document.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Brimeto.Rw.Core.Hull.DelaunayInternal;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Hull
{
    /// <summary>
    /// Delaunay triangulation optimized for point cloud filtering for surveying
    /// applications with single-precision floating point inputs (UTM
    /// coordinates).
    ///
    /// This is my C# port of JS port of the algorithm in the original C++: https://mapbox.github.io/delaunator/
    /// </summary>
    public class DelaunayTriangulation
    {
        /// <summary>
        /// Point indices, three per triangle, in the layout described on TriangleIndices.
        /// </summary>
        private readonly int[] _triangles;
        /// <summary>
        /// Same length as _triangles: for each half-edge slot, the twin slot in the adjacent
        /// triangle, or -1 on the outer boundary.
        /// </summary>
        private readonly int[] _halfEdges;
        /// <summary>
        /// Point indices of the convex hull in walking order, without repeating the first point.
        /// </summary>
        private readonly int[] _hull;

        /// <summary>
        /// Returns null when ct is cancelled, so callers must check the result before using it.
        /// Fewer than three points, or a null list, throws before any work starts.
        /// </summary>
        public static DelaunayTriangulation Create(IReadOnlyList<Point2D> points, IProgress<int> progressCallback, CancellationToken ct)
        {
            if (points == null || points.Count < 3) throw new ArgumentException("Need at least 3 points");
            if (progressCallback == null) throw new ArgumentNullException(nameof(progressCallback));

            var (bbox, triangles, halfEdges, hull) = DelaunayUtils.BuildDelaunayTriangulation(points, progressCallback, ct);
            // The builder may stop early on cancellation and leave partial arrays, so they are
            // dropped here instead of being wrapped.
            if (ct.IsCancellationRequested) return null;

            return new DelaunayTriangulation(points, bbox, triangles, halfEdges, hull);
        }

        /// <summary>
        /// Private, so every instance comes from Create and holds arrays built by DelaunayUtils.
        /// The arrays are kept as they are, not copied, and the read-only properties expose them
        /// directly.
        /// </summary>
        private DelaunayTriangulation(IReadOnlyList<Point2D> points, Bounds2D boundingBox,
            int[] triangles, int[] halfEdges, int[] hull)
        {
            Points = points;
            BoundingBox = boundingBox;

            _triangles = triangles;
            _halfEdges = halfEdges;
            _hull = hull;
        }

        public IReadOnlyList<Point2D> Points { get; }

        /// <summary>
        /// This bounding box is of all the points provided in the constructor as if
        /// they had been passed to the static method FromBounds
        /// </summary>
        public Bounds2D BoundingBox { get; }

        /// <summary>
        /// Number of triangles
        /// </summary>
        public int TrianglesCount => _triangles.Length / 3;

        /// <summary>
        /// List the point indeces of each triangle in a triangle from the
        /// Delaunay triangulation.
        ///
        /// {t0.A, t0.B, t0.C, t1.A, t1.B, t1.C, t2.A, t2.B, ...}
        /// </summary>
        public IReadOnlyList<int> TriangleIndices => _triangles;

        /// <summary>
        /// - Index into TriangleIndices
        /// - There are three of these per triangle.
        /// - Half edges of Δi are (3*i), (3*i+1), and (3*i+2)
        /// - HalfEdges[i] contains the opposite half-edge in the adjacent triangle,
        ///   or -1 if there is no adjacent triangle.
        /// - halfEdge.triangle = floor(halfEdge / 3) 
        /// - nextHalfEdge(e) = (e % 3 == 2)? e-2 : e + 1
        /// - prevHalfEdge(e) = (e % 3 == 0)? e+2 : e - 1
        /// </summary>
        public IReadOnlyList<int> HalfEdgeIndices => _halfEdges;

        /// <summary>
        /// Number of points on the convex hull of all input points.
        /// </summary>
        public int HullCount => _hull.Length;

        /// <summary>
        /// Indices to the points on the convex hull from the input points.
        /// This is a polygon, it does not contain the first reperated point.
        /// </summary>
        public IReadOnlyList<int> HullIndices => _hull;

        public (Point2D A, Point2D B, Point2D C) GetTriangle(int t)
        {
            var (aIndex, bIndex, cIndex) = GetTriangleIndices(t);
            var A = Points[aIndex];
            var B = Points[bIndex];
            var C = Points[cIndex];
            return (A, B, C);
        }

        /// <summary>
        /// The three points of triangle t
        /// </summary>
        /// <param name="t">Triangle index</param>
        /// <returns>Triangle point indices</returns>
        public (int A, int B, int C) GetTriangleIndices(int t)
        {
            // Triangle t owns slots 3t to 3t+2; for example, t = 4 reads slots 12, 13 and 14. An
            // out-of-range t fails with the array's own index exception.
            var triangles = _triangles;
            var i = 3 * t;
            return (triangles[i], triangles[i + 1], triangles[i + 2]);
        }

        /// <summary>
        /// Incoming half-edges of point p, ordered counter-clockwise.
        /// </summary>
        /// <param name="e">An incoming halfedge of a point in the triangulation.</param>
        public IEnumerable<int> EdgesAroundPoint(int e)
        {
            return TriMesh.EdgesAroundPoint(e, _halfEdges);
        }

        /// <summary>
        /// Find the triangle (index in TrianglesCount, not into TriangleIndices) containing
        /// the point (x, y), or return -1.
        /// </summary>
        public int FindTriangle(double x, double y)
        {
            // A linear scan over every triangle that returns the first one whose test passes, so
            // the cost grows with the triangle count. It returns a triangle number, i / 3, not a
            // slot index.
            var triangleIndices = _triangles;
            var points = Points;

            for (var i = 0; i < triangleIndices.Length; i += 3)
            {
                var A = points[triangleIndices[i]];
                var B = points[triangleIndices[i + 1]];
                var C = points[triangleIndices[i + 2]];
                if (Triangle2D.PointIsInsideCwTriangle(x, y, A, B, C)) return i / 3;
            }

            return -1;
        }

        /// <summary>
        /// Returns the continous edges of the convex hull outlining all points.
        /// </summary>
        public IEnumerable<Edge> EnumerateConvexHull()
        {
            // Fewer than two hull points give no edges. Otherwise there is exactly one edge per
            // hull point.
            var n = _hull.Length;
            if (n < 2) yield break;

            var points = Points;
            // Starting from the last hull point makes the first edge close the polygon. For the
            // hull [4, 7, 9] this yields 9→4, 4→7 and 7→9.
            var a = points[_hull[n - 1]];
            for (var i = 0; i < n; ++i)
            {
                var b = points[_hull[i]];
                yield return new Edge(a, b);
                a = b;
            }
        }

        /// <summary>
        /// This is the rough outer shape that you would see it there were an elastic
        /// band wrapping the points in this Delaunay triangulation.
        /// The shape can have holes.
        /// </summary>
        public IEnumerable<IConcaveHullShape> EnumerateOuterConcaveHullGroups(double maxEdgeLength, bool allowDuplicateEdges = false)
        {
            // This method is not an iterator, so a bad maxEdgeLength throws at the call itself,
            // before any enumeration.
            if (maxEdgeLength <= 0 || Double.IsInfinity(maxEdgeLength) || Double.IsNaN(maxEdgeLength)) throw new ArgumentOutOfRangeException(nameof(maxEdgeLength));

            return ConcaveHullBuilder.GetConcaveGroups(this, maxEdgeLength, allowDuplicateEdges);
        }

        /// <summary>
        /// Return the concave hull of the section of points that contains the 
        /// point (x, y). The found shape is a close loop, i.e. the first
        /// point is repeated at the end.
        /// </summary>
        /// <param name="x">X</param>
        /// <param name="y">Y</param>
        /// <param name="maxEdgeLength">Max edge length</param>
        /// <param name="allowDuplicateEdges">Allow duplicates in shape edges?</param>
        /// <returns>Found shape</returns>
        public IEnumerable<IConcaveHullShape> EnumerateInnerConcaveHullGroups(double x, double y, double maxEdgeLength, bool allowDuplicateEdges = false)
        {
            // Because this method uses yield, this check and everything below run only when the
            // result is first enumerated, not when the method is called.
            if (maxEdgeLength <= 0 || Double.IsInfinity(maxEdgeLength) || Double.IsNaN(maxEdgeLength)) throw new ArgumentOutOfRangeException(nameof(maxEdgeLength));

            var triangle = FindTriangle(x, y);
            // A point outside every triangle yields an empty sequence rather than throwing.
            if (triangle < 0) yield break;

            // The squared length is what gets passed on; a maxEdgeLength of 2.5 passes 6.25.
            var maxEdgeSqLength = maxEdgeLength * maxEdgeLength;
            var isInsideTriangle = ConcaveHullBuilder.TryExpandFromTriangle(this, triangle, maxEdgeSqLength, out var edges);
            if (!isInsideTriangle) yield break;

            // Keeps extracting shapes from the same edge set until the builder reports that no
            // more can be formed, so the number of shapes is decided entirely by
            // ConcaveHullBuilder.
            while (true)
            {
                if (!ConcaveHullBuilder.TryExtractConcaveShape(this, edges, allowDuplicateEdges, out var concaveHull)) break;
                yield return concaveHull;
            }
        }

        /// <summary>
        /// Debug table with one row per half-edge slot: the slot, its point index, its twin (or
        /// -1), and the triangle that owns it.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("   e | tria | half |");
            sb.AppendLine("-----+------+------+-----");
            for (var i = 0; i < TriangleIndices.Count; i++)
            {
                var t = TriMesh.TriangleOfEdge(i);
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0,4} | {1,4} | {2,4} | t:{3,4}", i, TriangleIndices[i], HalfEdgeIndices[i], t);
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// A directed segment from A to B, holding point values instead of indices; ToString prints it
    /// as "A -&gt; B".
    /// </summary>
    public sealed class Edge
    {
        public Edge(Point2D a, Point2D b)
        {
            A = a;
            B = b;
        }

        public Point2D A { get; }
        public Point2D B { get; }

        public override string ToString()
        {
            var sb = new StringBuilder(A.ToString());
            sb.Append(' ');
            sb.Append('-');
            sb.Append('>');
            sb.Append(' ');
            sb.Append(B.ToString());
            return sb.ToString();
        }
    }

    /// <summary>
    /// Writes points and half-edges as a GraphML document, with node ids "n" plus the point index
    /// and edge ids "e" plus the half-edge index.
    /// </summary>
    internal static class GraphML
    {
        /// <summary>
        /// A mutable static factor applied to every node coordinate. Changing it affects all later
        /// output in the process.
        /// </summary>
        public static double Scale = 5000;

        /// <summary>
        /// Makes one directed edge per half-edge slot i, from the point at slot i to the point at
        /// the next slot in the same triangle. Each interior edge therefore appears twice, once in
        /// each direction.
        /// </summary>
        public static string Create(IReadOnlyList<Point2D> allPoints, IReadOnlyList<int> triangulation)
        {
            var edges = new DelaunayEdge [triangulation.Count];
            for (var i = 0; i < triangulation.Count; i++)
            {
                var end = TriMesh.NextHalfEdge(i);
                edges[i] = new DelaunayEdge(i, triangulation[i], triangulation[end], 0);
            }

            // Each point used by a triangle corner is listed once as a node, in index order.
            return Create(allPoints, new SortedSet<int>(triangulation), edges);
        }

        /// <summary>
        /// Edge source and target refer to node ids, so pointIndices should cover every point that
        /// the edges reference.
        /// </summary>
        public static string Create(IReadOnlyList<Point2D> allPoints, IEnumerable<int> pointIndices, IEnumerable<DelaunayEdge> edges)
        {
            var sb = new StringBuilder();

            sb.AppendLine("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"no\"?>");
            sb.AppendLine("  <graphml xmlns=\"http://graphml.graphdrawing.org/xmlns\" xmlns:y=\"http://www.yworks.com/xml/graphml\">");
            sb.AppendLine("    <key for=\"node\" id=\"d5\" yfiles.type=\"nodegraphics\"/>");
            sb.AppendLine("    <key for=\"edge\" id=\"d9\" yfiles.type=\"edgegraphics\"/>");
            sb.AppendLine("  <graph edgedefault=\"directed\" id=\"G\">");

            foreach (var nodeIndex in pointIndices)
                WriteGraphMlNode(sb, nodeIndex, allPoints[nodeIndex]);

            foreach (var edge in edges)
                WriteGraphMlEdge(sb, edge);

            sb.AppendLine("  </graph>");
            sb.AppendLine("</graphml>");

            return sb.ToString();
        }

        private static void WriteGraphMlNode(StringBuilder sb, int nodeIndex, Point2D p)
        {
            var c = CultureInfo.InvariantCulture;
            sb.AppendFormat(c, "    <node id=\"n{0}\">", nodeIndex); sb.AppendLine();
            sb.AppendLine("      <data key=\"d5\">");
            sb.AppendLine("        <y:ShapeNode>");
            // Coordinates are scaled and Y is negated; with Scale at 5000, the point (0.01, 0.02)
            // is placed at x = 50, y = -100.
            sb.AppendFormat(c, "          <y:Geometry height=\"30.0\" width=\"30.0\" x=\"{0}\" y=\"{1}\"/>", Scale * p.X, Scale * -p.Y); sb.AppendLine();
            sb.AppendFormat(c, "          <y:NodeLabel>{0}</y:NodeLabel>", nodeIndex); sb.AppendLine();
            sb.AppendLine("        </y:ShapeNode>");
            sb.AppendLine("      </data>");
            sb.AppendLine("    </node>");
        }

        private static void WriteGraphMlEdge(StringBuilder sb, DelaunayEdge e)
        {
            var c = CultureInfo.InvariantCulture;
            sb.AppendFormat(c, "    <edge id=\"e{0}\" source=\"n{1}\" target=\"n{2}\">", e.HalfEdge, e.A, e.B); sb.AppendLine();
            sb.AppendLine("      <data key=\"d9\">");
            sb.AppendLine("        <y:PolyLineEdge>");
            sb.AppendFormat(c, "          <y:EdgeLabel>{0}</y:EdgeLabel>", e.HalfEdge); sb.AppendLine();
            sb.AppendLine("        </y:PolyLineEdge>");
            sb.AppendLine("      </data>");
            sb.AppendLine("    </edge>");
        }
    }

    /// <summary>
    /// Triangle mesh in 3D using index references to a list of points
    /// as described in
    /// https://mapbox.github.io/delaunator/
    /// and implemented by the RW.Delaunator library.
    /// 
    /// This class draws inspiration from:
    /// https://github.com/mapbox/delaunator/blob/master/index.js
    /// https://mapbox.github.io/delaunator/
    /// 
    /// It uses *half edge* representatin for the internal datastructure.
    /// This means the triangles_edges array looks like this:
    /// 
    /// {t0.A, t0.B, t0.C, t1.A, t1.B, t1.C, t2.A, t2.B, ...}
    /// 
    /// So that
    /// T(0) = (t0.A, t0.B, t0.C) means the same thing as
    /// T(1) = (t0.B, t0.C, t0.A) == (t0.C, t0.A, t0.B)
    /// And
    /// nextEdge(t0.A, t0.B) = t0.C
    /// nextEdge(t0.B, t0.C) = t0.A
    /// nextEdge(t0.C, t0.A) = t0.B
    /// nextEdge(t0.C, t0.B) = undefined
    /// Indices into the Vertices array uniquely define the triangles.
    /// 
    /// The half_edges array is used to neighbouring triangles in the mesh:
    /// The outgoing vertex pair (v1 < v2) in the triangle with half edge index h = 3*t + i
    /// is:
    /// {t.A.index, t.B.index, t.C.index}[i]
    /// {t.B.index, t.C.index, t.A.index}[i]
    /// {t.C.index, t.A.index, t.B.index}[i]
    /// Ie. h in {3*t, 3*t+1, 3*t+2}
    /// And the opposing half edge (v2 > v1) is in the neighbouring triangle given
    /// by the half_edges[h] value. The opposing ege must have the vertex indices flipped
    /// as compared to this edge, ie. (v2, v1) and it's located at h'.
    /// Ie. edge_indices[h] = v1, edge_indices[h'] = v2, and edge_indices[h''] = v3.
    /// Important, half_edges[h'] addresses the opposing half edge in h as well, ie.
    /// half_edges[half_edges[h]] = h
    /// </summary>
    public sealed class Mesh3D
    {
        /// <summary>
        /// The mesh keeps the caller's arrays as given, without copying them.
        /// </summary>
        private readonly Point3D[] _vertices;
        private readonly int[] _triangleEdges;
        /// <summary>
        /// Twin half-edge slots derived by ValidateEdges; -1 where an edge has no matching reversed
        /// edge in another triangle.
        /// </summary>
        private readonly int[] _halfEdges;

        public Mesh3D (Point3D[] vertices, int[] triangleEdges)
        {
            if (vertices == null || triangleEdges == null) throw new ArgumentNullException(nameof(vertices));
            // Validation runs before any field is set, so bad input throws and no mesh object is
            // created.
            _halfEdges = ValidateEdges(triangleEdges, vertices.Length);
            _vertices = vertices;
            _triangleEdges = triangleEdges;
        }

        /// <summary>
        /// Simple check that the given edge list (indices into finalVertices) consist of
        /// triangles using each point at least once.
        /// </summary>
        /// <param name="edges">Triangle point indices</param>
        /// <param name="vertexCount">Number of all vertices</param>
        private static int[] ValidateEdges(int[] edges, int vertexCount)
        {
            // Each slot index also names the half-edge from the point at that slot to the point at
            // the next slot in the same triangle. The check compares every slot with every slot in
            // later triangles, so its cost grows with the square of the slot count.
            var n = edges.Length;
            if (n % 3 != 0) throw new ArgumentException("triangles array size must be a multiple of three");
            // An empty mesh is accepted only when there are no vertices either. Vertices with no
            // triangles fail the count check at the end.
            if (n == 0 && vertexCount == 0) return Array.Empty<int>();

            var indexed = new HashSet<int>();
            // Starts as all -1, so any edge that finds no reversed partner stays marked as a
            // boundary edge.
            var edgesFound = InitializeHalfEdgeArray(n);

            for (var i = 0; i < n; i++)
            {
                var t1 = edges[i];
                if (t1 < 0 || t1 >= vertexCount) throw new ArgumentException($"triangle index {t1} out of range [0, {vertexCount})");
                indexed.Add(t1);
                var t2 = edges[TriMesh.NextHalfEdge(i)];
                // The first slot of the next triangle; for i = 4, start = 4 + 3 - 1 = 6. Only
                // later triangles are searched, which finds each twin pair once, from its earlier
                // slot, and fills both entries.
                var start = i + 3 - (i % 3);

                for (var j = start; j < n; j++)
                {
                    if (edges[j] == t2)
                    {
                        // If slot j holds t2 and its previous slot holds t1, another triangle also
                        // runs t1→t2 in the same direction. That is rejected as a duplicate
                        // directed edge.
                        var t3 = edges[TriMesh.PreviousHalfEdge(j)];
                        if (t3 == t1) throw new ArgumentException($"duplicate edge {t1} -> {t2}");

                        var t4 = edges[TriMesh.NextHalfEdge(j)];
                        // The half-edge at j runs t2→t1, the reverse of the one at i, so the two
                        // slots are twins.
                        if (t4 == t1)
                        {
                            edgesFound[i] = j;
                            edgesFound[j] = i;
                        }
                    }
                }
            }

            // Requires every vertex to be used by at least one triangle corner; for example, five
            // vertices with only four referenced throws "only 4/5".
            if (indexed.Count != vertexCount) throw new ArgumentException($"only {indexed.Count}/{vertexCount} points are indexed");
            return edgesFound;
        }

        private static int[] InitializeHalfEdgeArray(int size)
        {
            var arr = new int[size];
            for (var i = 0; i < size; i++) arr[i] = -1;
            return arr;
        }

        /// <summary>
        /// Number of unique points defining this mesh.
        /// </summary>
        public int NumberOfPoints => _vertices.Length;

        /// <summary>
        /// Number of triangles in this mesh
        /// </summary>
        public int NumberOfTriangles => _triangleEdges.Length / 3;

        /// <summary>
        /// The number of all edges in all triangles (_Not_ including half edges.)
        /// </summary>
        public int NumberOfEdges => _triangleEdges.Length;

        /// <summary>
        /// All the vertices (points) of this mesh
        /// </summary>
        public IReadOnlyList<Point3D> Vertices => _vertices;

        /// <summary>
        /// All three edge point (indices to Vertices) of 
        /// each triangle in the mesh.
        ///
        /// {t0.A, t0.B, t0.C, t1.A, t1.B, t1.C, t2.A, t2.B, ...}
        /// </summary>
        public IReadOnlyList<int> TriangleEdges => _triangleEdges;

        /// <summary>
        /// Undirected edges -- these can be used to address points in
        /// adjacent triangles.
        /// </summary>
        public IReadOnlyList<int> AdjacentHalfEdges => _halfEdges;

        /// <summary>
        /// Get the three points of triangle t
        /// </summary>
        /// <param name="t">Triangle index</param>
        /// <param name="a">Triangle point A</param>
        /// <param name="b">Triangle point B</param>
        /// <param name="c">Triangle point C</param>
        public void GetTriangle(int t, out Point3D a, out Point3D b, out Point3D c)
        {
            GetTriangleIndices(t, out var aIndex, out var bIndex, out var cIndex);
            a = _vertices[aIndex];
            b = _vertices[bIndex];
            c = _vertices[cIndex];
        }

        /// <summary>
        /// The three point indices of the corners of triangle t
        /// </summary>
        /// <param name="t">Triangle index</param>
        /// <param name="i">Index of triangle point A</param>
        /// <param name="j">Index of triangle point B</param>
        /// <param name="k">Index of triangle point C</param>
        public void GetTriangleIndices(int t, out int i, out int j, out int k)
        {
            // Slot arithmetic matches TriMesh.EdgesOfTriangle. Any t below 0 or at or beyond
            // NumberOfTriangles throws ArgumentOutOfRangeException instead of an index error.
            var z = 3 * t;
            var zp1 = z + 1;
            var zp2 = zp1 + 1;
            if (z < 0 || zp2 >= _triangleEdges.Length) throw new ArgumentOutOfRangeException(nameof(t));
            i = _triangleEdges[z];
            j = _triangleEdges[zp1];
            k = _triangleEdges[zp2];
        }

        /// <summary>
        /// Return the total area of all triangles in the mesh
        /// summed together.
        /// </summary>
        public double GetArea()
        {
            var area = 0.0;
            for (var t = 0; t < NumberOfTriangles; t++)
                area += GetAreaOfTriangle(t);
            return area;
        }

        /// <summary>
        /// Return the area of triangle t
        /// </summary>
        public double GetAreaOfTriangle(int t)
        {
            // The area is half the length of the cross product of two side vectors; for A =
            // (0,0,0), B = (2,0,0) and C = (0,3,0) the cross product is (0,0,6), giving area 3.
            GetTriangle(t, out var a, out var b, out var c);
            var ab = new Vector3D(a, b);
            var ac = new Vector3D(a, c);
            return Vector3D.CrossProduct(ab, ac).Length() / 2;
        }

        public OrientedBoundingBox3D GetBoundingBox()
        {
            // Built from every vertex, whether or not the vertex lies in a triangle.
            return new OrientedBoundingBox3D(Vector3D.YAxis, _vertices, false);
        }

        /// <summary>
        /// Return 'samples' points being randomly distributed over the whole area
        /// of this mesh. This is using barycentric coordinates as described in:
        /// http://mathworld.wolfram.com/BarycentricCoordinates.html
        /// http://mathworld.wolfram.com/TrianglePointPicking.html
        ///
        /// Note that we here do not check that the mesh is connected properly,
        /// if there are outliers in the data you will get random points outside the
        /// 3D shape of the real terrain.
        /// </summary>
        /// <param name="samples">Number of points to output</param>
        /// <param name="rnd">Random generator</param>
        /// <returns>Sampled points</returns>
        public IEnumerable<Point3D> SampleMesh(int samples, Random rnd = null)
        {
            // Produces an empty sequence for a mesh with no triangles or for zero or negative
            // sample counts. Each triangle's share is in proportion to its area.
            var numTriangles = NumberOfTriangles;
            if (numTriangles == 0) yield break;
            if (samples <= 0) yield break;
            if (rnd == null) rnd = new Random();

            // Normalise the area of all the available triangles to a distribution
            // summing to 1.0 that puts all triangles in proportion to their area
            // in the mesh.
            
            var allAreas = new double[numTriangles];
            var totalArea = 0.0;
            for (int t = 0; t < numTriangles; t++)
            {
                var area = GetAreaOfTriangle(t);
                totalArea += area;
                allAreas[t] = area;
            }
           
            // Find number of samples per triangle by acquiring the correct proportion
            // of the number of points to return and ceil it, just counter the whole
            // area samples vs number of requested samples.
            var samplesPerTriangle = new int[numTriangles];
            var allSamples = 0;
            for (int t = 0; t < numTriangles; t++)
            {
                // Rounding up gives every triangle with positive area at least one sample. For 10
                // samples over three equal triangles, each gets ceil(3.33) = 4, for a total of 12.
                var proportionalSamples = (int) Math.Ceiling(samples * allAreas[t] / totalArea);
                allSamples += proportionalSamples;
                samplesPerTriangle[t] = proportionalSamples;
            }

            // We may have too many samples if we ceil each triangle,
            // remove the surplus from randomly chosen triangles.
            var extraSamples = allSamples - samples;
            // Rounding up can only overshoot, so the surplus is never negative. In the example,
            // the surplus of 2 is removed one sample at a time from random triangles that still
            // have a positive count.
            while (extraSamples > 0)
            {
                var t = rnd.Next(numTriangles);
                if (samplesPerTriangle[t] > 0)
                {
                    samplesPerTriangle[t]--;
                    extraSamples--;
                }
            }

            // We now have the correct number of samples in each triangle.
            for (int t = 0; t < numTriangles; t++)
            {
                // The points come out grouped triangle by triangle, in triangle order, not
                // shuffled across the mesh.
                foreach (var p in SampleTriangle(t, samplesPerTriangle[t], rnd))
                    yield return p;
            }
        }

        /// <summary>
        /// Sample a triangle with given number of equally distributed points.
        /// </summary>
        /// <param name="t">Triangle index</param>
        /// <param name="samples">Number of points</param>
        /// <param name="rnd">Random instance</param>
        /// <returns>Points</returns>
        public IEnumerable<Point3D> SampleTriangle(int t, int samples, Random rnd = null)
        {
            if (rnd == null) rnd = new Random();

            GetTriangle(t, out var A, out var B, out var C);
            var AB = new Vector3D(A, B);
            var AC = new Vector3D(A, C);
            // The count is taken from the argument, so zero or negative values yield nothing.
            while (samples-- > 0)
            {
                var u = rnd.NextDouble();
                var v = rnd.NextDouble();
                // this is just mirroring points onto the correct side
                if (u + v > 1.0) { u = 1.0 - u; v = 1.0 - v; }

                // Barycentric coordinates.
                yield return A + u * AB + v * AC;
            }
        }

        public override string ToString()
        {
            // Recomputes the total area on every call, so its cost grows with the triangle count.
            var area = GetArea();
            return String.Format(CultureInfo.InvariantCulture, "mesh with {0} triangles over {1} points, A={2:F3}m²", NumberOfTriangles, NumberOfPoints, area);
        }

        public string ToTableString()
        {
            var sb = new StringBuilder();
            sb.AppendLine("   e | tria | half |");
            sb.AppendLine("-----+------+------+-----");
            for (var i = 0; i < NumberOfEdges; i++)
            {
                var t = TriMesh.TriangleOfEdge(i);
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0,4} | {1,4} | {2,4} | t:{3,4}", i, _triangleEdges[i], _halfEdges[i], t);
                sb.AppendLine();
            }
            return sb.ToString();
        }

        /// <summary>
        /// Writes one "v;x;y;z" line per vertex, in index order, and then one "t;a;b;c" line per
        /// triangle. Triangle indices refer to that vertex order, and the R format writes doubles
        /// so that they parse back to the same value.
        /// </summary>
        public static void Write(Mesh3D mesh, System.IO.TextWriter w)
        {
            if (mesh == null) throw new ArgumentNullException(nameof(mesh));
            if (w == null) throw new ArgumentNullException(nameof(w));

            const char vDelim = ';';
            const string vertexMarker = "v";
            const string triaMarker = "t";

            var f = CultureInfo.InvariantCulture;
            foreach (var p in mesh._vertices)
                w.WriteLine(String.Format(f, $"{vertexMarker}{vDelim}{{0:R}}{vDelim}{{1:R}}{vDelim}{{2:R}}", p.X, p.Y, p.Z));

            for (var t = 0; t < mesh.NumberOfTriangles; t++)
            {
                var a = mesh._triangleEdges[(3 * t)];
                var b = mesh._triangleEdges[(3 * t) + 1];
                var c = mesh._triangleEdges[(3 * t) + 2];
                w.WriteLine(String.Format(f, $"{triaMarker}{vDelim}{{0}}{vDelim}{{1}}{vDelim}{{2}}", a, b, c));
            }
        }

        public static Mesh3D Read(System.IO.TextReader r)
        {
            if (r == null) throw new ArgumentNullException(nameof(r));

            const char vDelim = ';';
            const char vertexMarker = 'v';
            const char triaMarker = 't';

            var f = CultureInfo.InvariantCulture;
            var vertices = new List<Point3D>();
            var edges = new List<int>();

            string line;
            // Vertex and triangle lines are collected separately, so they can appear in any order
            // and interleaved. Triangle indices count only the v lines.
            while ((line = r.ReadLine()) != null)
            {
                // Only completely empty lines are skipped; a line of spaces fails the field check
                // below.
                if (line.Length == 0) continue;

                var xs = line.Split(vDelim);
                // Every other line must split into exactly four fields, with a marker that is a
                // single character.
                if (xs.Length != 4 || xs[0].Length != 1) throw new System.IO.InvalidDataException(line);
                switch (xs[0][0])
                {
                    case triaMarker:
                        if (!int.TryParse(xs[1], System.Globalization.NumberStyles.Integer, f, out var ti) ||
                            !int.TryParse(xs[2], System.Globalization.NumberStyles.Integer, f, out var tj) ||
                            !int.TryParse(xs[3], System.Globalization.NumberStyles.Integer, f, out var tk)
                        )
                            throw new System.IO.InvalidDataException(line);
                        edges.Add(ti);
                        edges.Add(tj);
                        edges.Add(tk);
                        break;

                    case vertexMarker:
                        if (
                            !double.TryParse(xs[1], System.Globalization.NumberStyles.Float, f, out var vx) ||
                            !double.TryParse(xs[2], System.Globalization.NumberStyles.Float, f, out var vy) ||
                            !double.TryParse(xs[3], System.Globalization.NumberStyles.Float, f, out var vz)
                        )
                            throw new System.IO.InvalidDataException(line);
                        vertices.Add(new Point3D(vx, vy, vz));
                        break;
                        
                    default:
                        throw new System.IO.InvalidDataException(line);
                }
            }

            // A stream with no vertex lines is rejected here. Any other inconsistency, such as an
            // out-of-range index or a vertex no triangle uses, is caught by the constructor's
            // validation.
            if (vertices.Count == 0) throw new System.IO.InvalidDataException("empty stream");
            return new Mesh3D(vertices.ToArray(), edges.ToArray());
        }

    }

    public static class TriMesh
    {
        /// <summary>
        /// Slots of triangle t; for example, t = 2 gives (6, 7, 8).
        /// </summary>
        public static (int x, int y, int z) EdgesOfTriangle(int t)
        {
            var tx = 3 * t;
            var ty = tx + 1;
            var tz = ty + 1;
            return (tx, ty, tz);
        }

        /// <summary>
        /// Get the index of the triangle containing the given edge.
        /// </summary>
        /// <param name="e">Edge index</param>
        /// <returns>Corresponding triangle index</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int TriangleOfEdge(int e) => e / 3;

        /// <summary>
        /// Get the next half edge in the same triangle as the given half edge.
        /// </summary>
        /// <param name="e">Half edge index</param>
        /// <returns>Next half edge index</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int NextHalfEdge(int e) => (e % 3 == 2) ? e - 2 : e + 1;

        /// <summary>
        /// Get the previous half edge in the same triangle as the given half edge.
        /// </summary>
        /// <param name="e">Half edge index</param>
        /// <returns>Previous half edge index</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int PreviousHalfEdge(int e) => (e % 3 == 0) ? e + 2 : e - 1;

        /// <summary>
        /// Incoming half-edges of point p, ordered counter-clockwise.
        /// </summary>
        /// <param name="e">An incoming halfedge of a point in the delaunay triangulation.</param>
        /// <param name="halfEdges">All half edges in the triangulation</param>
        public static IEnumerable<int> EdgesAroundPoint(int e, int[] halfEdges)
        {
            // The starting edge is always yielded first, even when no twin edges exist around the
            // point.
            yield return e;
            // Iterate incoming half edges backwards
            var incoming = halfEdges[NextHalfEdge(e)];
            while (incoming != -1 && incoming != e)
            {
                yield return incoming;
                incoming = halfEdges[NextHalfEdge(incoming)];
            }

            // Reaching e again means the point is fully surrounded and every incoming edge has
            // been yielded.
            if (incoming == e) yield break;

            // If we get here, we hit the convex hull and need to go backwards again
            incoming = PreviousHalfEdge(halfEdges[e]);
            while (incoming > -1 && incoming != e)
            {
                yield return incoming;
                incoming = PreviousHalfEdge(halfEdges[incoming]);
            }
        }
    }
}
