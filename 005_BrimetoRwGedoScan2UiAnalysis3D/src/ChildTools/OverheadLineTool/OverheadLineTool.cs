/*
 * Coordinates overhead wire detection, editing and analysis for one active 3D analysis, switching
 * between the detection, detection-finished, edit and analysis panels. A scan-point click either
 * starts a background detection or, when the edit or analysis panel is open, updates that panel
 * instead. Detection runs on a long-running task and reports each finished section through a
 * callback, which marshals to the UI dispatcher and replaces CurrentLine. CurrentLine and
 * CurrentTrack are the shared state: every change to them refills the track deviation plot, and
 * Draw renders them each frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using log4net;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.OverheadLineFinder;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineEdit;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool
{
    using GedoScan2.Ui.Core.Avalon;

    /// <summary>
    /// ViewModel of OverheadLineTool.
    /// </summary>
    public class OverheadLineTool :
        AvalonToolBase,
        IAnalysisAvalonTool,
        ISettingsAware,
        IRequestHandler<ShowOverheadLineRequest>
    {
        /// <summary>
        /// Logger named after the class; detection progress and line selection are written at info
        /// level.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(nameof(OverheadLineTool));

        private const string AvalonContentId = nameof(OverheadLineTool);
        
        /// <summary>
        /// Colour of the line being edited, drawn over the stored line while the edit panel is
        /// open.
        /// </summary>
        private static readonly Color RenderingColorLineEdit = Color.FromRgb(171, 31, 38);

        private static readonly Color RenderingColorCustomPoint = Color.FromRgb(251, 173, 38);

        /// <summary>
        /// The alpha of 140 makes the chainage start and end spheres partly transparent.
        /// </summary>
        private static readonly Color RenderingColorStartPoint = Color.FromArgb(140, 30, 138, 68);

        private static readonly Color RenderingColorEndPoint = Color.FromArgb(140, 251, 173, 38);
        
        /// <summary>
        /// Refreshed from ColorSettings by OnSettingsChanged, which the constructor calls once so
        /// the colour is set before the first draw.
        /// </summary>
        private Color _overheadLineColor;
        
        private readonly PointCloud3DViewModel _pointCloudViewModel;

        /// <summary>
        /// Passed to the detector together with the main cloud, so both clouds are searched for
        /// wire points.
        /// </summary>
        private readonly PointCloud3DViewModel _helperPointCloud;

        /// <summary>
        /// Backing field of IsBusy; while true, scan-point clicks are ignored.
        /// </summary>
        private bool _isBusy;

        private ILinkedTrack _currentTrack;

        private OverheadLine _currentLine;

        /// <summary>
        /// Captured on construction so that callbacks from the detection worker thread can marshal
        /// property changes back onto the UI thread.
        /// </summary>
        private readonly Dispatcher _uiDispatcher;

        /// <summary>
        /// Constructor of <see cref="OverheadLineTool"/>.
        /// </summary>
        /// <param name="pointCloudViewModel"><see cref="PointCloud3DViewModel"/>.</param>
        /// <param name="helperPointCloud"><see cref="PointCloud3DViewModel"/> of second point cloud.</param>
        public OverheadLineTool(PointCloud3DViewModel pointCloudViewModel, PointCloud3DViewModel helperPointCloud)
            : base(AvalonContentId)
        {
            Detection = new OverheadLineDetectionViewModel();
            // Detection, DetectAscending and DetectDescending share one handler, which always acts
            // on the detection chosen by GetActiveDetection rather than on the sender.
            Detection.PropertyChanged += OnDetectionPropertyChanged;
            _pointCloudViewModel = pointCloudViewModel;
            _helperPointCloud = helperPointCloud;
            TrackDeviation = new OverheadLineTrackDeviationViewModel(_pointCloudViewModel);
            BusyContent = new OverheadLineBusyContent();
            DetectionFinished = new OverheadLineDetectionFinished(pointCloudViewModel);
            DetectionFinished.TrackChanged += OnTrackChanged;
            DetectionFinished.DetectAscending.PropertyChanged += OnDetectionPropertyChanged;
            DetectionFinished.DetectDescending.PropertyChanged += OnDetectionPropertyChanged;
            AnalysisVm = new OverheadLineAnalysisViewModel(_pointCloudViewModel);
            AnalysisVm.TrackChanged += OnTrackChanged;
            AnalysisVm.Interval.PropertyChanged += OnIntervalSettingsChanged;
            EditVm = new OverheadLineEditViewModel();
            _uiDispatcher = Application.Current.Dispatcher;
            DetectionFinished.VisibilityChanged += OnDetectionVisibilityChanged;
            EditVm.LineEdited += OnLineEdited;
            ((ISettingsAware)this).OnSettingsChanged(ColorSettings.Instance);
            // Registered after the initial colour read so that later colour setting changes reach
            // OnSettingsChanged.
            ColorSettings.Register(this);
            // Lets the mediator route ShowOverheadLineRequest messages to HandleRequestAsync.
            Mediator.RegisterOverheadLineTool(this);
        }

        /// <summary>
        /// Represents the over head line detection view model.
        /// </summary>
        public OverheadLineDetectionViewModel Detection { get; }
        
        /// <summary>
        /// Represents the over head line track derivation view model.
        /// </summary>
        public OverheadLineTrackDeviationViewModel TrackDeviation { get; }

        public OverheadLineDetectionFinished DetectionFinished { get; }
        
        /// <summary>
        /// Represents the over head line analysis view model.
        /// </summary>
        public OverheadLineAnalysisViewModel AnalysisVm { get; }
        
        /// <summary>
        /// Represents the over head line editor view model.
        /// </summary>
        public OverheadLineEditViewModel EditVm { get; }
        
        /// <summary>
        /// Represents the over head busy view content.
        /// </summary>
        public OverheadLineBusyContent BusyContent { get; }

        /// <summary>
        /// Gets or sets the busy state.
        /// </summary>
        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// Gets or sets the current line.
        /// </summary>
        public OverheadLine CurrentLine
        {
            get => _currentLine;
            set
            {
                // Assigning the same line again returns early, so the subscription below is never
                // added twice.
                if (_currentLine == value)
                {
                    return;
                }

                // Moves the points subscription to the new line, so only the current line's point
                // additions and removals update the deviation plot.
                if (_currentLine != null)
                {
                    _currentLine.Points.CollectionChanged -= OnPointsChanged;    
                }
                _currentLine = value;
                if (value != null)
                {
                    _currentLine.Points.CollectionChanged += OnPointsChanged;
                }
                OnPropertyChanged();
            }
        }

        public ILinkedTrack CurrentTrack
        {
            get => _currentTrack;
            // Has no equality check, so every assignment refills the plot, even with the same
            // track.
            private set
            {
                _currentTrack = value;
                EditVm.Track = value;
                DetectionFinished.SelectedTrack = value;
                TrackDeviation.FillPlot(CurrentTrack, CurrentLine);
                Detection.TrackHeader = _currentTrack?.Name;
                
                // A null track hides the whole tool; a non-null track is marked as the primary
                // track.
                if (value == null)
                {
                    IsVisible = false;
                }
                else
                {
                    CurrentTrack.IsPrimaryTrack = true;
                }
                OnPropertyChanged();
            }
        }

        public IAnalysis3D ActiveAnalysis
        {
            get => DetectionFinished.ActiveAnalysis;
            set
            {
                // A new analysis discards the current line and hides every panel through
                // ResetContent.
                if (DetectionFinished.ActiveAnalysis == value)
                {
                    return;
                }
                DetectionFinished.ActiveAnalysis = value;
                EditVm.AnalysisNode = value;
                ResetContent();
            }
        }
        
        public async ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            // Returns false when the click is ignored, true when it was consumed by a panel or
            // started a detection.
            if (IsBusy || pickingResult == null)
            {
                return false;
            }

            if (!AppArmor.Check(202))
            {
                return false;
            }

            // The analysis panel takes the click first: Shift plus left click sets the start
            // chainage, Shift plus right click sets the stop chainage, each from the click
            // projected onto the track; without Shift a custom sphere is placed at the selected
            // point.
            if (AnalysisVm.IsVisible)
            {
                AnalysisVm.UpdateCustomPoint(pickingResult);
                if (pickingResult.ModifierKeys == ModifierKeys.Shift
                    && pickingResult.MouseButton == MouseButton.Left)
                {
                    var trackPoint = AnalysisVm.GetProjectedCoordinate(pickingResult);
                    if (trackPoint != null)
                    {
                        // Setting the chainage raises PropertyChanged on the interval, and
                        // OnIntervalSettingsChanged then moves the start sphere onto the line.
                        AnalysisVm.Interval.StartChainage = trackPoint.InternalStation;
                    }
                }
                else if (pickingResult.ModifierKeys == ModifierKeys.Shift
                    && pickingResult.MouseButton == MouseButton.Right)
                {
                    var trackPoint = AnalysisVm.GetProjectedCoordinate(pickingResult);
                    if (trackPoint != null)
                    {
                        AnalysisVm.Interval.StopChainage = trackPoint.InternalStation;
                    }
                }
                else if (pickingResult.ModifierKeys != ModifierKeys.Shift)
                {
                    if (AnalysisVm.SelectedPoint != null)
                    {
                        var point = AnalysisVm.SelectedPoint.Coordinate;
                        AnalysisVm.CustomPoint = new OpenGlSphere(0.06, RenderingColorCustomPoint, point);
                    }
                }

                return true;
            }

            // With the edit panel open, the click is forwarded to the editor and no detection
            // starts.
            if (EditVm.IsVisible)
            {
                EditVm.UpdatePoint(pickingResult);
                return true;
            }
            
            // Once a line is detected and the detection is marked done, further clicks do nothing
            // until the panel is left.
            if (CurrentLine != null && DetectionFinished.DetectionDone)
            {
                return false;
            }
            
            CurrentLine = null;
            TrackDeviation.FillPlot(null, null);
            BusyContent.LineLength = 0;
            // A new token source per run means a cancellation from an earlier run does not stop
            // this one.
            BusyContent.Cancel = new System.Threading.CancellationTokenSource();
            // Set before awaiting, so clicks arriving during detection hit the IsBusy check and
            // are ignored.
            IsBusy = true;
            await RunDetectionAsync(pickingResult);
            return true;
        }

        public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
        {
            // While the analysis panel is open, activation leaves the panels untouched.
            if (!AnalysisVm.IsVisible)
            {
                CurrentTrack = ActiveAnalysis?.PrimaryTrack;
                // A line already detected is shown again in the finished panel; otherwise the tool
                // starts on the detection panel.
                if (DetectionFinished.DetectedLine != null)
                {
                    DetectionFinished.IsVisible = true;
                    Detection.IsVisible = false;
                    EditVm.IsVisible = false;
                    CurrentLine = DetectionFinished.DetectedLine;
                }
                else
                {
                    DetectionFinished.IsVisible = false;
                    Detection.IsVisible = true;
                    EditVm.IsVisible = false;
                }
            }
            return ValueTask.CompletedTask;
        }

        public ValueTask OnToolDeactivatedAsync()
        {
            ResetContent();
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Builds a header from a localized prefix P and a number starting at the list count,
        /// counting up until no line has that header: with headers P-0 and P-2 the count 2 gives
        /// P-2, which is taken, so P-3 is returned; a null list gives P-0.
        /// </summary>
        public static string GenerateLineNumber(List<IOverheadLine> overheadLines)
        {
            var defaultName = Localizer.Get(nameof(OverheadLineTool) + '/' + nameof(Properties.Resources.Line));
            if (overheadLines == null)
            {
                return defaultName + "-0";
            }

            var number = overheadLines.Count;
            var candidatedName = defaultName + '-' + number;

            while (overheadLines.Select(o => o.Header).Contains(candidatedName))
            {
                number++;
                candidatedName = defaultName + '-' + number;
            }

            return candidatedName;
        }

        private void OnTrackChanged(object sender, EventArgs e)
        {
            // Both the analysis and the detection-finished panels raise TrackChanged, and the
            // track is taken from whichever panel sent it.
            if (sender is OverheadLineAnalysisViewModel)
            {
                CurrentTrack = AnalysisVm.TrackSelected;
            }

            if (sender is OverheadLineDetectionFinished)
            {
                CurrentTrack = DetectionFinished.SelectedTrack;
            }
        }
        
        private void OnLineEdited(object sender, EventArgs e)
        {
            // After an edit, the edited line from the editor becomes the current line and the plot
            // is rebuilt for it.
            CurrentLine = EditVm.PrimaryLine.OverheadLine;
            TrackDeviation.FillPlot(CurrentTrack, CurrentLine);
        }

        public Task HandleRequestAsync(ShowOverheadLineRequest e)
        {
            var overheadLine = e?.OverheadLine;
            // Requests are ignored when no line is given, AppArmor.Check(202) fails, no analysis
            // is active, or the line does not belong to that analysis.
            if (overheadLine == null
                || !AppArmor.Check(202)
                || ActiveAnalysis == null
                || !ActiveAnalysis.OverheadLines.Contains(overheadLine))
            {
                return Task.CompletedTask;
            }
            
            // Asking again for the line already shown in the same mode closes the tool, so a
            // second request toggles it off.
            if (e.OverheadLine.Header == AnalysisVm.OverheadLine?.Header
                || e.OverheadLine.OverheadLine == null)
            {
                if ((AnalysisVm.IsVisible && !e.Edit)
                     || (EditVm.IsVisible && e.Edit))
                {
                    IsVisible = false;
                    IsSelected = false;
                    return Task.CompletedTask;
                }
            }
                
            Logger.InfoFormat("OverheadLine {0} selected.", e.OverheadLine.Header);

            DetectionFinished.IsVisible = false;
            Detection.IsVisible = false;
            Logger.Info("Creating OverheadLine plot");
            CurrentLine = overheadLine.OverheadLine;

            IsVisible = true;
            IsSelected = true;
            // Edit requests open the editor on the line; all other requests open the analysis
            // panel bound to the active analysis.
            if (!e.Edit)
            {
                AnalysisVm.IsVisible = true;
                Detection.IsVisible = false;
                EditVm.IsVisible = false;
                AnalysisVm.AnalysisNode = ActiveAnalysis;
                AnalysisVm.OverheadLine = overheadLine;
            }
            else
            {
                AnalysisVm.IsVisible = false;
                Detection.IsVisible = false;
                EditVm.IsVisible = true;
                EditVm.PrimaryLine = overheadLine;
            }

            TrackDeviation.FillPlot(CurrentTrack, overheadLine.OverheadLine);
            
            return Task.CompletedTask;
        }

        private void OnDetectionVisibilityChanged(object sender, EventArgs e)
        {
            // The detection panel is shown exactly when the finished panel is hidden; returning to
            // detection drops the current line and empties the plot.
            Detection.IsVisible = !DetectionFinished.IsVisible;
            if (Detection.IsVisible)
            {
                CurrentLine = null;
                TrackDeviation.FillPlot(null, null);
            }
        }

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            if (!IsVisible || gl == null)
            {
                return;
            }
            // Depth test Always draws the lines and spheres on top of the point cloud, so they
            // stay visible behind scan points.
            gl.DepthFunc(DepthFunction.Always);
            DrawOverheadLine(gl, cameraOffset, CurrentLine, _overheadLineColor);
            if (EditVm.IsVisible)
            {
                DrawOverheadLine(gl, cameraOffset, EditVm.NewLine, RenderingColorLineEdit);   
            }

            if (AnalysisVm.IsVisible)
            {
                AnalysisVm.CustomPoint?.Draw(gl, cameraOffset);
                // The chainage spheres are drawn only while the interval values have no validation
                // errors.
                if (!AnalysisVm.Interval.HasErrors)
                {
                    AnalysisVm.PointChainageStart?.Draw(gl, cameraOffset);
                    AnalysisVm.PointChainageEnd?.Draw(gl, cameraOffset);
                }
            }
        }

        /// <summary>
        /// Runs the over head line dection worker.
        /// </summary>
        private async Task RunDetectionAsync(PickingResultViewModel pickingResult)
        {
            var detector = new OverheadLineDetector(
                new[] { _pointCloudViewModel, _helperPointCloud },
                BusyContent,
                OverheadLineSectionCompletedCallBack);

            var detection = GetActiveDetection();
            
            // The detection runs on a dedicated long-running thread; the finally block always
            // clears IsBusy on the UI thread, so a failing detection does not leave the tool
            // blocked, and its exception still reaches the awaiting click handler.
            await Task.Factory.StartNew(
                () =>
                {
                    try
                    {
                        detector.DetectOverheadLine(
                            pickingResult, ActiveAnalysis.PrimaryTrack, detection);
                    }
                    finally
                    {
                        _uiDispatcher.Invoke(() =>
                        {
                            // CurrentLine is set only by the section callback, so a run that found
                            // no section skips the result handling.
                            if (CurrentLine != null)
                            {
                                HandleNewOverheadLine(detection);
                            }

                            IsBusy = false;
                        });
                    }
                },
                TaskCreationOptions.LongRunning);
        }

        private void HandleNewOverheadLine(OverheadLineDetectionViewModel detection)
        {
            // With the finished panel open, the new section extends the existing line: on a
            // successful merge both direction toggles are switched off; on failure the earlier
            // line is restored and the detection is flagged as failed.
            if (DetectionFinished.IsVisible)
            {
                if (OverheadLine.TryMergeLines(
                    _currentLine,
                    DetectionFinished.DetectedLine,
                    out var mergedLine))
                {
                    CurrentLine = mergedLine;
                    TrackDeviation.FillPlot(CurrentTrack, CurrentLine);
                    DetectionFinished.EnableDetectionAscending = false;
                    DetectionFinished.EnableDetectionDescending = false;
                }
                else
                {
                    CurrentLine = DetectionFinished.DetectedLine;
                    TrackDeviation.FillPlot(CurrentTrack, CurrentLine);
                    detection.DetectionFailed = true;
                    return;
                }
            }

            // A fresh or merged line becomes the detected line, and the finished panel replaces
            // the analysis panel.
            DetectionFinished.DetectedLine = CurrentLine;
            DetectionFinished.IsVisible = true;
            AnalysisVm.IsVisible = false;
        }

        private OverheadLineDetectionViewModel GetActiveDetection()
        {
            // Ascending detection wins over descending when both are enabled; with neither, the
            // initial detection is used.
            if (DetectionFinished.EnableDetectionAscending)
            {
                return DetectionFinished.DetectAscending;
            }
            if (DetectionFinished.EnableDetectionDescending)
            {
                return DetectionFinished.DetectDescending;
            }

            return Detection;
        }

        private static void DrawOverheadLine(OpenGL gl, Point3D cameraOffset, OverheadLine line, Color color)
        {
            if (line == null)
            {
                return;
            }
            
            var polyLine = new PolyLine(line.Line)
            {
                Color = color,
                LineWidth = 2,
            };
            polyLine.Draw(gl, cameraOffset);
        }

        private void OverheadLineSectionCompletedCallBack(object sender)
        {
            // Called by the detector for each completed section; senders other than a finder with
            // a line are ignored.
            if (!(sender is OverheadLineFinder finder) || finder.OverheadLine == null)
            {
                return;
            }

            _uiDispatcher.Invoke(() =>
            {
                // On the first section of an extension, a section that cannot merge with the
                // existing line cancels the run; the section is still shown below.
                if (CurrentLine == null
                    && DetectionFinished.IsVisible
                    && !OverheadLine.CanBeMerged(finder.OverheadLine, DetectionFinished.DetectedLine))
                {
                    BusyContent.Cancel.Cancel();
                }
                
                CurrentLine = finder.OverheadLine;
                Logger.InfoFormat("Detecting overhead line. Current length: {0}", CurrentLine.Length);
                BusyContent.LineLength = CurrentLine.Length;
                TrackDeviation.FillPlot(CurrentTrack, CurrentLine);
            });
        }

        private void OnDetectionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _uiDispatcher.Invoke(() =>
            {
                var detection = GetActiveDetection();
                // Mirrors the busy state of the active detection onto the tool.
                if (e.PropertyName == nameof(detection.IsBusy))
                {
                    IsBusy = detection.IsBusy;
                    return;
                }
                    
                if (e.PropertyName == nameof(detection.ImportedLine))
                {
                    if (detection.ImportedLine == null)
                    {
                        return;
                    }

                    // An imported line is handled like a detected one; resetting ImportedLine to
                    // null afterwards raises this handler again, which the null check above ends.
                    CurrentLine = detection.ImportedLine;
                    HandleNewOverheadLine(detection);
                    TrackDeviation.FillPlot(ActiveAnalysis.PrimaryTrack, CurrentLine);
                    detection.ImportedLine = null;
                }
            });
        }

        private void OnPointsChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Only the first item of an add or remove is forwarded to the plot; other actions such
            // as Reset change nothing here.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add
                && e.NewItems != null
                && e.NewItems.Count > 0)
            {
                TrackDeviation.AddSinglePoint((OverheadLinePoint)e.NewItems[0]);
                TrackDeviation.DeviationPlot.InvalidatePlot(true);
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove
                     && e.OldItems != null
                     && e.OldItems.Count > 0)
            {
                TrackDeviation.RemoveSingePoint((OverheadLinePoint)e.OldItems[0]);
                TrackDeviation.DeviationPlot.InvalidatePlot(true);
            }
        }
        
        private void OnIntervalSettingsChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (!(sender is OverheadLineIntervalViewModel interval))
            {
                return;
            }

            switch (args.PropertyName)
            {
                case nameof(interval.StartChainage):
                {
                    // Chainages outside the track's station range are ignored, leaving the sphere
                    // where it was.
                    if (interval.StartChainage < AnalysisVm.TrackSelected.Track.InternalBeginStation
                        || interval.StartChainage > AnalysisVm.TrackSelected.Track.InternalEndStation)
                    {
                        return;
                    }

                    // The track centre at the chainage is projected onto the line's spline, so the
                    // sphere sits on the wire above that station.
                    var trackCenter = AnalysisVm.TrackSelected.Track.EvaluateAtInternalStation(interval.StartChainage)
                        .TrackCenter;
                    var pointOnLine =
                        AnalysisVm.OverheadLine.OverheadLine.Projection.Project(trackCenter).PointOnSpline;
                    // An existing sphere is moved rather than recreated.
                    if (AnalysisVm.PointChainageStart != null)
                    {
                        AnalysisVm.PointChainageStart.Center = pointOnLine;
                    }
                    else
                    {
                        AnalysisVm.PointChainageStart =
                            new OpenGlSphere(0.05, RenderingColorStartPoint, pointOnLine);
                    }

                    break;
                }
                case nameof(interval.StopChainage):
                {
                    if (interval.StopChainage < AnalysisVm.TrackSelected.Track.InternalBeginStation
                        || interval.StopChainage > AnalysisVm.TrackSelected.Track.InternalEndStation)
                    {
                        return;
                    }

                    // Same steps as the start chainage, applied to the end sphere.
                    var trackCenter = AnalysisVm.TrackSelected.Track.EvaluateAtInternalStation(interval.StopChainage)
                        .TrackCenter;
                    var pointOnLine =
                        AnalysisVm.OverheadLine.OverheadLine.Projection.Project(trackCenter).PointOnSpline;
                    if (AnalysisVm.PointChainageEnd != null)
                    {
                        AnalysisVm.PointChainageEnd.Center = pointOnLine;
                    }
                    else
                    {
                        AnalysisVm.PointChainageEnd =
                            new OpenGlSphere(0.05, RenderingColorEndPoint, pointOnLine);
                    }
                    break;
                }
            }
        }

        private void ResetContent()
        {
            // Clears the line, the plot and the length display, then hides all four panels.
            CurrentLine = null;
            TrackDeviation.FillPlot(null, null);
            BusyContent.LineLength = 0;

            AnalysisVm.IsVisible = false;
            AnalysisVm.OverheadLine = null;
            EditVm.IsVisible = false;
            Detection.IsVisible = false;
            DetectionFinished.IsVisible = false;
        }
        
        void ISettingsAware.OnSettingsChanged<T>(BaseSettings<T> settings)
        {
            // Reads from ColorSettings.Instance rather than the settings argument, so any settings
            // change refreshes the line colour.
            var color = ColorSettings.Instance.Analysis3DOverheadLineColor;
            _overheadLineColor = Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
