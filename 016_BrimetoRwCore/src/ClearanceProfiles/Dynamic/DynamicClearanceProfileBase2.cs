/*
 * Gives a clearance outline that changes with chainage by interpolating the whole polygon's
 * vertices rather than offsetting a static shape. Point tests reject anything outside the fixed
 * Bounds, then take a nonzero winding number against the polygon for that chainage. Distances,
 * rendering points and dynamic segments all come from the same interpolated vertices. The throw is
 * worked back from how far that polygon reaches past the static profile's bounds.
 */
using System;
using System.Collections.Generic;

using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic
{

    public abstract class DynamicClearanceProfileBase2 : IDynamicClearanceProfile
    {
        private readonly LinearVerticesInterpolation _pointsInterpolator;
     
        protected DynamicClearanceProfileBase2(IClearanceProfile clearanceProfile,
                                               LinearVerticesInterpolation pointsInterpolator,
                                               Bounds2D extendedBounds,
                                               string filename,
                                               string name)
        {
            // A null interpolator throws ArgumentException, while a null profile or name throws
            // ArgumentNullException; filename may be null.
            _pointsInterpolator = pointsInterpolator ?? throw new ArgumentException("pointsInterpolator");
            this.InnerClearanceProfile = clearanceProfile ?? throw new ArgumentNullException("clearanceProfile");
            Bounds = extendedBounds;
            Filename = filename;
            Name = name ?? throw new ArgumentNullException("name");
        }

        public IClearanceProfile InnerClearanceProfile
        {
            get;
        }

        public double[][] Points
        {
            get { return this.InnerClearanceProfile.Points; }
        }
        public double[][] Linearized
        {
            get { return this.InnerClearanceProfile.Linearized; }
        }
        public Bounds2D Bounds
        {
            get;
        }
        public string Filename
        {
            get;
        }
        public string Name
        {
            get;
        }

        public int TotalWindingNumber
        {
            get { return this.InnerClearanceProfile.TotalWindingNumber; }
        }

        /// <summary>
        /// The bounds check only short-cuts points outside; everything within it is decided by the
        /// winding number.
        /// </summary>
        public bool IsPointInside(double x, double y, double localChainage)
        {
            if (Bounds.DoesNotContain(x, y))
                return false;

            double[][] polygon = _pointsInterpolator.InterpolateVertices(localChainage);
            return ClearanceProfileBase.PolyWind(x, y, polygon) != 0;
        }

        /// <summary>
        /// Any track is accepted here; only a negative tolerance throws.
        /// </summary>
        public OrientedBoundingBox3D ComputeOientedBoundingBoxAlongTrack(
            BSplineTrack track, ILocalTrackInfo from, ILocalTrackInfo to, double tolerance)
        {
            if (tolerance < 0)
                throw new ArgumentOutOfRangeException("given tolerance " + tolerance + " is negative");

            Bounds2D extendedBounds = this.Bounds.GetExtended(tolerance);
            return OrientedBoundingBox3D.Create(track, from, to, extendedBounds);
        }

        /// <summary>
        /// There is no bounds short-cut here, and the winding number from DistanceToProfile is
        /// discarded.
        /// </summary>
        public double ComputeDistanceToProfile(double x, double y, double localChainage)
        {
            double[][] polygon = _pointsInterpolator.InterpolateVertices(localChainage);
            int winding;
            return ClearanceProfileBase.DistanceToProfile(x, y, polygon, out winding);
        }

        /// <summary>
        /// Built from Points, not Linearized, so each static edge is a straight line between
        /// consecutive points.
        /// </summary>
        public IEnumerable<ISegment2D> GetStaticSegments()
        {
            return ConvertToLineSegments(this.Points);
        }

        public double[][] GetLinearizedProfileForRendering(double localChainage)
        {
            return _pointsInterpolator.InterpolateVertices(localChainage);
        }

        
        public IEnumerable<ISegment2D> GetDynamicSegments(double localChainage)
        {
            return ConvertToLineSegments(_pointsInterpolator.InterpolateVertices(localChainage));
            
        }

        
        /// <summary>
        /// Measures how far the interpolated polygon sticks out of the static bounds, clamped at
        /// zero. A static MinX of -1.6 and a polygon MinX of -1.7 give a left offset of 0.1, while
        /// a polygon that stays inside the static bounds on a side gives 0 there. Bottom is always
        /// 0.
        /// </summary>
        public DynamicClearanceOffset GetThrow(double localChainage)
        {
            Point2D[] polygon = _pointsInterpolator.InterpolatePoints(localChainage);
            Bounds2D staticBounds = this.InnerClearanceProfile.Bounds;
            Bounds2D rotatedBounds = staticBounds.Including(polygon);
            double left = Math.Max(0, staticBounds.MinX - rotatedBounds.MinX);
            double right = Math.Max(0, rotatedBounds.MaxX - staticBounds.MaxX);
            double top = Math.Max(0, rotatedBounds.MaxY - staticBounds.MaxY);
            return new DynamicClearanceOffset(localChainage, left, right, top, 0);
        }

        public override string ToString()
        {
            return this.Name;
        }

        /// <summary>
        /// Closes the loop by pairing the last vertex with the first, and drops zero-length edges,
        /// so repeated consecutive vertices, or a first vertex repeated at the end, add no segment.
        /// </summary>
        private static IEnumerable<ISegment2D> ConvertToLineSegments(double[][] vertices)
        {
            int n = vertices.Length;
            for (int i = 0; i < n; i++)
            {
                Point2D a = new Point2D(vertices[i]);
                Point2D b = new Point2D(vertices[(i + 1) % n]);
                if (a.SquaredDistance(b) > 0)
                    yield return new LineSegment2D(a, b);
            }
        }
    }
}
