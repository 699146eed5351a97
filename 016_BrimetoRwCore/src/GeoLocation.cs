/*
 * Holds a WGS84 latitude and longitude in radians, checked on construction, with NaN marking an
 * undefined location. Degree values, degree-minute-second text and a map link are derived on
 * demand, and an Earth rotation vector is computed from the latitude. Text output goes through
 * ToDms, which accepts only non-negative degrees, so the hemisphere letter is chosen first and the
 * magnitude is passed in.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core
{
  /// <summary>
  /// Geodetic location.
  /// Coordinate system: WGS84 (as used by GPS satellites)
  /// </summary>
  [StructLayout(LayoutKind.Sequential)]
  public readonly struct GeoLocation
  {
    /// <summary>
    /// Undefined location.
    /// </summary>
    public static readonly GeoLocation Undefined = new GeoLocation(Double.NaN);

    /// <summary>
    /// Station in Prosselsheim, Germany.
    /// </summary>
    public static readonly GeoLocation ProsselsheimStation = new GeoLocation(
      latitude: 0.870298413317066,
      longitude: 0.17669083283330625
    );

    /// <summary>
    /// Headquarters in Wiesentheid, Germany.
    /// </summary>
    public static readonly GeoLocation WiesentheidHeadquarters = new GeoLocation(
      latitude: 0.8689371263136806,
      longitude: 0.180526839636387
    );

    private const double ToDegree = 180 / Math.PI; // = 57.29577951308232;
    private const double ToRad = Math.PI / 180; // = 0.017453292519943295;

    public GeoLocation(double latitude, double longitude)
    {
      // Both bounds are inclusive. Comparisons with NaN are false, so NaN inputs pass these checks
      // and produce an undefined location.
      if (latitude < -Math.PI / 2 || latitude > +Math.PI / 2)
      {
        string msg = string.Format(NumberFormatInfo.InvariantInfo, "latitude {0} out of range [-pi/2:+pi/2]", latitude);
        throw new ArgumentOutOfRangeException(nameof(latitude), msg);
      }

      if (longitude < -Math.PI || longitude > +Math.PI)
      {
        string msg = string.Format(NumberFormatInfo.InvariantInfo, "longitude {0} out of range [-pi:+pi]", longitude);
        throw new ArgumentOutOfRangeException(nameof(longitude), msg);
      }

      this.Latitude = latitude;
      this.Longitude = longitude;
    }

    /// <summary>
    /// Undefined location.
    /// </summary>
    private GeoLocation(double invalid)
    {
      // A default-initialised GeoLocation holds 0, 0 and is not undefined; only this path sets
      // NaN.
      this.Latitude = invalid;
      this.Longitude = invalid;
    }

    /// <summary>
    /// Is the point undefined?
    /// </summary>
    public bool IsUndefined
    {
      get { return Double.IsNaN(this.Latitude) || Double.IsNaN(this.Longitude); }
    }

    /// <summary>
    /// Latitude in rad.
    /// </summary>
    public readonly double Latitude;

    /// <summary>
    /// Longitude in rad.
    /// </summary>
    public readonly double Longitude;

    public double LatitudeDegree => this.Latitude * ToDegree;

    public double LongitudeDegree => this.Longitude * ToDegree;

    /// <summary>
    /// Link to location in Google maps.
    /// </summary>
    public Uri GoogleMapsLink
    {
      get
      {
        var numberFormat = NumberFormatInfo.InvariantInfo;
        // The invariant format makes the decimal separator in the link a dot in every culture.
        return new Uri(string.Format(numberFormat, "https://www.google.de/maps/place/{0}+{1}", this.LatitudeDms(numberFormat), this.LongitudeDms(numberFormat)));
      }
    }

    /// <summary>
    /// Earth rotation Ω vector (rad/s) in NED.
    /// </summary>
    public Vector3D GetEarthRate()
    {
      // 7.292115e-5 rad/s is the Earth's rotation rate. At latitude 0 only the first component is
      // non-zero, and at ±π/2 only the third.
      double vN = Math.Cos(this.Latitude) * 7.292115e-5;
      double vD = -Math.Sin(this.Latitude) * 7.292115e-5;
      return new Vector3D(vN, 0, vD);
    }

    public string LatitudeDms(IFormatProvider formatProvider)
    {
      // The negated test sends NaN to the S branch, where ToDms prints it without a range error.
      return !(this.Latitude >= 0) ? ToDms(-this.LatitudeDegree, formatProvider) + "S" : ToDms(this.LatitudeDegree, formatProvider) + "N";
    }

    public string LongitudeDms(IFormatProvider formatProvider)
    {
      return !(this.Longitude >= 0) ? ToDms(-this.LongitudeDegree, formatProvider) + "W" : ToDms(this.LongitudeDegree, formatProvider) + "E";
    }

    public override string ToString()
    {
      // Uses the current culture, unlike GoogleMapsLink.
      return this.ToString(NumberFormatInfo.CurrentInfo);
    }

    public string ToString(IFormatProvider fmt)
    {
      return this.IsUndefined ? "undefined" : $"latitude {this.LatitudeDms(fmt)}, longitude {this.LongitudeDms(fmt)}";
    }

    /// <summary>
    /// Convert an angle from degree to degree/minutes/seconds with one decimal second.
    /// </summary>
    private static string ToDms(double degree, IFormatProvider formatProvider)
    {
      if (Double.IsNaN(degree) || Double.IsInfinity(degree))
      {
        // NaN and infinities are printed as they are, with the unit marks appended.
        return degree.ToString(formatProvider) + "°'\"";
      }
      else if (degree < 0)
      {
        throw new ArgumentOutOfRangeException(nameof(degree), "degree = " + degree + " is negative");
      }

      // Convert smallest unit from arc degrees to arc seconds
      double arcSeconds = Math.Round(degree * 3600, 1);

      // Calculate degrees
      int ar_degrees = (int)Math.Floor(arcSeconds / 3600);
      // Rounding to a tenth of a second before the split means 59.96 seconds becomes 60.0 and
      // carries into the minutes rather than printing as 60.0 seconds. Example: 10.1234° is
      // 36444.2 s, which gives 10 degrees with 444.2 s left, then 7 minutes and 24.2 s, printed as
      // 10°7'24.2".
      arcSeconds -= ar_degrees * 3600;

      // Calculate minutes
      int ar_minutes = (int)Math.Floor(arcSeconds / 60);
      arcSeconds -= ar_minutes * 60;

      return string.Format(formatProvider, "{0}°{1}'{2:F1}\"", ar_degrees, ar_minutes, arcSeconds);
    }
  }
}
