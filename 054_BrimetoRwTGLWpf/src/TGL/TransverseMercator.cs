/*
 * The geodetic library's map projection model (absent from the repo; written for the coordinate
 * transformer): ellipsoidal transverse Mercator after Krueger's series to sixth order in n.
 */
using System;
using Brimeto.Rw.TGL.CoordinateSystems;

namespace Brimeto.Rw.TGL.Model;

/// <summary>
/// Every series constant is computed once, in the constructor, from the ellipsoid. Forward and
/// Inverse then only evaluate the series, and the coordinate transformer calls them for each point.
/// </summary>
public sealed class TransverseMercator
{
    private readonly double _e;
    /// <summary>
    /// k0 times the rectifying radius A = a/(1+n)·(1 + n²/4 + n⁴/64 + n⁶/256); for WGS 84, A is
    /// about 6367449 m. This scales the series result into easting and northing.
    /// </summary>
    private readonly double _k0A;
    /// <summary>
    /// The six coefficients for Forward, indexed j-1 for the harmonic 2j; _beta holds the matching
    /// six for Inverse.
    /// </summary>
    private readonly double[] _alpha;
    private readonly double[] _beta;
    private readonly double _lon0;
    private readonly double _falseEasting;
    private readonly double _falseNorthing;
    /// <summary>
    /// The raw northing of the origin latitude, relative to the equator. Forward subtracts it and
    /// Inverse adds it back, so a point on the central meridian at the origin latitude gets exactly
    /// FalseNorthing.
    /// </summary>
    private readonly double _y0;

    /// <param name="latitudeOfOrigin">degrees</param>
    /// <param name="centralMeridian">degrees</param>
    public TransverseMercator(Ellipsoid ellipsoid, double latitudeOfOrigin, double centralMeridian, double scaleFactor,
        double falseEasting, double falseNorthing)
    {
        double f = ellipsoid.Flattening;
        // The third flattening; for WGS 84 (f about 0.0033528) it gives n about 0.00167922.
        double n = f / (2 - f);
        double n2 = n * n, n3 = n2 * n, n4 = n3 * n, n5 = n4 * n, n6 = n5 * n;
        _e = Math.Sqrt(ellipsoid.EccentricitySquared);
        _k0A = scaleFactor * ellipsoid.SemiMajorAxis / (1 + n) * (1 + n2 / 4 + n4 / 64 + n6 / 256);
        _alpha = new[]
        {
            n / 2 - 2 * n2 / 3 + 5 * n3 / 16 + 41 * n4 / 180 - 127 * n5 / 288 + 7891 * n6 / 37800,
            13 * n2 / 48 - 3 * n3 / 5 + 557 * n4 / 1440 + 281 * n5 / 630 - 1983433 * n6 / 1935360,
            61 * n3 / 240 - 103 * n4 / 140 + 15061 * n5 / 26880 + 167603 * n6 / 181440,
            49561 * n4 / 161280 - 179 * n5 / 168 + 6601661 * n6 / 7257600,
            34729 * n5 / 80640 - 3418889 * n6 / 1995840,
            212378941 * n6 / 319334400,
        };
        _beta = new[]
        {
            n / 2 - 2 * n2 / 3 + 37 * n3 / 96 - n4 / 360 - 81 * n5 / 512 + 96199 * n6 / 604800,
            n2 / 48 + n3 / 15 - 437 * n4 / 1440 + 46 * n5 / 105 - 1118711 * n6 / 3870720,
            17 * n3 / 480 - 37 * n4 / 840 - 209 * n5 / 4480 + 5569 * n6 / 90720,
            4397 * n4 / 161280 - 11 * n5 / 504 - 830251 * n6 / 7257600,
            4583 * n5 / 161280 - 108847 * n6 / 3991680,
            20648693 * n6 / 638668800,
        };
        _lon0 = centralMeridian * Math.PI / 180.0;
        _falseEasting = falseEasting;
        _falseNorthing = falseNorthing;
        // _y0 must be zero while Forward runs on the next line, so the raw northing of the origin
        // comes out. Computing the offset after this call is what keeps the order right.
        _y0 = 0;
        Forward(latitudeOfOrigin * Math.PI / 180.0, _lon0, out _, out double northingOfOrigin);
        _y0 = northingOfOrigin - falseNorthing;
    }

