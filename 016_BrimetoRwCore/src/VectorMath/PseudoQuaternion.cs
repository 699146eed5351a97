/*
 * Holds a rotation as a single rotation vector whose direction is the axis and whose length is the
 * angle in radians. The vector can be built from a rotation matrix, turned back into a matrix,
 * advanced by small incremental rotations, or read out as three Tait-Bryan angles.
 * AddDifferentialRotation keeps the stored angle at or below π, so the vector stays the short form
 * of the rotation.
 */
using System;
using Brimeto.Rw.Core.VectorMath.Comparer;
using static Brimeto.Rw.Core.Devices.IMU.IMUCalibration;

namespace Brimeto.Rw.Core.VectorMath
{
    public class PseudoQuaternion
    {
        private Vector3D _rotation;

        public Vector3D Axis => _rotation.Normalize();
        public double Angle => _rotation.Length();

        public PseudoQuaternion(Matrix3D rotation)
        {
            var axis = GetAxisOfRotation(rotation).Normalize();
            // Because the square root is never negative, Acos returns 0..π/2, so the stored angle
            // is 0..π; the identity, with trace 3, gives 1 and an angle of 0.
            var uSquared = Math.Sqrt(1 + rotation.M11 + rotation.M22 + rotation.M33) / 2; // Cos(u/2)
            _rotation = 2 * Math.Acos(uSquared) * axis;
            var teq = new TolerantEqualityComparer(1e-6);
            // The axis carries no sign of its own, so the matrix is rebuilt from the vector and
            // the vector is negated if it does not reproduce the input within 1e-6.
            if (!teq.Equals(GetRotationMatrix(), rotation))
            {
                _rotation = -_rotation;
            }
        }

        public Matrix3D GetRotationMatrix()
        {
            if (_rotation.Length() < 1e-10)
            {
                return Matrix3D.Identity;
            }

            return Matrix3D.Rotate(_rotation, _rotation.Length());
        }

        public void AddDifferentialRotation(Vector3D differentialRotation)
        {
            var firstOrder = _rotation.CrossProduct(differentialRotation);
            var integrationAngle = _rotation.Length();
            if (integrationAngle < 1e-15)
            {
                _rotation = differentialRotation;
                return;
            }
            // Coefficient of the double cross product term of the rotation vector rate equation,
            // which depends only on the current angle.
            var second = 1 / (integrationAngle * integrationAngle) * (1 - Math.Sin(integrationAngle) * integrationAngle / (2 * (1 - Math.Cos(integrationAngle))));
            _rotation += differentialRotation + 0.5 * firstOrder + second * _rotation.CrossProduct(firstOrder);
            integrationAngle = _rotation.Length();
            if (integrationAngle > Math.PI)
            {
                // Wraps an angle above π to the equal rotation the other way: at 4 rad the factor
                // is (4 − 2π)/4 ≈ −0.57, giving length ≈ 2.28 in the opposite direction.
                _rotation = _rotation * (integrationAngle - 2 * Math.PI) / integrationAngle;
            }
        }

        public (double x, double y, double z) TaitBryanAngles()
        {
            var a = _rotation.Length();
            if (a == 0)
            {
                return (0, 0, 0);
            }
            var sinA2 = Math.Sin(a / 2);
            var sinqao2 = new Vector(Math.Cos(a / 2), _rotation.X / a * sinA2, _rotation.Y / a * sinA2, _rotation.Z / a * sinA2);

            // Indices 0..3 are w, x, y, z of the unit quaternion, and these sums are entries of
            // the Z-Y-X rotation matrix: x is roll from rows 2,1 and 2,2, y comes from −sin y at
            // row 2,0, and z is yaw from rows 1,0 and 0,0.
            var w3 = 2 * (sinqao2[2] * sinqao2[3] + sinqao2[0] * sinqao2[1]);
            var w2 = (sinqao2[0] * sinqao2[0] - sinqao2[1] * sinqao2[1] - sinqao2[2] * sinqao2[2] + sinqao2[3] * sinqao2[3]);
            var w1 = 2 * (sinqao2[1] * sinqao2[3] - sinqao2[0] * sinqao2[2]);
            var u3 = 2 * (sinqao2[1] * sinqao2[2] + sinqao2[0] * sinqao2[3]);
            var u2 = (sinqao2[0] * sinqao2[0] + sinqao2[1] * sinqao2[1] - sinqao2[2] * sinqao2[2] - sinqao2[3] * sinqao2[3]);

            var x = Math.Atan2(w3, w2);
            var y = Math.Asin(-w1);
            var z = Math.Atan2(u3, u2);

            return (x, y, z);
        }
    }
}
