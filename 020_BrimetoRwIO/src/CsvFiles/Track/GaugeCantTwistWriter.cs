/*
 * Writes one delimited row per sampled point of a track with its chainage, local length, gauge,
 * signed cant and twist. The constructors check the twist base and step, keep the unit, number and
 * chainage settings, and hand the separator and number format to Initialize. WriteTrack takes the
 * sample points from TrackWriter.GenerateData and numbers them from zero. Each row's twist comes
 * from evaluating the same track again one twist base further along.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.IO.CsvFiles.Track
{
    public partial class GaugeCantTwistWriter : CsvStreamWriter
    {
        private readonly NumberFormatInfo _nf;
        private readonly DistanceUnitSystem _system;
        private readonly UnitDisplayStyle _large;
        private readonly double _twistBase;
        private readonly double _stepSize;
        private readonly bool _roundToNextMultiple;
        private readonly GlobalStationFormat _globalStationFormat;

        public GaugeCantTwistWriter(Stream stream, DistanceUnitSystem system, UnitDisplayStyle large, double twistBase, double stepSize, bool roundToNextMultiple, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
            : base(stream)
        {
            // Values below 0.001 throw (the message calls them metres), so a zero or negative step
            // never reaches the sampling and a zero twist base can't compare a point with itself.
            if (twistBase < 0.001)
                throw new ArgumentOutOfRangeException("twistBase", string.Format(NumberFormatInfo.InvariantInfo, "twistBase {0} m is invalid", twistBase));

            if (stepSize < 0.001)
                throw new ArgumentOutOfRangeException("stepSize", string.Format(NumberFormatInfo.InvariantInfo, "stepSize {0} m is invalid", stepSize));

            _nf = nf;
            _system = system;
            _large = large;
            _twistBase = twistBase;
            _stepSize = stepSize;
            _roundToNextMultiple = roundToNextMultiple;
            _globalStationFormat = globalStationFormat;

            Initialize(columnSeparator, nf);
        }

        /// <summary>
        /// Runs the same checks and stores the same state as the stream constructor; only the base
        /// target differs, a file name instead of a stream.
        /// </summary>
        public GaugeCantTwistWriter(string filename, DistanceUnitSystem system, UnitDisplayStyle large, double twistBase, double stepSize, bool roundToNextMultiple, string columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat)
            : base(filename)
        {
            if (twistBase < 0.001)
                throw new ArgumentOutOfRangeException("twistBase", string.Format(NumberFormatInfo.InvariantInfo, "twistBase {0} m is invalid", twistBase));

            if (stepSize < 0.001)
                throw new ArgumentOutOfRangeException("stepSize", string.Format(NumberFormatInfo.InvariantInfo, "stepSize {0} m is invalid", stepSize));

            _nf = nf;
            _system = system;
            _large = large;
            _twistBase = twistBase;
            _stepSize = stepSize;
            _roundToNextMultiple = roundToNextMultiple;
            _globalStationFormat = globalStationFormat;

            try
            {
                Initialize(columnSeparator, nf);
            }
            catch
            {
                // The base has already opened the file, and the caller never gets the writer to close it.
                Dispose();
                throw;
            }
        }

        #region TRACK & TWIST

        public void WriteTrack(BSplineTrack track, string trackName)
        {
            if (track == null)
                throw new ArgumentNullException("track");

            var index = 0;
            // The index counts the rows this call writes, so it restarts at 0 on every call and
            // does not depend on the chainage.
            var trackInfos = TrackWriter.GenerateData(track, _stepSize, _roundToNextMultiple);
            foreach (var trackInfo in trackInfos)
                WriteLine(track, trackName, trackInfo, index++);
        }

        #endregion

        private string[] Header()
        {
            // Every length column shares the large unit's symbol in brackets, and only the percent
            // column has a fixed label; the column order must match the append order in WriteLine.
            var large = "[" + _large.Unit.Symbol() + "]";

            return new[] {
                "Track",
                "ID",
                "Chainage" + large,
                "ChainageFormat",
                "FormattedChainage" + large,
                "LocalLength" + large,
                "Gauge" + large,
                "SignedCant" + large,
                "Twist" + large,
                "Twist[%]" };
        }

        private void WriteLine(BSplineTrack track, string trackName, ITrackInfo trackInfo, int index)
        {
            var sb = new StringBuilder(64);

            sb.Append(trackName);
            sb.Append(FieldSeparator);
            sb.Append(index);
            sb.Append(FieldSeparator);

            //Chainage
            sb.Append(trackInfo.GlobalStation.Format(GlobalStationFormat.WithOffset, _large, _nf));
            sb.Append(FieldSeparator);

            //ChainageFormat
            sb.Append((int)_globalStationFormat);
            sb.Append(FieldSeparator);

            //FormattedChainage
            sb.Append(trackInfo.GlobalStation.Format(_globalStationFormat, _large, _nf));
            sb.Append(FieldSeparator);

            //LocalLength
            AppendLarge(trackInfo.LocalStation - track.LocalBeginStation, sb);

            //Gauge
            AppendLarge(trackInfo.Gauge, sb);

            //SignedCant
            AppendLarge(trackInfo.GetSignedCant(), sb);

            //SignedTwist
            ITrackInfo otherInfo;
            // Twist compares this point with the point one twist base further along in internal
            // station, e.g. internal station 120 with a base of 3 is paired with 123. Near the
            // track end that partner may not exist, and then no twist values are written for the
            // row.
            if (track.TryEvaluateAtInternalStation(trackInfo.InternalStation + _twistBase, out otherInfo))
            {
                double twistPercent = Core.Track.Twist.CalculateSigned(trackInfo, otherInfo);
                // The signed twist ratio is scaled by the base to give the twist column, e.g.
                // 0.002 over a base of 3 gives 0.006.
                double twistLarge = twistPercent * _twistBase;

                //Twist
                AppendLarge(twistLarge, sb);

                //TwistInPercent
                AppendPercent(twistPercent * 100, sb);
            }
            else
            {
                sb.Append(FieldSeparator);
                sb.Append(FieldSeparator);
            }

            WriteLine(sb.ToString());
        }

        private void AppendPercent(double percent, StringBuilder sb)
        {
            // F4 gives exactly four decimals with the configured decimal separator, so 0.00123456
            // is written as 0.0012.
            sb.Append(percent.ToString("F4", _nf));
            sb.Append(FieldSeparator);
        }
    }
}
