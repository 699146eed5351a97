/*
 * Stores a point's offset in a track frame as lateral, station and height components, serialized
 * through DataContract under fixed member names and order. One Calculate overload takes its axes
 * from ILocalTrackInfo, either using them directly or rebuilding them from the forward direction
 * and inclination, and projects the difference vector onto them by dot products. The other
 * overload solves the 3x3 axis system with SVD. Explicit and implicit conversions map between this
 * struct, Point3D and the 2D CoordinateOffset.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Projections
{
    /// <summary>
    /// Expresses the spatial offset of a given point with respect to the track coordinate system.
    /// </summary>
    [DataContract(Name = "CoordinateOffset", Namespace="urn:Brimeto.Rw.Core")]
    public readonly struct CoordinateOffset3D
    {
        /// <summary>
        /// The lateral offset (relative to the track) in meter of the referenced location.
        /// </summary>
        [DataMember(IsRequired = true, Order = 0, Name = "Lateral")]
        public readonly double Lateral;

        /// <summary>
        /// The station offset in meters (along the track) of the referenced location.
        /// </summary>
        [DataMember(IsRequired = true, Order = 1, Name = "Station")]
        public readonly double Station;

        /// <summary>
        /// The height offset in meters (vertical offset to the rail) of the reference location.
        /// </summary>
        [DataMember(IsRequired = true, Order = 2, Name = "Height")]
        public readonly double Height;

        /// <summary>
        /// Calculates the coordinate offset from the given result
        /// </summary>
        /// <param name="ti">Track information at projection location; required to determine the rotated coordinate system</param>
        /// <param name="absoluteDifference">Vector pointing from the track start to the point we're projecting</param>
        /// <param name="perpendicularToGradient">If true, the coordinate system is defined with respect to gradient as well (the natural world coordinate system)</param>
        /// <param name="perpendicularToCant">If true, the coordinate system is defined with respect to the cant inclination</param>
        /// <returns>Structured coordinate offset value</returns>
        public static CoordinateOffset3D Calculate(ILocalTrackInfo ti, Vector3D absoluteDifference, bool perpendicularToGradient, bool perpendicularToCant)
        {
            // Only the track info is checked for null; the difference vector is a value and needs
            // no check.
            if (ti == null)
            {
                throw new ArgumentNullException(nameof(ti));
            }

            Vector3D right, forward, up;
            // Uses the non-short-circuit & on two bools, which gives the same result as &&; the
            // track info's own axes are used only when both flags are true.
            if (perpendicularToGradient & perpendicularToCant)
            {
                right = ti.DirectionRight;
                forward = ti.DirectionForward;
                up = ti.DirectionUpwards;
            }
            else
            {
                // In every other flag combination the axes are rebuilt from the forward direction
                // and inclination of the track info.
                Track.TrackInfo.LocalTrackInfoBase.ComputeCoordinateSystem(ti.DirectionForward, perpendicularToGradient, perpendicularToCant, ti.Inclination, out right, out forward, out up);
            }

            // Dot products give the frame coordinates only if right, forward and up are
            // orthonormal; this overload solves no system.
            double lateral = Vector3D.DotProduct(absoluteDifference, right);
            double station = Vector3D.DotProduct(absoluteDifference, forward);
            double height = Vector3D.DotProduct(absoluteDifference, up);

            return new CoordinateOffset3D(lateral, station, height);
        }

        /// <summary>
        /// The matrix columns are the three axes, so solving the system gives coordinates even for
        /// skewed axes. Example: right (1,0,0), forward (1,1,0), up (0,0,1) and difference (2,1,0)
        /// solve to lateral 1 and station 1, where dot products would give 2 and 3.
        /// </summary>
        public static CoordinateOffset3D Calculate(Vector3D right, Vector3D forward, Vector3D up, Vector3D absoluteDifference)
        {
            //[            right.X, forward.X, up.X ] [ lateral ]   [ absoluteDifference.X ]
            //[  Lat =    ( right.Y, forward.Y, up.Y ]*[ chainage ] = [ absoluteDifference.Y ]
            //[            right.Z, forward.Z, up.Z ] [ height  ]   [ absoluteDifference.Z ]

            var svd = new SVD(new[] { new[] { right.X, forward.X, up.X },
                                      new[] { right.Y, forward.Y, up.Y },
                                      new[] { right.Z, forward.Z, up.Z } });

            var ad = new[] { absoluteDifference.X, absoluteDifference.Y, absoluteDifference.Z };
            // The solution is ordered like the matrix columns: lateral, station, height.
            var robust = svd.Solve(ad);

            double lateral = robust[0];
            double station = robust[1];
            double height = robust[2];

            return new CoordinateOffset3D(lateral, station, height);
        }

        /// <summary>
        /// Create a new structured offset description of a point in 3D space
        /// </summary>
        /// <param name="lateral">The lateral offset</param>
        /// <param name="station">The station offset</param>
        /// <param name="height">The height offset</param>
        public CoordinateOffset3D(double lateral, double station, double height)
        {
            Lateral = lateral;
            Station = station;
            Height = height;
        }

        /// <summary>
        /// Return the string representation of this object
        /// </summary>
        /// <returns>The string representation of this object</returns>
        public override string ToString()
        {
            // The custom format shows an explicit sign and three decimals, and prints an exact
            // zero as a padded ~0, so columns of offsets stay aligned.
            return string.Format(CultureInfo.InvariantCulture, "[{0:+0.000;-0.000;~0    } {1:+0.000;-0.000;~0    } {2:+0.000;-0.000;~0    }]", Lateral, Station, Height);
        }

        /// <summary>
        /// Converts to the structured offset value into a point in 3D space using x=lateral, y=station and z=height
        /// </summary>
        /// <param name="co"></param>
        /// <returns></returns>
        public static explicit operator Point3D(CoordinateOffset3D co)
        {
            // Lateral maps to X, station to Y and height to Z.
            return new Point3D(co.Lateral, co.Station, co.Height);
        }

        /// <summary>
        /// Converts the 3D Coordinate offset object to the more primitive, 2D <see cref="CoordinateOffset"/>, dropping the station offset.
        /// </summary>
        /// <param name="co">The coordinate offset to be converted</param>
        /// <returns>A lateral-height Cartesian offset</returns>
        public static explicit operator CoordinateOffset(CoordinateOffset3D co)
        {
            // Explicit because the station component is lost.
            return new CoordinateOffset(co.Lateral, co.Height);
        }

        /// <summary>
        /// Converts a 2D <see cref="CoordinateOffset"/> into a 3D <see cref="CoordinateOffset3D"/>, setting the Station offset to 0
        /// </summary>
        /// <param name="co">CoordindateOffset object to be converted</param>
        /// <returns>Coordinate offset object</returns>
        public static implicit operator CoordinateOffset3D(CoordinateOffset co)
        {
            // Implicit because no information is lost; the station is set to 0.
            return new CoordinateOffset3D(co.Lateral, 0, co.Height);
        }
    }
}
