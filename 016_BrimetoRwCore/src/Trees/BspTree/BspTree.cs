/*
 * Builds the tree by recursive splitting: each node takes the first of its segments as the
 * splitting line, keeps the segments lying on that line, cuts the segments that cross it, and
 * recurses on each side until a side is empty, where a region leaf is placed. GetPointPosition
 * follows one path from the root and answers from the leaf it reaches, or from the edges stored at
 * a node. GetPartition sends an edge down the same way, cutting it at crossing lines and appending
 * the pieces to lists the caller owns. Pieces lying along a node's line are overlapped with that
 * node's stored edges, and the parts left uncovered continue downward.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.Trees.BspTree
{
    public class BspTree
    {
        /// <summary>
        /// After ConstructTree this is null only on region leaves, and GetPositivePartition relies
        /// on that to tell a leaf from an inner node.
        /// </summary>
        public BspTree PositiveChild { get; set; }

        public BspTree NegativeChild { get; set; }

        /// <summary>
        /// Set only on leaves that ConstructTree makes for an empty side; such a leaf has no
        /// SplittingLine and no children.
        /// </summary>
        public bool IsRegion { get; set; }

        /// <summary>
        /// Every test at this node uses the infinite line through this segment, not only the
        /// segment itself.
        /// </summary>
        public LineSegment2D SplittingLine { get; set; }

        /// <summary>
        /// Holds segments on SplittingLine's line, SplittingLine included; points are tested
        /// against them and edges are overlapped with them.
        /// </summary>
        public List<LineSegment2D> CoincidentEdges = new List<LineSegment2D>();

        /// <summary>
        /// Needs a non-empty list, since First throws on an empty one. The first segment classifies
        /// as Coincident against itself, so each child list gets at most one piece from every other
        /// segment and is shorter than the input, which ends the recursion even though crossing
        /// segments are cut in two.
        /// </summary>
        public static BspTree ConstructTree(List<LineSegment2D> segments)
        {
            BspTree tree = new BspTree {SplittingLine = segments.First()};
            List<LineSegment2D> positiveEdges = new List<LineSegment2D>();
            List<LineSegment2D> negativeEdges = new List<LineSegment2D>();

            foreach (var segment in segments)
            {
                LineSegment2D neg, pos;
                var edgeLocation = ClassifySegment(tree.SplittingLine, segment, out pos, out neg);
                switch (edgeLocation)
                {
                    // A crossing segment is cut at the splitting line, and each half goes down its
                    // own side.
                    case EdgeLineClassification.Crosses:
                        if (pos != null)
                        {
                            positiveEdges.Add(pos);
                        }
                        if (neg != null)
                        {
                            negativeEdges.Add(neg);
                        }
                        break;

                    case EdgeLineClassification.Negative:
                        negativeEdges.Add(segment);
                        break;

                    case EdgeLineClassification.Positive:
                        positiveEdges.Add(segment);
                        break;

                    case EdgeLineClassification.Coincident:
                        tree.CoincidentEdges.Add(segment);
                        break;
                }
            }

            // An empty side becomes a region leaf; GetPointPosition reads a negative leaf as
            // Inside and a positive one as Outside, so the edges' orientation decides which side
            // is the interior.
            if (!positiveEdges.Any())
            {
                tree.PositiveChild = new BspTree {IsRegion = true};
            }
            else
            {
                tree.PositiveChild = ConstructTree(positiveEdges);
            }

            if (!negativeEdges.Any())
            {
                tree.NegativeChild = new BspTree {IsRegion = true};
            }
            else
            {
                tree.NegativeChild = ConstructTree(negativeEdges);
            }
            return tree;
        }

        /// <summary>
        /// Appends to the caller's lists without clearing them: pieces reaching a positive leaf go
        /// to positiveEdges, pieces reaching a negative leaf go to negativeEdges, and overlaps with
        /// stored edges go to the coincident lists. tree must be an inner node, because its
        /// SplittingLine is read.
        /// </summary>
        public static void GetPartition(BspTree tree, LineSegment2D edge, List<LineSegment2D> positiveEdges, List<LineSegment2D> negativeEdges, List<LineSegment2D> coincidentSameDirectionEdges, List<LineSegment2D> coincidentDifferentDirectionEdges)
        {
            LineSegment2D neg, pos;
            var edgeLocation = ClassifySegment(tree.SplittingLine, edge, out pos, out neg);
            switch (edgeLocation)
            {
                case EdgeLineClassification.Crosses:
                    if (pos != null)
                    {
                        GetPositivePartition(tree.PositiveChild, pos, positiveEdges, negativeEdges, coincidentSameDirectionEdges,coincidentDifferentDirectionEdges);
                    }
                    if (neg != null)
                    {
                        GetNegativePartition(tree.NegativeChild, neg, positiveEdges, negativeEdges, coincidentSameDirectionEdges, coincidentDifferentDirectionEdges);
                    }
                    break;

                case EdgeLineClassification.Negative:
                    GetNegativePartition(tree.NegativeChild, edge, positiveEdges, negativeEdges, coincidentSameDirectionEdges, coincidentDifferentDirectionEdges);
                    break;

                case EdgeLineClassification.Positive:
                    GetPositivePartition(tree.PositiveChild, edge, positiveEdges, negativeEdges, coincidentSameDirectionEdges,coincidentDifferentDirectionEdges);
                    break;

                case EdgeLineClassification.Coincident:
                    GetCoincidentPartition(tree, edge, positiveEdges, negativeEdges, coincidentSameDirectionEdges,coincidentDifferentDirectionEdges);
                    break;
            }
        }

        /// <summary>
        /// tree must be an inner node, because its SplittingLine is read; each call goes down one
        /// level.
        /// </summary>
        public static PointPosition GetPointPosition(BspTree tree, Point2D point)
        {
            var pointPosition = ClassifySegment(tree.SplittingLine, point);
            switch (pointPosition)
            {
                case EdgeLineClassification.Negative:
                    if (tree.NegativeChild.IsRegion)
                    {
                        return PointPosition.Inside;
                    }
                    return GetPointPosition(tree.NegativeChild, point);

                case EdgeLineClassification.Positive:
                    if (tree.PositiveChild.IsRegion)
                    {
                        return PointPosition.Outside;
                    }
                    return GetPointPosition(tree.PositiveChild, point);

                // The point is on the splitting line's line, so it is on the polygon only if a
                // stored edge of this node holds it; otherwise the search goes on along the
                // positive side.
                default:
                    if (tree.CoincidentEdges.Any(treeCoincidentEdge => treeCoincidentEdge.IsPointOnLineSegment(point)))
                    {
                        return PointPosition.OnThePolygon;
                    }
                    if (tree.PositiveChild != null)
                    {
                        if (tree.PositiveChild.IsRegion)
                        {
                            return PointPosition.Outside;
                        }
                        return GetPointPosition(tree.PositiveChild, point);
                    }
                    else if (tree.NegativeChild != null)
                    {
                        return GetPointPosition(tree.NegativeChild, point);
                    }
                    return PointPosition.OnThePolygon;
            }
        }

        /// <summary>
        /// Walks from edge's start and returns the gaps between the given overlaps. Each round
        /// picks the overlap whose endpoint lies nearest the cursor, emits the cursor-to-endpoint
        /// part if it has length, then moves the cursor to that overlap's far end and drops it. On
        /// ties the first found wins. Example: edge (0,0)-(10,0) with overlaps (6,0)-(10,0) and
        /// (2,0)-(4,0) yields (0,0)-(2,0), then (4,0)-(6,0), and the cursor reaches (10,0).
        /// </summary>
        private static List<LineSegment2D> GetNonCoincidentIntersectionEdges(LineSegment2D edge, List<LineSegment2D> coincidentIntersectionSegments)
        {
            var remainingIntersectionSegments = new List<LineSegment2D>(coincidentIntersectionSegments);
            var nonCoincidentSegments = new List<LineSegment2D>();

            var minimumDistance = Double.MaxValue;
            var closestPointInCoincidentSegment = Point2D.Undefined;
            var minimumPartPoint = Point2D.Undefined;
            var minimumPointStart = edge.StartPoint;
            LineSegment2D closestSegment = null;
            if (remainingIntersectionSegments.Count == 0)
            {
                nonCoincidentSegments.Add(edge);
                return nonCoincidentSegments;
            }
            // Stops when the cursor exactly equals edge's end point, or, below, when no overlaps
            // are left.
            while (!minimumPointStart.Equals(edge.EndPoint))
            {
                minimumDistance = Double.MaxValue;
                foreach (var remainingIntersectionSegment in remainingIntersectionSegments)
                {
                    var distance = remainingIntersectionSegment.StartPoint.Distance(minimumPointStart);
                    if (distance < minimumDistance)
                    {
                        minimumDistance = distance;
                        closestPointInCoincidentSegment = remainingIntersectionSegment.StartPoint;
                        minimumPartPoint = remainingIntersectionSegment.EndPoint;
                        closestSegment = remainingIntersectionSegment;
                    }
                    distance = remainingIntersectionSegment.EndPoint.Distance(minimumPointStart);
                    if (distance < minimumDistance)
                    {
                        minimumDistance = distance;
                        closestPointInCoincidentSegment = remainingIntersectionSegment.EndPoint;
                        minimumPartPoint = remainingIntersectionSegment.StartPoint;
                        closestSegment = remainingIntersectionSegment;
                    }
                }
                // Dropping the chosen overlap keeps it from being picked again from its far end.
                remainingIntersectionSegments.Remove(closestSegment);
                LineSegment2D partSegment = new LineSegment2D(minimumPointStart, closestPointInCoincidentSegment);
                // Zero length occurs when an overlap starts exactly at the cursor.
                if(partSegment.Length > 0)
                    nonCoincidentSegments.Add(partSegment);
                minimumPointStart = minimumPartPoint;
                if (remainingIntersectionSegments.Count == 0)
                {
                    if (!minimumPointStart.Equals(edge.EndPoint))
                        nonCoincidentSegments.Add(new LineSegment2D(minimumPointStart, edge.EndPoint));
                    break;
                }
            }

            return nonCoincidentSegments;
        }

        /// <summary>
        /// Here tree is the positive child. A non-null PositiveChild marks an inner node, so the
        /// edge is partitioned again there; a region leaf collects it as positive.
        /// </summary>
        private static void GetPositivePartition(BspTree tree, LineSegment2D edge, List<LineSegment2D> positiveEdges, List<LineSegment2D> negativeEdges, List<LineSegment2D> coincidentSameDirectionEdges, List<LineSegment2D> coincidentDifferentDirectionEdges)
        {
            if (tree.PositiveChild != null)
            {
                GetPartition(tree, edge, positiveEdges, negativeEdges, coincidentSameDirectionEdges,
                             coincidentDifferentDirectionEdges);
            }
            else if (edge != null)
            {
                positiveEdges.Add(edge);
            }
        }

        /// <summary>
        /// Mirrors GetPositivePartition; a region leaf collects the edge as negative.
        /// </summary>
        private static void GetNegativePartition(BspTree tree, LineSegment2D edge, List<LineSegment2D> positiveEdges, List<LineSegment2D> negativeEdges, List<LineSegment2D> coincidentSameDirectionEdges, List<LineSegment2D> coincidentDifferentDirectionEdges)
        {
            if (tree.NegativeChild != null)
            {
                GetPartition(tree, edge, positiveEdges, negativeEdges, coincidentSameDirectionEdges,
                             coincidentDifferentDirectionEdges);
            }
            else if (edge != null)
            {
                negativeEdges.Add(edge);
            }
        }

        /// <summary>
        /// Deals with an edge lying on tree's splitting line. Its overlaps with the stored edges go
        /// to the coincident lists, and its uncovered parts go on downward.
        /// </summary>
        private static void GetCoincidentPartition(BspTree tree, LineSegment2D edge, List<LineSegment2D> positiveEdges, List<LineSegment2D> negativeEdges, List<LineSegment2D> coincidentSameDirectionEdges, List<LineSegment2D> coincidentDifferentDirectionEdges)
        {
            var intersectionSegments = tree.CoincidentEdges.Select(treeCoincidentEdge =>
                                                                        FindIntersection(treeCoincidentEdge, edge))
                                            .ToList();
            intersectionSegments = intersectionSegments.Where(s => s != null).ToList();
            foreach (var intersectionSegment in intersectionSegments)
            {
                // The edge's direction is compared by == with the splitting line's direction after
                // both are normalized; any mismatch sends the overlap to the different-direction list.
                if (edge.Direction.Normalize() == tree.SplittingLine.Direction.Normalize())
                {
                    // Contains, using LineSegment2D's equality, keeps an overlap that is met again
                    // from being listed twice.
                    if (!coincidentSameDirectionEdges.Contains(intersectionSegment))
                    {
                        coincidentSameDirectionEdges.Add(intersectionSegment);
                    }
                }
                else
                {
                    if (!coincidentDifferentDirectionEdges.Contains(intersectionSegment))
                    {
                        coincidentDifferentDirectionEdges.Add(intersectionSegment);
                    }
                }
            }
            // finding non intersection segments
            List<LineSegment2D> nonCoincidentIntersectionSegments = GetNonCoincidentIntersectionEdges(edge, intersectionSegments);
            // Each uncovered part is sent down both subtrees, so it may be collected on both
            // sides.
            foreach (var nonCoincidentSegment in nonCoincidentIntersectionSegments.Where(s => s != null).ToList())
            {
                GetPositivePartition(tree.PositiveChild, nonCoincidentSegment, positiveEdges, negativeEdges, coincidentSameDirectionEdges, coincidentDifferentDirectionEdges);
                GetNegativePartition(tree.NegativeChild, nonCoincidentSegment, positiveEdges, negativeEdges, coincidentSameDirectionEdges, coincidentDifferentDirectionEdges);
            }
        }

        /// <summary>
        /// Sides come from the sign of each endpoint's dot product with the splitting line's
        /// normal, compared exactly with zero. Strictly opposite signs give Crosses. Otherwise any
        /// positive value gives Positive, any negative value gives Negative, and two zeros give
        /// Coincident. So an edge touching the line at one end goes to the side of its other end.
        /// </summary>
        private static EdgeLineClassification ClassifySegment(LineSegment2D splittingLine, LineSegment2D edge, out LineSegment2D positiveEdge, out LineSegment2D negativeEdge)
        {
            negativeEdge = null;
            positiveEdge = null;
            Vector2D splittingNormal = new Vector2D(-splittingLine.Direction.Y, splittingLine.Direction.X);
            Point2D splittingPoint = splittingLine.StartPoint;
            Point2D segStart = edge.StartPoint;
            Point2D segEnd = edge.EndPoint;
            var inner1 = Vector2D.DotProduct(splittingNormal, new Vector2D(segStart, splittingPoint));
            var inner2 = Vector2D.DotProduct(splittingNormal, new Vector2D(segEnd, splittingPoint));
            if (inner1 * inner2 < 0)
            {
                // Finds where the dot product reaches zero. Example: inner1 = 2 and inner2 = -6
                // give fract = 2 / 8 = 0.25, a cut a quarter of the way along; fract always lies
                // strictly between 0 and 1 here.
                var fract = inner1 / (inner1 - inner2);
                var midPoint = edge.StartPoint + fract * (edge.EndPoint - edge.StartPoint);
                // The piece holding the endpoint with a positive value is the positive piece.
                if (inner2 > 0)
                {
                    negativeEdge = new LineSegment2D(edge.StartPoint, midPoint);
                    positiveEdge = new LineSegment2D(midPoint, edge.EndPoint);
                }
                else
                {
                    positiveEdge = new LineSegment2D(edge.StartPoint, midPoint);
                    negativeEdge = new LineSegment2D(midPoint, edge.EndPoint);
                }
                return EdgeLineClassification.Crosses;
            }
            if (inner1 > 0 || inner2 > 0)
            {
                return EdgeLineClassification.Positive;
            }
            if (inner1 < 0 || inner2 < 0)
            {
                return EdgeLineClassification.Negative;
            }
            return EdgeLineClassification.Coincident;
        }

        /// <summary>
        /// Points use Line2D's side tests: left of the line is Negative, right is Positive,
        /// anything else is Coincident.
        /// </summary>
        private static EdgeLineClassification ClassifySegment(LineSegment2D splittingLine, Point2D point)
        {
            if(Line2D.IsPointLeftFromLine(splittingLine.StartPoint, splittingLine.EndPoint, point))
            {
                return EdgeLineClassification.Negative;
            }
            if (Line2D.IsPointRightFromLine(splittingLine.StartPoint, splittingLine.EndPoint, point))
            {
                return EdgeLineClassification.Positive;
            }
            return EdgeLineClassification.Coincident;
        }

        /// <summary>
        /// Returns the overlap, as judged by IsPointOnLineSegment, when exactly two distinct end
        /// points are found; a single shared point or none gives null. Example: first (0,0)-(4,0)
        /// and second (2,0)-(6,0) collect (2,0) and (4,0), giving (2,0)-(4,0).
        /// </summary>
        private static LineSegment2D FindIntersection(LineSegment2D first, LineSegment2D second)
        {
            LineSegment2D result = null;
            List<Point2D> intersectionPoints = new List<Point2D>();
            if (first.IsPointOnLineSegment(second.StartPoint))
            {
                intersectionPoints.Add(second.StartPoint);
            }
            // Contains skips a point already found, so equal end points count once.
            if (first.IsPointOnLineSegment(second.EndPoint) && !intersectionPoints.Contains(second.EndPoint))
            {
                intersectionPoints.Add(second.EndPoint);
            }
            if (second.IsPointOnLineSegment(first.StartPoint) && !intersectionPoints.Contains(first.StartPoint))
            {
                intersectionPoints.Add(first.StartPoint);
            }
            if (second.IsPointOnLineSegment(first.EndPoint) && !intersectionPoints.Contains(first.EndPoint))
            {
                intersectionPoints.Add(first.EndPoint);
            }
            if (intersectionPoints.Count == 2)
            {
                result = new LineSegment2D(intersectionPoints[0], intersectionPoints[1]);
            }
            return result;
        }
    }
}
