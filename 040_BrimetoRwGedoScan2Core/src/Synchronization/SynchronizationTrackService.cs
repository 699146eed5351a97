/*
 * Builds synchronised tracks from trolley data in three ways, all ending in
 * BSplineTrackWithSyncPoints.Create with the trolley's sync items: from a recorded track file and
 * its point-number track-centre positions (local stations), from odometer readings alone laid out
 * on a straight local line (odometers), or from a supplied design track (absolute stations).
 * GetSectionWithMeasuredTrolleyData trims a full track to the part the trolley actually measured.
 * It maps each measurement to a parametric location through the odometer correction and cuts the
 * spline between the first and last of them. It then rescales both the inclination/gauge knots and
 * the reference rail knots to the section's 0..1 range so they line up with the cut spline. No
 * state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Interpolation.Parametric;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.GedoRecTrackData;
using Brimeto.Rw.IO.Trolley;
using Brimeto.Rw.IO.Trolley.Items;
using log4net;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    public class SynchronizationTrackService
    {

        /// <summary>
        /// The track is built from the recorded file with the given minimum point spacing, and its
        /// point-number to track-centre map serves as the reference positions for the sync items;
        /// editPtNoMap is passed through unchanged.
        /// </summary>
        public static BSplineTrackWithSyncPoints CreateAbsoluteTrack(string gtdFile, double gtdPointMinDistance, TrolleyData trolleyData,
                                                                     Dictionary<string, string> editPtNoMap)
        {
            RecTrackData recTrackData = RecTrackData.Load(gtdFile);
            BSplineTrack track = recTrackData.CreateTrack(gtdPointMinDistance);

            List<ITrolleySynchronizationItem> syncItems = trolleyData.SynchronizationItems.ToList();
            Dictionary<string, Point3D> referencePoints = recTrackData.GetPointNumberTrackCenterDictionary();
            return BSplineTrackWithSyncPoints.Create(track, syncItems, referencePoints, SynchronizationMode.LocalStations, editPtNoMap);
        }

        /// <summary>
        /// Builds a synthetic straight track with each measurement placed at (0, odometer, 0), so
        /// distance along the track follows the odometer and needs no recorded geometry.
        /// </summary>
        public static BSplineTrackWithSyncPoints CreateLocalOdometerTrack(TrolleyData trolleyData, double referenceGauge,
                                                                          double cantBase)
        {
            if (trolleyData == null)
                throw new ArgumentNullException("trolleyData");
            var trackPoints = new List<TrackDataPoint>();
            var xyPoints = new List<Point3D>();
            // The infinities ensure the first measurement sets both bounds.
            double minOdometer = double.PositiveInfinity;
            double maxOdometer = double.NegativeInfinity;
            var orderedOdometers = trolleyData.Items.OfType<TrolleyMeasurement>().OrderBy(o => o.Odometer);
            foreach (var measurement in orderedOdometers)
            {
                double odometer = measurement.Odometer;
                minOdometer = Math.Min(minOdometer, odometer);
                maxOdometer = Math.Max(maxOdometer, odometer);
                Point3D pos = CreateLocalOdometerPoint(odometer);
                var trackDataPoint = new TrackDataPoint(pos.X, pos.Y, pos.Z,
                                                        measurement.InclinationCcw, measurement.Gauge,
                                                        Side.None, Side.None);
                trackPoints.Add(trackDataPoint);
                xyPoints.Add(pos);
            }

            // This check runs before any extension points are added, so sync items alone can never
            // make up for missing measurements.
            if (trackPoints.Count < 2)
                throw new InvalidOperationException("not enough measurements from trolley");

            var orderedSynchronizationItems = trolleyData.SynchronizationItems
                                                             .OrderBy(o => o.Odometer)
                                                             .ToList();

            // The list is ascending, so this picks the smallest sync odometer below the measured
            // range; e.g. measurements at 10..50 and sync items at 2 and 5 extend the track only
            // to 2. The extension copies the first measurement's inclination and gauge, so that
            // sync position lies on the track.
            ITrolleySynchronizationItem firstItem = orderedSynchronizationItems
                .FirstOrDefault(f => f.Odometer < minOdometer);
            if (firstItem != null)
            {
                Point3D pos = CreateLocalOdometerPoint(firstItem.Odometer);
                TrackDataPoint trackDataPoint = trackPoints[0];
                var extraPoint = new TrackDataPoint(pos.X, pos.Y, pos.Z,
                                                    trackDataPoint.Inclination, trackDataPoint.Gauge,
                                                    Side.None, Side.None);
                trackPoints.Insert(0, extraPoint);
                xyPoints.Insert(0, pos);
            }
            // In the same way, the largest sync odometer beyond the last measurement extends the
            // far end, copying the last measurement's values.
            ITrolleySynchronizationItem lastItem = orderedSynchronizationItems
                .LastOrDefault(l => l.Odometer > maxOdometer);
            if (lastItem != null)
            {
                Point3D pos = CreateLocalOdometerPoint(lastItem.Odometer);
                TrackDataPoint trackDataPoint = trackPoints[trackPoints.Count - 1];
                var extraPoint = new TrackDataPoint(pos.X, pos.Y, pos.Z,
                                                    trackDataPoint.Inclination, trackDataPoint.Gauge,
                                                    Side.None, Side.None);
                trackPoints.Add(extraPoint);
                xyPoints.Add(pos);
            }

            var localTrack = new LocalBSplineTrack(trackPoints, 3,
                                                   BSplineTrackSource.LocalOdometers,
                                                   referenceGauge, cantBase, 0.0);
            // The chainage line runs over the same points, from 0 up to the 2D length of the
            // reference spline, so chainage on this track is measured from its first point.
            double chainageLineLength = localTrack.ReferenceSpline.Length2D();
            var chainageLine = new ChainageLine(xyPoints, 3, 0, chainageLineLength);
            var track = new BSplineTrack(localTrack, chainageLine);
            // The first odometer item in the data's own order anchors the single local sync point.
            return CreateLocalSyncTrack(trolleyData.Items.OfType<ITrolleyOdometerItem>().First(), track);
        }

        /// <summary>
        /// Creates one sync point named "local" that ties this item's timestamp and odometer to its
        /// position on the local line, and synchronises in odometer mode.
        /// </summary>
        private static BSplineTrackWithSyncPoints CreateLocalSyncTrack(ITrolleyOdometerItem firstTrolleyItem, BSplineTrack track)
        {
            long timestamp = firstTrolleyItem.TimeStamp;
            double odometer = firstTrolleyItem.Odometer;
            Point3D pos = CreateLocalOdometerPoint(odometer);
            var syncItems = new List<ITrolleySynchronizationItem>
            {
                new TrolleySynchronizationPoint("local", timestamp, odometer)
            };
            var referencePoints = new Dictionary<string, Point3D>
            {
                {"local", pos}
            };

            return BSplineTrackWithSyncPoints.Create(track, syncItems, referencePoints, SynchronizationMode.Odometers);
        }

        /// <summary>
        /// X and Z stay zero, so every local point lies on the Y axis and the odometer value
        /// becomes the Y coordinate.
        /// </summary>
        private static Point3D CreateLocalOdometerPoint(double odometer)
        {
            return new Point3D(0.0, odometer, 0.0);
        }

        /// <summary>
        /// Does the same as CreateAbsoluteTrack, but with a ready-made track and reference points
        /// from the caller. Null reference points are replaced by an empty dictionary, and absolute
        /// stations are used.
        /// </summary>
        public static BSplineTrackWithSyncPoints CreateDesignDataTrack(BSplineTrack track, TrolleyData trolleyData,
                                                                       IDictionary<string, Point3D> referencePoints,
                                                                       Dictionary<string, string> editPtNoMap)
        {
            List<ITrolleySynchronizationItem> syncItems = trolleyData.SynchronizationItems.ToList();
            return BSplineTrackWithSyncPoints.Create(track, syncItems, referencePoints ?? new Dictionary<string, Point3D>(), SynchronizationMode.AbsoluteStations, editPtNoMap);
        }

        /// <summary>
        /// Returns a new track covering only the parametric range between the first and last usable
        /// measurements, with its measured values and rail data rescaled to that section.
        /// </summary>
        public static BSplineTrack GetSectionWithMeasuredTrolleyData(BSplineTrack fullTrack, TrolleyData trolleyData,
                                                                     OdometerCorrection odometerCorrection)
        {
            // The result is materialised because it is both read for the range and rescaled in
            // place.
            var inclinationAndGauges = MapInclinationAndGaugeValues(trolleyData, odometerCorrection).ToList();

            BSpline fullSpline = fullTrack.LocalTrack.ReferenceSpline;
            // get parametric knot locations of first and last measured value
            double parametricFrom;
            double parametricTo;
            GetParametricKnotLocations(inclinationAndGauges, out parametricFrom, out parametricTo);

            // take the spline section between those two locations
            BSpline section = fullSpline.GetSection(parametricFrom, parametricTo);

            // rescale inc & gauge values to 0...1
            RescaleKnots(inclinationAndGauges, parametricFrom, parametricTo);

            // The reference rail entries are copied out so they can be rescaled without touching
            // the full track.
            List<LocalReferenceRailInfo> rails = fullTrack.LocalTrack.EnumerateReferenceRailData().ToList();
            RescaleKnots(rails, parametricFrom, parametricTo);

            // The section keeps the full track's local station at its start, so stations along the
            // section match the full track at the same place.
            double stationOffset = fullTrack.LocalTrack.EvaluateAtParametric(parametricFrom).LocalStation;
            var modifiedLocalTrack = new LocalBSplineTrack(section, inclinationAndGauges, rails, fullTrack.TrackSource,
                                                           fullTrack.ReferenceGauge, fullTrack.BaseCant, stationOffset,
                                                           double.NaN);
            // The chainage line and metadata are reused unchanged from the full track.
            return new BSplineTrack(modifiedLocalTrack, fullTrack.ChainageLine, fullTrack.Metadata);
        }

        /// <summary>
        /// Yields one knot per measurement whose parametric location falls within 0..1. When the
        /// track is reversed, measurements are taken in descending odometer order and the clockwise
        /// inclination reading is used instead of the counter-clockwise one.
        /// </summary>
        private static IEnumerable<InclinationAndGauge> MapInclinationAndGaugeValues(TrolleyData trolleyData,
                                                                                     OdometerCorrection odometerCorrection)
        {
            double lastOdo = double.NaN;
            bool isTrackReversed = odometerCorrection.IsTrackReversed;
            // direction of track origin relative to line
            IEnumerable<TrolleyMeasurement> dataitems = isTrackReversed
                                                            ? trolleyData.Items.OfType<TrolleyMeasurement>().OrderBy(o => -o.Odometer)
                                                            : trolleyData.Items.OfType<TrolleyMeasurement>().OrderBy(o => o.Odometer);
            foreach (TrolleyMeasurement trolleyMeasurement in dataitems)
            {
                double odo = trolleyMeasurement.Odometer;
                // A reading within 1 mm of the previous one is skipped. Because lastOdo is also
                // updated for skipped readings, a creeping run such as 10.0000, 10.0008, 10.0016
                // keeps only the first. The NaN check lets the very first reading through.
                if (double.IsNaN(lastOdo) || Math.Abs(odo - lastOdo) > 0.001)
                {
                    double parametricLocation = odometerCorrection.Trolley2Parametric(trolleyMeasurement.Odometer);
                    if (0.0 <= parametricLocation && parametricLocation <= 1.0)
                    {
                        double inclination = isTrackReversed
                                                 ? trolleyMeasurement.InclinationCw
                                                 : trolleyMeasurement.InclinationCcw;
                        var newItem = new InclinationAndGauge(parametricLocation,
                                                              inclination,
                                                              trolleyMeasurement.Gauge);
                        yield return newItem;
                    }
                }

                lastOdo = odo;
            }
        }

        /// <summary>
        /// Takes the range from the first and last knots. It needs at least two knots, both inside
        /// 0..1, in increasing order; otherwise it throws.
        /// </summary>
        private static void GetParametricKnotLocations(List<InclinationAndGauge> inclinationAndGauges,
                                                       out double parametricFrom, out double parametricTo)
        {
            if (inclinationAndGauges.Count < 2)
                throw new ArgumentException("given trolley data does not contain enough measurements");

            double param1 = inclinationAndGauges[0].ParametricLocation;
            double param2 = inclinationAndGauges[inclinationAndGauges.Count - 1].ParametricLocation;
            if (param1 < 0.0 || param2 > 1.0)
            {
                throw new NotSupportedException(string.Format(CultureInfo.InvariantCulture,
                    "original spline is shorter than trolley data [{0}, {1}]", param1, param2));
            }
            if (param1 >= param2)
                throw new InvalidOperationException("wrong order of inclination and gauge values");

            parametricFrom = param1;
            parametricTo = param2;
        }

        /// <summary>
        /// Maps each location linearly onto 0..1, e.g. with the range 0.2 to 0.6, a location of 0.4
        /// becomes (0.4 - 0.2) / 0.4 = 0.5. The list is changed in place.
        /// </summary>
        private static void RescaleKnots(List<InclinationAndGauge> inclinationAndGauges, double parametricFrom,
                                         double parametricTo)
        {
            // rescale parametric values from [parametricFrom, pramatricTo] to [0, 1]

            int n = inclinationAndGauges.Count;
            if (n == 0)
                throw new ArgumentException("no inclination / gauge values given");

            double paramDiff = parametricTo - parametricFrom;
            for (int index = 0; index < n; index++)
            {
                InclinationAndGauge item = inclinationAndGauges[index];
                double paramNew = (item.ParametricLocation - parametricFrom) / paramDiff;
                var newItem = new InclinationAndGauge(paramNew, item.Inclination, item.Gauge);
                inclinationAndGauges[index] = newItem;
            }

            // add additional values at 0.0 and 1.0
            InclinationAndGauge first = inclinationAndGauges[0];
            InclinationAndGauge last = inclinationAndGauges[n - 1];
            if (first.ParametricLocation > 1.0e-10)
            {
                var item = new InclinationAndGauge(0.0, first.Inclination, first.Gauge);
                inclinationAndGauges.Insert(0, item);
            }
            if (last.ParametricLocation < 1.0 - 1.0e-10)
            {
                var item = new InclinationAndGauge(1.0, last.Inclination, last.Gauge);
                inclinationAndGauges.Add(item);
            }
        }

        /// <summary>
        /// Rail entries are rescaled the same way but neither clipped nor padded, so entries
        /// outside the section fall outside 0..1; e.g. 0.1 with the range 0.2 to 0.6 becomes -0.25.
        /// </summary>
        private static void RescaleKnots(List<LocalReferenceRailInfo> referenceRailInfos, double parametricFrom,
                                         double parametricTo)
        {
            // rescale parametric values from [parametricFrom, pramatricTo] to [0, 1]

            int n = referenceRailInfos.Count;
            if (n == 0)
                throw new ArgumentException("no reference rail data given");

            double paramDiff = parametricTo - parametricFrom;
            for (int index = 0; index < n; index++)
            {
                LocalReferenceRailInfo item = referenceRailInfos[index];
                double paramNew = (item.ParametricLocation - parametricFrom) / paramDiff;
                var newItem = new LocalReferenceRailInfo(paramNew, item.HeightReferenceRail, item.PositionReferenceRail);
                referenceRailInfos[index] = newItem;
            }
        }
    }
}
