/*
 * Builds an immutable picked reference point from one of three sources: a checkerboard detection,
 * a plane tool or stored graphics. Each source pairs a display object with the target coordinate,
 * its offsets and a detection confidence. Every factory goes through the private constructor,
 * which projects the coordinate onto the given track to fill the station and the lateral and
 * height offset to the track center. A missing tool, plane or track never throws; it yields the
 * Undefined instance or NaN values. Only the stored-checkerboard restore throws.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core.CheckerboardFinder;
using Brimeto.Rw.GedoScan2.IO.CheckerBoard;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.CheckerBoard;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.PlaneDetectionTool;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint
{
    public readonly struct SelectedLocalPoint
    {

        public static SelectedLocalPoint Undefined =>
            new(null, new LocalPointWithTarget(Point3D.Undefined, new CoordinateOffset(double.NaN, double.NaN)),
                double.NaN, null);

        public IOpenGlObject DrawingInfo { get; }

        public LocalPointWithTarget LocalPoint { get; }

        public double DetectionConfidence { get; }

        /// <summary>
        /// A point is undefined only when it has neither a display object nor a defined local
        /// point, so a restored point with valid coordinates but no stored graphics still counts as
        /// defined.
        /// </summary>
        public bool IsUndefined => DrawingInfo == null && LocalPoint.IsUndefined;

        public double InternalStation { get; }

        public CoordinateOffset TrackOffset { get; }

        public double TrackOffsetLateral => TrackOffset.Lateral;

        public double TrackOffsetHeight => TrackOffset.Height;

        public static SelectedLocalPoint CreateFrom(CheckerBoardDetectionTool tool)
        {
            var checkerBoard = tool?.CheckerBoard;
            if (checkerBoard == null)
            {
                return Undefined;
            }

            var glObject = new CheckerBoardOpenGl(checkerBoard);
            // The board's thickness becomes the lateral offset and its height the height offset,
            // and the detector's correspondence becomes the confidence.
            CoordinateOffset targetOffset = new(checkerBoard.TargetThickness, checkerBoard.TargetHeight);
            LocalPointWithTarget localPoint = new(checkerBoard.Target, targetOffset);
            var track = tool.CurrentTrack;

            return new(glObject, localPoint, checkerBoard.Correspondence, track);
        }

        public static SelectedLocalPoint CreateFrom(PlaneToolViewModel tool)
        {
            var newPlane = tool?.PlaneHandler?.Plane;
            var settings = tool?.PlaneHandler?.Settings;
            if (newPlane == null || settings == null)
                return Undefined;

            var glObject = tool.PlaneObject;
            // The coordinate is the already offset Target, while the stored offsets are the raw
            // settings values, and plane points always get confidence 1.0.
            var rawTarget = new CoordinateOffset(settings.TargetLateralFieldValue, settings.TargetHeightFieldValue);
            var localPoint = new LocalPointWithTarget(tool.Target, rawTarget);
            var track = tool.PlaneHandler.CurrentTrack;

            return new(glObject, localPoint, 1.0, track);
        }

        public static SelectedLocalPoint RestoreFrom(string ptNo, LocalPointWithTarget rp,
            System.Collections.Generic.Dictionary<string, StoredPointGraphics> storedCheckerboards, BSplineTrack track)
        {
            // Stored graphics are looked up by point number; without a match, the point has no
            // display object and a confidence of 1.
            if (storedCheckerboards != null && storedCheckerboards.TryGetValue(ptNo, out var obj))
            {
                IOpenGlObject glObject = !obj.IsCheckerBoard
                    ? PlaneOpenGl.FromStorable(obj)
                    : new CheckerBoardOpenGl(obj);

                return new(glObject, rp, obj.Confidence, track);
            }

            return new(null, rp, 1, track);
        }

        public static SelectedLocalPoint RestoreFrom(StoredPointGraphics storedObj, BSplineTrack track)
        {
            ArgumentNullException.ThrowIfNull(storedObj);

            // Only checkerboard records are accepted, because the reconstruction below reads their
            // front, back and center target points.
            if (!storedObj.IsCheckerBoard)
                throw new InvalidOperationException();

            var coord = storedObj.TargetFront;
            var lateral = Point3D.Distance(storedObj.Center, storedObj.TargetBack);
            // The height takes the sign of back Z minus front Z; for example, front Z 0.0 and back
            // Z 0.1 at a distance of 0.1 give +0.1, and equal Z values give zero.
            var height = Point3D.Distance(storedObj.TargetFront, storedObj.TargetBack)
                         * Math.Sign(storedObj.TargetBack.Z - storedObj.TargetFront.Z);
            var offset = new CoordinateOffset(lateral, height);
            var localPoint = new LocalPointWithTarget(coord, offset);

            return new(new CheckerBoardOpenGl(storedObj), localPoint,
                storedObj.Confidence,
                track);
        }

        private SelectedLocalPoint(IOpenGlObject drawingInfo, LocalPointWithTarget target, double confidence, BSplineTrack track)
        {
            DrawingInfo = drawingInfo;
            LocalPoint = target;
            DetectionConfidence = confidence;

            // If the track is null or the projection fails, the station and both track offsets
            // become NaN instead of throwing.
            if (track != null && track.TryProject(true, target.Coordinate, true, out ITrackProjectionResult projection))
            {
                InternalStation = projection.InternalStation;
                TrackOffset = projection.MeasureOffsetToCenter(true, true);
            }
            else
            {
                InternalStation = double.NaN;
                TrackOffset = new CoordinateOffset(double.NaN, double.NaN);
            }
        }

        public override string ToString()
        {
            // Invariant culture keeps a dot as the decimal separator, so a station of 12.3456
            // prints as 12.346m and a missing station as NaNm.
            return string.Format(CultureInfo.InvariantCulture, "{0} at {1:F3}m",
                LocalPoint.Coordinate, InternalStation);
        }
    }
}
