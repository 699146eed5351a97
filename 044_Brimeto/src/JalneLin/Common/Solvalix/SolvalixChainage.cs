/*
 * Rebuilds a track's chainage so that its stations follow reference points measured along a rail
 * instead of the centre line. The reference points are validated in order, clamped to or dropped
 * from the track's local station range, and handed to GenerateChainageLineData. That method
 * samples the centre line between consecutive points every 1.0 of local station. It measures the
 * distance along the chosen rail in fine steps and maps the accumulated length linearly onto the
 * two points' driving-edge stations, adding the measured length before the first and after the
 * last point. The resulting centre points and stations form a new ChainageLine, which the other
 * methods wrap into a track or an alignment.
 */
namespace JalneLin.Common.Solvalix
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Brimeto.Rw.JalneLin;
    using Brimeto.Rw.Core;
    using Brimeto.Rw.Core.Interpolation.Functions;
    using Brimeto.Rw.Core.Track;
    using Brimeto.Rw.Core.Track.Chainage;
    using Brimeto.Rw.Core.Track.Geometry;
    using Brimeto.Rw.Core.Track.Metadata.IntervalData;
    using Brimeto.Rw.Core.Utils;
    using Brimeto.Rw.Core.VectorMath;

    /// <summary>
    /// Calculates an Solvalix specific chainage representation.
    /// </summary>
    public static class SolvalixChainage
    {
        /// <summary>
        /// Spacing of the centre-line samples that become chainage points; each gap between two
        /// samples is measured along the rail with the finer step below.
        /// </summary>
        private const double ChainagePointsResolution = 1.0; // aka interval width

        /// <summary>
        /// Chord step along the rail, so each 1.0 sample gap is measured from about 25 short
        /// straight chords.
        /// </summary>
        private const double RailLengthCalculationStepSize = 0.04; // for length of driving edge

        /// <summary>
        /// A gap smaller than this between the first or last reference point and the track end gets
        /// no lead-in or tail segment.
        /// </summary>
        private const double StartEndTolerance = 0.001;

        /// <summary>
        /// Converts the track center line into a locally distorted representation
        /// </summary>
        /// <param name="alignment">The alignment</param>
        /// <param name="solvalixLandXmlRefPointData">The reference point data</param>
        /// <returns>alignment with converted chainage</returns>
        public static Alignment ConvertToSolvalixChainage(Alignment alignment, IList<SolvalixReferenceRailData> solvalixLandXmlRefPointData)
        {
            // Only manually typed tracks with no kilometre horizontal file are converted; anything
            // else throws ApplicationException.
            if (alignment.TrackType != TrackType.Manually || !string.IsNullOrEmpty(alignment.HorAlignmentKmFile))
            {
                throw new ApplicationException();
            }

            BSplineTrack convertedBaseline = ConvertToSolvalixChainage(alignment.GetBSplineTrack(), solvalixLandXmlRefPointData);

            // The new alignment keeps the original file paths and precamber data and takes the
            // converted track in place of the original one.
            return new Alignment(
                convertedBaseline,
                alignment.TrackType,
                alignment.HorAlignmentFile,
                alignment.HorAlignmentKmFile,
                alignment.VertAlignmentFile,
                false,
                alignment.CantAlignmentFile,
                false,
                alignment.GaugeExtensionFile,
                false,
                alignment.PrecamberFile,
                alignment.Precamber);
        }

        /// <summary>
        /// Converts the track center line into a locally distorted representation
        /// </summary>
        /// <param name="track">The track</param>
        /// <param name="solvalixLandXmlRefPointData">The reference point data</param>
        /// <returns>track with converted chainage</returns>
        public static BSplineTrack ConvertToSolvalixChainage(BSplineTrack track, IList<SolvalixReferenceRailData> solvalixLandXmlRefPointData)
        {
            ChainageLine chainageLine = CreateSolvalixDrivingEdgeChainageLine(track, solvalixLandXmlRefPointData);
            // Local geometry and metadata are reused as they are; only the chainage line is
            // replaced.
            return new BSplineTrack(track.LocalTrack, chainageLine, track.Metadata);
        }
        /// <summary>
        /// Converts the track center line into a locally distorted representation
        /// </summary>
        /// <param name="track">data from chainage module</param>
        /// <param name="solvalixLandXmlRefPointData">reference point data</param>
        /// <returns>driving edge (foot of rail) chainage</returns>
        public static ChainageLine CreateSolvalixDrivingEdgeChainageLine(BSplineTrack track, IList<SolvalixReferenceRailData> solvalixLandXmlRefPointData)
        {
            if (track == null)
            {
                throw new ArgumentNullException("track");
            }

            if (solvalixLandXmlRefPointData == null)
            {
                throw new ArgumentNullException("solvalixLandXmlRefPointData");
            }

            ChainageLine originalChainageLine = track.ChainageLine;
            // Tracks that carry station equations are refused with NotSupportedException.
            if (originalChainageLine.HasStationEquations)
            {
                throw new NotSupportedException(originalChainageLine.ToString());
            }

            LocalBSplineTrack localTrack = track.LocalTrack;

            double local0 = localTrack.LocalBeginStation,
                local1 = localTrack.LocalEndStation;

            var validItems = new List<SolvalixReferenceRailData>(solvalixLandXmlRefPointData.Count);
            foreach (SolvalixReferenceRailData item in solvalixLandXmlRefPointData)
            {
                // Each item is checked against the last accepted item, not the last input item, so
                // a dropped out-of-range point takes no part in the ordering check.
                SolvalixReferenceRailData previous = validItems.Count > 0 ? validItems[validItems.Count - 1] : null;
                item.Validate(previous);

                SolvalixReferenceRailData processedItem;
                // Points inside the local range are kept. Points up to LocalStationTolerance
                // outside are moved onto the range end, and points further out are dropped.
                if (item.TryClamp(local0, local1, out processedItem))
                {
                    validItems.Add(processedItem);
                }
            }

            // Thrown when every reference point lies outside the track, so no chainage can be
            // built.
            if (validItems.Count == 0)
            {
                throw new InvalidDataException("local chainage does not match given track");
            }

            List<Point3D> points;
            List<double> pointInternalStations;
            GenerateChainageLineData(localTrack, validItems, out points, out pointInternalStations);

            // Holds the first and last of the newly computed stations.
            double[] pointInternalStationsArr = new[]
            {
                pointInternalStations[0],
                pointInternalStations[pointInternalStations.Count - 1]
            };

            double[] computationStationsArr = new double[2];

            return new ChainageLine(points, pointInternalStations, pointInternalStationsArr, computationStationsArr, (IEnumerable<HorizontalTrackElement>)null);
        }

        private static void GenerateChainageLineData(LocalBSplineTrack localTrack,
            List<SolvalixReferenceRailData> validItems,
            out List<Point3D> points,
            out List<double> pointInternalStations)
        {
            var segment = new List<ChainagePointWithLength>();

            points = new List<Point3D>();
            pointInternalStations = new List<double>();

            Func<ILocalTrackInfo, Point3D> railSelector;

            double local0 = localTrack.LocalBeginStation;

            SolvalixReferenceRailData item0;
            item0 = validItems[0];

            // Lead-in when the first point starts later than the track. E.g. the point is at local
            // 10.0 with driving-edge station 1000.0, and the rail measures 10.05 from the track
            // start: the start gets 989.95, and samples are spread linearly from 989.95 to 1000.0.
            if (item0.LocalStation > local0 + StartEndTolerance)
            {
                railSelector = GetRailSelector(item0);

                segment.AddRange(GenerateRelativeSegment(localTrack, local0, item0.LocalStation, railSelector));

                double fullLength = segment[segment.Count - 1].RelativeLength;

                double drivingEdge0 = item0.DrivingEdgeStation - fullLength;
                ConvertRelativeSegmentToChainageData(segment, drivingEdge0, item0.DrivingEdgeStation, points, pointInternalStations);
            }

            for (int i = 1; i < validItems.Count; i++)
            {
                SolvalixReferenceRailData item1 = validItems[i];

                // The rail is chosen by the point at the start of each segment, so a change of
                // reference rail takes effect from the point where it is given.
                railSelector = GetRailSelector(item0);

                segment.Clear();
                segment.AddRange(GenerateRelativeSegment(localTrack, item0.LocalStation, item1.LocalStation, railSelector));

                // The measured rail length is stretched onto the difference of the two
                // driving-edge stations. E.g. 100.2 measured between stations 0.0 and 100.0 gives
                // a sample at 50.1 the station 50.0.
                ConvertRelativeSegmentToChainageData(segment, item0.DrivingEdgeStation, item1.DrivingEdgeStation, points, pointInternalStations);

                item0 = item1;
            }

            double local1 = localTrack.LocalEndStation;
            // Tail when the last point ends before the track; stations continue past it by the
            // measured rail length, mirroring the lead-in.
            if (item0.LocalStation < local1 - StartEndTolerance)
            {
                railSelector = GetRailSelector(item0);

                segment.Clear();
                segment.AddRange(GenerateRelativeSegment(localTrack, item0.LocalStation, local1, railSelector));

                double fullLength = segment[segment.Count - 1].RelativeLength;

                double drivingEdge1 = item0.DrivingEdgeStation + fullLength;
                ConvertRelativeSegmentToChainageData(segment,
                    item0.DrivingEdgeStation,
                    drivingEdge1,
                    points,
                    pointInternalStations);
            }
        }

        private static IEnumerable<ChainagePointWithLength> GenerateRelativeSegment(LocalBSplineTrack localTrack,
            double local0,
            double local1,
            Func<ILocalTrackInfo, Point3D> railSelector)
        {
            ILocalTrackInfo previous = null;
            double length = 0.0;

            // Samples are produced lazily while AddRange enumerates them. The first sample carries
            // length 0, and each later one carries the running rail length from local0.
            foreach (double localStation in DoubleRange.Uniform(local0, local1, ChainagePointsResolution))
            {
                // evaluate center line
                ILocalTrackInfo current = localTrack.EvaluateAtLocalStation(localStation);

                if (previous != null)
                {
                    length += LengthOfDrivingEdge(localTrack,
                        previous.LocalStation,
                        current.LocalStation,
                        railSelector);
                }

                // The stored point is the track centre, while the length is measured along the
                // rail, so centre points receive rail-based stations.
                yield return new ChainagePointWithLength(length, current.TrackCenter);

                previous = current;
            }
        }

        private static void ConvertRelativeSegmentToChainageData(List<ChainagePointWithLength> segment,
            double drivingEdgeStation0,
            double drivingEdgeStation1,
            List<Point3D> points,
            List<double> pointInternalStations)
        {
            int count = segment.Count;

            double relative0 = segment[0].RelativeLength;
            double relative1 = segment[count - 1].RelativeLength;

            // When points already exist, the first sample is skipped, because it lies at the same
            // local station as the last point of the previous segment.
            int i = points.Count == 0 ? 0 : 1;
            for (int k = segment.Count; i < k; i++)
            {
                var point = segment[i];
                double drivingEdge = LinearInterpolation.Interpolate(point.RelativeLength,
                    relative0,
                    relative1,
                    drivingEdgeStation0,
                    drivingEdgeStation1);

                points.Add(point.Point);
                pointInternalStations.Add(drivingEdge);
            }
        }

        private static Func<ILocalTrackInfo, Point3D> GetRailSelector(SolvalixReferenceRailData item)
        {
            switch (item.PositionReferenceRail)
            {
                case Side.Left:
                    // Left and right both use the inner edge of the rail, as returned by the
                    // track info.
                    return ti => ti.LeftRailAtInnerEdge;
                case Side.Right:
                    return ti => ti.RightRailAtInnerEdge;
                case Side.Unknown:
                default:
                    // Any other side throws, with the reference point's text in the message.
                    throw new InvalidDataException(item.ToString());
            }
        }

        private static double LengthOfDrivingEdge(LocalBSplineTrack localTrack,
            double local0,
            double local1,
            Func<ILocalTrackInfo, Point3D> railSelector)
        {
            double result = 0.0;
            ILocalTrackInfo previous = null;

            foreach (double localStation in DoubleRange.Uniform(local0, local1, RailLengthCalculationStepSize))
            {
                // evaluate center line
                ILocalTrackInfo current = localTrack.EvaluateAtLocalStation(localStation);

                if (previous != null)
                {
                    // Distance2D is used, so height differences between rail points add nothing to
                    // the length.
                    result += Point3D.Distance2D(railSelector(previous), railSelector(current));
                }

                previous = current;
            }

            return result;
        }
    }
}
