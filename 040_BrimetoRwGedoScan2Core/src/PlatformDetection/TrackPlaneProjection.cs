/*
 * Defines a plane across the track and converts points between 3D space and 2D coordinates in that
 * plane. Axis1 and Axis3 span the plane and Axis2 is the along-track normal, which projection
 * drops.
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Core.PlatformDetection
{
	public class TrackPlaneProjection
	{
		public readonly Point3D Origin;
		public CoordinateSystem3D System { get; private set; }
		public readonly PlatformOrientation Orientation;
		public readonly double Chainage;

		public TrackPlaneProjection(ILocalTrackInfo trackInfo, PlatformOrientation orientation)
		{
			Origin = trackInfo.TrackCenter;
			Orientation = orientation;
			Chainage = trackInfo.LocalStation;
			System = GetCoordinateSystem(trackInfo);
		}

		/// <summary>
		/// For unit testing
		/// </summary>
		public TrackPlaneProjection(CoordinateSystem3D system, Point3D origin, double chainage, PlatformOrientation orientation)
		{
			System = system;
			Origin = origin;
			Orientation = orientation;
			Chainage = chainage;
		}

		/// <summary>
		/// Get the x-y-coordinates of the point in the projection
		/// </summary>
		public Point2D GetProjectionToXY(Point3D v)
		{

			// A point 2 m along Axis1, 1 m along Axis3 and 5 m along Axis2 from Origin maps to (2,
			// 1); its 5 m along the track is discarded.
			Vector3D p = new Vector3D(Origin, v);

			double x = p.DotProduct(System.Axis1);
			double y = p.DotProduct(System.Axis3);
			return new Point2D(x, y);

		}

		public Point3D Get3DCoortinate(Point2D point)
		{
			// Inverse of GetProjectionToXY for points in the plane; the result always has zero
			// offset along Axis2.
			return (Point3D)(System.Axis1 * point.X + System.Axis3 * point.Y + (Vector3D)Origin);
		}

		public void RotateCoordinates(Matrix2D rotation)
		{
			// Only the angle by which the rotation turns the X axis is kept, and both in-plane
			// axes turn by it about Axis2, which stays unchanged.
			double angle = Vector2D.SignedAngle(Vector2D.XAxis, rotation * Vector2D.XAxis);
			Vector3D axis1 = System.Axis1.RotateAbout(System.Axis2, angle);
			Vector3D axis3 = System.Axis3.RotateAbout(System.Axis2, angle);
			System = new CoordinateSystem3D(axis1, System.Axis2, axis3);
		}

		private CoordinateSystem3D GetCoordinateSystem(ILocalTrackInfo trackdata)
		{
			Vector3D axis1;
			Vector3D axis3;
			// FixedToRail takes the right and up directions from the track, so the plane tilts
			// with the rail.
			if (Orientation == PlatformOrientation.FixedToRail)
			{
				axis1 = trackdata.DirectionRight;
				axis3 = trackdata.DirectionUpwards;
			}
			else
			{
				// Otherwise Axis1 is the world X axis turned about Z by the track heading, so it
				// stays horizontal, and Axis3 is set perpendicular to it and the forward
				// direction.
				axis1 = Vector3D.XAxis.RotateAbout(Vector3D.ZAxis, -trackdata.DirectionForward.HorizontalAngle());
				axis3 = axis1.CrossProduct(trackdata.DirectionForward);
			}
			return new CoordinateSystem3D(axis1, trackdata.DirectionForward, axis3);
		}
	}
}
