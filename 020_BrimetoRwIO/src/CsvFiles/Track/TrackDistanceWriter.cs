/*
 * Builds a track-to-track distance report between a compared track and a reference track. The
 * constructor writes the report banner straight away. InitializeWriter supplies the functions that
 * pick the left-rail, mid and right-rail points from a track evaluation, and it must be called
 * before WriteTrack, which calls all three for every sample. WriteTrack samples the range the two
 * tracks share, turns each sample into a TrackDistanceObject of axis and nearest-rail offsets
 * measured on the reference track, and passes the list to WriteParameter and WriteTrack(list).
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.CsvFiles.Track
{
    public partial class TrackDistanceWriter : CsvStreamWriter
    {
        private readonly NumberFormatInfo _nf;
        private readonly UnitDisplayStyle _large;
        private readonly UnitDisplayStyle _small;
        /// <summary>
        /// Both flags are passed to every projection and to the shared-range search, so all samples
        /// are computed in the same mode.
        /// </summary>
        private const bool IndirectCalculation = true;
        private const bool PerpendicularToGradient = true;

        private readonly GlobalStationFormat _globalStationFormat;

        public TrackDistanceWriter(string referenceTrack, string referenceTrackType, string comparedTrack, string comparedTrackType, string project, string filename,
            UnitDisplayStyle large, UnitDisplayStyle small, char columnSeparator, NumberFormatInfo nf, GlobalStationFormat globalStationFormat) : base(filename)
        {
            _large = large;
            _small = small;
            _nf = nf;
            _globalStationFormat = globalStationFormat;
            this.FieldSeparator = columnSeparator;
            WriteHeader(referenceTrack, referenceTrackType, comparedTrack, comparedTrackType, project);
        }

        private Func<ITrackInfo, Point3D> _leftRailFunc;
        private Func<ITrackInfo, Point3D> _midPointFunc;
        private Func<ITrackInfo, Point3D> _rightRailFunc;
        
        /// <summary>
        /// Stores the point selectors; calling it again replaces them for later WriteTrack calls.
        /// </summary>
        public void InitializeWriter(Func<ITrackInfo, Point3D> leftRailFunc, Func<ITrackInfo, Point3D> midPointFunc, Func<ITrackInfo, Point3D> rightRailFunc)
        {
            _leftRailFunc = leftRailFunc;
            _midPointFunc = midPointFunc;
            _rightRailFunc = rightRailFunc;
        }
        
        public void WriteTrack(BSplineTrack referenceTrack, BSplineTrack comparedTrack, double stepSize)
        {
            if (referenceTrack == null)
                throw new ArgumentNullException("referenceTrack");

            if (comparedTrack == null)
                throw new ArgumentNullException("comparedTrack");

            ITrackInfo beginTrackInfo;
            ITrackInfo endTrackInfo;
            // Sampling is limited to the range where both tracks overlap. That range is given as
            // evaluations on the compared track, so every station below is a compared-track
            // internal station.
            comparedTrack.GetSharedRange(referenceTrack, IndirectCalculation, PerpendicularToGradient, out beginTrackInfo, out endTrackInfo);

            int multipleOfStep = 1;
            double beginInternalStation = beginTrackInfo.InternalStation;
            double endInternalStation = endTrackInfo.InternalStation;
            List<TrackDistanceObject> list = new List<TrackDistanceObject>();
            var tdo = this.GetTrackDistanceObject(referenceTrack, beginTrackInfo);
            if (tdo != null)
                list.Add(tdo);

            // Each station is begin plus a whole multiple of the step rather than a running sum,
            // so rounding does not build up. With begin 100, end 125 and step 10 the rows are 100,
            // 110 and 120, then 125 from the end evaluation. The strict < keeps a step that lands
            // exactly on the end from being written twice.
            for (double station = beginInternalStation + multipleOfStep * stepSize; station < endInternalStation; multipleOfStep++, station = beginInternalStation + multipleOfStep * stepSize)
            {
                tdo = this.GetTrackDistanceObject(referenceTrack, comparedTrack.EvaluateAtInternalStation(station));
                // Samples that can't be projected onto the reference track come back null and are
                // dropped, so the list can have gaps or be empty.
                if (tdo != null)
                    list.Add(tdo);
            }

            // Make sure the last point is on the edge or just inside
            tdo = this.GetTrackDistanceObject(referenceTrack, endTrackInfo);
            if (tdo != null)
                list.Add(tdo);

            this.WriteParameter(list);
            this.WriteTrack(list);
        }


        private TrackDistanceObject GetTrackDistanceObject(BSplineTrack referenceTrack, ITrackInfo comparedTrackInfo)
        {
            var distanceTo3DLeftRail = _leftRailFunc(comparedTrackInfo);
            var distanceTo2DMidPoint = _midPointFunc(comparedTrackInfo);
            var distanceTo3DRightRail = _rightRailFunc(comparedTrackInfo);

            ITrackProjectionResult referenceTrackResult;
            // The compared mid point is projected onto the reference track; without a projection
            // there is no reference station, and the sample is skipped.
            if (!referenceTrack.TryProject(IndirectCalculation, distanceTo2DMidPoint, PerpendicularToGradient, out referenceTrackResult))
                return null;

            // A positive dot product of the forward directions means both tracks run the same way,
            // which decides below which compared rail faces the reference track.
            var isSameDirection = Vector3D.DotProduct(referenceTrackResult.DirectionForward, comparedTrackInfo.DirectionForward) > 0.0;

            var middle = _midPointFunc(referenceTrackResult);
            var trackStation = referenceTrackResult.GlobalStation;
            // The reference track's mid point at the projected station is measured against the
            // projection result twice, with true and then false as the last argument, giving the
            // canted and non-canted axis offsets.
            var middleOffsetCanted = referenceTrackResult.MeasureOffset(middle, IndirectCalculation, true);
            var middleOffsetNonCanted = referenceTrackResult.MeasureOffset(middle, IndirectCalculation, false);

            // The sign of the non-canted lateral offset tells which side the tracks lie on, and it
            // chooses the rails compared below.
            var leanSideRailToTrack = middleOffsetNonCanted.Lateral > 0.0;
            ITrackProjectionResult nearestRailTrackResult;

            // With the same direction, a positive lateral uses the compared left rail and any
            // other lateral the right rail. Opposite directions swap these, because the compared
            // track's left and right are mirrored against the reference.
            var right2RightR = (leanSideRailToTrack == isSameDirection)
                                ? referenceTrack.TryProject(IndirectCalculation, distanceTo3DLeftRail, PerpendicularToGradient, out nearestRailTrackResult)
                                : referenceTrack.TryProject(IndirectCalculation, distanceTo3DRightRail, PerpendicularToGradient, out nearestRailTrackResult);
            if (!right2RightR)
                return null;

            // On the reference track the right rail is taken when the lateral is positive,
            // otherwise the left. Its offset is measured from the compared rail's projection
            // result in both modes.
            var nearestRail = leanSideRailToTrack ? _rightRailFunc(nearestRailTrackResult) : _leftRailFunc(nearestRailTrackResult);
            var nearestOffsetCanted = nearestRailTrackResult.MeasureOffset(nearestRail, IndirectCalculation, true);
            var nearestOffsetNonCanted = nearestRailTrackResult.MeasureOffset(nearestRail, IndirectCalculation, false);

            return new TrackDistanceObject
            {
                ReferenceTrackStation = trackStation,
                
                MiddleOffsetCanted = middleOffsetCanted,
                MiddleOffsetNonCanted = middleOffsetNonCanted,
                
                NearestOffsetCanted = nearestOffsetCanted,
                NearestOffsetNonCanted = nearestOffsetNonCanted
            };
        }

        /// <summary>
        /// Holds one report row: the reference station plus the axis-to-axis and nearest
        /// rail-to-rail offsets, each canted and non-canted.
        /// </summary>
        private class TrackDistanceObject
        {
            public Station ReferenceTrackStation { get; set; }
            
            public CoordinateOffset MiddleOffsetCanted { get; set; }
            public CoordinateOffset MiddleOffsetNonCanted { get; set; }
            
            public CoordinateOffset NearestOffsetCanted { get; set; }
            public CoordinateOffset NearestOffsetNonCanted { get; set; }
        }

        private void WriteHeader(string referenceTrack, string referenceTrackType, string comparedTrack, string comparedTrackType, string project)
        {
            char tab = '\t';
            // The banner rules are 64 characters wide, matching the dashed rules around the data
            // header. The date uses the current culture's short format, not the configured number
            // format.
            this.WriteLine(new string('=', 64));
            this.WriteLine(new string(tab, 4) + "TRACK-TO-TRACK DISTANCES REPORT");
            this.WriteLine(new string('=', 64));
            Write(this.NewLine);
            this.WriteLine("Date:" + new string(tab, 4) + DateTime.Now.ToShortDateString());
            this.WriteLine("Project Name:" + new string(tab, 2) + project);
            this.WriteLine(string.Format("Reference Track:{0}{1} ({2})", tab, referenceTrack, referenceTrackType));
            this.WriteLine("Compared Track:" + new string(tab, 2) + comparedTrack + " (" + comparedTrackType + ")");
            Write(this.NewLine);
        }

        private void WriteDataHeader()
        {
            var large = "[" + _large.Unit.Symbol() + "]";
            var small = "[" + _small.Unit.Symbol() + "]";

            // Chainage columns use the large unit and all offsets use the small unit. The order
            // follows TrackDistanceObject: reference station, then axis offsets, then nearest-rail
            // offsets.
            string[] headers = new string[]
			{
				"Reference Track Chainage" + large, "Reference Track ChainageFormat", "Reference Track FormattedChainage" + large, 
				"Axis-To-Axis Lateral(Canted)" + small, "Axis-To-Axis Height(Canted)" + small, 
                "Axis-To-Axis Lateral(Non-Canted)" + small, "Axis-To-Axis Height(Non-Canted)" + small, 
				"Nearest Rail-To-Rail Lateral(Canted)" + small, "Nearest Rail-To-Rail Height(Canted)" + small, 
				"Nearest Rail-To-Rail Lateral(Non-Canted)" + small,  "Nearest Rail-To-Rail Height(Non-Canted)" + small
			};

            this.WriteLine(new string('-', 64));
            this.WriteFields(headers);
            this.WriteLine(new string('-', 64));
        }
    }
}
