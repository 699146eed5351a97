/*
 * Sets up a track-aligned coordinate system with its origin at the track center, and converts
 * points both ways. GetProjectionToXYZ turns world points into local coordinates by dot products
 * with the three axes. Get3DCoortinate rebuilds world points from local ones, which inverts the
 * projection when the axes are orthonormal.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Vector3D = Brimeto.Rw.Core.VectorMath.Vector3D;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core
{
    public class TrackPlaneProjection
    {
        public TrackPlaneProjection(ILocalTrackInfo trackInfo, GroundCoilOrientation orientation)
        {
            Origin = trackInfo.TrackCenter;
            // Orientation must be assigned before GetCoordinateSystem runs, because that method
            // reads it to pick the axes.
            Orientation = orientation;
            Chainage = trackInfo.LocalStation;
            System = GetCoordinateSystem(trackInfo);
        }

        public CoordinateSystem3D System { get; private set; }

        public readonly Point3D Origin;
        public readonly GroundCoilOrientation Orientation;
        public readonly double Chainage;

        public Point3D GetProjectionToXYZ(Point3D v)
        {
            var r = new Vector3D(Origin, v);
            double x = r.DotProduct(System.Axis1);
            double y = r.DotProduct(System.Axis2);
            double z = r.DotProduct(System.Axis3);

            return new Point3D(x, y, z);
        }

        public Point3D Get3DCoortinate(Point3D point)
        {
            return (Point3D)(System.Axis1 * point.X + System.Axis2 * point.Y +
                             System.Axis3 * point.Z + (Vector3D)Origin);
        }

        /// <summary>
        /// The second axis is always the track's forward direction. For FixedToRail the other two
        /// are the rail's right and up directions. For the other orientations, x is world X rotated
        /// about world Z by the negative forward heading, and z is x crossed with forward.
        /// </summary>
        private CoordinateSystem3D GetCoordinateSystem(ILocalTrackInfo trackdata)
        {
            Vector3D x = Vector3D.Zero;
            Vector3D z = Vector3D.Zero;

            if (Orientation == GroundCoilOrientation.FixedToRail)
            {
                x = trackdata.DirectionRight;
                z = trackdata.DirectionUpwards;
            }
            else
            {
                x = Vector3D.XAxis.RotateAbout(
                    Vector3D.ZAxis,
                    -trackdata.DirectionForward.HorizontalAngle());

                z = x.CrossProduct(trackdata.DirectionForward);
            }

            return new CoordinateSystem3D(x, trackdata.DirectionForward, z);
        }
    }
}
