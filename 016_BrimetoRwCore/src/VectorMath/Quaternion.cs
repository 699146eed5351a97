/*
 * Stores a quaternion as four read-only doubles and builds it from an axis and angle, from the
 * shortest turn between two vectors, or from a rotation matrix. Axis, Angle and Rotation read a
 * rotation back out, and Rotate applies it to a vector as q·v·q⁻¹ using the Hamilton product
 * defined at the end. The axis-angle and two-vector constructors return unit quaternions, except
 * that the two-vector form leaves all four components zero when either vector has zero length.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath
{
    /// <summary>
    /// Represents a quaternion
    /// </summary>
    public readonly struct Quaternion
    {
        /// <summary>Represent a quaternion with no rotation</summary>
        public static Quaternion Identity => new Quaternion(1.0, 0.0, 0.0, 0.0);

        /// <summary>
        /// Creates a quaternion with the specified component values
        /// </summary>
        /// <param name="w">Part of the real component</param>
        /// <param name="x">Part of the vector component</param>
        /// <param name="y">Part of the vector component</param>
        /// <param name="z">Part of the vector component</param>
        public Quaternion(double w, double x, double y, double z)
        {
            W = w;
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Creates a quaternion from a rotating vector and an angle in Radians
        /// </summary>
        /// <param name="axis">The vector axis to be rotated around</param>
        /// <param name="angleRad">The angle to rotate in radians. Counter Clockwise</param>
        public Quaternion(Vector3D axis, double angleRad)
        {
            // The axis is normalised first, so the sine and cosine of the half angle alone set the
            // length to 1; e.g. axis (0,0,2) and π/2 give (0.707, 0, 0, 0.707).
            axis = axis.Normalize();
            var hfAngle = 0.5 * angleRad;
            var fS = Math.Sin(hfAngle);
            W = Math.Cos(hfAngle);
            X = axis.X * fS;
            Y = axis.Y * fS;
            Z = axis.Z * fS;
        }

        /// <summary>
        /// Gets a quaternion from a source vector and then smashes it onto the 
        /// target vector using cross product
        /// </summary>
        /// <param name="source">The source vector to take actual rotation</param>
        /// <param name="target">The target vector that needs to be rotated into</param>
        public Quaternion(Vector3D source, Vector3D target)
        {
            var v0 = source;
            var v1 = target;
            var axis = Vector3D.CrossProduct(v0, v1);
            var dot = Vector3D.DotProduct(v0, v1);

            // Since dot² + |cross|² equals |source|²·|target|², W is dot + |source||target|; with
            // the cross product as its vector part this is proportional to the unit rotation from
            // source to target, and the normalisation below scales it to length 1. Example: X axis
            // to Y axis gives (1,0,0,1) → (0.707,0,0,0.707), which is 90° about Z.
            W = dot + Math.Sqrt(dot * dot + Vector3D.DotProduct(axis, axis));

            X = axis.X;
            Y = axis.Y;
            Z = axis.Z;
            var l = SquaredLength();
            if (l > 0.0)
            {
                var n = Math.Sqrt(l);
                W /= n;
                X /= n;
                Y /= n;
                Z /= n;
                return;
            }

            // Opposite vectors give a zero result above (X and −X: cross 0, W = −1 + 1 = 0), so
            // any axis perpendicular to source is used for a 180° turn; crossing with whichever of
            // the X or Y axis gives the longer result avoids a near-zero axis when source lies
            // along one of them.
            if (dot < 0.0)
            {
                var rx = Vector3D.CrossProduct(source, Vector3D.XAxis);
                var ry = Vector3D.CrossProduct(source, Vector3D.YAxis);
                axis = rx.SquaredLength() > ry.SquaredLength() ? rx.Normalize() : ry.Normalize();
                W = 0.0;
                X = axis.X;
                Y = axis.Y;
                Z = axis.Z;
            }
        }

        /// <summary>
        /// Creates a quaternion from a rotation matrix
        /// </summary>
        /// <param name="rotation">The rotation</param>
        public Quaternion(Matrix3D rotation)
        {
            var m00 = rotation.M11;
            var m01 = rotation.M12;
            var m02 = rotation.M13;
            var m10 = rotation.M21;
            var m11 = rotation.M22;
            var m12 = rotation.M23;
            var m20 = rotation.M31;
            var m21 = rotation.M32;
            var m22 = rotation.M33;

            var tr = m00 + m11 + m22;

            // The branches pick the trace when it is positive, else the largest diagonal term, so
            // s stays far from zero before the divisions. The identity gives s = 4 and (1,0,0,0);
            // a 180° turn about X (diagonal 1, −1, −1, trace −1) takes the next branch and gives s
            // = 4, W = 0, X = 1.
            if (tr > 0)
            {
                var s = Math.Sqrt(tr + 1.0) * 2; // S=4*Qw 
                W = 0.25 * s;
                X = (m21 - m12) / s;
                Y = (m02 - m20) / s;
                Z = (m10 - m01) / s;
            }
            else if ((m00 >= m11) && (m00 >= m22))
            {
                var s = Math.Sqrt(1.0 + m00 - m11 - m22) * 2; // s=4*qx 
                W = (m21 - m12) / s;
                X = 0.25 * s;
                Y = (m01 + m10) / s;
                Z = (m02 + m20) / s;
            }
            else if (m11 > m22)
            {
                var s = Math.Sqrt(1.0 + m11 - m00 - m22) * 2; // S=4*qy
                W = (m02 - m20) / s;
                X = (m01 + m10) / s;
                Y = 0.25 * s;
                Z = (m12 + m21) / s;
            }
            else
            {
                var s = Math.Sqrt(1.0 + m22 - m00 - m11) * 2; // S=4*qz
                W = (m10 - m01) / s;
                X = (m02 + m20) / s;
                Y = (m12 + m21) / s;
                Z = 0.25 * s;
            }
        }

        /// <summary>
        /// Gets the W component of this quaternion
        /// </summary>
        public readonly double W;
        /// <summary>
        /// Gets the X component of this quaternion
        /// </summary>
        public readonly double X;
        /// <summary>
        /// Gets the Y component of this quaternion
        /// </summary>
        public readonly double Y;
        /// <summary>
        /// Gets the Z component of this quaternion
        /// </summary>
        public readonly double Z;

        /// <summary>
        /// Gets if this quaternion represents no rotation (all vector components 0 an real component of 1)
        /// </summary>
        public bool IsIdentity => W == 1.0 && X == 0.0 && Y == 0.0 && Z == 0.0;

        /// <summary>
        /// Gets of this quaternion is normalized
        /// </summary>
        public bool IsNormalized => Math.Abs(SquaredLength() - 1.0) < 1e-10;

        /// <summary>
        /// Gets if this quaternion is a zero length quaternion
        /// </summary>
        public bool IsZero => SquaredLength() <= double.Epsilon;

        /// <summary>
        /// Gets the rotation axis implied by this quaternion 
        /// </summary>
        public Vector3D Axis
        {
            get
            {
                var q = new Vector3D(X, Y, Z);
                var s = q.SquaredLength();
                if (s == 1.0) return q;
                // Returns the vector part scaled to unit length; a zero vector part, as in the
                // identity, comes back as the zero vector rather than being divided by zero.
                return s > 0.0 ? q / Math.Sqrt(s) : q;
            }
        }

        /// <summary>
        /// Gets the angle of rotation around the Axis property in radians
        /// </summary>
        public double Angle
        {
            get
            {
                // The quaternion representing the rotation is
                //   q = cos(A/2) + sin(A/2) * (x*i + y*j + z*k)

                var length = Math.Sqrt(X * X + Y * Y + Z * Z);

                // Atan2 of the vector length against W gives 0..π, so Angle lies in 0..2π and
                // needs no unit length; an infinite or NaN length fails this test and throws.
                if (length <= double.MaxValue)
                {
                    return 2 * Math.Atan2(length, W);
                }

                throw new OverflowException();
            }
        }

        /// <summary>
        /// Gets the 3x3 matrix representing this Quaternion
        /// </summary>
        public Matrix3D Rotation
        {
            get
            {
                var w = W;
                var x = X;
                var y = Y;
                var z = Z;

                // Standard unit-quaternion matrix in row-column order; for a quaternion of squared
                // length s every entry is scaled by s, so only a unit quaternion yields a pure
                // rotation.
                var m00 = w * w + x * x - y * y - z * z;
                var m01 = 2 * (x * y - w * z);
                var m02 = 2 * (x * z + w * y);
                var m10 = 2 * (x * y + w * z);
                var m11 = w * w - x * x + y * y - z * z;
                var m12 = 2 * (y * z - w * x);
                var m20 = 2 * (x * z - w * y);
                var m21 = 2 * (y * z + w * x);
                var m22 = w * w - x * x - y * y + z * z;

                return new Matrix3D(m00, m01, m02, m10, m11, m12, m20, m21, m22);
            }
        }

        /// <summary>
        /// Returns the length of this quaternion without performing the square root
        /// </summary>
        /// <returns>The square length of this quaternion</returns>
        public double SquaredLength()
        {
            return W * W + X * X + Y * Y + Z * Z;
        }

        /// <summary>
        /// Gets the length of this quaternion
        /// </summary>
        /// <returns>The length of this quaternion</returns>
        public double Length()
        {
            return Math.Sqrt(SquaredLength());
        }

        /// <summary>
        /// Normalizes this quaternion so its length becomes 1
        /// </summary>
        /// <returns>A normalized instance of this quaternion</returns>
        public Quaternion Normalize()
        {
            var s = SquaredLength();

            // An exact length of 1 returns the same value without dividing, and a zero quaternion
            // throws instead of producing NaN components.
            if (s == 1.0)
            {
                return this;
            }

            if (s > 0.0)
            {
                var n = Math.Sqrt(s);
                return new Quaternion(W / n, X / n, Y / n, Z / n);
            }

            throw new DivideByZeroException("Cannot normalize quaternion of zero length");
        }

        /// <summary>
        /// Inverts this quaternion
        /// </summary>
        /// <returns>A new quaternion that is the invert of this quaternion</returns>
        public Quaternion Inverse()
        {
            var simd = SquaredLength();
            if (simd <= 0.0 || double.IsNaN(simd))
            {
                throw new DivideByZeroException("cannot invert zero quaternion");
            }

            // Conjugate divided by squared length, so q * q.Inverse() is the identity; for a unit
            // quaternion this is just the conjugate.
            return new Quaternion(W / simd, -X / simd, -Y / simd, -Z / simd);
        }

        /// <summary>
        /// Rotates a vector using this quaternion
        /// </summary>
        /// <param name="v">The vector to be rotated</param>
        /// <returns>A rotated vector</returns>
        public Vector3D Rotate(Vector3D v)
        {
            // Embeds v as a pure quaternion and conjugates it by q. Because Inverse divides by the
            // squared length, a non-unit q still rotates v without scaling it; e.g. 90° about Z
            // sends (1,0,0) to (0,1,0).
            var q = new Quaternion(0.0, v.X, v.Y, v.Z);
            var cm = this * q * Inverse();
            return new Vector3D(cm.X, cm.Y, cm.Z);
        }

        public override string ToString()
        {
            // Identity and zero are checked before the angle is computed; otherwise the components
            // are printed in invariant culture with explicit signs, exact zeros use the third
            // format section, and the angle follows in degrees.
            if (IsIdentity)
            {
                return "identity";
            }

            if (IsZero)
            {
                return "ZERO";
            }

            // Convert to degrees
            var angle = (Angle * 180) / Math.PI;
            return string.Format(NumberFormatInfo.InvariantInfo,
                "w{0:+0.0##;-0.0##} [{1:+0.000;-0.000; 0.0  } {2:+0.000;-0.000; 0.0  } {3:+0.000;-0.000; 0.0  }]  {4:F2}°",
                W, X, Y, Z, angle);
        }

        /// <summary>
        /// Multiplies two quaternions together
        /// </summary>
        /// <param name="q1">The first source quaternion</param>
        /// <param name="q2">The second source quaternion</param>
        /// <returns>The product of the multiplication</returns>
        public static Quaternion operator *(Quaternion q1, Quaternion q2)
        {
            // Calculates the product of the quaternions
            var w = q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z;
            // Hamilton product, which is not commutative: rotating by q1 * q2 applies q2 first,
            // then q1.
            var x = q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y;
            var y = q1.W * q2.Y - q1.X * q2.Z + q1.Y * q2.W + q1.Z * q2.X;
            var z = q1.W * q2.Z + q1.X * q2.Y - q1.Y * q2.X + q1.Z * q2.W;
            return new Quaternion(w, x, y, z);
        }
    }
}
