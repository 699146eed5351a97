/*
 * Represents an angle as one immutable radian value, with degrees and gon derived from it,
 * arithmetic and comparison operators, wrapping into a range, parsing of typed text and formatting
 * for display. Every factory method and operator ends in the private constructor or FromRad, so
 * Rad is the only state and Deg and Gon are recomputed on each read. The parse methods never
 * throw: they return false together with Undefined (NaN). TryParse first tries
 * degrees-minutes-seconds when the text is not a plain number, then falls back to a number with an
 * optional unit suffix. Unit symbols for parsing and formatting come from UnitExtensions.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Brimeto.Rw.Core.Units {
    /// <summary>
    /// Designers and property grids use AngleConverter for this type, which reads text as radians
    /// by default and writes Angle.ToString().
    /// </summary>
    [TypeConverter(typeof(AngleConverter))]
    public readonly struct Angle {

        #region Constructor

        /// <summary>
        /// Stores the radian value as given, with no wrapping, so FromDeg(720) keeps 4π and
        /// compares unequal to Zero.
        /// </summary>
        private Angle(double rad) { Rad = rad; }

        #endregion

        #region "Global" Properties

        /// <summary>
        /// Rad is the only stored state, and the attribute keeps the field visible to designer
        /// serialization.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Visible)]
        public readonly double Rad;
        /// <summary>
        /// A full turn is 400 gon, so π/2 rad reads as 100 gon and 90 deg.
        /// </summary>
        public double Gon => Rad * (200/Math.PI);
        public double Deg => Rad * (180/Math.PI);

        /// <summary>
        /// Undefined is NaN, and NaN carries through +, -, * and /, so any arithmetic involving
        /// Undefined stays undefined.
        /// </summary>
        public bool IsUndefined => double.IsNaN( Rad );

        #endregion

        public static readonly Angle Undefined = new Angle( double.NaN );
        public static readonly Angle Zero = new Angle( 0.0 );
        public static readonly Angle PI = new Angle( Math.PI );
        public static readonly Angle Tau = new Angle( 2 * Math.PI );

        #region dyadic operators

        public static Angle operator +(Angle a1, Angle a2) => new Angle( a1.Rad + a2.Rad );
        public static Angle operator -(Angle a1, Angle a2) => new Angle( a1.Rad - a2.Rad );

        #endregion

        #region monadic operators

        public static Angle operator +(Angle a) => new Angle( +a.Rad );
        public static Angle operator -(Angle a) => new Angle( -a.Rad );

        #endregion

        #region multiplicative operators

        /// <summary>
        /// Multiplication takes the scalar only on the left, e.g. 2 * Angle.PI gives Tau, while
        /// division takes the scalar on the right.
        /// </summary>
        public static Angle operator *(double d, Angle a) => FromRad( d * a.Rad );
        public static Angle operator /(Angle a, double d) => FromRad( a.Rad / d );

        #endregion

        #region relational operators

        /// <summary>
        /// Compares radians exactly with double.Equals, with no tolerance and no wrapping, so
        /// Undefined == Undefined is true while 0 and 2π are unequal.
        /// </summary>
        public static bool operator ==(Angle a1, Angle a2) => a1.Rad.Equals( a2.Rad );
        public static bool operator !=(Angle a1, Angle a2) => !a1.Rad.Equals( a2.Rad );
        /// <summary>
        /// Ordering uses plain double comparison, so any ordering test involving Undefined is
        /// false.
        /// </summary>
        public static bool operator <(Angle a1, Angle a2) => a1.Rad < a2.Rad;
        public static bool operator <=(Angle a1, Angle a2) => a1.Rad <= a2.Rad;
        public static bool operator >(Angle a1, Angle a2) => a1.Rad > a2.Rad;
        public static bool operator >=(Angle a1, Angle a2) => a1.Rad >= a2.Rad;

        #endregion

        #region non-static methods

        /// <summary>
        /// Normalizes the angle to 0 to 360°
        /// </summary>
        /// <returns>The angle from zero 'til 2*Pi</returns>
        public Angle Normalize() {
            return Normalize( this );
        }

        #endregion

        #region static "ctors"

        public static Angle FromGon(double gon) => new Angle( gon * (Math.PI / 200) );
        public static Angle FromRad(double rad) => new Angle( rad );
        public static Angle FromDeg(double deg) => new Angle( deg * (Math.PI / 180) );

        /// <summary>
        /// Wraps into [0, 2π): 370° gives 10° and -90° gives 270°.
        /// </summary>
        public static Angle Normalize(Angle angle) {
            return Normalize( angle, 0.0, 2 * Math.PI );
        }

        /// <summary>
        /// Shifts the value by whole periods of (end - start) until it lies in the half-open range
        /// [start, end), so end itself maps to start. Example: with start -π and end π, 3π/2 gives
        /// -π/2. NaN fails both loop tests and comes back unchanged.
        /// </summary>
        public static Angle Normalize(Angle angle, double start, double end) {
            if ( start >= end ) throw new ArgumentException( "start must be less than end" );
            double rad = angle.Rad;
            while ( rad >= end ) rad -= end - start;
            while ( rad < start ) rad += end - start;
            return new Angle( rad );
        }

        /// <summary>
        /// Unsigned form of SignedInnerAngle, in [0, π]; a difference of exactly 180° comes back as
        /// π because the signed form yields -π.
        /// </summary>
        public static Angle InnerAngle(Angle a, Angle b) {
            var result = SignedInnerAngle( a, b );
            return result.Rad < 0 ? new Angle( -result.Rad ) : result;
        }

        public static Angle SignedInnerAngle(Angle src, Angle dest) {
            // Wraps dest - src into [-π, π), which gives the shortest signed turn from src to
            // dest: src 350° and dest 10° give -340°, wrapped to +20°.
            return Normalize( dest - src, -Math.PI, Math.PI );
        }

        #endregion

        #region parsing Angles from string

        /// <summary>
        /// Accepts whole degrees with an optional ° sign, optionally followed by whole minutes
        /// marked with ' and then seconds marked with ", where only the seconds may carry a
        /// fraction written with '.' or ','. Minutes and seconds each need their marker, and a
        /// fractional degree value such as 12.5 does not match.
        /// </summary>
        public static bool TryParseDMS(string s, out Angle result) {
            const string degSymbol = @"°";
            const string minSymbol = @"'";
            const string secSymbol = @"""";
            var decimalSeparator = NumberFormatInfo.InvariantInfo.NumberDecimalSeparator;

            string pattern =
                @"^\s*(?<sign>[\+-]?)(?<degrees>\d+)\s*" + degSymbol + @"?\s*" +
                @"((?<minutes>\d+)\s*" + minSymbol + @"\s*" +
                @"((?<seconds>((\d+)|(\d*[\" + decimalSeparator + @",]\d+)))\s*" + secSymbol + @"\s*)?)?\s*$";

            var options = RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;

            var m = Regex.Match( s, pattern, options );
            if ( ! m.Success ) {
                result = Undefined;
                return false;
            }

            try {
                var sign = m.Groups["sign"];
                var degGroup = m.Groups["degrees"];
                var minGroup = m.Groups["minutes"];
                var secGroup = m.Groups["seconds"];

                // Only the leading sign sets the sign of the whole angle; minutes and seconds are
                // always unsigned.
                int sgn = (sign.Success && sign.Value == "-") ? -1 : 1;

                double deg = sgn * double.Parse( degGroup.Value.Replace( ',', '.' ), NumberFormatInfo.InvariantInfo );
                double min = minGroup.Success ? double.Parse( minGroup.Value.Replace( ',', '.' ), NumberFormatInfo.InvariantInfo ) : 0.0;
                double sec = secGroup.Success ? double.Parse( secGroup.Value.Replace( ',', '.' ), NumberFormatInfo.InvariantInfo ) : 0.0;

                // These range checks throw inside the try, so the catch turns them into a false
                // return; minutes or seconds of 60 or more are rejected, while degrees have no
                // limit.
                if ( double.IsNaN( deg ) || double.IsInfinity( deg ) ) throw new ArgumentOutOfRangeException( nameof( s ), "Degrees are invalid: " + deg );
                if ( min >= 60 ) throw new ArgumentOutOfRangeException( nameof( s ), "Minutes must be smaller than 60!" );
                if ( sec >= 60 ) throw new ArgumentOutOfRangeException( nameof( s ), "Seconds must be scmaller than 60!" );

                // sgn * deg is the unsigned degree count, so the fractions are added to the
                // magnitude before the sign is applied: "-12° 30'" gives -1 * (12 + 0.5) = -12.5°.
                double decDeg = sgn * (sgn * deg + min/60 + sec/3600);
                result = FromDeg( decDeg );
                return true;
            } catch {
                result = Undefined;
                return false;
            }
        }

        public static bool TryParseDeg(string s, out Angle result) {
            try {
                // Matches one decimal number with an optional ° suffix; '.' and ',' both act as
                // the decimal separator, and exponents and thousands separators are not accepted.
                string pattern = @"^\s*(?<degree>(\+|-)?((\d+)|(\d*[\" + NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + ",]\\d+)))\\s*(" + Unit.Degree.Symbol() + @")?\s*$";
                var options = RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;
                var m = Regex.Match( s, pattern, options );
                if ( ! m.Success ) {
                    result = Undefined;
                    return false;
                }

                // Commas are turned into points before invariant parsing, so "12,5" reads as 12.5.
                double degree = double.Parse( m.Groups["degree"].Value.Replace( ',', '.' ), CultureInfo.InvariantCulture );
                result = FromDeg( degree );
                return true;
            } catch {
                result = Undefined;
                return false;
            }
        }

        public static bool TryParseRad(string s, out Angle result) {
            try {
                // Same shape as TryParseDeg but with the rad suffix, and the number is taken as
                // radians.
                string pattern = @"^\s*(?<radians>(\+|-)?((\d+)|(\d*[\" + NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + ",]\\d+)))\\s*(" + Unit.Rad.Symbol() + @")?\s*$";
                var options = RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;
                var m = Regex.Match( s, pattern, options );
                if ( ! m.Success ) {
                    result = Undefined;
                    return false;
                }

                double rad = double.Parse( m.Groups["radians"].Value.Replace( ',', '.' ), CultureInfo.InvariantCulture );
                result = FromRad( rad );
                return true;
            } catch {
                result = Undefined;
                return false;
            }
        }

        public static bool TryParseGon(string s, out Angle result) {
            try {
                // Same shape as TryParseDeg but with the gon suffix, and the number is taken as
                // gon.
                string pattern = @"^\s*(?<gons>(\+|-)?((\d+)|(\d*[\" + NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + ",]\\d+)))\\s*(" + Unit.Gon.Symbol() + @")?\s*$";
                var options = RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;
                var m = Regex.Match( s, pattern, options );
                if ( ! m.Success ) {
                    result = Undefined;
                    return false;
                }

                double gon = double.Parse( m.Groups["gons"].Value.Replace( ',', '.' ), CultureInfo.InvariantCulture );
                result = FromGon( gon );
                return true;
            } catch {
                result = Undefined;
                return false;
            }
        }

        public static bool TryParse(string s, out Angle result) {
            return TryParse( s, Unit.Rad, out result );
        }

        /// <summary>
        /// Tries degrees-minutes-seconds first, then one number with an optional rad, ° or gon
        /// suffix; with no suffix, defaultUnit decides, and any exception ends in false with
        /// Undefined.
        /// </summary>
        public static bool TryParse(string s, Unit defaultUnit, out Angle result) {
            try {
                string floatPattern = @"^\s*(?<value>(\+|-)?((\d+)|(\d*[\" + NumberFormatInfo.InvariantInfo.NumberDecimalSeparator + ",]\\d+)))\\s*";
                // DMS is tried only when the text is not a plain number: "12" skips it and is read
                // with the default unit, while "12°" or "12° 30'" is handled by TryParseDMS. "12
                // rad" fails DMS and falls through to the suffix pattern.
                if ( ! double.TryParse( s.Replace( ',', '.' ), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _ ) && TryParseDMS( s, out result ) ) return true;

                // <value>[Symbol]
                string pattern = floatPattern + @"(?<unit>(" + Unit.Degree.Symbol() + "|" + Unit.Rad.Symbol() + "|" + Unit.Gon.Symbol() + @"))?\s*$";
                var options = RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.ExplicitCapture | RegexOptions.IgnoreCase;
                var m = Regex.Match( s, pattern, options );
                if ( ! m.Success ) {
                    result = Undefined;
                    return false;
                }

                double value = double.Parse( m.Groups["value"].Value.Replace( ',', '.' ), CultureInfo.InvariantCulture );
                // A matched suffix picks the unit; otherwise defaultUnit is used.
                var unit = m.Groups["unit"].Success ? UnitExtensions.ParseAngleSymbol( m.Groups["unit"].Value ) : defaultUnit;

                // Only the three angle units yield a result; any other unit returns false with
                // Undefined.
                switch ( unit ) {
                    case Unit.Degree:
                        result = FromDeg( value );
                        return true;
                    case Unit.Rad:
                        result = FromRad( value );
                        return true;
                    case Unit.Gon:
                        result = FromGon( value );
                        return true;
                    default:
                        result = Undefined;
                        return false;
                }
            } catch {
                result = Undefined;
                return false;
            }
        }

        #endregion

        #region override Object

        /// <summary>
        /// Boxed comparison reuses ==, so it has the same exact, NaN-equal behaviour.
        /// </summary>
        public override bool Equals(object obj) => obj is Angle a && this == a;

        /// <summary>
        /// Hashes the same double that == compares, so equal angles land in the same bucket.
        /// </summary>
        public override int GetHashCode() => Rad.GetHashCode();

        public override string ToString() {
            // Fixed invariant output, e.g. Angle.PI gives "180.00° (3.1416 rad)", since "F"
            // without digits uses two decimals in the invariant culture.
            return $"{Deg.ToString( "F", NumberFormatInfo.InvariantInfo )}° ({Rad.ToString( "F4", NumberFormatInfo.InvariantInfo )} rad)";
        }

        #endregion

        #region formatting

        public string ToDeg(int digits, bool useSymbol, IFormatProvider formatProvider) {
            // The symbol is passed as argument {1} and appears only if the format includes it:
            // FromDeg(90).ToDeg(2, true, CultureInfo.InvariantCulture) gives "90.00 °".
            return string.Format( formatProvider, GetSimpleFormat( digits, useSymbol ), Deg, Unit.Degree.Symbol() );
        }
        public string ToRad(int digits, bool useSymbol, IFormatProvider formatProvider) {
            return string.Format( formatProvider, GetSimpleFormat( digits, useSymbol ), Rad, Unit.Rad.Symbol() );
        }

        public string ToGon(int digits, bool useSymbol, IFormatProvider formatProvider) {
            return string.Format( formatProvider, GetSimpleFormat( digits, useSymbol ), Gon, Unit.Gon.Symbol() );
        }

        public string ToDMS(int digits, IFormatProvider formatProvider) {
            double deg = Deg;
            // NaN and infinities are returned as plain text, without using the format provider.
            if ( double.IsNaN( deg ) || double.IsInfinity( deg ) ) return deg.ToString();

            // Negative digits mean whole seconds.
            int decPlaces = digits < 0 ? 0 : digits;

            string sign = deg < 0 ? "-" : string.Empty;
            deg = Math.Abs( deg );

            // Rounding the total in seconds first lets carries reach minutes and degrees:
            // 10.9999999° with 0 digits is 39599.99964 s, which rounds to 39600 and prints as "11
            // °" instead of 60 seconds.
            double remainingSeconds = Math.Round( deg*60*60, decPlaces );
            int degrees = (int)Math.Floor( remainingSeconds/(60*60) );
            remainingSeconds -= degrees*60*60;

            int minutes = (int)Math.Floor( remainingSeconds/60 );
            remainingSeconds -= minutes*60;

            // Trailing zero parts are left out: zero seconds drop the seconds, and zero minutes
            // with zero seconds drop both; when seconds remain, a zero minute is still printed, as
            // in "1 ° 0 ' 30 "".
            if ( remainingSeconds > 0 ) {
                string format = "{0}{1} ° {2} ' {3:F" + decPlaces + "} \"";
                return string.Format( formatProvider, format, sign, degrees, minutes, remainingSeconds );
            }

            if ( minutes > 0 ) return string.Format( formatProvider, "{0}{1} ° {2} '", sign, degrees, minutes );

            return string.Format( formatProvider, "{0}{1} °", sign, degrees );
        }

        /// <summary>
        /// Negative digits select the custom "0" format, which rounds to a whole number; otherwise
        /// "F" is used with that many decimals. {1} holds the unit symbol and is included only when
        /// useSymbol is set.
        /// </summary>
        private static string GetSimpleFormat(int digits, bool useSymbol) {
            if ( digits < 0 ) {
                if ( useSymbol ) return "{0:0} {1}";
                return "{0:0}";
            }
            if ( useSymbol ) return "{0:F" + digits + "} {1}";
            return "{0:F" + digits + "}";
        }

        #endregion

    }
}