    /// <summary>Latitude and longitude in radians to easting and northing.</summary>
    public void Forward(double latitude, double longitude, out double easting, out double northing)
    {
        double lambda = longitude - _lon0;
        // tau is the tangent of the latitude. sigma and tauP then give the tangent of the
        // conformal latitude without calling any inverse trigonometric function.
        double tau = Math.Tan(latitude);
        double sigma = Math.Sinh(_e * Math.Atanh(_e * tau / Math.Sqrt(1 + tau * tau)));
        double tauP = tau * Math.Sqrt(1 + sigma * sigma) - sigma * Math.Sqrt(1 + tau * tau);
        double cosL = Math.Cos(lambda);
        // Spherical transverse Mercator coordinates: xiP along the central meridian and etaP
        // across it.
        double xiP = Math.Atan2(tauP, cosL);
        double etaP = Math.Asinh(Math.Sin(lambda) / Math.Sqrt(tauP * tauP + cosL * cosL));

        double xi = xiP, eta = etaP;
        // Adds the six harmonic terms, which map the sphere onto the ellipsoid's meridian
        // distance.
        for (int j = 1; j <= 6; j++)
        {
            xi += _alpha[j - 1] * Math.Sin(2 * j * xiP) * Math.Cosh(2 * j * etaP);
            eta += _alpha[j - 1] * Math.Cos(2 * j * xiP) * Math.Sinh(2 * j * etaP);
        }

        // On the central meridian etaP is 0 and every sinh term vanishes, so the easting is
        // exactly FalseEasting.
        easting = _falseEasting + _k0A * eta;
        northing = _falseNorthing + _k0A * xi - _y0;
    }

    /// <summary>Easting and northing to latitude and longitude in radians.</summary>
    public void Inverse(double easting, double northing, out double latitude, out double longitude)
    {
        // Undoes the offsets and the scale of Forward; at (FalseEasting, FalseNorthing) this gives
        // eta = 0 and xi = _y0 / _k0A.
        double xi = (northing - _falseNorthing + _y0) / _k0A;
        double eta = (easting - _falseEasting) / _k0A;

        double xiP = xi, etaP = eta;
        // Subtracts the beta series to recover the spherical coordinates, the reverse of the alpha
        // step in Forward.
        for (int j = 1; j <= 6; j++)
        {
            xiP -= _beta[j - 1] * Math.Sin(2 * j * xi) * Math.Cosh(2 * j * eta);
            etaP -= _beta[j - 1] * Math.Cos(2 * j * xi) * Math.Sinh(2 * j * eta);
        }

        double sinhEtaP = Math.Sinh(etaP);
        double cosXiP = Math.Cos(xiP);
        // The tangent of the conformal latitude, taken from the spherical coordinates.
        double tauP = Math.Sin(xiP) / Math.Sqrt(sinhEtaP * sinhEtaP + cosXiP * cosXiP);

        double e2 = _e * _e;
        double tau = tauP;
        // Newton's method for tau, starting from tauP. Each round repeats the conversion used in
        // Forward and corrects by the mismatch. It stops once a step is below 1e-14, or after 20
        // rounds.
        for (int i = 0; i < 20; i++)
        {
            double sigma = Math.Sinh(_e * Math.Atanh(_e * tau / Math.Sqrt(1 + tau * tau)));
            double tauI = tau * Math.Sqrt(1 + sigma * sigma) - sigma * Math.Sqrt(1 + tau * tau);
            double delta = (tauP - tauI) / Math.Sqrt(1 + tauI * tauI)
                           * (1 + (1 - e2) * tau * tau) / ((1 - e2) * Math.Sqrt(1 + tau * tau));
            tau += delta;
            if (Math.Abs(delta) < 1e-14)
                break;
        }

        latitude = Math.Atan(tau);
        // The longitude follows from the spherical coordinates alone and is measured from the
        // central meridian.
        longitude = _lon0 + Math.Atan2(sinhEtaP, cosXiP);
    }
}
