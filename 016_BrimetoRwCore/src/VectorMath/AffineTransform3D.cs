/*
 * Represents an affine map x ↦ M·x + t, with a 3×3 matrix and a translation stored as twelve
 * doubles. Points and vectors are mapped by the same formula, and transforms compose with *.
 * TryInvert handles only rotation-like matrices, inverting them by transposing. Equality is exact
 * per field, and the Undefined instance carries the undefined matrix and vector.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Brimeto.Rw.Core.VectorMath
{
  /// <summary>
  /// 3D affine transform.
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public readonly struct AffineTransform3D : IEquatable<AffineTransform3D>
  {
    /// <summary>
    /// Fields are row-major: _mRC is row R, column C, and _t1, _t2 and _t3 hold the translation.
    /// </summary>
    private readonly double _m11;
    private readonly double _m12;
    private readonly double _m13;
    private readonly double _m21;
    private readonly double _m22;
    private readonly double _m23;
    private readonly double _m31;
    private readonly double _m32;
    private readonly double _m33;
    private readonly double _t1;
    private readonly double _t2;
    private readonly double _t3;

    public AffineTransform3D(
      double m11, double m12, double m13,
      double m21, double m22, double m23,
      double m31, double m32, double m33,
      double t1, double t2, double t3)
    {
      this._m11 = m11;
      this._m12 = m12;
      this._m13 = m13;
      this._m21 = m21;
      this._m22 = m22;
      this._m23 = m23;
      this._m31 = m31;
      this._m32 = m32;
      this._m33 = m33;
      this._t1 = t1;
      this._t2 = t2;
      this._t3 = t3;
    }

    public AffineTransform3D(Matrix3D m, Vector3D t)
    {
      this._m11 = m.M11;
      this._m12 = m.M12;
      this._m13 = m.M13;
      this._m21 = m.M21;
      this._m22 = m.M22;
      this._m23 = m.M23;
      this._m31 = m.M31;
      this._m32 = m.M32;
      this._m33 = m.M33;
      this._t1 = t.X;
      this._t2 = t.Y;
      this._t3 = t.Z;
    }

    /// <summary>
    /// Uses the default Vector3D as the translation.
    /// </summary>
    public AffineTransform3D(Matrix3D m)
      : this(m, default)
    {
    }

    public AffineTransform3D(Vector3D t)
      : this(Matrix3D.Identity, t)
    {
    }

    public Matrix3D Transformation => new Matrix3D(this._m11, this._m12, this._m13, this._m21, this._m22, this._m23, this._m31, this._m32, this._m33);

    public Vector3D Translation => new Vector3D(this._t1, this._t2, this._t3);

    public bool IsUndefined => this.Transformation.IsUndefined || this.Translation.IsUndefined;

    /// <summary>
    /// Get the inverse (=transpose since orthogonal).
    /// </summary>
    public bool TryInvert(out AffineTransform3D inverse)
    {
      // The matrix counts as invertible only if M·Mᵀ is the identity within 1e-10 per entry, as
      // for orthogonal matrices such as rotations. Any scaling or shear fails and yields
      // Undefined.
      var m = this.Transformation.Transpose();
      var should_be_one = this.Transformation * m;
      if (Math.Abs(should_be_one.M11 - 1) > 1e-10 || Math.Abs(should_be_one.M12) > 1e-10 || Math.Abs(should_be_one.M13) > 1e-10 ||
          Math.Abs(should_be_one.M21) > 1e-10 || Math.Abs(should_be_one.M22 - 1) > 1e-10 || Math.Abs(should_be_one.M23) > 1e-10 ||
          Math.Abs(should_be_one.M31) > 1e-10 || Math.Abs(should_be_one.M32) > 1e-10 || Math.Abs(should_be_one.M33 - 1) > 1e-10)
      {
        inverse = AffineTransform3D.Undefined;
        return false;
      }

      // (Mᵀ, 0) composed after (I, −t) gives x ↦ Mᵀ(x − t), which undoes M·x + t when Mᵀ is M's
      // inverse.
      inverse = new AffineTransform3D(m) * new AffineTransform3D(-this.Translation);
      return true;
    }

    public static bool operator ==(AffineTransform3D a, AffineTransform3D b)
    {
      // double.Equals treats NaN as equal to NaN, so Undefined equals itself, and it treats 0.0 as
      // equal to -0.0.
      return a._m11.Equals(b._m11) && a._m12.Equals(b._m12) && a._m13.Equals(b._m13)
        && a._m21.Equals(b._m21) && a._m22.Equals(b._m22) && a._m23.Equals(b._m23)
        && a._m31.Equals(b._m31) && a._m32.Equals(b._m32) && a._m33.Equals(b._m33)
        && a._t1.Equals(b._t1) && a._t2.Equals(b._t2) && a._t3.Equals(b._t3);
    }

    public static bool operator !=(AffineTransform3D a, AffineTransform3D b)
    {
      return !(a == b);
    }

    public static Point3D operator *(AffineTransform3D a, Point3D x)
    {
      double x0 = x.X;
      double x1 = x.Y;
      double x2 = x.Z;
      return new Point3D(
        (x0 * a._m11 + x1 * a._m12 + x2 * a._m13) + a._t1,
        (x0 * a._m21 + x1 * a._m22 + x2 * a._m23) + a._t2,
        (x0 * a._m31 + x1 * a._m32 + x2 * a._m33) + a._t3);
    }

    public static Vector3D operator *(AffineTransform3D a, Vector3D x)
    {
      double x0 = x.X;
      double x1 = x.Y;
      double x2 = x.Z;
      // Vectors also receive the translation, exactly as points do.
      return new Vector3D(
        (x0 * a._m11 + x1 * a._m12 + x2 * a._m13) + a._t1,
        (x0 * a._m21 + x1 * a._m22 + x2 * a._m23) + a._t2,
        (x0 * a._m31 + x1 * a._m32 + x2 * a._m33) + a._t3);
    }

    public static AffineTransform3D operator *(AffineTransform3D a1, AffineTransform3D a2)
    {
      double a = a1._m11, b = a1._m12, c = a1._m13;
      double d = a1._m21, e = a1._m22, f = a1._m23;
      double g = a1._m31, h = a1._m32, i = a1._m33;

      double j = a2._m11, k = a2._m12, l = a2._m13;
      double m = a2._m21, n = a2._m22, o = a2._m23;
      double p = a2._m31, q = a2._m32, r = a2._m33;

      double s = a2._t1, t = a2._t2, u = a2._t3;

      // The product applies a2 first and then a1: the matrix is a1·a2 and the translation is a1's
      // matrix times a2's translation plus a1's translation. Example: with a1 translating by
      // (1,0,0) and a2 scaling by 2, the result has matrix 2I and translation (1,0,0), so (1,1,1)
      // maps to (3,2,2).
      double m11 = a * j + b * m + c * p;
      double m12 = a * k + b * n + c * q;
      double m13 = a * l + b * o + c * r;
      double m21 = d * j + e * m + f * p;
      double m22 = d * k + e * n + f * q;
      double m23 = d * l + e * o + f * r;
      double m31 = g * j + h * m + i * p;
      double m32 = g * k + h * n + i * q;
      double m33 = g * l + h * o + i * r;
      double t1 = (a * s + b * t + c * u) + a1._t1;
      double t2 = (d * s + e * t + f * u) + a1._t2;
      double t3 = (g * s + h * t + i * u) + a1._t3;

      return new AffineTransform3D(m11, m12, m13, m21, m22, m23, m31, m32, m33, t1, t2, t3);
    }

    public bool Equals(AffineTransform3D other) => this == other;

    public override bool Equals(object obj)
    {
      return obj is AffineTransform3D ? this.Equals((AffineTransform3D)obj) : false;
    }

    public override int GetHashCode()
    {
      unchecked
      {
        // An order-dependent combination of the twelve field hashes that wraps on overflow.
        return (((((((((((391 + this._m11.GetHashCode()) * 23 + this._m12.GetHashCode()) * 23 + this._m13.GetHashCode()) * 23 + this._m21.GetHashCode()) * 23 + this._m22.GetHashCode()) * 23 + this._m23.GetHashCode()) * 23 + this._m31.GetHashCode()) * 23 + this._m32.GetHashCode()) * 23 + this._m33.GetHashCode()) * 23 + this._t1.GetHashCode()) * 23 + this._t2.GetHashCode()) * 23 + this._t3.GetHashCode();
      }
    }

    public override string ToString()
    {
      // Format indices 9 to 11 place each translation entry after the bar at the end of its matrix
      // row.
      return string.Format(CultureInfo.InvariantCulture, "[{0,6:F3} {1,6:F3} {2,6:F3} | {9,6:F3} ]\n[{3,6:F3} {4,6:F3} {5,6:F3} | {10,6:F3} ]\n[{6,6:F3} {7,6:F3} {8,6:F3} | {11,6:F3} ]",
        this._m11, this._m12, this._m13, this._m21, this._m22, this._m23, this._m31, this._m32, this._m33,
        this._t1, this._t2, this._t3);
    }

    /// <summary>
    /// A default AffineTransform3D is all zeros, not this identity.
    /// </summary>
    public static readonly AffineTransform3D Identity = new AffineTransform3D(Matrix3D.Identity);

    public static readonly AffineTransform3D Undefined = new AffineTransform3D(Matrix3D.Undefined, Vector3D.Undefined);
  }
}
