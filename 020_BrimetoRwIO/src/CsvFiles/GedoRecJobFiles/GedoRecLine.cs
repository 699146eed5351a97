/*
 * Represents one measured line of at least two line points and turns it into track data. The last
 * point supplies the line-wide values: settings, fixed side, prism adapter, prism constant and
 * target height. Setting the prism constant or the target height writes the new value to every
 * point. CreateTrackData sorts the points, reduces the prism positions to track-centre data and
 * adds running length. The enumeration method reports each point's distance and its angles
 * relative to the direction from the first point to the last.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Core.Track.Prism;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles.Intern;
using Brimeto.Rw.IO.GedoRecTrackData;

namespace Brimeto.Rw.IO.CsvFiles.GedoRecJobFiles
{
    public class GedoRecLine
    {
        private readonly GedoRecJobTrolleySettings _trolleySettings;
        private readonly GedoRecLinePoint[] _points;

        internal GedoRecLine(string lineName, GedoRecLinePoint[] points)
        {
            if (points == null || points.Length < 2) throw new ArgumentException("not enough points to create a line (min=2)");

            LineName = lineName;

            // The last point decides the trolley settings for the whole line.
            _trolleySettings = points[points.Length - 1].TrolleySettings;
            if (_trolleySettings == null) throw new ArgumentException("no trolley settings");
            _points = points;
        }

        public string LineName { get; }
        public int PointCount => _points.Length;

        public double ReferenceGauge => _trolleySettings.RefGauge;

        public double CantBase => _trolleySettings.CantBase;

        /// <summary>
        /// Fixed Trolley/Wheel Set Position for this line.
        /// </summary>
        public Side FixedSide => _points[PointCount - 1].FixedSide;

        /// <summary>
        /// Position of the Prism Adapter in the 'Line Point' measurement record.
        /// </summary>
        public PrismAdapter PrismAdapter => _points[PointCount - 1].PrismAdapter;

        /// <summary>
        /// Setting this writes every point, and each point recomputes its prism centre, so lengths,
        /// directions and track data change afterwards.
        /// </summary>
        public double PrismConstant
        {
            get => _points[PointCount - 1].TotalStationMeasurement.PrismConstant;
            set
            {
                for (int i = 0; i < PointCount; i++)
                    _points[i].TotalStationMeasurement.PrismConstant = value;
            }
        }

        /// <summary>
        /// Writes every point; unlike PrismConstant, it does not recompute any prism centre.
        /// </summary>
        public double TargetHeight
        {
            get => _points[PointCount - 1].TotalStationMeasurement.TargetHeight;
            set
            {
                for (int i = 0; i < PointCount; i++)
                    _points[i].TotalStationMeasurement.TargetHeight = value;
            }
        }

        public Vector2D PrismPosition => _points[PointCount - 1].GetPrismPosition();

        /// <summary>
        /// Sum of straight distances between consecutive prism centres in stored file order; e.g.
        /// centres at 0, 3 and 7 m along a straight give 7 m.
        /// </summary>
        public double EstimateLength()
        {
            var length = 0.0;
            var lastPt = _points[0].TotalStationMeasurement.PrismCenter;

            for (int i = 1; i < PointCount; i++)
            {
                var thisPt = _points[i].TotalStationMeasurement.PrismCenter;
                length += lastPt.Distance(thisPt);
                lastPt = thisPt;
            }
            return length;
        }

        public RecTrackData CreateTrackData()
        {
            if (FixedSide == Side.Unknown)
                throw new InvalidOperationException("Fixed Trolley Side is unknown");

            var fixedLeftSide = FixedSide == Side.Left;
            // True when the prism sits on the fixed side: fixed left with adapter Left, or fixed
            // right with adapter Right. A centre adapter always gives false.
            var prismLeftSide = fixedLeftSide ? PrismAdapter == PrismAdapter.Left : PrismAdapter == PrismAdapter.Right;
            var gauge = ReferenceGauge;
            var cant = CantBase;
            var targetRW = PrismPosition;

            // Points are ordered by prism X before reduction, so output rows follow X and not file
            // order.
            var sortedPts = _points.OrderBy(s => s.TotalStationMeasurement.PrismCenter.X).ToList();

            // Each reduced info is read later at the same index as its sorted point.
            var infos = new PrismReduction(sortedPts.Select(s => s.ToPrismDataPoint()).ToList()
                , prismLeftSide, targetRW, fixedLeftSide, gauge, cant, PrismReduction.GaugeCorrectionMode.None).GetAllTrackInfos();

            var data = new RecTrackData(gauge, cant, LineName);

            // Running length along the track centres is 0 for the first row and then cumulative;
            // e.g. centres 2 m and then 3 m apart give 0, 2 and 5.
            var estLength = 0.0;
            ILocalTrackInfo last = null;

            for (int i = 0; i < sortedPts.Count; i++)
            {
                var pt = sortedPts[i];
                var info = infos[i];
                var trackCenter = info.TrackCenter;

                if (last != null)
                    estLength += last.TrackCenter.Distance(trackCenter);

                last = info;

                // The point's height-reference side and its opposite fill the two side columns of
                // the row.
                var row = new RecTrackDataRow(
                     pt.PtNo
                    , pt.Code
                    , trackCenter.X
                    , trackCenter.Y
                    , trackCenter.Z
                    , info.Gauge
                    , info.Inclination
                    , estLength
                    , pt.HeightRef
                    , pt.HeightRef.Opposite());

                data.Add(row);
            }

            return data;
        }

        /// <summary>
        /// Adds each point's station location unless one within tolerance is already in the list;
        /// null points or null measurements are passed over.
        /// </summary>
        internal void GatherDistinctTotalStationPoints(IList<Point3D> totalStations, double tolerance)
        {
            foreach (GedoRecLinePoint pt in _points)
                pt?.TotalStationMeasurement?.GatherDistinctTotalStationPoints(totalStations, tolerance);
        }

        /// <summary>
        /// Lazy: the check for identical endpoints runs only when enumeration starts, not when the
        /// method is called.
        /// </summary>
        public IEnumerable<GedoRecLineMeasurmentInfo> EnumerateMeasuredDistancesAndRelativeAngles()
        {
            var cnt = _points.Length;
            if (cnt < 2) yield break;

            var first = _points[0].TotalStationMeasurement.PrismCenter;
            var last = _points[cnt - 1].TotalStationMeasurement.PrismCenter;

            // One direction, from the first prism centre to the last, is shared by all points.
            var direction = new Vector3D(first, last);
            if (direction.SquaredLength() <= 0)
                throw new InvalidDataException("first and last line point are identical!");

            foreach (var pt in _points)
                yield return GedoRecLineMeasurmentInfo.Create(pt, direction);
        }

        public override string ToString()
        {
            return $"'{LineName}' (n={PointCount} fixedSide={FixedSide} prism@{PrismAdapter} pk={PrismConstant:F3} th={TargetHeight:F3})";
        }
    }
}
