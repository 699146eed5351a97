/*
 * Holds three orthonormal unit axes as an immutable value and converts between that frame and
 * world coordinates. The three-axis constructor normalizes each input and then rejects any pair
 * whose dot product exceeds the tolerance. The slope constructor builds the frame from a direction
 * and a roll angle using cross products, which makes the axes orthogonal by construction.
 * GetRotation and its transpose give the matrices into and out of the frame. The static helpers
 * project points between 3D space and a plane given by an origin and two axes.
 */
using System;
using System.Globalization;

namespace Brimeto.Rw.Core.VectorMath;

public readonly struct CoordinateSystem3D : IEquatable<CoordinateSystem3D>
{
    public static readonly CoordinateSystem3D DefaultCoordinateSystem = new CoordinateSystem3D(Vector3D.XAxis, Vector3D.YAxis, Vector3D.ZAxis);
    /// <summary>
    /// Largest allowed magnitude of the dot product between two normalized axes, so axes that are
    /// off by rounding error still pass.
    /// </summary>
    private const double OrthonormalityTolerance = 1e-10;

    public readonly Vector3D Axis1;

    public readonly Vector3D Axis2;

    public readonly Vector3D Axis3;

    public CoordinateSystem3D(Vector3D axis1, Vector3D axis2, Vector3D axis3)
    {
        // Normalizing before the tests lets inputs of any length through and makes each dot
        // product a cosine; for example (2,0,0) and (0,3,0) give 0 and pass.
        this.Axis1 = axis1.Normalize();
        this.Axis2 = axis2.Normalize();
        this.Axis3 = axis3.Normalize();

        // Each of the three pairs is checked separately, so the exception names the first pair
        // that fails, in the order 1/2, 1/3, 2/3.
        double dot = this.Axis1.DotProduct(this.Axis2);
        if (Math.Abs(dot) > OrthonormalityTolerance)
        {
            throw new ArgumentException("Axis1/2 not orthogonal, dotproduct = " + dot);
        }

        dot = this.Axis1.DotProduct(this.Axis3);
        if (Math.Abs(dot) > OrthonormalityTolerance)
        {
            throw new ArgumentException("Axis1/3 not orthogonal, dotproduct = " + dot);
        }

        dot = this.Axis2.DotProduct(this.Axis3);
        if (Math.Abs(dot) > OrthonormalityTolerance)
        {
            throw new ArgumentException("Axis2/3 not orthogonal, dotproduct = " + dot);
        }
    }

    /// <summary>
    /// Creates a CoordinateSystem from a slope vector and an angle of inclination. The up vector (Axis3) contains
    /// the smallest possible Z component.
    /// </summary>
    /// <param name="slope">slope</param>
    /// <param name="inclinationCw">angle to rotate the coordinate system around the slope vector</param>
    public CoordinateSystem3D(Vector3D slope, double inclinationCw)
    {
        this.Axis2 = slope.Normalize();
        // Axis1 starts as slope × Z, the horizontal direction across the slope, and is then rolled
        // about the slope by -inclinationCw. Axis3 = Axis1 × Axis2 completes a right-handed frame.
        // For example, slope (0,1,0) with zero inclination gives Axis1 (1,0,0) and Axis3 (0,0,1).
        this.Axis1 = Vector3D.CrossProduct(this.Axis2, Vector3D.ZAxis).RotateAbout(this.Axis2, -inclinationCw).Normalize();
        this.Axis3 = Vector3D.CrossProduct(this.Axis1, this.Axis2).Normalize();
    }

    /// <summary>
    /// Creates a CoordinateSystem from Axis1 alone: Axis2 is horizontal (Z × Axis1) and Axis3 =
    /// Axis1 × Axis2 completes the right-handed frame. For example, Axis1 (1,0,0) gives Axis2
    /// (0,1,0) and Axis3 (0,0,1).
    /// </summary>
    public CoordinateSystem3D(Vector3D axis1)
    {
        this.Axis1 = axis1.Normalize();
        this.Axis2 = Vector3D.CrossProduct(Vector3D.ZAxis, this.Axis1).Normalize();
        this.Axis3 = Vector3D.CrossProduct(this.Axis1, this.Axis2).Normalize();
    }

    public Matrix3D GetRotation()
    {
        Vector3D a = this.Axis1;
        Vector3D b = this.Axis2;
        Vector3D c = this.Axis3;
        return new Matrix3D(
            a.X, b.X, c.X,
            a.Y, b.Y, c.Y,
            a.Z, b.Z, c.Z);
    }

    /// <summary>
    /// The transpose is the inverse only because the axes are orthonormal, which both constructors
    /// produce.
    /// </summary>
    public Matrix3D GetInverseRotation() => this.GetRotation().Transpose();

    /// <inheritdoc />
    public override bool Equals(object? obj)
    {
        if (obj is CoordinateSystem3D system)
        {
            return this.Equals(system);
        }

        return false;
    }

    /// <inheritdoc />
    public bool Equals(CoordinateSystem3D other) => this.Axis1 == other.Axis1 && this.Axis2 == other.Axis2 && this.Axis3 == other.Axis3;

    /// <inheritdoc />
    public override int GetHashCode() => ((((391 + this.Axis1.GetHashCode()) * 23) + this.Axis2.GetHashCode()) * 23) + this.Axis3.GetHashCode();

    /// <inheritdoc />
    public override string ToString() => string.Format(CultureInfo.InvariantCulture, "axis1 {0} \naxis2 {1} \naxis3 {2}", this.Axis1, this.Axis2, this.Axis3);

    /// <summary>
    /// Calculates the angle of inclination used to create a coordinate system from a side slope vector (right) and a
    /// forward vector.
    /// </summary>
    /// <param name="right">side slope of a corridor</param>
    /// <param name="forward">forward vector (normally the design direction, or a negative IP -> BK vector)</param>
    /// <returns>an angle in radians</returns>
    public static double GetInclination(Vector3D right, Vector3D forward)
    {
        right = right.Normalize();
        forward = forward.Normalize();
        // Because forward is unit length, sqrt(1 - forward.Z²) is its horizontal length, and
        // dividing right.Z by it gives the sine of the roll. For example, a level forward vector
        // and a right vector with Z = -0.5 give -asin(-0.5) = +π/6. A vertical forward vector
        // makes the divisor zero.
        return -Math.Asin(right.Z / Math.Sqrt(1 - (forward.Z * forward.Z)));
    }

    public static Point2D Project3DPointToPlane(Point3D origin, Vector3D axisX, Vector3D axisY, Point3D p)
    {
        // The offset from the origin is dotted with each axis, so the offset along the plane
        // normal is dropped. The result matches true plane coordinates only when axisX and axisY
        // are orthonormal. For example, origin (0,0,0), the X and Y axes and p = (3,4,5) give
        // (3,4).
        Vector3D delta = p - origin;
        double x = Vector3D.DotProduct(axisX, delta);
        double y = Vector3D.DotProduct(axisY, delta);
        return new Point2D(x, y);
    }

    public static Point3D ProjectPlanePointTo3D(Point3D origin, Vector3D axisX, Vector3D axisY, Point2D p)
    {
        // Reverses Project3DPointToPlane for points that lie in the plane; for example, (3,4) with
        // the X and Y axes returns origin + (3,4,0).
        return origin + (p.X * axisX) + (p.Y * axisY);
    }
}
