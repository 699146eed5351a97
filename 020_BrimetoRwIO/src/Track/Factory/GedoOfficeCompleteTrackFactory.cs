/*
 * Reads a measured complete-track table from a text stream and builds a measured B-spline track
 * from it. The constructor reads all non-empty, trimmed lines up front. CreateTrack then guesses
 * the column and decimal separators, finds the unit header and parses every line that fits the row
 * layout. It thins the rows by a minimum distance, optionally smooths them, and builds the spline
 * and a chainage line. Progress goes to the callback in rising steps, and a true return at any
 * checkpoint stops the work and yields null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.Track.Factory
{
    internal class GedoOfficeCompleteTrackFactory : IBSplineTrackFactory
    {
        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        private const string HeaderWithUnitRegexGroupName = "unit";
        /// <summary>
        /// Matches a header cell that ends in a bracketed unit made of letters; for example 'Gauge
        /// [mm]' captures 'mm'.
        /// </summary>
        private static readonly Regex HeaderWithUnitRegex = new Regex(@".*\[(?<" + HeaderWithUnitRegexGroupName + @">[a-zA-Z]+)\]");

        private readonly string[] _lines;
        private readonly DistanceUnitSystem _unitSystem;
        private readonly double _referenceGauge;
        private readonly double _baseCant;
        private readonly bool _smoothDataPoints;
        private readonly double _minDistance;

#pragma warning disable CS0618 // Type or member is obsolete
        public GedoOfficeCompleteTrackFactory(StreamReader stream, double minDistance, DistanceUnitSystem unitSystem,
            double referenceGauge, double baseCant, bool smoothDataPoints)
        {
            // A null stream or one already at its end is rejected before any reading.
            if (stream == null || stream.EndOfStream)
            {
                throw new ArgumentException($"Cannot read from stream '{stream}'", nameof(stream));
            }

            if (minDistance <= 0)
            {
                throw new ArgumentOutOfRangeException(nameof(minDistance), $"minDistance {minDistance} <= 0");
            }

            // The whole stream is consumed here, so later work, including repeated CreateTrack
            // calls, uses only the stored lines.
            _lines = ReadLines(stream).ToArray();
            if (_lines.Length == 0)
            {
                throw new InvalidDataException("Failed to read any line from the given stream (stream empty?)");
            }

            _unitSystem = unitSystem;
            _referenceGauge = referenceGauge;
            _baseCant = baseCant;
            _smoothDataPoints = smoothDataPoints;
            _minDistance = minDistance;
        }
#pragma warning restore CS0618 // Type or member is obsolete

        public BSplineTrack CreateTrack(Func<int, bool> progressCallback)
        {
            int progress = 0;

            // 0% because we didn't start anything
            if (progressCallback.Invoke(progress))
            {
                return null;
            }

            // Separators are guessed from every stored line, headers included, before units or
            // rows are read.
            ParserUtils.GuessCsvSeparators(_lines, out char columnSeparator, out char decimalSeparator);

            // 50% (read phase)
            var trackData = ParseLines(columnSeparator, decimalSeparator)
                .FilterMinDistance(s => s.Center, _minDistance).ToArray();

            // Rows that fail to parse, such as the header, were skipped silently, and the rest
            // were thinned by FilterMinDistance on the parsed centre column. Fewer than two
            // survivors cannot form a spline.
            int lineCount = trackData.Length;
            if (lineCount < 2)
            {
                throw new InvalidDataException($"Parser returned only {lineCount} rows (but at least two are required).");
            }

            var trackDataArray = new List<TrackDataPoint>(lineCount);
            for (int i = 0; i < lineCount; i++)
            {
                trackDataArray.Add(trackData[i].ConvertToTrackDataCenterPoint());

                // This loop covers the first half of progress: with 4 rows it reports 12, 25, 37
                // and 50, and the callback is called only when the integer value rises.
                int newProgress = 100 * (i + 1) / (2 * lineCount);
                if (newProgress > progress)
                {
                    progress = newProgress;
                    if (progressCallback.Invoke(progress))
                    {
                        return null;
                    }
                }
            }

            // Start chainage comes from the first kept row; the chainages of later rows are not
            // used here.
            double chainageStart = trackData[0].Chainage;

            if (_smoothDataPoints)
            {
                // Smoothing replaces only positions; inclination, gauge and rail sides stay as
                // parsed.
                SmoothDataPoints(trackDataArray);

                // 60 % done
                if (progressCallback.Invoke(60))
                {
                    return null;
                }
            }

            var trackImpl = new LocalBSplineTrack(trackDataArray, BSplineTrackSource.MeasuredByBot, _referenceGauge, _baseCant, chainageStart, double.NaN);

            // 80 % done
            if (progressCallback.Invoke(80))
            {
                return null;
            }

            trackImpl.ReferenceSpline.Length(); // cache spline length in the spline itself
            // 90 % done
            if (progressCallback.Invoke(90))
            {
                return null;
            }

            // End chainage is the start plus the spline's 2D length, for example 1000 + 250.3 =
            // 1250.3, so the chainage line spans the horizontal length of the spline.
            double chainageEnd = chainageStart + trackImpl.ReferenceSpline.Length2D();
            // The chainage line is laid through the data points flattened to z = 0.
            var ci = new ChainageLine(trackDataArray.Select(s => new Point3D(s.Easting, s.Northing, 0.0)).ToArray(), chainageStart, chainageEnd);

            // 99 % done
            if (progressCallback.Invoke(99))
            {
                return null;
            }

            var track = new BSplineTrack(trackImpl, ci);

            // 100 % done
            return progressCallback.Invoke(100) ? null : track;
        }

        [Obsolete("use CreateTrack(Func<int, bool> progressCallback) instead")]
        public BSplineTrack CreateTrack(ref bool cancellationRequested)
        {
            // Legacy overload: progress is forwarded to ProgressChanged, and the adapter never
            // requests cancellation.
            return CreateTrack(progress =>
            {
                ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(progress));
                return false;
            });
        }

        /// <summary>
        /// Takes the first line with at least 17 fields in which 12 or more of the first 17 cells
        /// carry a bracketed unit; cells without a bracket get Unit.None. Data lines hold plain
        /// numbers rather than bracketed units, so they are passed over. If no line qualifies, this
        /// throws.
        /// </summary>
        internal static Unit[] ParseUnits(string[] lines, char columnSeparator, DistanceUnitSystem system)
        {
            var result = new Unit[17];

            foreach (string headerCandidate in lines)
            {
                string[] headerCandidateColumns = headerCandidate.Split(columnSeparator);
                // search for exactly one header line for _lines
                if (headerCandidateColumns.Length < 17)
                {
                    continue;
                }

                int unitCount = 0;
                for (int i = 0; i < 17; i++)
                {
                    string str = headerCandidateColumns[i];
                    Match match = HeaderWithUnitRegex.Match(str);
                    if (match.Success)
                    {
                        string unitStr = match.Groups[HeaderWithUnitRegexGroupName].Value;
                        result[i] = system.ParseSymbol(unitStr);
                        unitCount++;
                    }
                    else
                    {
                        // Angersystems JalneLin can export also _cent cols for y,z,cant (with plain number - without [dist-unit])
                        result[i] = Unit.None;
                    }
                }
                if (unitCount >= 12)
                {
                    return result;
                }
            }
            throw new InvalidDataException("Failed to parse units");
        }

        /// <summary>
        /// This method is lazy: units are parsed and lines split only when CreateTrack enumerates
        /// the result, so a missing header surfaces there.
        /// </summary>
        private IEnumerable<CompleteTrackDataRow> ParseLines(char columnSeparator, char decimalSeparator)
        {
            Unit[] units = ParseUnits(_lines, columnSeparator, _unitSystem);
            foreach (string line in _lines)
            {
                string[] columns = line.Split(columnSeparator);
                if (CompleteTrackDataRow.TryParse(columns, units, decimalSeparator, _referenceGauge, _baseCant, out CompleteTrackDataRow row))
                {
                    yield return row;
                }
            }
        }

        /// <summary>
        /// Lines are trimmed and blank ones dropped, so blank lines never reach the separator guess
        /// or the parser.
        /// </summary>
        private static IEnumerable<string> ReadLines(TextReader stream)
        {
            string line;
            while ((line = stream.ReadLine()) != null)
            {
                string trimmedLine = line.Trim();
                if (trimmedLine.Length > 0)
                {
                    yield return trimmedLine;
                }
            }
        }

        private static void SmoothDataPoints(IList<TrackDataPoint> trackData)
        {
            // Points are written back by index, so the filter must return at least as many points
            // as trackData holds; only positions are replaced.
            Point3D[] points = trackData.Select(s => new Point3D(s.Easting, s.Northing, s.Elevation)).ToArray();

            // smooth data points
            points = new Core.Filter.DoubleBSplineFilter().FilterWithoutMinDistance(points);

            int count = trackData.Count;
            for (int i = 0; i < count; i++)
            {
                Point3D point = points[i];
                var old = trackData[i];
                trackData[i] = new TrackDataPoint(point.X, point.Y, point.Z, old.Inclination, old.Gauge, old.HeightReferenceRail, old.PositionReferenceRail);
            }
        }
    }
}
