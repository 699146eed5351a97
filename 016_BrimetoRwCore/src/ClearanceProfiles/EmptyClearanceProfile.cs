/*
 * A single shared profile with no vertices, which never reports a point inside and reports an
 * infinite distance to every point.
 */
using System.Collections.Generic;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles
{
    /// <summary>
    /// A clearance profile that has no size.
    /// </summary>
    public class EmptyClearanceProfile : IClearanceProfile
    {
        /// <summary>
        /// Private, so Instance is the only object; Points and Linearized share one empty array,
        /// and the bounds are all zero.
        /// </summary>
        private EmptyClearanceProfile()
        {
            Points = new double[0][];
            Linearized = Points;
            Bounds = new Bounds2D(0.0, 0.0, 0.0, 0.0);
            Filename = string.Empty;
            Name = "N/A";
            TotalWindingNumber = 0;
        }

        public static EmptyClearanceProfile Instance { get; } = new EmptyClearanceProfile();

        public double[][] Points { get; }
        public double[][] Linearized { get; }
        public Bounds2D Bounds { get; }
        public string Filename { get; }
        public string Name { get; }
        public int TotalWindingNumber { get; }

        public bool IsPointInside(double x, double y, double localChainage)
        {
            return false;
        }

        /// <summary>
        /// Returns a box built from the same two fixed corner points, whatever track, range or
        /// tolerance is passed.
        /// </summary>
        public OrientedBoundingBox3D ComputeOientedBoundingBoxAlongTrack(
            BSplineTrack track, ILocalTrackInfo from, ILocalTrackInfo to, double tolerance)
        {
            var vertices = new[]
            {
                new Point3D(-0.1, -0.1, 0.9),
                new Point3D(0.1, 0.1, 1.1)
            };

            return new OrientedBoundingBox3D(Vector3D.XAxis, vertices);
        }

        /// <summary>
        /// Positive infinity compares greater than any finite distance.
        /// </summary>
        public double ComputeDistanceToProfile(double x, double y, double localChainage) => double.PositiveInfinity;

        public IEnumerable<ISegment2D> GetStaticSegments()
        {
            yield break;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
