/*
 * Holds the statistics for one reference point, which the point selection lists show and the 3D
 * view draws. The main constructor takes the measured track offsets from the track projection.
 * When a design track projects the point, it also works out the measured-minus-design offsets and
 * their tolerance colours. UpdateStatistics then runs over a whole list: it attaches each point's
 * IMU line statistics, collects odometer scale and rotation samples, and assigns Helmert groups
 * and station group indices. Only after that does it rate every point against the collected mean
 * and deviation, raising property notifications so bound views stay current.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Media;
using log4net;
using SharpGL;
using SharpGL.SceneGraph;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.LocalPoint;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.GedoScan2.Ui.Core;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic
{
    public class PointStatistics : ViewModelBase, IUnitSystemAware, IComparable<PointStatistics>, IOpenGlObject
    {
        private double _targetHeightFieldValue;
        private static readonly ILog Logger = LogManager.GetLogger(nameof(PointStatistics));
        private bool _isActivatedForHelmertCheck = true;
        private bool _isActivated;
        private int _internalStationGroupIndex;
        private Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert.HelmertTransformGroup _helmertGroup;
        private Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert.HelmertTransformGroupPointQuality _helmertQuality;
        private Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.Statistic.Helmert.HelmertBlockPointInfo _helmertBlockInfo;
        protected IMULineStatistics IMUStatistics;
        private bool _showOffsetColumn;
        /// <summary>
        /// One strict threshold, used both for the list brushes and for the 3D label colours: a
        /// difference of exactly 0.02 still counts as within tolerance.
        /// </summary>
        private readonly double _offsetTolerance = 0.02;
        private readonly SolidColorBrush _defaultColor = new (Colors.Black);
        private readonly SolidColorBrush _errorColor = new (Colors.Red);
        private readonly GLColor _offsetToleranceBelowColor = new (0f, 1f, 0f, 255f);
        private readonly GLColor _offsetToleranceReachedColor = new (1f, 0f, 0f, 1f);

        public PointStatistics(double targetHeightFieldValue, string pointId, Point3D refPoint,
            LocalPointWithTarget coordinate, ITrackProjectionResult trackProjection,
            ILocalTrackPlaneProjectionResult scannerProjection,
            double confidence, BSplineTrack designTrack, IOpenGlObject drawingInfo = null,
            bool activated = true)
        {
            // The order matters: CalculateOffset reads ReferencePoint, TrackProjection and
            // TrackMeasured, so these must be assigned before it runs.
            PointId = pointId;
            LocalCoordinate = coordinate.Coordinate;
            ReferencePoint = refPoint;
            TrackProjection = trackProjection;
            ScanProjection = scannerProjection;
            if (trackProjection != null)
            {
                // The measured lateral and height offsets are paired with the projection's
                // internal station, and that station is what CompareTo and ToString use later.
                var measured = trackProjection.MeasureOffsetToCenter(true, true);
                TrackMeasured = new CoordinateOffset3D(measured.Lateral, trackProjection.InternalStation, measured.Height);
            }

            CalculateOffset(designTrack);
            TargetOffset = coordinate.TargetOffset;
            DrawingInfo = drawingInfo;
            DetectionConfidencePercent = confidence * 100;
            _isActivated = activated;
            _targetHeightFieldValue = targetHeightFieldValue;
        }

        /// <summary>
        /// Builds a point with only an id: all offsets are zero, the colours are the defaults and
        /// no offset labels are drawn. Both projections are null, so ScanLocalStation throws for
        /// such a point.
        /// </summary>
        public PointStatistics(string pointId)
        {
            PointId = pointId;
            LocalCoordinate = default(Point3D);
            ReferencePoint = default(Point3D);
            TrackMeasured = default(CoordinateOffset3D);
            TargetOffset = default(CoordinateOffset);
            DrawingInfo = null;
            DetectionConfidencePercent = 0;
            _isActivated = true;
            TrackOffsetLateral = 0;
            TrackOffsetHeight = 0;
            LateralColor = _defaultColor;
            HeightColor = _defaultColor;
            ShowOffsetColumn = false;
        }

        public string PointId { get; protected set; }

        public Point3D LocalCoordinate { get; protected set; }

        public Point3D ReferencePoint { get; protected internal set; }

        public CoordinateOffset3D TrackMeasured { get; protected set; }
        public double TrackInternalStation => TrackMeasured.Station;
        public double TrackMeasuredLateral => TrackMeasured.Lateral;

        public double TrackMeasuredHeight => TrackMeasured.Height;

        public double TrackOffsetLateral { get; private set; }

        public double TrackOffsetHeight { get; private set; }

        public bool ShowOffsetColumn
        {
            get => _showOffsetColumn;
            set
            {
                if (value == _showOffsetColumn) return;
                _showOffsetColumn = value;
                OnPropertyChanged();
            }
        }

        public SolidColorBrush LateralColor { get; private set; }
        public SolidColorBrush HeightColor { get; private set; }

        /// <summary>
        /// Only the sign of the measured lateral decides the side: for example, -0.8 gives Left,
        /// 0.8 gives Right and exactly 0 gives None.
        /// </summary>
        public Side TrackSide => TrackMeasuredLateral < 0d ? Side.Left : TrackMeasuredLateral > 0d ? Side.Right : Side.None;

        public ITrackProjectionResult TrackProjection { get; }

        public ILocalTrackPlaneProjectionResult ScanProjection { get; }

        /// <summary>
        /// Prefers the scanner projection's local station, falls back to the track projection, and
        /// throws when neither is present.
        /// </summary>
        public double ScanLocalStation => ScanProjection?.LocalStation ?? (TrackProjection?.LocalStation ??
                                            throw new InvalidOperationException("no projection available"));

        public CoordinateOffset TargetOffset { get; protected set; }

        public double TargetOffsetLateral => TargetOffset.Lateral;

        public double TargetOffsetHeight => TargetOffset.Height;

        public IOpenGlObject DrawingInfo { get; }

        public double DetectionConfidencePercent { get; }

        public bool IsActivated
        {
            get => _isActivated;
            set
            {
                if (_isActivated == value) return;
                _isActivated = value;
                OnPropertyChanged();
            }
        }

        public bool IsActivatedForHelmertCheck
        {
            get => _isActivatedForHelmertCheck;
            set
            {
                if (_isActivatedForHelmertCheck == value) return;
                _isActivatedForHelmertCheck = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Unlike the other setters, this raises a notification even when the value does not
        /// change.
        /// </summary>
        public int InternalStationGroupIndex
        {
            get => _internalStationGroupIndex;
            set
            {
                _internalStationGroupIndex = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Throws when the service is missing or does not list this point id as a reference point.
        /// The line statistics whose end point is this point are taken, so every IMU value
        /// describes the segment that ends here. When none match, IMUStatistics is null and the IMU
        /// properties below read as 0.
        /// </summary>
        internal void UpdateIMUStatistics(ImuService imuService)
        {
            if (imuService == null
                || !imuService.InputReferencePointList.ReferencePoints.ContainsKey(PointId))
            {
                throw new InvalidOperationException("Imu service not initialized or false fix point list.");
            }

            IMUStatistics = imuService.Statistics?.LineStatistics.FirstOrDefault(p => p.EndPoint.PointNo == PointId);

            OnPropertyChanged(nameof(RotationZ));
            OnPropertyChanged(nameof(RotationX));
            OnPropertyChanged(nameof(OdometerScale));
            OnPropertyChanged(nameof(OdometerError));
            OnPropertyChanged(nameof(ModifiedOdometerLength));
        }

        public double OdometerScale => IMUStatistics?.RefPointOdometerScale ?? 0;

        public double RotationZ => IMUStatistics?.RefPointHorizontalRotation ?? 0;

        public double RotationX => IMUStatistics?.RefPointVerticalRotation ?? 0;

        public double TrueOdometerLength => IMUStatistics == null
            ? 0
            : Math.Abs(IMUStatistics.StartPoint.IMUData.UnmodifiedOdometer - IMUStatistics.EndPoint.IMUData.UnmodifiedOdometer);

        public double ModifiedOdometerLength => IMUStatistics == null
            ? 0
            : Math.Abs(IMUStatistics.StartPoint.IMUData.ModifiedOdometer - IMUStatistics.EndPoint.IMUData.ModifiedOdometer);

        public double OdometerError
        {
            get
            {
                // A scale below 1e-6 means no usable IMU data, so no error is reported.
                if (OdometerScale < 1e-6)
                {
                    return 0;
                }

                var exportMeterDisplayStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.LongDistance);
                // Example: a scale of 0.999 with a conversion factor of 1 gives (1 - 0.999) * 100
                // = 0.1.
                return (1 - OdometerScale) * 100 / exportMeterDisplayStyle.Unit.ConversionFactor();
            }
        }

        public void DetermineErrorState(OnlineStatistics stat)
        {
            // Rates how far a value lies from the mean in standard deviations. For example, with
            // mean 1.000 and std 0.001, the value 1.003 deviates by 0.003, which is above 2.5 std
            // (0.0025) but not above 5 std, so the result is Warning.
            StatisticsPropertyErrorState GetErrorState(double value, double mean, double std)
            {
                var x = Math.Abs(value - mean);
                return x > 5 * std ? StatisticsPropertyErrorState.Error
                    : x > 2.5 * std ? StatisticsPropertyErrorState.Warning
                    : StatisticsPropertyErrorState.None;
            }

            // Without IMU data all three states are reset, so a point cannot keep an outlier
            // rating from an earlier run.
            if (IMUStatistics == null)
            {
                OdometerState = StatisticsPropertyErrorState.None;
                RotationXState = StatisticsPropertyErrorState.None;
                RotationZState = StatisticsPropertyErrorState.None;
                OnPropertyChanged(nameof(OdometerState));
                OnPropertyChanged(nameof(RotationXState));
                OnPropertyChanged(nameof(RotationZState));
                return;
            }

            // First comes the fixed rating of the odometer scale on its own. The statistical
            // rating below can only make it worse.
            OdometerState = Brimeto.Rw.Core.Devices.IMU.Processing.IMUStatistics.GetPropertyErrorState(OdometerScale,
                IMUStatisticProperty.RefPointOdometerScale);

            if (stat == null)
            {
                OnPropertyChanged(nameof(OdometerState));
                return;
            }

            // At least three samples are required before the sample deviation is used. Otherwise
            // the rotation states keep whatever values they already had.
            if (stat.Count > 2)
            {
                var std = stat.SampleStandardDeviation;
                var mean = stat.Mean;
                var osState = GetErrorState(OdometerScale, mean[0], std[0]);
                // Keeps whichever of the two odometer ratings has the higher enum value.
                if (osState > OdometerState)
                {
                    OdometerState = osState;
                }

                RotationZState = GetErrorState(RotationZ, mean[1], std[1]);
                RotationXState = GetErrorState(RotationX, mean[2], std[2]);
            }

            Logger.InfoFormat("Point {0}: Odometer scale: {1}, RotX: {2}, RotZ: {3}", PointId, OdometerScale, RotationX, RotationZ);
            Logger.InfoFormat("Point {0}: Odometer state: {1}, RotX state: {2}, RotY state: {3}, RotZ state: {3}", PointId, OdometerState, RotationXState, RotationZState);
            OnPropertyChanged(nameof(OdometerState));
            OnPropertyChanged(nameof(RotationXState));
            OnPropertyChanged(nameof(RotationZState));
        }

        /// <summary>
        /// Only Error states count here; Warning states do not.
        /// </summary>
        public bool HasErrors() =>
            OdometerState == StatisticsPropertyErrorState.Error
            || RotationZState == StatisticsPropertyErrorState.Error
            || RotationXState == StatisticsPropertyErrorState.Error;

        public StatisticsPropertyErrorState OdometerState { get; protected set; }

        public StatisticsPropertyErrorState RotationZState { get; protected set; }

        public StatisticsPropertyErrorState RotationXState { get; protected set; }

        public HelmertTransformGroup HelmertGroup
        {
            get => _helmertGroup;
            set
            {
                _helmertGroup = value;
                OnPropertyChanged();
                // The quality is recomputed every time the group is set. It is null when there is
                // no group or when the group gives no cross-validation result for this point.
                _helmertQuality = value != null &&
                                 value.TryGetCrossValidationQuality(this, out var q)
                    ? q
                    : null;
                OnPropertyChanged(nameof(HelmertQuality));
            }
        }

        public HelmertTransformGroupPointQuality HelmertQuality => _helmertQuality;

        public HelmertBlockPointInfo HelmertBlockInfo
        {
            get => _helmertBlockInfo;
            set
            {
                _helmertBlockInfo = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Must run over the complete list. Error states depend on statistics gathered from all
        /// points, so they are set only in the second loop, after every sample has been added.
        /// </summary>
        internal static void UpdateStatistics(List<PointStatistics> points, ImuService imuService)
        {
            if (points == null)
            {
                return;
            }

            var stat = new OnlineStatistics();
            double lastGroupId = double.NaN;
            // The setting is halved because a group reaches this far on each side of its point.
            var maxGroupLength = AppSettings.Default.ImsPointSelectionHelmertMaxGroupLength / 2d; //Half of the stations left and half right
            int groupId = 0;
            // Points are visited in scan station order, which the station grouping below relies
            // on.
            foreach (var p in points.OrderBy(o => o.ScanLocalStation))
            {
                p.UpdateIMUStatistics(imuService);
                // Only activated points that have an odometer scale feed the statistics, in the
                // order scale, Z rotation, X rotation. DetermineErrorState reads mean and std by
                // these same indices.
                if (p.OdometerScale > 1e-6 && p.IsActivated)
                {
                    stat.AddData(new[] { p.OdometerScale, p.RotationZ, p.RotationX });
                }

                p.HelmertGroup = HelmertTransformGroup.TryCreate(points, p, maxGroupLength, out var g) ? g : null;

                // A gap of more than 10 from the previous point starts a new group. The first
                // point is compared with NaN, which never exceeds 10, so it stays in group 0. For
                // example, stations 0, 5 and 20 give groups 0, 0 and 1.
                if (p.ScanLocalStation - lastGroupId > 10)
                {
                    groupId++;
                }
                
                p.InternalStationGroupIndex = groupId;
                lastGroupId = p.ScanLocalStation;
            }

            foreach (var point in points)
            {
                point.DetermineErrorState(stat);
                
                // A point without its own Helmert group takes the group of the nearest point, by
                // internal station, whose group contains it. Points are filled in list order, so a
                // point filled here can in turn supply its group to a later point.
                point.HelmertGroup ??= points.Where(w => w.HelmertGroup != null
                                                         && w.HelmertGroup.Points.Any(a => a.PointId == point.PointId))
                        .OrderBy(o => Math.Abs(o.TrackInternalStation - point.TrackInternalStation))
                        .Select(s => s.HelmertGroup)
                        .FirstOrDefault();
            }

            HelmertBlockPointInfo.AssignHelmertBlocks(points, 10d);
        }

        private void CalculateOffset(BSplineTrack designTrack)
        {
            if (designTrack == null || TrackProjection == null)
            {
                return;
            }

            // Without a design projection the offsets stay zero and ShowOffsetColumn stays false.
            if (!designTrack.TryProject(true, ReferencePoint, true, out var designTrackProjection))
            {
                return;
            }

            // When the design track runs against the measured track, the design lateral is negated
            // so both laterals use the same side convention before they are subtracted.
            var sameDirection = Vector3D.DotProduct(designTrackProjection.DirectionForward, TrackProjection.DirectionForward) > 0;
            var designTrackMeasured = designTrackProjection.MeasureOffsetToCenter(true, true);
            var designTrackMeasure = sameDirection ? new CoordinateOffset3D(designTrackMeasured.Lateral, designTrackProjection.InternalStation, designTrackMeasured.Height) : new CoordinateOffset3D(-designTrackMeasured.Lateral, designTrackProjection.InternalStation, designTrackMeasured.Height);
            TrackOffsetLateral = TrackMeasuredLateral - designTrackMeasure.Lateral;
            TrackOffsetHeight = TrackMeasuredHeight - designTrackMeasure.Height;

            // Example: a measured lateral of 0.75 against a design lateral of 0.72 gives 0.03,
            // which exceeds 0.02, so the brush is red. A difference of 0.72 against 0.70 stays
            // black.
            LateralColor = Math.Abs(TrackOffsetLateral) > _offsetTolerance ? _errorColor : _defaultColor;
            HeightColor = Math.Abs(TrackOffsetHeight) > _offsetTolerance ? _errorColor : _defaultColor;
            
            ShowOffsetColumn = true;
        }

        /// <summary>
        /// Of the shown values, only OdometerError is converted with the current unit system, so
        /// only it is refreshed.
        /// </summary>
        public void OnUnitSystemChanged(DistanceUnitSystem newSystem)
        {
            OnPropertyChanged(nameof(OdometerError));
        }

        /// <summary>
        /// Orders points by internal station, with a null other point sorting before this one.
        /// </summary>
        public int CompareTo(PointStatistics other) =>
            ReferenceEquals(this, other) ? 0 :
            ReferenceEquals(null, other) ? 1 :
            TrackInternalStation.CompareTo(other.TrackInternalStation);

        public override string ToString()
        {
            // Example output: "[A_] P12   at 105.250m" for a point that is activated but not
            // enabled for the Helmert check.
            return string.Format(NumberFormatInfo.InvariantInfo, "[{0}{1}] {2}   at {3:F3}m", IsActivated ? 'A' : '_', IsActivatedForHelmertCheck ? 'H' : '_', PointId, TrackInternalStation);
        }

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            // The point's own drawing is always done. The offset labels are added only once a
            // design offset has been calculated.
            DrawingInfo?.Draw(gl, cameraOffset);

            if (!ShowOffsetColumn)
            {
                return;
            }

            var exportMeterDisplayStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.ShortDistance);
            // The labels sit above the local coordinate at the target height less 0.1. Both use
            // the same anchor, and the extra leading newline in the height text places it one line
            // below the lateral text.
            var textPosition = new Point3D(LocalCoordinate.X, LocalCoordinate.Y, LocalCoordinate.Z + _targetHeightFieldValue - 0.1);
            var textInfoLateral = new OpenGl3DMarker(textPosition, $"\n {exportMeterDisplayStyle.FormatWithUnit(TrackOffsetLateral)}", 0.2,
                -1, "Arial", 2)
            {
                Color = Math.Abs(TrackOffsetLateral) > _offsetTolerance
                    ? _offsetToleranceReachedColor
                    : _offsetToleranceBelowColor
            };
            var textInfoHeight = new OpenGl3DMarker(textPosition, $"\n\n {exportMeterDisplayStyle.FormatWithUnit(TrackOffsetHeight)}", 0.2,
                -1, "Arial", 2)
            {
                Color = Math.Abs(TrackOffsetHeight) > _offsetTolerance
                    ? _offsetToleranceReachedColor
                    : _offsetToleranceBelowColor
            };

            textInfoLateral.Draw(gl, cameraOffset);
            textInfoHeight.Draw(gl, cameraOffset);
        }
    }
}
