/*
 * The geodetic library's datum maths (absent from the repo; written for the coordinate
 * transformer): geodetic <-> earth-centred cartesian coordinates and the seven-parameter Helmert
 * shift of a datum to WGS84.
 */
using System;
using Brimeto.Rw.TGL.CoordinateSystems;

namespace Brimeto.Rw.TGL;

public static class Geocentric
{
    /// <summary>
    /// Turns arc seconds into radians (π / 648000, about 4.848e-6 per arc second), so the datum's
    /// rotation parameters can go straight into the small-angle terms below.
    /// </summary>
    private const double ArcSecond = Math.PI / (180.0 * 3600.0);

    /// <summary>
    /// Angles are in radians and height is in metres above the ellipsoid. n is the prime-vertical
    /// radius at the latitude. Example: on the WGS 84 ellipsoid, latitude 0, longitude 0 and height
    /// 0 give sinPhi 0 and n = a, so x = 6378137 and y = z = 0.
    /// </summary>
    public static void FromGeodetic(Ellipsoid ellipsoid, double latitude, double longitude, double height,
        out double x, out double y, out double z)
    {
        double e2 = ellipsoid.EccentricitySquared;
        double sinPhi = Math.Sin(latitude);
        double n = ellipsoid.SemiMajorAxis / Math.Sqrt(1 - e2 * sinPhi * sinPhi);
        x = (n + height) * Math.Cos(latitude) * Math.Cos(longitude);
        y = (n + height) * Math.Cos(latitude) * Math.Sin(longitude);
        z = (n * (1 - e2) + height) * sinPhi;
    }

    /// <summary>
    /// Undoes FromGeodetic by fixed-point iteration. The starting latitude assumes zero height;
    /// then each of exactly ten rounds derives n and the height from the latitude, and the latitude
    /// again from that height. There is no convergence test.
    /// </summary>
    public static void ToGeodetic(Ellipsoid ellipsoid, double x, double y, double z,
        out double latitude, out double longitude, out double height)
    {
        double e2 = ellipsoid.EccentricitySquared;
        double a = ellipsoid.SemiMajorAxis;
        double p = Math.Sqrt(x * x + y * y);
        longitude = Math.Atan2(y, x);
        latitude = Math.Atan2(z, p * (1 - e2));
        height = 0;
        for (int i = 0; i < 10; i++)
        {
            double sinPhi = Math.Sin(latitude);
            double n = a / Math.Sqrt(1 - e2 * sinPhi * sinPhi);
            height = p / Math.Cos(latitude) - n;
            latitude = Math.Atan2(z, p * (1 - e2 * n / (n + height)));
        }
    }

    /// <summary>Shifts cartesian coordinates of the datum to WGS84 (inverse: back from WGS84).</summary>
    public static void ShiftToWgs84(GeodeticDatum datum, bool inverse, ref double x, ref double y, ref double z)
    {
        var p = datum.ToWgs84;
        // The rotations become radians and the ppm scale becomes a factor; for example 2 ppm gives
        // m = 1.000002.
        double rx = p[3] * ArcSecond, ry = p[4] * ArcSecond, rz = p[5] * ArcSecond, m = 1 + p[6] * 1e-6;
        if (!inverse)
        {
            // Applies the position-vector rotation as the identity plus skew terms, then the
            // scale, then the translation. The new values go into temporaries first, so each line
            // still reads the old x, y and z.
            double xn = p[0] + m * (x - rz * y + ry * z);
            double yn = p[1] + m * (rz * x + y - rx * z);
            double zn = p[2] + m * (-ry * x + rx * y + z);
            x = xn; y = yn; z = zn;
        }
        else
        {
            // Removes the translation and scale, then applies the transposed rotation matrix. This
            // reverses the forward shift up to terms of second order in the rotation angles.
            double dx = (x - p[0]) / m, dy = (y - p[1]) / m, dz = (z - p[2]) / m;
            x = dx + rz * dy - ry * dz;
            y = -rz * dx + dy + rx * dz;
            z = ry * dx - rx * dy + dz;
        }
    }
}
