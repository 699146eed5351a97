/*
 * Describes a concave hull built from Delaunay edges: its counts of distinct points and edges,
 * whether it is an open two-point line or a closed polygon, and its conversion to a polygon point
 * sequence.
 */
using Brimeto.Rw.Core.VectorMath;
using System.Collections.Generic;
using Brimeto.Rw.Core.Hull.DelaunayInternal;

namespace Brimeto.Rw.Core.Hull
{
    public interface IConcaveHullShape
    {
        int NumberOfDistinctPoints { get; }
        int NumberOfEdges { get; }

        /// <summary>
        /// true if this hull shape only consists of 2 points,
        /// which means that it is no closed polygon.
        /// </summary>
        bool IsPolyLine { get; }

        /// <summary>
        /// true if this hull shape is a closed polygon.
        /// </summary>
        bool IsClosedPolyLine { get; }

        /// <summary>
        /// Converts this concave hull shape to a closed polygon.
        /// </summary>
        /// <returns></returns>
        IEnumerable<Point2D> ToPolyLine();

        IEnumerable<DelaunayEdge> Edges { get; }
    }
}
