/*
 * Finds a checkerboard survey target near a picked point and derives a track measurement at its
 * target. UpdateAsync clears the previous board, checks the license, and projects the pick onto
 * the current track to build a viewpoint. DetectCheckerboardAsync then runs the finder on a worker
 * thread over every loaded point set. The result goes into CheckerBoardState and, on success,
 * CheckerBoard, after which Measurement is rebuilt from the board's target. IsBusy blocks
 * overlapping searches and reports its changes through IsBusyChanged.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using log4net;
using Brimeto.Rw.Core.PatternMatching.Checkerboard;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.CheckerboardFinder;
using Brimeto.Rw.GedoScan2.Core.CheckerBoardFinder;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.OpenGlObjects;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking
{
    /// <summary>
    /// Checkerboard detector
    /// </summary>
    public class CheckerBoardHandler : IHandler
    {
        private static readonly ILog Logger = LogManager.GetLogger(nameof(CheckerBoardHandler));

        private bool _isBusy;
        private string? _currentTrackName;

        public IRegisteredPointsSettingsMode Settings { get; }

        /// <inheritdoc />
        public event EventHandler IsBusyChanged = delegate { };

        /// <inheritdoc />
        public BSplineTrack? CurrentTrack { get; set; }

        /// <inheritdoc />
        public DetectionState State => GetStateFromCheckerBoard(CheckerBoardState);

        /// <summary>
        /// Must be set for UpdateAsync to search; TryGetCheckerBoard reads the point sets of all
        /// its models.
        /// </summary>
        public PointCloud3DViewModel? PointCloud3D { get; set; }

        public CheckerBoard2? CheckerBoard { get; private set; }
        public CheckerBoardDetectorResult CheckerBoardState { get; private set; }
        public MeasurementViewModel? Measurement { get; private set; }

        /// <summary>
        /// Gets the coordinate of the checkerboard target
        /// </summary>
        public Point3D TargetCoordinates => CheckerBoard?.Target ?? Point3D.Undefined;

        /// <summary>
        /// Gets or sets a value indicating whether the detection is currently ongoing
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                // Raised only on an actual change, with null event arguments.
                if (_isBusy != value)
                {
                    _isBusy = value;
                    IsBusyChanged(this, null!);
                }
            }
        }


        public CheckerBoardHandler(CheckerBoardMode mode)
        {
            Settings = mode;
            IsBusy = false;
            CheckerBoardState = CheckerBoardDetectorResult.Uninitialized;
        }

        /// <summary>
        /// Updates the current checkerboard
        /// </summary>
        /// <param name="pickingResult">Picking result</param>
        /// <param name="measurement">provide an initial measurement</param>
        /// <returns>Async task</returns>
        public async Task<bool> UpdateAsync(PickingResultViewModel? pickingResult, MeasurementViewModel? measurement)
        {
            // Returns false without touching any state when a search is running, nothing was
            // picked or no track is set.
            if (IsBusy || pickingResult is null || CurrentTrack is null)
            {
                return false;
            }

            // State and board are cleared before the remaining checks, so the early returns below
            // leave State at DetectionNotStarted and nothing to draw.
            CheckerBoardState = CheckerBoardDetectorResult.Uninitialized;

            Reset();
            Measurement = null;

            if (PointCloud3D is null)
            {
                return true;
            }

            // Either licensed feature allows the search; with neither, true is returned and no
            // detection runs.
            if (!AppArmor.Check((uint)Feature.GedoModuleLicense) &&
                !AppArmor.Check((uint)Feature.GedoBasicPackage))
            {
                return true;
            }

            var pickedPoint = pickingResult.Point;
            var projection = CurrentTrack.LocalTrackProjection.Project(pickedPoint, perpendicularToGradient: true);
            // The search looks from the track center at the picked height; e.g. picked (100, 50,
            // 3.2) with center (101, 49.5, 2.9) gives viewpoint (101, 49.5, 3.2).
            var viewpoint = new Point3D(projection.TrackCenter.X, projection.TrackCenter.Y, pickedPoint.Z);

            // Kept for UpdateMeasurement; it is null when no measurement was given.
            _currentTrackName = measurement?.TrackName;

            // ConfigureAwait(true) resumes on the calling context, where the properties are set
            // and IsBusyChanged is raised.
            await DetectCheckerboardAsync(pickedPoint, viewpoint)!.ConfigureAwait(true);

            // False once a board was found, true when the search ended without one.
            if (CheckerBoard != null)
            {
                return false;
            }

            return true;
        }

        public void RefreshSettings()
        {
            // Needs an existing board: the fitted geometry and reflection values are kept, and
            // only the options, target height and target lateral offset come from the current
            // settings.
            if (CheckerBoard is null)
            {
                return;
            }

            CheckerBoard = new CheckerBoard2(
                Settings.OptionsFieldValue,
                true,
                Settings.TargetHeightFieldValue,
                Settings.TargetLateralFieldValue,
                CheckerBoard!.BoardCenter,
                CheckerBoard.Normal,
                CheckerBoard.DirectionRight,
                CheckerBoard.DirectionUp,
                CheckerBoard.NumPoints,
                CheckerBoard.Correspondence,
                CheckerBoard.ReflectionLow,
                CheckerBoard.ReflectionThreshold,
                CheckerBoard.ReflectionHigh);
        }

        public IOpenGlObject? GetGlObject()
        {
            if (CheckerBoard is null)
            {
                return null;
            }

            return new CheckerBoardOpenGl(CheckerBoard);
        }

        public void Reset()
        {
            CheckerBoard = null;
        }

        private void UpdateMeasurement()
        {
            // The measurement is rebuilt at the board's target; with no board, no track or a
            // failed projection it is cleared.
            if (CheckerBoard is null || CurrentTrack is null || !CurrentTrack.TryProject(true, CheckerBoard.Target, true, out var projectionResult))
            {
                Measurement = null;
                return;
            }

            Measurement = new MeasurementViewModel(_currentTrackName, projectionResult, true, CurrentTrack);
        }

        private async Task DetectCheckerboardAsync(Point3D pickedPoint, Point3D viewpoint)
        {
            if (IsBusy)
            {
                return;
            }

            try
            {
                Logger.InfoFormat("Search checkerboard at {0} from {1}", pickedPoint, viewpoint);

                IsBusy = true;

                CheckerBoardState = CheckerBoardDetectorResult.Matching;

                // The search runs on a thread pool thread, and only its result is written back
                // here.
                var (result, cb) = await Task.Run(() => TryGetCheckerBoard(pickedPoint, viewpoint)).ConfigureAwait(true);

                CheckerBoardState = result;

                // Any other result leaves CheckerBoard null, as Reset left it.
                if (result == CheckerBoardDetectorResult.Success)
                {
                    CheckerBoard = cb;
                }

                Logger.InfoFormat("Checkerboard: {0} {1}", result, cb);
            } finally
            {
                // Runs even when the search throws, so Measurement follows the board and IsBusy is
                // always released.
                UpdateMeasurement();
                IsBusy = false;
            }
        }

        private (CheckerBoardDetectorResult result, CheckerBoard2? cb) TryGetCheckerBoard(Point3D pickedPoint, Point3D viewpoint)
        {
            // Relies on UpdateAsync having checked PointCloud3D; the point sets of all models are
            // searched together.
            var pointsets = PointCloud3D!.PointCloudModels.Select(s => s.SdePointSet).ToArray();
            var finder = new CheckerBoardFinder(Settings.OptionsFieldValue, Settings.TargetHeightFieldValue, Settings.TargetLateralFieldValue);

            // This can throw a SdeException when iterating the Sde points. we will only log a warning.
            try
            {
                var result = finder.TryGetCheckerBoard(pickedPoint, viewpoint, pointsets, out var cb);

                return (result, cb);
            } catch (SdeException e)
            {
                Logger.Warn("SDE Point Iterator failed", e);
                return (CheckerBoardDetectorResult.NoPointsFound, null);
            }
        }

        private DetectionState GetStateFromCheckerBoard(CheckerBoardDetectorResult result)
        {
            switch (result)
            {
                case CheckerBoardDetectorResult.Uninitialized:
                    return DetectionState.DetectionNotStarted;

                case CheckerBoardDetectorResult.Success:
                    return DetectionState.Success;

                case CheckerBoardDetectorResult.NoPointsFound:
                    return DetectionState.NoPointsFound;

                // Every other result, including Matching while a search runs, reads as FitFailed.
                default:
                    return DetectionState.FitFailed;
            }
        }
    }
}
