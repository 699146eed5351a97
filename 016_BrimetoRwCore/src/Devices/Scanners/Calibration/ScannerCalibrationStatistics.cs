/*
 * Rates a scanner calibration in three passes, all done once in the constructor. The first pass
 * compares every measured track with the others at the stations of the calibration points. The
 * second collects the spacing of each track's spline data points, and the third gathers the spread
 * of the reference sphere positions in trolley coordinates. Each result sits in a read-only
 * property whose status getter maps it to AllFine, Warning or Error by fixed limits; OverallStatus
 * takes the worst of these, and ToString turns them into a short report. The private static
 * helpers walk the calibration points in a fixed order, so the results do not depend on dictionary
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Scanners.Calibration
{
    /// <summary>
    /// Instances never change after construction: the constructor computes every value, and the
    /// status properties only re-read those values.
    /// </summary>
    public class ScannerCalibrationStatistics
    {
        /// <summary>
        /// Initializes a new calibration statistics instance by immediately gathering and comparing all required data
        /// </summary>
        /// <param name="calib">Calibration to analyze and build statistics for</param>
        public ScannerCalibrationStatistics(ScannerCalibration calib)
        {
            // A null or invalid calibration is rejected before any data is read; the exception
            // carries no parameter name or message.
            if (calib == null || !calib.IsValid)
                throw new ArgumentException();

            // Tracks keyed by measurement name, filled by GatherData together with every point's
            // reference position in the trolley system.
            Dictionary<string, BSplineTrack> tracks = new Dictionary<string, BSplineTrack>();
            List<Point3D> pointsTrolley = new List<Point3D>();

            GatherData(calib, tracks, pointsTrolley);


            // Each measurement key holds exactly one track, so this is the number of distinct
            // measurements.
            TrackCount = tracks.Count;
            // Length is local end station minus local begin station; Max throws if the dictionary
            // is empty, that is if no calibration point was gathered.
            TrackMaxLength = tracks.Values.Max(m => m.LocalTrack.LocalEndStation - m.LocalTrack.LocalBeginStation);

            // Each point's own track is evaluated at the point's local station, and that track
            // position is compared with every other track; with a single track nothing is compared
            // and the four maxima stay at zero.
            foreach (var iter in EnumerateCalibPoints(calib))
            {
                string trackKey = iter.Measurement;
                // The key always exists here because GatherData added every Measurement returned
                // by the same enumeration.
                BSplineTrack track = tracks[trackKey];

                var otherTracks = tracks.Where(w => w.Key != trackKey).Select(s => s.Value); // get other tracks

                ITrackInfo pointTrackPos = track.EvaluateAtLocalStation(iter.TrackInfo.LocalStation); // use station from point for all tracks

                foreach (var otherTrack in otherTracks)
                {
                    // Comparisons that TryCompare rejects are skipped and leave the maxima
                    // untouched.
                    if(Track.TrackComparison.TrackInfoComparison.TryCompare(pointTrackPos, otherTrack, true, true, out Track.TrackComparison.TrackInfoComparison tic))
                    {
                        // Only magnitudes count, so deviations of -4 mm and +4 mm both give 0.004;
                        // since every track's points are compared with all other tracks, each pair
                        // of tracks is checked from both sides.
                        double  dTc = Math.Abs(tic.DeltaTrackCenter.Lateral),
                                dh  = Math.Abs(tic.DeltaTrackCenter.Height),
                                dc  = Math.Abs(tic.DeltaSignedCant),
                                dg  = Math.Abs(tic.DeltaGauge);


                        // Running maxima over all points and track pairs, starting from the
                        // property default of zero.
                        TrackMaxDq = Math.Max(TrackMaxDq, dTc);
                        TrackMaxDh = Math.Max(TrackMaxDh, dh);
                        TrackMaxDeltaCant = Math.Max(TrackMaxDeltaCant, dc);
                        TrackMaxDeltaGauge = Math.Max(TrackMaxDeltaGauge, dg);
                    }
                }
            }

            // Per-track spacing arrays, each aligned to the first track's direction so that all of
            // them read in the same order.
            Dictionary<string, double[]> pointDists = new Dictionary<string, double[]>();

            Vector3D firstDirection = calib.FirstTrackDirection;
            foreach (var track in tracks)
            {
                // Distances between successive spline data points, reversed when the track runs
                // against firstDirection.
                double[] distances = GetPointDistances(track.Value, firstDirection);

                pointDists.Add(track.Key, distances);
            }

            TrackPointDistances = pointDists;


            // now the third part: determine characteristics of spheres

            bool atLeastOneLeft = false, atLeastOneRight = false;
            // Min starts at MaxValue and max at MinValue so that the first point sets both.
            SpheresHeightMin = double.MaxValue;
            SpheresHeightMax = double.MinValue;

            SpheresDistanceMin = double.MaxValue;
            SpheresDistanceMax = double.MinValue;

            // One trolley point per calibration point, in the order given by EnumerateCalibPoints.
            foreach (var iter in pointsTrolley)
            {
                // A point with X exactly 0 counts as neither side.
                if (iter.X < 0.0)
                    atLeastOneLeft = true; // trolley points to the left of track (track is right of trolley)
                else if (iter.X > 0.0)
                    atLeastOneRight = true;


                double height = iter.Z;
                SpheresHeightMin = Math.Min(SpheresHeightMin, height);
                SpheresHeightMax = Math.Max(SpheresHeightMax, height);

                // Distance is the absolute lateral offset, so spheres at X = -3.2 and X = 3.2 both
                // give 3.2.
                double dist = Math.Abs(iter.X);
                SpheresDistanceMin = Math.Min(SpheresDistanceMin, dist);
                SpheresDistanceMax = Math.Max(SpheresDistanceMax, dist);
            }

            // True only if at least one sphere lies on each side; SpheresLeftRightStatus reports
            // Error otherwise.
            SpheresLeftRight = atLeastOneLeft && atLeastOneRight;
        }

        /// <summary>
        /// For each calibration point, add Track objects and relative reference point to the source collections
        /// </summary>
        /// <param name="calib">Calibration to gather data from</param>
        /// <param name="tracks">Each track in its dictionary</param>
        /// <param name="pointsTrolley">Each RelativeReferencePointTrolleySystem appended to the list</param>
        private static void GatherData(ScannerCalibration calib, Dictionary<string, BSplineTrack> tracks, List<Point3D> pointsTrolley)
        {
            // Only the first point of each measurement adds its track, and because of the ordering
            // that is the point with the lowest Id.
            foreach (var iter in EnumerateCalibPoints(calib))
            {
                if (!tracks.ContainsKey(iter.Measurement))
                    tracks.Add(iter.Measurement, iter.Track);

                pointsTrolley.Add(iter.RelativeReferencePointTrolleySystem);
            }
        }

        /// <summary>
        /// Flattens calibration so every ScannerCalibrationPoint is listed once and in order (and not in arbitrary order of tracks/dictionaries)
        /// </summary>
        /// <param name="calib">instance to work on</param>
        /// <returns>IEnumerable with correct (ordered by TrackKey, then ID) ScannerCalibrationPoints</returns>
        private static IEnumerable<ScannerCalibrationPoint> EnumerateCalibPoints(ScannerCalibration calib)
        {
            // Points from all dictionary entries are flattened and sorted by Measurement, then Id,
            // which makes the order of the collected points and of the comparisons repeatable.
            return
                calib.CalibrationData
                .SelectMany(s => s.Value)
                .OrderBy(o => o.Measurement)
                .ThenBy(o => o.Id);
        }

        /// <summary>
        /// get distances between vertices as determined by buildEntireLines' curve evaluation routines
        /// </summary>
        /// <param name="track">BSplineTrack to extract distances from</param>
        /// <param name="masterDirection">direcion to get distances "in the right order"</param>
        /// <returns>Array with absolute distances between each vertex on the track</returns>
        private static double[] GetPointDistances(BSplineTrack track, Vector3D masterDirection)
        {
            // The reference spline of the local track supplies the data points; only the points at
            // whole indices are used.
            var spline = track.LocalTrack.ReferenceSpline;

            // The direction at index 0 alone decides whether the spacing list is reversed.
            Point3D last = spline.EvaluateAtIndex(0, out Vector3D direction);
            // One distance per neighbouring pair, so a spline with a single data point yields an
            // empty array.
            var dists = new List<double>(spline.NumDataPoints - 1);

            for (int i = 1; i < spline.NumDataPoints; ++i)
            {
                Point3D pt = spline.EvaluateAtIndex(i);
                // Straight chord between neighbours, e.g. points (0,0,0) and (3,4,0) give 5.
                dists.Add(Point3D.Distance(last, pt));
                last = pt;
            }

            // if track runs against the master direction, reverse the distance order
            if (Vector3D.DotProductNormalized(masterDirection, direction) < 0.0) // return value between -1..1, basically cos(angle between vectors)
            {
                // E.g. [2, 3, 4] on a track running against masterDirection becomes [4, 3, 2]; a
                // perpendicular track, with a dot product of exactly 0, keeps its order.
                dists.Reverse();
            }

            return dists.ToArray();
        }

        public StatisticsPropertyErrorState OverallStatus
        {
            get
            {
                // Comparisons use the enum's underlying order, so a higher value counts as worse;
                // starting at AllFine means a list of good states returns AllFine.
                StatisticsPropertyErrorState worstState = StatisticsPropertyErrorState.AllFine;

                // Each status is computed again from the stored values every time OverallStatus is
                // read.
                var properties = new StatisticsPropertyErrorState[]
                {
                    TrackMaxLengthStatus,
                    TrackMaxDqStatus,
                    TrackMaxDhStatus,
                    TrackMaxDeltaCantStatus,
                    TrackMaxDeltaGaugeStatus,
                    TrackPointsMaxDistanceStatus,
                    SpheresLeftRightStatus,
                    SpheresHeightVariationStatus,
                    SpheresDistanceVariationStatus,
                    SpheresDistanceMaxStatus
                };

                foreach (var item in properties)
                {
                    if (item > worstState)
                        worstState = item;
                }

                return worstState;
            }
        }

        /// <summary>
        /// get count of unique tracks in calibration
        /// </summary>
        public int TrackCount { get; }

        /// <summary>
        /// determines maximum length of track as defined from min to max local station
        /// </summary>
        public double TrackMaxLength { get; }
        /// <summary>
        /// A length above 15.0 gives only a Warning, never an Error; e.g. 15.2 gives Warning and
        /// 15.0 gives AllFine.
        /// </summary>
        public StatisticsPropertyErrorState TrackMaxLengthStatus
        {
            get
            {
                if (TrackMaxLength > 15.0)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }

        /// <summary>
        /// maximum lateral difference between tracks at the station of a measured point
        /// </summary>
        public double TrackMaxDq { get; }
        /// <summary>
        /// Values are metres, since ToString prints them multiplied by 1000 as mm: above 0.005 is
        /// Error, above 0.004 is Warning; e.g. 0.0045 gives Warning, and exactly 0.005 is still
        /// Warning because the test is strict.
        /// </summary>
        public StatisticsPropertyErrorState TrackMaxDqStatus
        {
            get
            {
                if (TrackMaxDq > 0.005)
                    return StatisticsPropertyErrorState.Error;
                if (TrackMaxDq > 0.004)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }

        /// <summary>
        /// maximum height difference between tracks at the station of a measured point
        /// </summary>
        public double TrackMaxDh { get;  }
        /// <summary>
        /// Above 0.005 is Error and above 0.003 is Warning; e.g. 0.004 gives Warning.
        /// </summary>
        public StatisticsPropertyErrorState TrackMaxDhStatus
        {
            get
            {
                if (TrackMaxDh > 0.005)
                    return StatisticsPropertyErrorState.Error;
                if (TrackMaxDh > 0.003)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }

        /// <summary>
        /// maximum difference in cant between tracks at same station
        /// </summary>
        public double TrackMaxDeltaCant { get;  }
        /// <summary>
        /// Same limits as the height check: above 0.005 is Error, above 0.003 is Warning.
        /// </summary>
        public StatisticsPropertyErrorState TrackMaxDeltaCantStatus
        {
            get
            {
                if (TrackMaxDeltaCant > 0.005)
                    return StatisticsPropertyErrorState.Error;
                if (TrackMaxDeltaCant > 0.003)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }

        /// <summary>
        /// maximum difference of gauge(spur) between tracks at same station
        /// </summary>
        public double TrackMaxDeltaGauge { get; }
        /// <summary>
        /// Same limits again, e.g. a gauge difference of 0.0052 gives Error.
        /// </summary>
        public StatisticsPropertyErrorState TrackMaxDeltaGaugeStatus
        {
            get
            {
                if (TrackMaxDeltaGauge > 0.005)
                    return StatisticsPropertyErrorState.Error;
                if (TrackMaxDeltaGauge > 0.003)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }


        /// <summary>
        /// Expected distances for each track (track key as dictionary key, double[] as distances from each vertex to next)
        /// </summary>
        public IReadOnlyDictionary<string, double[]> TrackPointDistances { get; }
        /// <summary>
        /// Largest spacing over all tracks, recomputed on each read; Max throws if every array is
        /// empty.
        /// </summary>
        public double TrackPointsMaxDistance => TrackPointDistances.SelectMany(s => s.Value).Max();
        /// <summary>
        /// Unlike the track checks, these limits include the boundary: 10.0 is already Error and
        /// 6.0 already Warning; e.g. 7.5 gives Warning.
        /// </summary>
        public StatisticsPropertyErrorState TrackPointsMaxDistanceStatus
        {
            get
            {
                double dist = TrackPointsMaxDistance;

                if (dist >= 10.0)
                    return StatisticsPropertyErrorState.Error;
                if (dist >= 6.0)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }


        /// <summary>
        /// Determines if collected sphere coordinates use negative X (on trolley left from track) and
        /// positive X (on trolley right from track) coordinates
        /// </summary>
        public bool SpheresLeftRight { get; }
        /// <summary>
        /// A missing side is reported straight as Error, with no Warning step.
        /// </summary>
        public StatisticsPropertyErrorState SpheresLeftRightStatus
        {
            get
            {
                if (!SpheresLeftRight)
                    return StatisticsPropertyErrorState.Error;

                return StatisticsPropertyErrorState.AllFine;
            }
        }

        public double SpheresHeightMin { get; }
        public double SpheresHeightMax { get; }
        /// <summary>
        /// Spread of sphere heights in Z; e.g. heights from 0.10 to 0.40 give 0.30, which the
        /// status rates as Warning.
        /// </summary>
        public double SpheresHeightVariation => SpheresHeightMax - SpheresHeightMin;
        /// <summary>
        /// Here a small spread is what fails: below 0.25 is Error, below 0.5 is Warning, and 0.5 or
        /// more is AllFine.
        /// </summary>
        public StatisticsPropertyErrorState SpheresHeightVariationStatus
        {
            get
            {
                if (SpheresHeightVariation < 0.25)
                    return StatisticsPropertyErrorState.Error;
                if (SpheresHeightVariation < 0.5)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }

        public double SpheresDistanceMin { get; }
        public double SpheresDistanceMax { get; }
        /// <summary>
        /// Checks the farthest lateral sphere distance: above 9.0 is Error, above 7.0 is Warning.
        /// </summary>
        public StatisticsPropertyErrorState SpheresDistanceMaxStatus
        {
            get
            {
                if (SpheresDistanceMax > 9.0)
                    return StatisticsPropertyErrorState.Error;
                if (SpheresDistanceMax > 7.0)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }
        /// <summary>
        /// Spread of the absolute X values; e.g. spheres at X = -2.0 and X = 4.5 give 4.5 - 2.0 =
        /// 2.5, which rates AllFine.
        /// </summary>
        public double SpheresDistanceVariation => SpheresDistanceMax - SpheresDistanceMin;
        /// <summary>
        /// As with the height spread, a narrow range rates worse: below 0.25 is Error, below 0.50
        /// is Warning.
        /// </summary>
        public StatisticsPropertyErrorState SpheresDistanceVariationStatus
        {
            get
            {
                if (SpheresDistanceVariation < 0.25)
                    return StatisticsPropertyErrorState.Error;
                if (SpheresDistanceVariation < 0.50)
                    return StatisticsPropertyErrorState.Warning;

                return StatisticsPropertyErrorState.AllFine;
            }
        }

        /// <summary>
        /// Builds a five-line report: the overall verdict, then one line each for tracks, sides,
        /// heights and distances, each line starting with the symbol from ml.
        /// </summary>
        public override string ToString()
        {
            // Any status other than the three known values falls back to the enum's own name.
            string ToQualityString(StatisticsPropertyErrorState s)
            {
                switch (s)
                {
                    case StatisticsPropertyErrorState.AllFine:  return "good";
                    case StatisticsPropertyErrorState.Warning:  return "questionable?";
                    case StatisticsPropertyErrorState.Error:    return "BAD!";

                    default: return s.ToString();
                }
            }

            // Invariant formatting keeps the decimal point the same whatever the current culture
            // is.
            System.Globalization.NumberFormatInfo ni = System.Globalization.NumberFormatInfo.InvariantInfo;
            System.Text.StringBuilder sb = new System.Text.StringBuilder("Calibration is ");
            sb.AppendLine(ToQualityString(OverallStatus));

            // Track deviations are stored in metres and printed in millimetres with one decimal,
            // e.g. 0.0042 prints as 4.2mm; the leading symbol is the worst of the four track
            // statuses.
            sb.AppendLine(
                string.Format(ni, "{0}Tracks({1})        dq±{2:F1}mm dh±{3:F1}mm dc±{4:F1}mm dg±{5:F1}mm",

                    ml(TrackMaxDqStatus, TrackMaxDhStatus, TrackMaxDeltaCantStatus, TrackMaxDeltaGaugeStatus),
                    TrackCount,
                    TrackMaxDq * 1000.0, TrackMaxDh * 1000.0, TrackMaxDeltaCant * 1000.0, TrackMaxDeltaGauge * 1000.0
                )
            );

            sb.AppendLine(
                string.Format(ni, "{0}SpheresLeftRight {1}",
                    ml(SpheresLeftRightStatus),
                    SpheresLeftRight ? "yes" : "no"
                )
            );

            // Prints the spread, then the minimum and maximum heights in metres with three
            // decimals.
            sb.AppendLine(
                string.Format(ni, "{0}SpheresHeight    ±{1:F3}m [{2:F3}m : {3:F3}m]",
                    ml(SpheresHeightVariationStatus),
                    SpheresHeightMax - SpheresHeightMin, SpheresHeightMin, SpheresHeightMax
                )
            );

            // Append rather than AppendLine, so the report ends without a trailing line break; the
            // leading symbol combines the spread status and the maximum-distance status.
            sb.Append(
                string.Format(ni, "{0}SpheresDistance  ±{1:F3}m [{2:F3}m : {3:F3}m]",
                    ml(SpheresDistanceVariationStatus, SpheresDistanceMaxStatus),
                    SpheresDistanceMax - SpheresDistanceMin, SpheresDistanceMin, SpheresDistanceMax
                )
            );

            return sb.ToString();
        }

        /// <summary>
        /// returns the symbol of the worst of the passed states
        /// </summary>
        /// <param name="items">states to evaluate</param>
        /// <returns>worst item character (' ', '?', '!', 'E')</returns>
        internal static char ml(params StatisticsPropertyErrorState[] items)
        {
            // Max over the params array picks the worst state; every call here passes at least one
            // value, and Max throws on an empty array.
            switch (items.Max())
            {
                case StatisticsPropertyErrorState.AllFine:  return ' ';
                case StatisticsPropertyErrorState.Warning:  return '?';
                case StatisticsPropertyErrorState.Error:    return '!';

                // Any value other than the three known states prints as 'E'.
                default: return 'E';
            }
        }
    }
}
