/*
 * A 2D path segment, either a straight LineSegment2D or an Arc2D, as used by clearance profiles
 * and closed-shape enumeration. The enums below name the segment kinds, arc turning directions
 * and the outcomes of a line-segment intersection.
 */
using System;

namespace Brimeto.Rw.Core.VectorMath.Geometry
{
    /// <summary>
    /// Segment of a 2D path
    /// </summary>
    public interface ISegment2D : IEquatable<ISegment2D>
    {
        SegmentType SegmentType { get; }

        Point2D StartPoint { get; }

        Point2D EndPoint { get; }

        /// <summary>
        /// Tangent of a quarter of the included angle (0 for a straight segment), positive for left turns
        /// </summary>
        double Bulge { get; }

        double Length { get; }

        Point2D GetClosestPoint(Point2D p);
    }

    /// <summary>
    /// Kind of an <see cref="ISegment2D"/>
    /// </summary>
    public enum SegmentType
    {
        LineSegment2D,
        Arc2D,
    }

    /// <summary>
    /// Turning direction of an arc; Left is counter-clockwise, Right is clockwise
    /// </summary>
    public enum RotationDirection
    {
        Left,
        Right,
        Counterclockwise = Left,
        Clockwise = Right,
    }

    /// <summary>
    /// Result of intersecting two line segments
    /// </summary>
    public enum LineSegment2DIntersectionType
    {
        None,
        SinglePointIntersection,
        CoincidentOverlap,
    }
}
