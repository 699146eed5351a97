/*
 * Wraps an OverheadLinePoint together with its offset from the track axis and the track info for
 * its position, so that a list can bind to the point's number, type, offsets and stations. Only
 * PointNumber writes through to the wrapped point. Every other value is read from the point, the
 * offset or the track info each time it is accessed. The offset is fixed at construction. The two
 * internal methods turn the point into deviation chart points placed at its internal station.
 */
using System;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis
{
    /// <summary> Represents a ViewModel for overhead line track points </summary>
    public class OverheadLineTrackPoint
    {
        /// <summary> Reference to the track info </summary>
        private readonly ITrackInfo _trackInfo;

        /// <summary> The wrapped track point </summary>
        private OverheadLinePoint _point;

        /// <summary> Creates a ViewModel from a overhead line track point </summary>
        /// <param name="offset"> Offset to horizontal axis </param>
        /// <param name="trackInfo"> Track info </param>
        /// <param name="point"> Overhead line track point </param>
        public OverheadLineTrackPoint(CoordinateOffset offset, ITrackInfo trackInfo, OverheadLinePoint point)
        {
            Offset = offset;

            _point = point;
            _trackInfo = trackInfo;
        }

        /// <summary> Returns the overhead line track point </summary>
        public OverheadLinePoint Point => _point;

        /// <summary> Get or sets the point number </summary>
        public string PointNumber {
            get { return _point.PointNumber; }
            // The setter writes into the wrapped OverheadLinePoint itself, so every holder of that
            // point sees the new number.
            set { _point.PointNumber = value; }
        }

        /// <summary> Returns the coordinate of the track point </summary>
        public Point3D Coordinate => Point.Coordinate;

        /// <summary> Returns the type of the track point </summary>
        public OverheadLinePointType Type => Point.Type;

        /// <summary> Returns the offset of the track point </summary>
        public CoordinateOffset Offset { get; }

        /// <summary> Returns the Offset Q of the track point </summary>
        public double OffsetLateral => Offset.Lateral;

        /// <summary> Returns the Offset H of the track point </summary>
        public double OffsetHeight => Offset.Height;

        /// <summary> Returns the station of the track point on local track axis </summary>
        public double LocalStation => _trackInfo.LocalStation;

        /// <summary> Returns the station of the track point on internal track axis </summary>
        public double InternalStation => _trackInfo.InternalStation;

        /// <summary> Returns the station of the track point on a global track axis </summary>
        public Station GlobalStation => _trackInfo.GlobalStation;

        /// <summary>
        /// Places the point at InternalStation with its lateral offset multiplied by scale. For
        /// example, an offset of 0.012 with a scale of 1000 gives 12. GlobalStation is carried
        /// along unchanged.
        /// </summary>
        internal OverheadLineDeviationDataPoint ToLateralDataPoint(double scale)
            => new OverheadLineDeviationDataPoint(InternalStation, scale * Offset.Lateral, GlobalStation);
        /// <summary>
        /// Same as the lateral version, but it scales the height offset.
        /// </summary>
        internal OverheadLineDeviationDataPoint ToHeightDataPoint(double scale)
            => new OverheadLineDeviationDataPoint(InternalStation, scale * Offset.Height, GlobalStation);
    }
}
