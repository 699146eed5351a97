/*
 * Holds a point as a distance and two Angle values: horizontal Hz from the X axis toward Y, and
 * vertical V down from the Z axis. The point converts implicitly to and from Point3D. Both angles
 * pass through Angle.Normalize on construction, and if any part is undefined the whole point
 * converts to the undefined Point3D and back.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.VectorMath
{
    // Note current conventions / definitions:
    //
    // Theta = V
    // Phi   = Hz

    /// <summary>
    /// Represent a point as 3 spherical coordinates.
    /// </summary>
    public readonly struct SphericalPoint
    {
        /// <summary>
        /// Undefined point
        /// </summary>
        public static readonly SphericalPoint Undefined = new SphericalPoint(double.NaN, Angle.Undefined,
            Angle.Undefined);

        /// <summary>
        /// Distance
        /// </summary>
        public readonly double Distance;

        /// <summary>
        /// Vertical angle
        /// </summary>
        public readonly Angle V;

        /// <summary>
        /// Theta - Vertical angle
        /// </summary>
        public double Theta => V.Rad;

        /// <summary>
        /// Horizontal direction angle
        /// </summary>
        public readonly Angle Hz;

        /// <summary>
        /// Phi - Horizontal direction angle
        /// </summary>
        public double Phi => Hz.Rad;

        /// <summary>
        /// The obsolete constructor takes theta (V) before phi (Hz), while the current one takes Hz
        /// before V, so positional arguments swap order when moving to it.
        /// </summary>
        [Obsolete("Use SphericalPoint(double, Units.Angle, Units.Angle) instead. Be aware Theta(V) and Phi(Hz) have been switched!!!")]
        public SphericalPoint(double distance, double theta, double phi)
            : this(distance, Angle.FromRad(phi), Angle.FromRad(theta))
        {

        }

        /// <summary>
        /// Creates a spherical point from for values
        /// </summary>
        /// <param name="distance">The distance to the point (radius)</param>
        /// <param name="Hz">
        /// Horizontal angle (azimuth, lat., equator angle, Horizontal direction, yaw)
        /// counter-clock-wise when seen from above
        /// </param>
        /// <param name="V">
        /// Vertical angle (height angle, spring angle, colatitude, polar angle, zenith angle, inclination, pitch)
        /// measured downwards from the z-axis normally
        /// </param>
        public SphericalPoint(double distance, Angle Hz, Angle V)
        {
            Distance = distance;
            this.Hz = Hz.Normalize();
            this.V = V.Normalize();
        }

        /// <summary>
        /// Gets if this spherical point is defined
        /// </summary>
        public bool IsUndefined => double.IsNaN(Distance) || V.IsUndefined || Hz.IsUndefined;

        /// <summary>
        /// Changes the face of this spherical point by turning it around in the horizontal direction
        /// and reversing the vertical direction.
        /// </summary>
        /// <returns>This spherical point transformed to the other reading circumstance</returns>
        public SphericalPoint ChangeFace()
        {
            // Adding π to Hz and negating V leave x, y and z unchanged, since sin(−V)·cos(Hz+π) =
            // sin V·cos Hz, sin(−V)·sin(Hz+π) = sin V·sin Hz and cos(−V) = cos V; both faces
            // describe the same Cartesian point.
            return new SphericalPoint(Distance, (Hz + Angle.PI).Normalize(), (-V).Normalize());
        }

        /// <summary>
        /// Converts to cartesian
        /// </summary>
        /// <param name="sp">The point instance to cast from</param>
        /// <returns>A new Point3D instance with the correct cartesian values</returns>
        public static implicit operator Point3D(SphericalPoint sp)
        {
            if (sp.IsUndefined)
                return Point3D.Undefined;

            // Example: distance 2, V = 90° and Hz = 0 give (2, 0, 0); V = 0 gives (0, 0, 2) for
            // any Hz.
            var x = sp.Distance * Math.Sin(sp.V.Rad) * Math.Cos(sp.Hz.Rad);
            var y = sp.Distance * Math.Sin(sp.V.Rad) * Math.Sin(sp.Hz.Rad);
            var z = sp.Distance * Math.Cos(sp.V.Rad);

            return new Point3D(x, y, z);
        }

        /// <summary>
        /// Converts from cartesian
        /// </summary>
        /// <param name="p">The Point3D instance to cast from</param>
        /// <returns>A new SphericalPoint instance with the correct spherical coordinate values</returns>
        public static implicit operator SphericalPoint(Point3D p)
        {
            if (p.IsUndefined)
                return Undefined;

            var dis = Math.Sqrt(p.X * p.X + p.Y * p.Y + p.Z * p.Z);
            // The origin has no direction, so V falls back to 0 and Atan2(0, 0) gives Hz = 0
            // instead of dividing by zero; (0, 0, 5) gives distance 5 and V = 0.
            var v = dis > 0 ? Math.Acos(p.Z / dis) : 0.0;
            var Hz = Math.Atan2(p.Y, p.X);

            return new SphericalPoint(dis, Angle.FromRad(Hz), Angle.FromRad(v));
        }

        /// <summary>
        /// Writes this point in a string representation
        /// </summary>
        /// <returns>A string representation of this point</returns>
        public override string ToString()
        {
            // Prints the distance, then V, then Hz, with the angles in radians, each six wide with
            // three decimals in invariant culture.
            return string.Format(CultureInfo.InvariantCulture, "[{0,6:F3} {1,6:F3} {2,6:F3}]", Distance, V.Rad, Hz.Rad);
        }
    }
}
