/*
 * Holds a finished detection until it is saved: the detected line, its generated number, the
 * analysis and track, and two settings objects for continuing at the line's end or at its start.
 * Setting IsVisible or cancelling turns both continuation flags off, and Continue turns one flag
 * on after centring the 3D view on the chosen end. DetectionDone is true only while neither flag
 * is set. Accept wraps the line, number and analysis in a result container, saves it, then clears
 * and hides the panel.
 */
using System;
using System.Linq;
using FluentValidation;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection
{
    public class OverheadLineDetectionFinished : ValidatableViewModelBase<OverheadLineDetectionFinished>
    {
        public event EventHandler VisibilityChanged = (a, b) => { };
        public event EventHandler TrackChanged = (a, b) => { };

        public OverheadLineDetectionFinished(PointCloud3DViewModel pointCloud)
        {
            // Ascending continuation only extends forward from the line's end, so its backward
            // option is off and locked; the descending settings mirror this for extending from the
            // start.
            DetectAscending = new OverheadLineDetectionViewModel() { DetectBackward = false, EnableDetectionBackward = false };
            DetectDescending = new OverheadLineDetectionViewModel() { DetectForward = false, EnableDetectionForward = false };
            _pointCloud = pointCloud;
        }

        public OverheadLineDetectionViewModel DetectAscending { get; }

        public OverheadLineDetectionViewModel DetectDescending { get; }

        public bool IsVisible
        {
            get => _isVisible;
            set
            {
                if (_isVisible == value)
                {
                    return;
                }

                _isVisible = value;

                // Every visibility change, shown or hidden, drops any pending continuation, and
                // DetectionDone becomes true.
                EnableDetectionAscending = false;
                EnableDetectionDescending = false;

                OnPropertyChanged(nameof(IsVisible));
                VisibilityChanged(this, EventArgs.Empty);
            }
        }

        public OverheadLine DetectedLine
        {
            get => _line;
            set
            {
                if (_line == value)
                {
                    return;
                }

                _line = value;

                // Every real assignment, null included, replaces LineNumber with a fresh number
                // generated from the analysis' existing overhead lines, overwriting any name the
                // user typed.
                LineNumber = OverheadLineTool.GenerateLineNumber((from l in ActiveAnalysis.OverheadLines
                                                                  select l).ToList());
                OnPropertyChanged(nameof(DetectedLine));
            }
        }

        public string LineNumber
        {
            get => _lineNumber;
            set
            {
                if (_lineNumber != value)
                {
                    _lineNumber = value;
                    OnPropertyChanged(nameof(LineNumber));
                }
            }
        }

        public IAnalysis3D ActiveAnalysis
        {
            get => _activeAnalysis;
            set
            {
                if (_activeAnalysis != value)
                {
                    // A non-null analysis moves SelectedTrack to its primary track, raising
                    // TrackChanged, before the analysis is stored; assigning null keeps the
                    // previous track.
                    if (value != null)
                    {
                        SelectedTrack = value.PrimaryTrack;
                    }
                    _activeAnalysis = value;
                }
            }
        }

        public bool EnableDetectionAscending
        {
            get => _enableAscendingDetection;
            set
            {
                if (_enableAscendingDetection != value)
                {
                    _enableAscendingDetection = value;
                    OnPropertyChanged(nameof(EnableDetectionAscending));
                    OnPropertyChanged(nameof(DetectionDone));
                }
            }
        }

        public bool EnableDetectionDescending
        {
            get => _enableDescendingDetection;
            set
            {
                if (_enableDescendingDetection != value)
                {
                    _enableDescendingDetection = value;
                    OnPropertyChanged(nameof(EnableDetectionDescending));
                    OnPropertyChanged(nameof(DetectionDone));
                }
            }
        }

        /// <summary>
        /// True while no continuation is pending; both enable setters raise its change so bindings
        /// refresh.
        /// </summary>
        public bool DetectionDone => !EnableDetectionAscending && !EnableDetectionDescending;

        public ILinkedTrack SelectedTrack
        {
            get => _selectedTrack;
            set
            {
                if (_selectedTrack != value)
                {
                    _selectedTrack = value;
                    OnPropertyChanged(nameof(SelectedTrack));

                    TrackChanged(this, EventArgs.Empty);
                }
            }
        }

        public CommandBase ContinueCommand => _continueCommand ?? (_continueCommand = new DelegateCommand(ContinueExecute, nameof(ContinueCommand)));

        private void ContinueExecute(object parameter)
        {
            // Only the string parameter "ascending" selects the line's end at parametric 1; any
            // other parameter, null included, selects its start at parametric 0.
            var isAscending = parameter is string s && s == "ascending";
            var point = isAscending ? DetectedLine.Line.EvaluateAtParametric(1) : DetectedLine.Line.EvaluateAtParametric(0);

            // The camera jumps to the track chainage of the point only when projection onto the
            // selected track succeeds and the view follows the track; otherwise it centres on the
            // raw point.
            if (SelectedTrack.Track.TryProject(true, point, true, out var projectionResult) &&
                _pointCloud.CameraFollowsTrack)
            {
                _pointCloud.CenterOnLocalChainageWithTarget((ILocalTrackProjectionResult)projectionResult);
            }
            else
            {
                _pointCloud.CenterOnCustomPoint(point);
            }

            // Setting a flag turns DetectionDone false until the flag is cleared again.
            if (isAscending)
            {
                EnableDetectionAscending = true;
            }
            else
            {
                EnableDetectionDescending = true;
            }
        }

        public CommandBase CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelExecute, nameof(CancelCommand)));

        private void CancelExecute(object parameter)
        {
            DetectedLine = null;
            IsVisible = false;
        }

        /// <summary>
        /// ListenOn re-evaluates AcceptCanExecute whenever HasErrors changes, so Accept is disabled
        /// while the validator reports an error.
        /// </summary>
        public CommandBase AcceptCommand => _acceptCommand ?? (_acceptCommand = new DelegateCommand(AcceptExecute, AcceptCanExecute, nameof(AcceptCommand)).ListenOn(this, vm => vm.HasErrors));

        private bool AcceptCanExecute(object parameter)
        {
            return !HasErrors;
        }

        private void AcceptExecute(object parameter)
        {
            // The line is saved under the current LineNumber; clearing DetectedLine and hiding the
            // panel afterwards resets it for the next detection.
            var line = new OverheadLineResultContainer(DetectedLine, LineNumber, ActiveAnalysis);
            line.Save();
            DetectedLine = null;
            IsVisible = false;
        }

        public CommandBase CancelDetectionCommand => _cancelDetectionCommand ?? (_cancelDetectionCommand = new DelegateCommand(CancelDetectionExecute, nameof(CancelDetectionCommand)));

        /// <summary>
        /// Clears both continuation flags without touching the detected line or IsVisible, so the
        /// result stays on screen.
        /// </summary>
        private void CancelDetectionExecute(object parameter)
        {
            EnableDetectionAscending = false;
            EnableDetectionDescending = false;
        }

        /// <summary>
        /// Validation of this view model, which gates AcceptCommand, comes from
        /// OverheadLineNameValidator.
        /// </summary>
        protected override IValidator<OverheadLineDetectionFinished> Validator()
        {
            return new OverheadLineNameValidator();
        }

        #region Fields

        private OverheadLine _line;
        private IAnalysis3D _activeAnalysis;
        private ILinkedTrack _selectedTrack;
        private CommandBase _cancelCommand;
        private CommandBase _acceptCommand;
        private string _lineNumber;
        private bool _isVisible;
        private CommandBase _continueCommand;
        private readonly PointCloud3DViewModel _pointCloud;
        private CommandBase _cancelDetectionCommand;
        private bool _enableAscendingDetection;
        private bool _enableDescendingDetection;

        #endregion Fields
    }
}
