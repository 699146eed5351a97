/*
 * Classifies a vertex list as degenerate, convex, concave or self-intersecting and records its
 * orientation sign, then uses that to test containment, triangulate and intersect outlines.
 * Classify runs once in the constructor. Its PolygonType and Direction then steer Triangulate,
 * which copies the vertices into a circular Polygon2DNodeList and clips one ear per pass.
 * Intersect splits each outline's edges against a BSP tree of the other outline's edges, keeps
 * pieces chosen by orientation, and hands them to BuildPolygons, which chains pieces end to start
 * within a tolerance. GetCollisionLines instead walks the second outline's edges, sorts their
 * crossings with the first outline and pairs them into inside pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Trees.BspTree;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    public sealed class Polygon2D
    {
        /// <summary>
        /// Result of Classify; Complex covers both interior edge crossings and a net orientation
        /// count other than plus or minus one.
        /// </summary>
        public enum Type
        {
            LessThanThreePoints = 0,
            SimpleConvex = 1,
            SimpleConcave = 2,
            Complex = 3,
            ComplexPolygon = Complex
        }
    
        /// <summary>
        /// Walks every pair of consecutive edges, starting with the closing edge into v[0], to find
        /// turn-sign flips and a net orientation count; only when turns are mixed does it run the
        /// pairwise edge crossing test, so convex input costs one linear pass. Returns the type
        /// together with the raw net count.
        /// </summary>
        public static (Type, int) Classify(IList<Point2D> v)
        {
            var count = v.Count;

            if (count < 3)
            {
                return (Type.LessThanThreePoints, 0);
            }
            
            var polygonDirection = 0;
            var hasNotSameConcavenessConvexness = false;
            // Starting from the closing edge makes the first iteration compare the turn at v[0],
            // so every vertex's turn is examined exactly once.
            var vectorPrev = new Vector2D(v[count-1], v[0]);
            var crossPrevious = 0.0;

            for (var n = 0; n < count; ++n)
            {
                var vectorCur = new Vector2D(v[n], v[(n + 1) % count]);
                var crossProduct = Vector2D.CrossProduct(vectorPrev, vectorCur);

                // A negative product means this turn has the opposite sign to the last
                // non-collinear turn, so the outline has both left and right turns and cannot be
                // convex.
                if (crossProduct * crossPrevious < 0)
                {
                    hasNotSameConcavenessConvexness = true;
                }

                // Counts turns from a downward (or flat) edge to an upward one with a positive
                // cross product as +1, and turns from upward to downward with a negative cross
                // product as -1; a simple outline nets exactly +1 or -1, the sign giving its
                // orientation.
                if (vectorPrev.Y <= 0)
                {
                    if (vectorCur.Y > 0)
                    {
                        // Was pointing down and now pointing up
                        if (crossProduct > 0 && vectorCur.Y > 0) 
                            polygonDirection++;
                    }
                }
                else 
                {
                    if (vectorCur.Y <= 0) // now pointing down
                        if (crossProduct < 0)
                            polygonDirection--;
                }

                vectorPrev = vectorCur;
                // Collinear edges (cross product 0) keep the previous nonzero value, so a straight
                // run between two same-sign turns is not mistaken for a flip.
                if (crossProduct != 0)
                {
                    crossPrevious = crossProduct;
                }
            }

            // A net of 0, or a magnitude of 2 or more, means the outline winds more than once or
            // in both senses, so it is reported as Complex without further tests.
            if (Math.Abs(polygonDirection) != 1)
            {
                return (Type.Complex, polygonDirection);
            }

            if (!hasNotSameConcavenessConvexness)
            {
                return (Type.SimpleConvex, polygonDirection);
            }

            // Checks each edge i (p1 to p2) against later edges for a crossing strictly away from
            // shared vertices; this is quadratic in the vertex count.
            for (var i = 0; i < count; i++)
            {
                var p1 = v[i];
                var p2 = v[(i + 1) % count];
                var prevDirection = 0.0;

                for (var j = i + 1; j < count; j++)
                {
                    // k wraps to 0 for the closing edge; with i == 0 that edge shares v[0] with
                    // edge 0, so the inner loop stops there.
                    var k = (j + 1) % count;

                    if (k == 0 && i == 0)
                    {
                        break;
                    }

                    var p3 = v[k];
                    // Sign of the cross product of p3 relative to the line through edge i; when it
                    // flips or hits zero between consecutive vertices, the chain has crossed that
                    // line, and only then is the costlier segment test run. The j > i + 1 guard
                    // skips the edge that shares p2 with edge i.
                    var direction = (p3.X - p2.X) * (p1.Y - p2.Y) - (p3.Y - p2.Y) * (p1.X - p2.X);

                    if (direction * prevDirection <= 0 && j > i + 1)
                    {
                        var p4 = v[j];
                        var isIntersection = LineSegment2D.DoLineSegmentsIntersect(p1, p2, p4, p3);

                        if (isIntersection)
                        {
                            var ip = Line2D.Intersect(p1, p2, p4, p3);

                            // A crossing that lands on one of the four endpoints is a shared
                            // vertex, not a self-intersection, so only an interior crossing makes
                            // the outline Complex.
                            if (!ip.Equals(p1) &&
                                !ip.Equals(p2) &&
                                !ip.Equals(p4) &&
                                !ip.Equals(p3) && ip != Point2D.Undefined)
                            {
                                return (Type.Complex, polygonDirection);
                            }
                        }
                    }
                    
                    prevDirection = direction;
                }
            }

            return (Type.SimpleConcave, polygonDirection);
        }
        
        /// <summary>
        /// Holds the caller's array itself, so later edits to its elements change the outline
        /// without reclassifying it.
        /// </summary>
        public Point2D[] Vertices { get; }
        
        public Type PolygonType { get; }
        
        /// <summary>
        /// Sign of Classify's net count: -1, 0 or +1. It is 0 for fewer than three points; for a
        /// Complex outline it is whatever sign the net count had.
        /// </summary>
        public int Direction { get; }

        public bool IsClockwise => Direction < 0;

        public bool IsCounterClockwise => Direction > 0;

        /// <summary>
        /// True when the first vertex is repeated at the end; WindingNumber then skips the
        /// duplicate and Intersect rejects such input.
        /// </summary>
        public bool IsClosed
        {
            get
            {
                var nn = Vertices.Length;
                return nn > 2 && Vertices[0].Equals(Vertices[nn - 1]);
            }
        }

        public Polygon2D(Point2D[] vertices)
        {
            // Classification happens only here, so PolygonType and Direction reflect the vertices
            // as they were at construction.
            Vertices = vertices ?? throw new ArgumentNullException(nameof(vertices));
            var (type, polygonDirection) = Classify(vertices);
            PolygonType = type;
            Direction = Math.Sign(polygonDirection);
        }

        /// <summary>
        /// Calculates whether a point is within a polygon.
        /// </summary>
        /// <param name="p"></param>
        /// <returns>True, if the point lies inside the polygon, false otherwise</returns>
        public bool Contains(Point2D p)
        {
            // Nonzero winding rule, so both clockwise (-1) and counterclockwise (+1) outlines
            // report interior points as inside.
            return WindingNumber(p)!=0;
        }

        /// <summary>
        /// Counts signed edge crossings of the horizontal ray through p. Example: counterclockwise
        /// square (0,0),(1,0),(1,1),(0,1) and p = (0.5,0.5): edge (1,0)-&gt;(1,1) crosses upward
        /// with cross 0.25 + 0.25 = 0.5 &gt; 0, giving +1; edge (0,1)-&gt;(0,0) crosses downward
        /// with cross 0.5, which is not &lt; 0, so the result is 1.
        /// </summary>
        public int WindingNumber(Point2D p)
        {
            IList<Point2D> vertices = Vertices;
            // For a closed outline the repeated last vertex is excluded so the zero-length closing
            // edge is not walked.
            var count = IsClosed ? vertices.Count - 1 : vertices.Count;

            var prev = vertices[count-1];
            var windingNumber = 0;

            for (var n = 0; n < count; ++n)
            {
                var curr = vertices[n];
                // The half-open rule (prev.Y <= p.Y < curr.Y, or the reverse) counts a vertex
                // lying exactly at p.Y for only one of its two edges, so it is never counted
                // twice.
                if (prev.Y <= p.Y)
                {
                    if (curr.Y > p.Y) // an upward crossing
                        if (((prev.X - p.X) * (curr.Y - p.Y) - (prev.Y - p.Y) * (curr.X - p.X)) > 0) 
                           windingNumber++;
                }
                else 
                {
                    if (curr.Y <= p.Y) // a downward crossing
                        if (((prev.X-p.X) * (curr.Y-p.Y) - (prev.Y-p.Y) * (curr.X-p.X)) < 0) 
                            windingNumber--;
                }
                prev = curr;
            }

            return windingNumber;
        }

        /// <summary>
        /// Gives the size of indices list of the triangulated polygon.
        /// </summary>
        /// <returns></returns>
        public int TriangulationSize()
        {
            // n vertices give n - 2 triangles of three indices each; for example 5 vertices give
            // 9. A repeated closing vertex is counted as a vertex here.
            var count = Vertices.Length;
            if (count < 3)
            {
                return 0;
            }
            var n = count - 2;
            return 3 * n;
        }

        /// <summary>
        /// Trianglulates a polygon by using the 'Dumb, O(n2) ear-clipping' algorithm.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<int> Triangulate()
        {
            // Triangulate is an iterator, so this exception is thrown when enumeration begins, not
            // at the call.
            if (PolygonType == Type.Complex)
            {
                throw new InvalidOperationException(PolygonType.ToString());
            }

            if (Vertices.Length < 3)
            {
                yield break;
            }

            // create double-linked list of vertices
            var list = new Polygon2DNodeList(this);
            // Each pass removes exactly one node, so n vertices take n - 2 passes before fewer
            // than three remain.
            while (list.Count >= 3)
            {
                // (slowly) locate next ear vertex
                var ear = FindNextEar(list);

                // cut off the ear between prev-curr-next
                var prev = ear.Prev;
                var next = ear.Next;
                
                // Direction is the sign of the signed area of prev, ear and next. Reversing the
                // order when it is negative gives every emitted triangle the same winding. A
                // collinear ear (direction 0) emits nothing but is still removed, so the output
                // can be shorter than TriangulationSize.
                var direction = ear.Direction;

                if (direction > 0)
                {
                    yield return prev.Index;
                    yield return ear.Index;
                    yield return next.Index;
                }
                else if (direction < 0)
                {
                    yield return next.Index;
                    yield return ear.Index;
                    yield return prev.Index;
                }

                // remove vertices that are cutted
                list.Remove(ear);
            }

        }

        public override string ToString()
        {
            var count = Vertices.Length;
            if (count == 0)
            {
                return "empty";
            }

            if (count < 3)
            {
                return string.Format("{0} points", count);
            }

            return string.Format("{0} with {1} points", PolygonType, count);
        }

        public double Area()
        {
            // Shoelace form: the sum of x_i * (y_next - y_prev) is twice the signed area. Unit
            // square (0,0),(1,0),(1,1),(0,1): 0 + 1 + 1 + 0 = 2, giving 1. Abs makes the result
            // independent of orientation.
            var area = 0.0;
            var count = Vertices.Length;

            for (var i = 0; i < count; i++)
            {
                var next = (i + 1) % count;
                var prev = i > 0 ? i - 1 : count - 1;
                area += Vertices[i].X * (Vertices[next].Y - Vertices[prev].Y);
            }

            return 0.5 * Math.Abs(area);
        }

        public List<LineSegment2D> ToLineSegment2D()
        {
            if (Vertices.Length < 3)
            {
                return null;
            }

            // The closing edge comes first, then edges in vertex order; for a closed outline that
            // first segment has equal endpoints.
            var segments = new List<LineSegment2D>
            {
                new LineSegment2D(Vertices[Vertices.Length - 1], Vertices[0])
            };

            for (var i = 0; i < Vertices.Length - 1; i++)
            {
                segments.Add(new LineSegment2D(Vertices[i], Vertices[i + 1]));
            }

            return segments;
        }

        static Polygon2DNode FindNextEar(Polygon2DNodeList list)
        {
            // special case for the 3 vertex case
            if (list.Count == 3)
            {
                // With three nodes left, the remaining triangle is emitted without an ear test.
                return list.First;
            }

            // Returns the first ear in list order starting at First, or null when no node passes
            // IsEar.
            var ccw = list.IsCounterClockwise;
            return list.Nodes.FirstOrDefault((Polygon2DNode f) => IsEar(f, ccw));
        }

        /// <summary>
        /// A vertex is an ear when it is not reflex and no other reflex vertex lies in the triangle
        /// prev, node, next; only reflex vertices are tested against the triangle.
        /// </summary>
        static bool IsEar(Polygon2DNode node, bool polygonIsCcw)
        {
            // a reflex vertex cannot be an ear
            if (node.IsReflexVertex)
            {
                return false;
            }

            // for each other vertex:
            var s = node.Next;
            var prev = node.Prev;
            var a = prev.Point;
            var b = node.Point;
            var c = s.Point;
            var end = prev.Index;
            // The walk starts two nodes past the candidate and stops at its predecessor, so the
            // triangle's own corners are never tested against it.
            s = s.Next;

            while (s.Index != end)
            {
                // ear cannot contain a reflex vertex in its interior
                if (s.IsReflexVertex) 
                {
                    var p = s.Point;
                    // PointIsInsideCwTriangle expects clockwise corners; for a counterclockwise
                    // polygon a convex vertex's triangle a, b, c is counterclockwise, so swapping
                    // a and b restores clockwise order. Points on the triangle's edges count as
                    // inside, which rejects the ear.
                    var isPointInTriangle = polygonIsCcw
                        ? Triangle2D.PointIsInsideCwTriangle(p.X, p.Y, b, a, c)
                        : Triangle2D.PointIsInsideCwTriangle(p.X, p.Y, a, b, c);
                                                        
                    if (isPointInTriangle)
                    {
                        return false;
                    }
                }

                s = s.Next;
            }

            return true;
        }

        /// <summary>
        /// finds point where two segments intersect
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        private static List<Point2D> GetIntersectionPoints(Polygon2D polygon, Point2D p1, Point2D p2)
        {
            // Edges are taken as consecutive vertex pairs; the edge from the last vertex back to
            // the first is also taken unless the outline already repeats its first vertex at the end.
            var points = new List<Point2D>();
            var edgeCount = polygon.Vertices.Length > 2 && !polygon.IsClosed ? polygon.Vertices.Length : polygon.Vertices.Length - 1;

            for (var i = 0; i < edgeCount; i++)
            {
                var v1 = polygon.Vertices[i];
                var v2 = polygon.Vertices[(i + 1) % polygon.Vertices.Length];

                if (!LineSegment2D.DoLineSegmentsIntersect(p1, p2, v1, v2))
                {
                    continue;
                }

                var point = Line2D.Intersect(p1, p2, v1, v2);

                if (point != Point2D.Undefined)
                {
                    points.Add(point);
                }
            }

            // Sorting by distance from p1 puts the crossings in order along p1 to p2, which
            // CalculateCollisionLines relies on when it pairs them.
            return points.OrderBy(point => point.Distance(p1)).ToList();
        }

        /// <summary>
        /// finds relevant segments which may cause collisions
        /// </summary>
        /// <param name="intersectionPoints"></param>
        /// <param name="isP1Inside"></param>
        /// <param name="isP2Inside"></param>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <returns></returns>
        private static List<LineSegment2D> CalculateCollisionLines(List<Point2D> intersectionPoints, bool isP1Inside, bool isP2Inside, Point2D p1, Point2D p2)
        {
            // Pairs the sorted crossings into pieces of p1-p2 that lie inside the polygon. The
            // first branch returns at once; the other three conditions exclude each other, so at
            // most one of them adds lines.
            var lines = new List<LineSegment2D>();

            // both outside
            if (!isP1Inside && !isP2Inside)
            {
                // With both ends outside, crossings come as enter/exit pairs: [A, B, C, D] gives
                // A-B and C-D.
                for (var i = 0; i < intersectionPoints.Count; i += 2)
                {
                    lines.Add(new LineSegment2D(intersectionPoints[i], intersectionPoints[i + 1]));
                }

                return lines;
            }

            // In first segment, we have odd cases going outside, 
            if (!isP1Inside && isP2Inside)
            {
                // Entering and ending inside leaves an odd count: [A, B, C] gives A-B, then C to
                // p2.
                for (var i = 0; i < intersectionPoints.Count - 1; i += 2)
                {
                    lines.Add(new LineSegment2D(intersectionPoints[i], intersectionPoints[i + 1]));
                }

                lines.Add(new LineSegment2D(intersectionPoints[intersectionPoints.Count - 1], p2));
            }

            // In second segment, we have even cases hitting a polygon
            if (isP1Inside && !isP2Inside)
            {
                // Starting inside, the piece normally runs from p1 to the first crossing and later
                // crossings pair from index 1; with exactly two distinct crossings the piece
                // between them is used instead.
                if (intersectionPoints.Count == 2)
                {
                    lines.Add(intersectionPoints[0].Equals(intersectionPoints[1])
                        ? new LineSegment2D(p1, intersectionPoints[0])
                        : new LineSegment2D(intersectionPoints[0], intersectionPoints[1]));
                }
                else
                {
                    lines.Add(new LineSegment2D(p1, intersectionPoints[0]));

                    for (var i = 1; i < intersectionPoints.Count; i += 2)
                    {
                        lines.Add(new LineSegment2D(intersectionPoints[i], intersectionPoints[i + 1]));
                    }
                }
            }
            
            // Segment is inside in first and second polygon, they are our collision line.
            if (isP1Inside && isP2Inside)
            {
                // With both ends inside, the whole segment is taken and the crossings are ignored.
                lines.Add(new LineSegment2D(p1, p2));
            }

            return lines;
        }

        /// <summary>
        /// Returns the polygons by the intersection segments
        /// </summary>
        /// <param name="segments"></param>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        private static Polygon2D[] BuildPolygons(LineSegment2D[] segments, double tolerance)
        {
            // Zero-length pieces and duplicates are dropped before chaining.
            segments = segments.Where(s => !s.StartPoint.Equals(s.EndPoint)).Distinct().ToArray();
            
            var segmentList = new List<LineSegment2D>(segments);
            var polygonList =new List<Polygon2D>();
            var vertexList = new List<Point2D>();

            if (segments.Length == 0)
            {
                return polygonList.ToArray();
            }
            
            var segment = segments.First();
            segmentList.Remove(segment);

            vertexList.Add(segment.StartPoint);
            vertexList.Add(segment.EndPoint);

            while (segmentList.Any())
            {
                // Chains greedily: takes the first unused segment whose start lies within
                // tolerance of the current end. Squared distances are compared with tolerance
                // squared to avoid square roots.
                var possibleCandidate = segmentList.FirstOrDefault(s => s.StartPoint.SquaredDistance(segment.EndPoint) < tolerance * tolerance);
                bool foundCandidate = false;
                
                if (possibleCandidate != null)
                {
                    // The last vertex is always the current segment's end, so the start test
                    // normally fails and a candidate is taken unless its end returns to the
                    // chain's first vertex; such a closing segment ends the chain, leaving the
                    // polygon without a repeated first vertex.
                    bool isDistinctEndPoints = possibleCandidate.EndPoint.SquaredDistance(vertexList.First()) > tolerance * tolerance;
                    bool isDistinctStartPoint = possibleCandidate.StartPoint.SquaredDistance(vertexList.Last()) > tolerance * tolerance;
                    
                    if (isDistinctEndPoints || isDistinctStartPoint)
                    {
                        foundCandidate = true;
                        vertexList.Add(possibleCandidate.EndPoint);
                        segment = possibleCandidate;
                        segmentList.Remove(possibleCandidate);
                    }
                }

                if (!foundCandidate)
                {
                    // remove all adjacent points
                    for (int i = 1; i < vertexList.Count; i++)
                    {
                        // RemoveAt(i--) checks the same index again against its new neighbour: [A,
                        // A', B] with A' within tolerance of A becomes [A, B]. Only consecutive
                        // pairs are compared, not the last vertex with the first.
                        if (Point2D.SquaredDistance(vertexList[i - 1], vertexList[i]) <= tolerance * tolerance)
                        {
                            vertexList.RemoveAt(i--);
                        }
                    }

                    // only add valid polygons (those with more than 2 points)
                    if (vertexList.Count > 2)
                    {
                        var polygon = new Polygon2D(vertexList.ToArray());
                        polygonList.Add(polygon);
                    }
                    
                    vertexList.Clear();
                    
                    if (segmentList.Any()==false)
                    {
                        break;
                    }
                    
                    segment = segmentList.First();
                    segmentList.Remove(segment);
      
                    vertexList.Add(segment.StartPoint);
                    vertexList.Add(segment.EndPoint);
                }
            }

            return polygonList.ToArray();
        }
        
        /// <summary>
        /// calculate collision lines between two intersecting polygons 
        /// </summary>
        /// <param name="firstPolygon"></param>
        /// <param name="secondPolygon"></param>
        /// <returns></returns>
        public static LineSegment2D[] GetCollisionLines(Polygon2D firstPolygon, Polygon2D secondPolygon)
        {
            // For each edge of the second outline, combines endpoint containment in the first
            // outline with the sorted crossings, so the result is the parts of the second
            // outline's edges that lie inside the first.
            var lines = new List<LineSegment2D>();

            var edgeCount = secondPolygon.Vertices.Length > 2 && !secondPolygon.IsClosed ? secondPolygon.Vertices.Length : secondPolygon.Vertices.Length - 1;

            for (var i = 0; i < edgeCount; i++)
            {
                var p1 = secondPolygon.Vertices[i];
                var p2 = secondPolygon.Vertices[(i + 1) % secondPolygon.Vertices.Length];

                var isP1Inside = firstPolygon.Contains(p1);
                var isP2Inside = firstPolygon.Contains(p2);

                var points = GetIntersectionPoints(firstPolygon, p1, p2);

                lines.AddRange(CalculateCollisionLines(points, isP1Inside, isP2Inside, p1, p2));
            }

            return lines.ToArray();
        }
        
        /// <summary>
        /// Both outlines must be open and must not have opposite orientations; an orientation of 0
        /// passes the second check.
        /// </summary>
        public static Polygon2D[] Intersect(Polygon2D firstPolygon, Polygon2D secondPolygon, double tolerance)
        {
            if(firstPolygon.IsClosed || secondPolygon.IsClosed)
            {
                throw new ArgumentException("Closed polygons don´t work with that method", "Closed");
            }
            
            if (firstPolygon.IsClockwise && secondPolygon.IsCounterClockwise || firstPolygon.IsCounterClockwise && secondPolygon.IsClockwise)
            {
                throw new ArgumentException("Both polygons have to be in the same direction", nameof(Polygon2D.Direction));
            } 

            var firstSegments = firstPolygon.ToLineSegment2D();
            var secondSegments = secondPolygon.ToLineSegment2D();

            // First pass: the second outline's edges are split against a tree of the first
            // outline's edges.
            var subjectTree = BspTree.ConstructTree(firstSegments);

            var intersectionSegments = new List<LineSegment2D>();
            var coincidentSegments = new List<LineSegment2D>();
            var backSegments = new List<LineSegment2D>();
            var frontSegments = new List<LineSegment2D>();
            
            var nonCoincidentIntersectionSegments = new List<LineSegment2D>();
            var coincidentIntersectionSegments = new List<LineSegment2D>();

            foreach (var segment in secondSegments)
            {
                BspTree.GetPartition(subjectTree, segment, intersectionSegments,backSegments, coincidentSegments, frontSegments);

                // Coincident pieces from both passes go into one list, and each is kept once by
                // Contains, which costs a linear scan per piece.
                foreach (var coincidentSegment in coincidentSegments.Where(segment2D => !coincidentIntersectionSegments.Contains(segment2D)))
                {
                    coincidentIntersectionSegments.Add(coincidentSegment);
                }

                // Which partition list is kept depends on the orientation of the outline the tree
                // was built from.
                if (firstPolygon.IsCounterClockwise)
                {
                    foreach (var backSegment in backSegments.Where(segment2D => !nonCoincidentIntersectionSegments.Contains(segment2D)))
                    {
                        nonCoincidentIntersectionSegments.Add(backSegment);
                    }
                }
                else
                {
                    foreach (var frontSegment in intersectionSegments.Where(segment2D => !nonCoincidentIntersectionSegments.Contains(segment2D)))
                    {
                        nonCoincidentIntersectionSegments.Add(frontSegment);
                    }
                }
            }

            // Second pass swaps roles, so kept pieces come from both outlines.
            subjectTree = BspTree.ConstructTree(secondSegments);

            foreach (var segment in firstSegments)
            {
                BspTree.GetPartition(subjectTree, segment, intersectionSegments,backSegments, coincidentSegments, frontSegments);

                foreach (var coincidentSegment in coincidentSegments.Where(segment2D => !coincidentIntersectionSegments.Contains(segment2D)))
                {
                    coincidentIntersectionSegments.Add(coincidentSegment);
                }

                if (secondPolygon.IsCounterClockwise)
                {
                    foreach (var backSegment in backSegments.Where(segment2D => !nonCoincidentIntersectionSegments.Contains(segment2D)))
                    {
                        nonCoincidentIntersectionSegments.Add(backSegment);
                    }
                }
                else
                {
                    foreach (var frontSegment in intersectionSegments.Where(segment2D => !nonCoincidentIntersectionSegments.Contains(segment2D)))
                    {
                        nonCoincidentIntersectionSegments.Add(frontSegment);
                    }
                }
            }

            // Non-coincident pieces come first, so BuildPolygons seeds its first chain from them.
            return BuildPolygons(nonCoincidentIntersectionSegments.Concat(coincidentIntersectionSegments).ToArray(), tolerance);
        }
    }
}
