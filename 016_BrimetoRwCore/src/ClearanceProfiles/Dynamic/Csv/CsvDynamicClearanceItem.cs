/*
 * Holds one row of widening data: a global chainage and four widenings (left, right, top, bottom),
 * each checked at construction. LocalChainage stays NaN and the item counts as out of range until
 * LoadLocalChainage is called with the track. Outside the track's internal span, the local
 * chainage is extended linearly beyond the nearest end.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.Core.Track;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Csv
{
    public class CsvDynamicClearanceItem
    {
        public CsvDynamicClearanceItem(double globalChainage, double left, double right, double top, double bottom)
        {
            EnsureValidThrow(left, "left");
            EnsureValidThrow(right, "right");
            EnsureValidThrow(top, "top");
            EnsureValidThrow(bottom, "bottom");

            GlobalChainage = globalChainage;
            Left = left;
            Right = right;
            Top = top;
            Bottom = bottom;
            LocalChainage = double.NaN;
            OutOfRange = true;
        }

        /// <summary>
        /// Accepts values from 0 to 2 inclusive. Anything below 0 or above 2 throws
        /// InvalidDataException, with the number formatted in invariant culture.
        /// </summary>
        private static void EnsureValidThrow(double value, string part)
        {
            if (value < 0.0)
                throw new InvalidDataException(string.Format(
                    CultureInfo.InvariantCulture,
                    "dynamic profile extension ({0}) must be positive, but got {1}",
                    part,
                    value));

            if (value > 2.0)
                throw new InvalidDataException(string.Format(
                    CultureInfo.InvariantCulture,
                    "throw {0} = {1:F4} m is too large",
                    part,
                    value));
        }

        public double GlobalChainage { get; }

        public double Left { get; }

        public double Right { get; }

        public double Top { get; }

        public double Bottom { get; }

        public double LocalChainage { get; private set; }

        public bool OutOfRange { get; private set; }

        /// <summary>
        /// A chainage exactly at either internal end counts as out of range. Example: internal span
        /// 100 to 500 with local begin 0 maps global 90 to local -10, out of range.
        /// </summary>
        public void LoadLocalChainage(BSplineTrack track)
        {
            if (track == null) throw new ArgumentNullException(nameof(track));
            var globalBegin = track.InternalBeginStation;
            var globalEnd = track.InternalEndStation;
            if (GlobalChainage <= globalBegin)
            {
                var distance = globalBegin - GlobalChainage;
                LocalChainage = track.LocalBeginStation - distance;
                OutOfRange = true;
            }
            else if (GlobalChainage >= globalEnd)
            {
                var distance = GlobalChainage - globalEnd;
                LocalChainage = track.LocalEndStation + distance;
                OutOfRange = true;
            }
            else
            {
                LocalChainage = track.EvaluateAtInternalStation(GlobalChainage).LocalStation;
                OutOfRange = false;
            }
        }

        /// <summary>
        /// Widenings are multiplied by 1000 for display, matching the mm labels, while the chainage
        /// keeps three decimals.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                CultureInfo.InvariantCulture,
                "[{0:F3}m] <- {1:F1}mm | {2:F1}mm -> | ^ {3:F1}mm | {4:F1}mm v",
                GlobalChainage,
                Left * 1e3,
                Right * 1e3,
                Top * 1e3,
                Bottom * 1e3);
        }
    }
}
