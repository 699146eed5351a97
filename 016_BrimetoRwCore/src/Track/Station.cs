/*
 * A chainage position held as a value in meters plus an overlength flag, with parsing, formatting
 * and interval-aware rounding. Parsing first strips an optional trailing unit symbol, then reads
 * the number in the requested national notation and converts it to meters. Formatting goes the
 * other way, either directly through the display style or through the German or Scandinavian
 * notation helpers. An optional chainage line reference travels with a station but takes no part
 * in equality or hashing. The overlength flag can only be set on values of at least 100 m, and
 * both the constructor and ToOverlengthNotation enforce this.
 */
using System;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Chainage.Internal;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Station value. This class represents a real world station in meters.
    /// 
    /// It supports overlength stations, where the meter part exceeds the regular section length.
    /// </summary>
    public struct Station : IEquatable<Station>
    {
        /// <summary>
        /// Optional chainage line. It is null unless set by the three-argument constructor or by
        /// SetChainageLine, or carried over by ToOverlengthNotation. It is ignored by ==, Equals
        /// and GetHashCode.
        /// </summary>
        private ChainageLine _chainageLine;

        #region Supported Units

        /// <summary>
        /// List of units supported by Station (in this context amounting to unit for position along track).
        /// </summary>
        public static readonly Unit[] SupportedUnits = new[]
        {
            Core.Units.Unit.Millimeter,
            Core.Units.Unit.Centimeter,
            Core.Units.Unit.Kilometer,
            Core.Units.Unit.Meter,
            Core.Units.Unit.Foot,
            Core.Units.Unit.UsSurveyFoot
        };

        /// <summary>
        /// Parses text such as "1234.5m" or "1234,5" into a station in meters. When the text
        /// carries no recognized unit symbol, fallbackUnit decides how the number is scaled.
        /// Returns false with a default station on null, empty or unparsable input.
        /// </summary>
        public static bool TryParse(string str, GlobalStationFormat fmt, Unit fallbackUnit, out Station globalStation)
        {
            Unit unit;
            // The helper trims str in place, so TryParseCore sees the number without its unit
            // symbol.
            if (!TryParseAndRemoveTrailingUnit(ref str, out unit))
                unit = fallbackUnit;
            return TryParseCore(str, fmt, unit, out globalStation);
        }

        /// <summary>
        /// Finds a trailing unit symbol and cuts it off the string. Returns false, with unit left
        /// as Meter, when the last character is not a letter or no supported symbol matches.
        /// </summary>
        private static bool TryParseAndRemoveTrailingUnit(ref string str, out Unit unit)
        {
            unit = Unit.Meter;

            if (str == null)
                return false;
            str = str.Trim();
            var idx = str.Length;
            if (idx == 0 || !char.IsLetter(str[idx - 1]))
                return false;

            // The first symbol the string ends with wins, so the order of SupportedUnits decides
            // between symbols where one is a suffix of another. Only the symbol is removed; any
            // space before it is trimmed later by TryParseCore.
            foreach (var u in SupportedUnits)
            {
                var symbol = u.Symbol();
                if (str.EndsWith(symbol))
                {
                    str = str.Substring(0, str.Length - symbol.Length);
                    unit = u;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Parses the bare number in the chosen notation, then rescales it to meters. Unknown
        /// formats throw NotSupportedException rather than returning false.
        /// </summary>
        private static bool TryParseCore(string str, GlobalStationFormat fmt, Unit unit, out Station globalStation)
        {
            globalStation = new Station();
            if (str == null)
                return false;
            str = str.Trim();
            if (str.Length == 0)
                return false;

            bool result;
            switch (fmt)
            {
                case GlobalStationFormat.Default:
                    // Both comma and dot are accepted as decimal separator, so "1234,5" and
                    // "1234.5" both give 1234.5. A thousands separator therefore cannot be used in
                    // this format.
                    str = str.Trim().Replace(',', '.');
                    double tmpPosition;
                    result = double.TryParse(str, NumberStyles.Float, NumberFormatInfo.InvariantInfo, out tmpPosition);
                    if (result)
                        globalStation = new Station(tmpPosition);
                    break;
                case GlobalStationFormat.Germany:
                    result = StationDe.TryParseWithoutUnit(str, out globalStation);
                    break;
                case GlobalStationFormat.Scandinavia:
                    result = StationSc.TryParseWithoutUnit(str, out globalStation);
                    break;
                default:
                    throw new NotSupportedException(fmt.ToString());
            }
            if (!result)
                return false;

            if (unit != Unit.Meter)
            {
                var scale = unit.ConversionFactor(); // for example Unit.Foot
                // Dividing by the conversion factor undoes the meters-to-unit multiplication that
                // GetRoundedValue applies. The overlength flag is passed on, but the constructor
                // drops it if the converted value falls below 100 m.
                globalStation = new Station(globalStation.Value / scale, globalStation.IsOverlength);
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Takes the station by ref because Station is a struct. Only the caller's variable is
        /// changed; copies made earlier keep their old chainage line.
        /// </summary>
        public static void SetChainageLine(ref Station station, ChainageLine chainageLine)
        {
            station._chainageLine = chainageLine;
        }

        /// <summary>
        /// Clamps values that lie outside min or max by less than a small tolerance.
        /// </summary>
        internal static double ApplyTolerance(double value, double min, double max)
        {
            // Example: with min 100, a value of 99.99995 is returned as 100, while 99.9998 lies
            // more than 1e-4 below min and is returned unchanged. Values inside the range are
            // always returned as given.
            const double tolerance = 1e-4;
            if (value < min && value + tolerance >= min)
                return min;
            if (value > max && value - tolerance <= max)
                return max;
            return value;
        }

        /// <summary>
        /// Factory method for German notation.
        /// </summary>
        /// <param name="hectometer">Hectometer</param>
        /// <param name="meter">Meter</param>
        /// <exception cref="ArgumentException">On invalid meter value or different sign on km and m</exception>
        internal static Station FromGermanNotation(int hectometer, double meter)
        {
            // Example: hectometer 12 and meter 34.5 give 1234.5 m, not overlength. Hectometer 12
            // and meter 134.5 give 1334.5 m, flagged as overlength because the meter part reaches
            // a full hectometer.
            if (double.IsNaN(meter) || double.IsInfinity(meter))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid station value: {0}", meter), "meter");
            // A zero hectometer accepts either sign of meter, so a negative station above -100 m
            // is written as 0 with a negative meter part.
            if ((hectometer < 0 && meter > 0) || (hectometer > 0 && meter < 0))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "different sign on km/m: km={0}, m={1}", hectometer, meter));
            // meter must lie strictly between -1000 and 1000. The message reports the hectometer
            // count divided by ten, that is, as kilometers.
            if (meter <= -1000 || meter >= 1000)
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "excessive overlength meter argument : {0}km + {1}m", hectometer/10.0, meter));
            var value = hectometer*100.0 + meter;
            var overlength = Math.Abs(meter) >= 100.0;
            return new Station(value, overlength);
        }

        /// <summary>
        /// Creates a regular, non-overlength station without a chainage line. NaN and infinities
        /// are rejected, so Value is always finite.
        /// </summary>
        public Station(double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid station value: {0}", value), "value");

            Value = value;
            IsOverlength = false;
            _chainageLine = null;
        }

        public Station(double value, bool isOverlength, ChainageLine chainageLine = null)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
                throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Invalid station value: {0}", value), "value");

            Value = value;
            // The flag only survives for values of at least 100 m. For example, new Station(50,
            // true) yields IsOverlength false, and so does any negative value.
            IsOverlength = isOverlength && value >= 100;
            _chainageLine = chainageLine;
        }

        /// <summary>
        /// Real world distance in meters along direction (real world distance).
        /// Example: start of second km = 1000.0
        /// </summary>
        public double Value { get; }

        /// <summary>
        /// Denoting overlength notation; only possible for values of at least 100 m.
        /// </summary>
        public bool IsOverlength { get; }

        /// <summary>
        /// alias of <see cref="Value"/>.
        /// </summary>
        [Obsolete("Use Station.Value and Station.IsOverlength properties instead")]
        public double GetSumInMeters()
        {
            return Value;
        }

        /// <summary>
        /// Returns the same station flagged as overlength and keeps its chainage line. Values below
        /// 100 m cannot be written in overlength form and throw ArgumentException.
        /// </summary>
        public Station ToOverlengthNotation()
        {
            if (IsOverlength)
                return this;
            var exact = Value;
            if (exact < 100)
                throw new ArgumentException(ToString());
            return new Station(exact, true) {_chainageLine = _chainageLine};
        }

        /// <summary>
        /// Formats station value using supported style. 
        /// </summary>
        public string Format(GlobalStationFormat fmt, UnitDisplayStyle style, IFormatProvider provider, bool appendUnitSymbol = false)
        {
            // Default writes the plain meter value through the display style. Germany and
            // Scandinavia hand the whole station, including its overlength flag, to their notation
            // helpers. Other formats throw NotSupportedException.
            switch (fmt)
            {
                case GlobalStationFormat.Default:
                    return appendUnitSymbol ? style.FormatWithUnit(Value, provider) : style.Format(Value, provider);
                case GlobalStationFormat.Germany:
                    return StationDe.Format(this, provider, style, appendUnitSymbol);
                case GlobalStationFormat.Scandinavia:
                    return StationSc.Format(this, provider, style, appendUnitSymbol);
                default:
                    throw new NotSupportedException(fmt.ToString());
            }
        }

        /// <summary>
        /// Calls <see cref="Format"/> with CurrentUICulture.
        /// </summary>
        public string Format(GlobalStationFormat fmt, UnitDisplayStyle style, bool appendUnitSymbol = false)
        {
            // Uses the UI culture rather than CurrentCulture, so decimal separators follow the
            // user interface language.
            var provider = CultureInfo.CurrentUICulture.NumberFormat;
            return Format(fmt, style, provider, appendUnitSymbol);
        }

        public ChainageLine GetChainageLine()
        {
            return _chainageLine;
        }

        /// <summary>
        /// use for rounding a formatted value.
        /// </summary>
        /// <param name="style">This style determines unit to covert to and number of decimals.</param>
        /// <param name="interval">Optional interval whose nearest boundary must not be crossed by rounding.</param>
        /// <returns>Value rounded according to style</returns>
        internal decimal GetRoundedValue(UnitDisplayStyle style, StationInterval interval)
        {
            // Converts Value into the style's unit as a decimal and rounds it to the style's
            // decimal places; Math.Round on decimal rounds midpoints to even. When an interval is
            // given, the rounded value is kept from jumping across one of its boundaries.
            var scale = style.Unit.ConversionFactor();
            var digitCount = style.DecimalPlaces;
            var preRounded = (decimal) (Value*scale);
            var postRounded = Math.Round(preRounded, digitCount);
            if (interval == null)
                return postRounded;

            decimal boundary;
            // Choice of boundary: if the interval starts at an overlength start, its Max is the
            // boundary; if it ends at one, its Min. Otherwise the nearer end is used, and a tie
            // goes to Max.
            if (interval.MinType == StationIntervalBoundaryType.OverlengthStart)
                boundary = (decimal) (interval.Max*scale);
            else if (interval.MaxType == StationIntervalBoundaryType.OverlengthStart)
                boundary = (decimal) (interval.Min*scale);
            else
                boundary = Math.Abs(Value - interval.Min) < Math.Abs(interval.Max - Value)
                    ? (decimal) (interval.Min*scale)
                    : (decimal) (interval.Max*scale);

            // Example: Value 99.9996 m, shown in meters with 3 decimals, with interval 0..100
            // picks boundary 100. Rounding gives 100.000, which would cross it, so the value is
            // floored instead: Floor(99999.6)/1000 = 99.999.
            if (preRounded < boundary && postRounded >= boundary)
            {
                var multiplier = Power10(digitCount);
                postRounded = Math.Floor(preRounded*multiplier)/multiplier;
                return postRounded;
            }
            // Mirror case: a value at or above the boundary that would round below it is rounded
            // up instead. With boundary 50.0004, a value of 50.0004 rounds to 50.000 at three
            // decimals, so Ceiling gives 50.001.
            if (preRounded >= boundary && postRounded < boundary)
            {
                var multiplier = Power10(digitCount);
                postRounded = Math.Ceiling(preRounded*multiplier)/multiplier;
                return postRounded;
            }
            return postRounded;
        }

        /// <summary>
        /// Returns 10 to the given power. Powers 1 to 4 are table lookups; others go through
        /// Math.Pow, so 0 gives 1.
        /// </summary>
        private static int Power10(int decimalPlaces)
        {
            switch (decimalPlaces)
            {
                case 1:
                    return 10;
                case 2:
                    return 100;
                case 3:
                    return 1000;
                case 4:
                    return 10000;
                default:
                    return (int) Math.Pow(10, decimalPlaces);
            }
        }

        /// <summary>
        /// Compares Value exactly, with no tolerance, together with IsOverlength, so 1000 m and
        /// 1000 m (OL) are different stations. The chainage line is not compared.
        /// </summary>
        public bool Equals(Station other)
        {
            return this == other;
        }

        public override bool Equals(object obj)
        {
            if (obj is Station)
            {
                var station = (Station) obj;
                return Equals(station);
            }
            return false;
        }

        /// <summary>
        /// Hashes the same two fields that == compares, so equal stations always hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                const int prime = 23;
                var hash = 391;
                hash = (hash + Value.GetHashCode())*prime;
                hash = hash + IsOverlength.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Always uses invariant culture, as in "1334.5 m (OL)". Unlike Format, it ignores the
        /// national notations.
        /// </summary>
        public override string ToString()
        {
            var symbol = IsOverlength ? " (OL)" : "";
            return string.Format(CultureInfo.InvariantCulture, "{0} m{1}", Value, symbol);
        }

        public static bool operator ==(Station a, Station b)
        {
            return (a.Value.Equals(b.Value) && a.IsOverlength == b.IsOverlength);
        }

        public static bool operator !=(Station a, Station b)
        {
            return !(a.Value.Equals(b.Value)) || !(a.IsOverlength == b.IsOverlength);
        }
    }
}
