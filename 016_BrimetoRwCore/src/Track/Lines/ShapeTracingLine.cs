/*
 * Holds a traced feature line: its raw coordinates, a B-spline through them and a projection onto
 * that spline built once in the constructor, tagged with a feature code and a reference track
 * name.
 */
using System;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Lines
{
    public class ShapeTracingLine : ILine
    {
        public string ReferenceTrackName { get; set; }
        public String FreatureCode { get; }
        public Point3D[] Coordinates { get; }
        public BSpline Line { get; }
        public BSplineProjection Projection { get; }

        public ShapeTracingLine(Point3D[] coordinates, String featureCode, String trackName)
        {
            Coordinates = coordinates;
            // No minimum point distance is passed here, and the projection is never rebuilt
            // because Line cannot be replaced.
            Line = new BSpline(coordinates);
            FreatureCode = featureCode;
            ReferenceTrackName = trackName;

            if (Line != null)
            {
                Projection = BSplineProjection.CreateProjection(Line, true);
            }
        }
    }
}
