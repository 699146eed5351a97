/*
 * Pairs a display unit with a number of decimal places and converts between raw values and the
 * text shown to a user. Raw values are meters for distance units and radians for angle units.
 * Formatting multiplies by the unit's ConversionFactor; parsing reads a number with an optional
 * unit symbol and converts it back with Convert. Each unit family has one prebuilt regex, chosen
 * by whether the unit is an angle and otherwise by its distance system, so only symbols from that
 * family are accepted.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Brimeto.Rw.Core.Units {
    /// <summary>
    /// Holds information about how to display quantities to an UI user and how to convert it back to numbers
    /// </summary>
    public readonly struct UnitDisplayStyle {

        #region constructor

        public UnitDisplayStyle(Unit unit, int decimalPlaces) {
            // Negative decimal places are rejected, so _format is always a valid "F" specifier
            // such as "F3".
            if ( decimalPlaces < 0 ) throw new FormatException();
            Unit = unit;
            DecimalPlaces = decimalPlaces;
            _format = "F" + decimalPlaces;
        }

        #endregion

        #region instance properties

        /// <summary>
        /// String format with which the distance is converted to a user visible string (i.e. "F3" for Millimeters, "F4" for meters
        /// </summary>
        private readonly string _format;

        /// <summary>
        /// The actual display unit
        /// </summary>
        public readonly Unit Unit;
        
        /// <summary>
        /// How many decimal places are shown in UI (Meters: 5 zB is 0.12345 m, Millimeters: 2 zB is 123.00 mm
        /// </summary>
        public readonly int DecimalPlaces;

        #endregion

        #region helper methods

        /// <summary>
        /// Formats a value in raw (metric) form as a string for the UI
        /// </summary>
        public string Format(double rawValue) {
            return Format( rawValue, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Formats a value in raw (metric) form as a string for the UI
        /// </summary>
        public string Format(double rawValue, IFormatProvider formatProvider) {
            // Example: 0.123456 m with Millimeter and 2 places is 123.456, which formats as
            // "123.46" in the invariant culture.
            return (rawValue*Unit.ConversionFactor()).ToString( _format, formatProvider );
        }

        /// <summary>
        /// Formats a value like format but does not show the unit nore does it show any decimal places (for use in tables)
        /// </summary>
        public string FormatShort(double rawValue) {
            return FormatShort( rawValue, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Formats a value like format but does not show the unit nore does it show any decimal places (for use in tables)
        /// </summary>
        /// <param name="rawValue"></param>
        /// <param name="formatProvider"></param>
        public string FormatShort(double rawValue, IFormatProvider formatProvider) {
            // Rounds to DecimalPlaces and then uses the general format, so trailing zeros
            // disappear: 0.12 m in millimeters with 2 places prints "120" rather than "120.00".
            return Math.Round( rawValue*Unit.ConversionFactor(), DecimalPlaces ).ToString( formatProvider );
        }

        /// <summary>
        /// Like Format() but does always show the unit, i.e. "123.456 mm" 
        /// </summary>
        public string FormatWithUnit(double rawValue) {
            return FormatWithUnit( rawValue, CultureInfo.CurrentUICulture );
        }

        /// <summary>
        /// Like Format() but does always show the unit, i.e. "123.456 mm" . Uses given format provider instead of the current UI culture
        /// </summary>
        public string FormatWithUnit(double rawValue, IFormatProvider formatProvider) {
            var vStr = Format( rawValue, formatProvider );
            var uStr = Unit.Symbol();
            // Joins the formatted number and the unit symbol with a single space.
            return vStr + " " + uStr;
        }

        /// <summary>
        /// Parses a value given as a string, and interprets the format as its defining unit.
        /// i.e. DisplayStyle mm3 will accept "123.456 mm"
        /// </summary>
        /// <param name="data">The string in suitable form</param>
        /// <returns>The value in metric form</returns>
        public double Parse(string data) {
            if ( data == null ) throw new ArgumentNullException( nameof( data ) );
            // Null is rejected before TryParse, which would only return false for it; any other
            // failure becomes a FormatException.
            if ( TryParse( data, out double result ) ) return result;
            throw new FormatException( "Failed to parse '" + data + "'" );
        }

        /// <summary>
        /// Try to parse a value given as a string, and interprets the format as its defining unit.
        /// i.e. DisplayStyle mm3 will accept "123.456 mm"
        /// </summary>
        /// <param name="data">The string in suitable form</param>
        /// <param name="result">The display value in metric form</param>
        /// <returns>true for parsing success</returns>
        public bool TryParse(string data, out double result) {
            if ( string.IsNullOrEmpty( data ) ) {
                result = double.NaN;
                return false;
            }

            // The regex comes from the style's own unit family, so a millimeter style accepts "2
            // km" but not "2 ift".
            bool isAngle = Unit.IsAngle();
            var system = Unit.GetDistanceSystem();
            var m = GetRegex( isAngle, system ).Match( data );
            if ( ! m.Success ) {
                result = double.NaN;
                return false;
            }

            // Group 1 is the signed number and group 5 the optional symbol; a comma becomes a
            // point before invariant parsing.
            var value = double.Parse( m.Groups[1].Value.Replace( ',', '.' ), CultureInfo.InvariantCulture );
            var unitStr = m.Groups[5].Value;

            Unit unit;
            // Without a symbol the style's own unit applies, so for Millimeter the text "5" means
            // 5 mm.
            if ( string.IsNullOrEmpty( unitStr ) ) unit = Unit;
            else if ( isAngle ) unit = UnitExtensions.ParseAngleSymbol( unitStr );
            else unit = system.ParseSymbol( unitStr );

            // Converts to the raw unit: "123.456 mm" gives 0.123456 m and "2 km" gives 2000 m.
            result = value.Convert( unit, isAngle ? Unit.Rad : Unit.Meter );
            return true;
        }

        /// <summary>
        /// The regexes are built once, when the type is first used, and are shared by all
        /// instances.
        /// </summary>
        private static readonly Regex AngleRegex = BuildRegex( UnitExtensions.Angles );
        private static readonly Regex MetricRegex = BuildRegex( UnitExtensions.DistanceUnits( DistanceUnitSystem.Metric ) );
        private static readonly Regex IntlFeetRegex = BuildRegex( UnitExtensions.DistanceUnits( DistanceUnitSystem.InternationalFeet ) );
        private static readonly Regex UsSurveyFeetRegex = BuildRegex( UnitExtensions.DistanceUnits( DistanceUnitSystem.UsSurveyFeet ) );

        private static Regex GetRegex(bool isAngle, DistanceUnitSystem system) {
            if ( isAngle ) return AngleRegex;
            switch ( system ) {
                case DistanceUnitSystem.Metric:
                    return MetricRegex;
                case DistanceUnitSystem.InternationalFeet:
                    return IntlFeetRegex;
                case DistanceUnitSystem.UsSurveyFeet:
                    return UsSurveyFeetRegex;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public override string ToString() {
            return $"{Unit} with {DecimalPlaces} decimal places";
        }

        private static Regex BuildRegex(IEnumerable<Unit> units) {
            // Symbols are escaped and joined as alternatives. The match is anchored and
            // case-sensitive, and allows surrounding spaces and a number written as digits or with
            // one '.' or ',' separator, with no exponent.
            string pattern = string.Join( "|", units.Select( UnitExtensions.Symbol ).Select( Regex.Escape ).ToArray() );
            return new Regex( @"^\s*((\+|-)?(\d+|\d*(,|\.)\d+))\s*(" + pattern + @")?\s*$" );
        }
        #endregion

    }
}
