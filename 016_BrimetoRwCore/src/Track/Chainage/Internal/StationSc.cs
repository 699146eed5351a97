/*
 * Formats and parses stations as whole kilometres plus a metre remainder below 1000, e.g. 12345.6
 * as 12 + 345.6. The station's chainage line, if any, supplies the interval used for rounding and
 * for choosing overlength notation. In that notation the prefix is fixed to the kilometre before
 * the region start and the remainder reaches 1000 or more, which lets the parser restore the
 * overlength flag.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Track.Chainage.Internal
{
    /// <summary>
    /// Provides methods to format and parse station strings in kilometer + meter style.
    /// </summary>
    internal static class StationSc
    {
        public static void GetModulo1000Parts(Station s, UnitDisplayStyle style, out decimal prefix, out decimal suffix)
        {
            StationInterval interval = s.GetChainageLine()?.GetStationInterval(s);
            // round station according to display style and chainage line 
            var roundedValue = s.GetRoundedValue(style, interval);
            // apply format 
            var isMod1000 = IsOverlengthNotationRequired(s, interval, style.Unit, out var olStartKm);
            // Example: an overlength region starting at 1000 gives base kilometre 0, so station
            // 1020 becomes prefix 0 and suffix 1020.
            if (isMod1000)    //  ol:                  mod 1000 + ol 
            {
                prefix = olStartKm;
                suffix = roundedValue - 1000 * olStartKm;
            }
            else
            {
                // The decimal remainder keeps the value's sign; either branch leaves a whole
                // number of kilometres in prefix, so only the suffix gets decimal places.
                suffix = roundedValue % 1000M;
                prefix = (roundedValue - suffix) / 1000.0000000000000000000000000M;
            }
            // scale 
            suffix.SetDecimalPlaces((byte)style.DecimalPlaces);
        }


        private static Boolean IsOverlengthNotationRequired(Station s, StationInterval interval, Unit unit, out Int32 olStartKm)
        {
            // Without a chainage line only the station's own flag decides, and the base comes from
            // the value itself.
            if (interval == null)
            {
                // mod 1000 + ol  -->  station is not in a chainage line 
                olStartKm = GetPreviousKilometer(s.Value * unit.ConversionFactor());
                return s.IsOverlength;
            }
            if (interval.IsOverlengthRegion)
            {
                olStartKm = GetPreviousKilometer(interval.Min * unit.ConversionFactor());
                return true;
            }
            // A plain stretch ending at an overlength region switches to that notation once its
            // value passes the base: with the region at 4000 the base is 3, and 3500 becomes 3 +
            // 500.
            if (interval.MaxType == StationIntervalBoundaryType.OverlengthStart)
            {
                olStartKm = GetPreviousKilometer(interval.Max * unit.ConversionFactor());
                return s.Value > 1000*olStartKm;
            }
            olStartKm = 0;
            return false;
        }


        private static Int32 GetPreviousKilometer(double station)
        {
            // example:  1007.5 -> 1.0075 -> 1 -> 0
            //           1000.0 -> 1.0000 -> 1 -> 0
            //           3468.0 -> 3.4680 -> 3 -> 2
            //           4000.0 -> 4.0000 -> 4 -> 3
            return (Int32)Math.Floor(station / 1000) - 1;
        }


        internal static String Format(Station s, IFormatProvider provider, UnitDisplayStyle style, Boolean appendUnitSymbol)
        {
            GetModulo1000Parts(s, style, out var prefix, out var suffix);
            var builder = new StringBuilder();
            builder.Append(prefix.ToString(provider));
            builder.Append(' ');
            builder.Append('+');
            builder.Append(' ');
            // A '-' goes before a non-negative remainder when the prefix is negative, so the sign
            // shows on both parts.
            if ((prefix < 0M) && (suffix >= 0M))
                builder.Append('-');
            builder.Append(suffix.ToString(provider));
            if (appendUnitSymbol)
            {
                builder.Append(' ');  
                builder.Append(style.Unit.Symbol());
            }
            return builder.ToString();
        }
        
        
        internal static Boolean TryParseWithoutUnit(String str, out Station s)
            {
                s = default(Station);
                // Commas become decimal points and all spaces are removed before matching.
                str = str.Trim().Replace(',', '.').Replace(" ", "");
                var match = Rgx.Match(str);
                if (!match.Success)
                    return false;

                var info = NumberFormatInfo.InvariantInfo;
                double hectometer = 0;
                double meter = double.Parse(match.Groups[2].Value, info);
                var isOverlength = false;
                if (match.Groups[1].Success)
                {
                    // The first group ends with its '+' or '-' separator. A '-' negates the metre
                    // part, and the prefix number is the group minus that character.
                    var prefix = match.Groups[1].Value;
                    if (prefix[prefix.Length-1] == '-')
                        meter = -meter;
                    hectometer = double.Parse(prefix.Substring(0, prefix.Length-1), info);
                    // A prefix and a metre part with opposite signs are rejected.
                    if ((hectometer < 0) && (meter > 0) || (hectometer > 0) && (meter < 0))
                        return false;
                    // A metre part of 1000 or more marks overlength: "0+1020" gives overlength
                    // 1020, while "1+20" gives plain 1020.
                    isOverlength = Math.Abs(meter) >= 1000;
                }
                var value = 1000 * hectometer + meter;
                // An overlength value below 1000 is rejected.
                if (isOverlength && (value < 1000))
                    return false;
                s = new Station(value, isOverlength, null);
                return true;
            }

        private static readonly Regex Rgx = new Regex(@"^([+-]?(?:[0-9]+(?:[.][0-9]*)?|[.][0-9]+)[+-])?([+-]?(?:[0-9]+(?:[.][0-9]*)?|[.][0-9]+))$");
    }
}
