/*
 * Formats and parses stations as a kilometre part with one decimal plus a metre remainder below
 * 100, e.g. 12345.6 as 12.3 + 45.6. Formatting asks the station's chainage line, if any, for its
 * interval, which feeds rounding and the notation choice. In or just before an overlength region
 * the prefix is fixed to a base hectometre and the remainder grows to 100 or more; that is the
 * mark the parser uses to restore the overlength flag.
 */
using System;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Track.Chainage.Internal
{
    /// <summary>
    /// Provides methods to parse station strings in 'de' (Deutschland) style.
    /// </summary>
    public static class StationDe
    {
        public static void GetModulo100Parts(Station s, UnitDisplayStyle style, out decimal prefix, out decimal suffix)
        {
            StationInterval interval = s.GetChainageLine()?.GetStationInterval(s);
            // round station according to display style and chainage line 
            var roundedValue = s.GetRoundedValue(style, interval);
            // apply format 
            var isMod100 = IsOverlengthNotationRequired(s, interval, style.Unit, out var olStartHm);
            // Example: an overlength region starting at 1000 gives base hectometre 8, so station
            // 1020 becomes prefix 0.8 and suffix 220.
            if (isMod100)    //  ol:                 mod 100 + ol 
            {
                prefix = olStartHm / 10M;
                suffix = roundedValue - 100 * olStartHm;
            }
            else
            {
                // The decimal remainder keeps the value's sign, so -1234 gives suffix -34 and
                // prefix -1.2.
                suffix = roundedValue % 100M;
                prefix = (roundedValue - suffix) / 1000.0000000000000000000000000M;
            }
            // scale 
            prefix.SetDecimalPlaces(1);
            suffix.SetDecimalPlaces((byte)style.DecimalPlaces);
        }


        private static Boolean IsOverlengthNotationRequired(Station s, StationInterval interval, Unit unit, out Int32 olStartHm)
        {
            // Without a chainage line only the station's own flag decides, and the base comes from
            // the value itself.
            if (interval == null)
            {
                // mod 100 + ol  -->  station is not in a chainage line 
                olStartHm = GetGermanOverlengthHectometer(s.Value * unit.ConversionFactor());
                return s.IsOverlength;
            }
            if (interval.IsOverlengthRegion)
            {   
                olStartHm = GetGermanOverlengthHectometer(interval.Min * unit.ConversionFactor());
                return true;
            }
            // A plain stretch ending at an overlength region also uses that notation once past the
            // base: with base 8, station 950 gives 0.8 + 150 while 750 stays 0.7 + 50.
            if (interval.MaxType == StationIntervalBoundaryType.OverlengthStart)
            {
                olStartHm = GetGermanOverlengthHectometer(interval.Max * unit.ConversionFactor());
                return s.Value > 100*olStartHm;
            }
            olStartHm = 0;
            return false;
        }


        private static Int32 GetGermanOverlengthHectometer(double station)
        {
            // example:  1007.5 -> 10.075 -> 10 -> 8
            //           1000.0 -> 10.000 -> 10 -> 8
            //           3468.0 -> 34.680 -> 34 -> 32
            var hm = (Int32)Math.Floor(station / 100);
            if (hm % 2 != 0)
                return hm - 1;
            else
                return hm - 2;
        }


        internal static String Format(Station s, IFormatProvider provider, UnitDisplayStyle style, Boolean appendUnitSymbol)
        {
            GetModulo100Parts(s, style, out var prefix, out var suffix);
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
                // Commas become decimal points and all spaces are removed, so "12,3 + 45" and
                // "12.3+45" read the same.
                str = str.Trim().Replace(',', '.').Replace(" ", "");
                var match = Rgx.Match(str);
                if (!match.Success)
                    return false;

                var info = NumberFormatInfo.InvariantInfo;
                double hectometer = 0;
                // The first group includes its trailing '+' or '-' separator. A '-' separator
                // negates the metre part, and the prefix number is the group minus that last
                // character.
                double meter = double.Parse(match.Groups[2].Value, info);
                var isOverlength = false;
                if (match.Groups[1].Success)
                {
                    var prefix = match.Groups[1].Value;
                    if (prefix[prefix.Length-1] == '-')
                        meter = -meter;
                    hectometer = double.Parse(prefix.Substring(0, prefix.Length-1), info);
                    // A prefix and a metre part with opposite signs are rejected.
                    if ((hectometer < 0) && (meter > 0) || (hectometer > 0) && (meter < 0))
                        return false;
                    // A metre part of 100 or more marks overlength, matching the enlarged
                    // remainder written by GetModulo100Parts. Example: "0.8+220" gives
                    // 1000*0.8+220 = 1020, overlength.
                    isOverlength = Math.Abs(meter) >= 100;
                }
                var value = 1000 * hectometer + meter;
                if (isOverlength && (value < 100))
                    return false;
                s = new Station(value, isOverlength, null);
                return true;
            }

        private static readonly Regex Rgx = new Regex(@"^([+-]?(?:[0-9]+(?:[.][0-9]*)?|[.][0-9]+)[+-])?([+-]?(?:[0-9]+(?:[.][0-9]*)?|[.][0-9]+))$");
    }
}
