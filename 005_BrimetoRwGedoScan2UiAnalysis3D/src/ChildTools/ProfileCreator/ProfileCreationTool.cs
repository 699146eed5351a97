/*
 * Holds the state behind a panel that makes cross-section profiles from the point cloud and passes
 * the drawing and per-mode input to one of three mode objects. Loading a project sets the database
 * and output folder, and closing a project clears them. Changes to the analysis, the track and
 * visibility go to every mode. Station updates and scan-point clicks go only to the single-profile
 * mode. The scan-point limits are stored in application settings and each change is flagged on the
 * selected mode. Profile groups arrive through the message bus, and the previous selection is kept
 * when it is still offered.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using FluentValidation;
using log4net;
using SharpGL;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Commands;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator
{
    /// <summary>
    /// UI for creating sets of profiles or single profiles. Several methods for creating are possible.
    /// These modes are:
    /// *  Single Profile
    /// * Multi Profile
    /// * Multiple Custom Profile
    /// </summary>
    public class ProfileCreationTool : ValidatableAvalonToolBase<ProfileCreationTool>, IAnalysisAvalonTool
    {
        /// <summary>
        /// Serves both as the dock content id passed to the base class and as the logger name.
        /// </summary>
        private const string AvalonContentId = "ProfileCreationTool";
        private readonly PointCloud3DViewModel _pointCloud3DViewModel;
        private Database _sdeDatabase;
        private IAnalysis3D _activeAnalysis;
        private IProfileCreator _selectedMode;
        internal static readonly Bounds2D Bounds = new Bounds2D(-100, -100, 100, 100);
        /// <summary>
        /// Default folder used until a project is loaded. After that the project's profiles
        /// directory replaces it, and closing the project sets it to an empty string.
        /// </summary>
        private string _outputPath = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        public ObservableCollection<IProfile2DGroup> AvailableProfileGroups { get; } =
            new ObservableCollection<IProfile2DGroup>();

        private IProfile2DGroup _selectedProfileGroup;
        private AsyncCommandBase _createProfilesCommand;
        private CommandBase _cancelCommand;

        private static readonly log4net.ILog Logger =
            log4net.LogManager.GetLogger(AvalonContentId);
        private string _baseName;
        private bool _isBusy;
        private int _progress;
        
        /// <summary>
        /// The modes array must exist before SelectedMode is set, because the setter subscribes to
        /// the first mode's ErrorsChanged. The setter also touches CreateProfilesCommand, so the
        /// command is created here on first use.
        /// </summary>
        public ProfileCreationTool(PointCloud3DViewModel pointCloud3DViewModel) : base(AvalonContentId)
        {
            _pointCloud3DViewModel = pointCloud3DViewModel;

            // The custom mode is the only one built without a reference back to this tool.
            AvailableModes = new IProfileCreator[]
            {
                new SingleProfileModeViewModel(this),
                new MultiProfileModeViewModel(this),
                new MultipleCustomProfileViewModel()
            };

            SelectedMode = AvailableModes[0];

            MessageBus.ProfileGroupsCollectionChanged += MessageBusOnProfileGroupsCollectionChanged;
        }

        public ValueTask OnProjectLoadedAsync(GedoScan2Project project)
        {
            SdeDatabase = project.Database;
            OutputPath = project.ProfilesDirectory;
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// A running creation is cancelled first, with a wait of at most 2000 ms, so that the
        /// database is not cleared while still in use. If the run is still busy after that, the
        /// failure is only logged, and the database and path are cleared anyway.
        /// </summary>
        public async ValueTask OnProjectClosingAsync()
        {
            // cancel any running tasks
            if (IsBusy)
            {
                Logger.WarnFormat("Project is closing during profile creation... trying to abort before database gets disposed");
                await CreateProfilesCommand.CancelAndWaitAsync(2 * 1000);

                if (IsBusy)
                {
                    Logger.Error("Failed to cancel collision test while project is closing");
                }
            }

            SdeDatabase = null;
            OutputPath = string.Empty;
        }

        /// <summary>
        /// Setting the same instance again does nothing. A new analysis replaces BaseName with its
        /// header, or with null when the value is null, and is then passed on to every mode.
        /// </summary>
        public IAnalysis3D ActiveAnalysis
        {
            get => _activeAnalysis;
            set
            {
                if (ReferenceEquals(_activeAnalysis, value))
                {
                    return;
                }
                _activeAnalysis = value;

                BaseName = value?.Header;

                OnPropertyChanged(nameof(ActiveAnalysis));

                // pass it down to all modes
                foreach (var mode in AvailableModes)
                {
                    mode.ActiveAnalysis = value;
                }
            }
        }

        /// <summary>
        /// The track is loaded before the position update and before the modes are made visible, so
        /// each mode already has the new track when those calls reach it.
        /// </summary>
        public async ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo, CameraChangedEventArgs cameraOrientation)
        {
            await OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
            await OnPrimaryTrackPositionChangedAsync(null, trackInfo);

            foreach (
                var mode in AvailableModes)
            {
                mode.OnVisibleChanged(true);
            }
        }

        public ValueTask OnToolDeactivatedAsync()
        {
            foreach (var mode in AvailableModes)
            {
                mode.OnVisibleChanged(false);
            }

            return ValueTask.CompletedTask;
        }

        public async ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryTrack)
        {
            // Waits at most five seconds for the track. A missing primary track sets every mode's
            // track to null.
            var track = primaryTrack == null ? null : await primaryTrack.GetTrackAsync(TimeSpan.FromSeconds(5));
            foreach (var mode in AvailableModes)
            {
                mode.Track = track;
            }
        }

        /// <summary>
        /// Only the single-profile mode follows the track position. A null trackInfo is ignored.
        /// The false flag differs from the true flag passed for scan-point clicks.
        /// </summary>
        public ValueTask OnPrimaryTrackPositionChangedAsync(object sender, ITrackInfo trackInfo)
        {
            if (SelectedMode is SingleProfileModeViewModel singleMode && trackInfo != null)
            {
                singleMode.UpdateStation(trackInfo.GlobalStation, false);
            }
            return ValueTask.CompletedTask;
        }

        /// <summary>
        /// Returns true only when the click is used. This needs the single-profile mode to be
        /// selected, a measurement to be present, and either no picking result or exactly Shift
        /// held. For example, Ctrl+Shift fails the exact comparison and returns false.
        /// </summary>
        public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult, MeasurementViewModel measurement)
        {
            if (!(SelectedMode is SingleProfileModeViewModel singleMode) || measurement == null || (pickingResult != null && pickingResult.ModifierKeys != ModifierKeys.Shift)) return ValueTask.FromResult(false);

            // check for nearest station next to clicked point
            singleMode.UpdateStation(measurement.GlobalStation, true);

            return ValueTask.FromResult(true);
        }

        public Database SdeDatabase
        {
            get => _sdeDatabase;
            set
            {
                if (!ReferenceEquals(_sdeDatabase, value))
                {
                    _sdeDatabase = value;
                    OnPropertyChanged(nameof(SdeDatabase));
                }
            }
        }

        public IProfile2DGroup SelectedProfileGroup
        {
            get => _selectedProfileGroup;
            set
            {
                if (ReferenceEquals(_selectedProfileGroup, value))
                {
                    return;
                }
                _selectedProfileGroup = value;
                OnPropertyChanged(nameof(SelectedProfileGroup));
            }
        }

        public IProfileCreator[] AvailableModes { get; }

        /// <summary>
        /// The handler moves from the old mode to the new one, so only the selected mode's
        /// validation errors re-query the create command.
        /// </summary>
        public IProfileCreator SelectedMode
        {
            get => _selectedMode;
            set
            {
                if (ReferenceEquals(_selectedMode, value))
                {
                    return;
                }

                if (_selectedMode != null)
                {
                    _selectedMode.ErrorsChanged -= SelectedModeOnErrorsChanged;
                }
                _selectedMode = value;
                OnPropertyChanged(nameof(SelectedMode));
                CreateProfilesCommand.RaiseCanExecuteChanged();

                if (value != null)
                {
                    value.ErrorsChanged += SelectedModeOnErrorsChanged;
                }
                
            }
        }

        public string OutputPath
        {
            get => _outputPath;
            set
            {
                if (_outputPath != value)
                {
                    _outputPath = value;
                    OnPropertyChanged(nameof(OutputPath));
                }
            }
        }

        public string BaseName
        {
            get => _baseName;
            set
            {
                if (_baseName != value)
                {
                    _baseName = value;
                    OnPropertyChanged(nameof(BaseName));
                }
            }
        }

        public bool IsBusy
        {
            get => _isBusy;
            set
            {
                if (_isBusy != value)
                {
                    _isBusy = value;
                    OnPropertyChanged(nameof(IsBusy));
                }
            }
        }

        public int Progress
        {
            get => _progress;
            set
            {
                if (_progress != value)
                {
                    _progress = value;
                    OnPropertyChanged(nameof(Progress));
                }
            }
        }

        /// <summary>
        /// These setters write straight to AppSettings.Default, so the values persist across tool
        /// instances. They dereference SelectedMode, so a mode must be selected before any of them
        /// is set.
        /// </summary>
        public bool LimitScanPoints
        {
            get => AppSettings.Default.LimitScanPoints;
            set
            {
                AppSettings.Default.LimitScanPoints = value;
                SelectedMode.LimitScanPointsChanged = value;
                OnPropertyChanged(nameof(LimitScanPoints));
            }
        }

        /// <summary>
        /// Left and Right raise change notifications for each other because the validator compares
        /// them. Editing one can then refresh the other's binding as well.
        /// </summary>
        public double LimitScanPointsLeft
        {
            get => AppSettings.Default.LimitScanPointsLeft;
            set
            {
                AppSettings.Default.LimitScanPointsLeft = value;
                SelectedMode.LimitScanPointsChanged = true;
                OnPropertyChanged(nameof(LimitScanPointsLeft));
                OnPropertyChanged(nameof(LimitScanPointsRight));
            }
        }

        public double LimitScanPointsRight
        {
            get => AppSettings.Default.LimitScanPointsRight;
            set
            {
                AppSettings.Default.LimitScanPointsRight = value;
                SelectedMode.LimitScanPointsChanged = true;
                OnPropertyChanged(nameof(LimitScanPointsRight));
                OnPropertyChanged(nameof(LimitScanPointsLeft));
            }
        }

        /// <summary>
        /// Top and Bottom pair up the same way, since the validator requires Bottom to be less than
        /// Top.
        /// </summary>
        public double LimitScanPointsTop
        {
            get => AppSettings.Default.LimitScanPointsTop;
            set
            {
                AppSettings.Default.LimitScanPointsTop = value;
                SelectedMode.LimitScanPointsChanged = true;
                OnPropertyChanged(nameof(LimitScanPointsTop));
                OnPropertyChanged(nameof(LimitScanPointsBottom));
            }
        }

        public double LimitScanPointsBottom
        {
            get => AppSettings.Default.LimitScanPointsBottom;
            set
            {
                AppSettings.Default.LimitScanPointsBottom = value;
                SelectedMode.LimitScanPointsChanged = true;
                OnPropertyChanged(nameof(LimitScanPointsBottom));
                OnPropertyChanged(nameof(LimitScanPointsTop));
            }
        }

        /// <summary>
        /// Draws nothing unless the panel is both visible and selected. Otherwise the selected mode
        /// draws its own overlay.
        /// </summary>
        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            if (!IsVisible || !IsSelected)
                return;

            SelectedMode.Draw(gl, cameraOffset);
        }
        /// <summary>
        /// Builds the scan-point limit rectangle in world space as offsets from the track centre:
        /// sideways along DirectionRight and vertically along DirectionUpwards. The corners are
        /// returned in the order left-bottom, left-top, right-top, right-bottom, which traces the
        /// outline. For example, with centre (0,0,0), right (1,0,0), up (0,0,1), left -2, right 2,
        /// bottom 0 and top 5, the corners are (-2,0,0), (-2,0,5), (2,0,5) and (2,0,0).
        /// </summary>
        public System.Collections.Generic.List<double[]> CreateBoundsVertices(ILocalTrackInfo trackInfo)
        {
            var boundsList =new System.Collections.Generic.List<double[]>();
            
            var left = LimitScanPointsLeft;
            var right = LimitScanPointsRight;
            var bottom = LimitScanPointsBottom;
            var top = LimitScanPointsTop;

            var leftBottom = trackInfo.TrackCenter + left * trackInfo.DirectionRight + bottom * trackInfo.DirectionUpwards;
            var rightBottom = trackInfo.TrackCenter + right * trackInfo.DirectionRight + bottom * trackInfo.DirectionUpwards;
            var leftTop = trackInfo.TrackCenter + left * trackInfo.DirectionRight + top * trackInfo.DirectionUpwards;
            var rightTop = trackInfo.TrackCenter + right * trackInfo.DirectionRight + top * trackInfo.DirectionUpwards;
            
            boundsList.Add(leftBottom.ToArray());
            boundsList.Add(leftTop.ToArray());
            boundsList.Add(rightTop.ToArray());
            boundsList.Add(rightBottom.ToArray());

            return boundsList;
        }

        #region Commands

        /// <summary>
        /// The command is created lazily and cached, so every caller shares the same cancellation
        /// state.
        /// </summary>
        public AsyncCommandBase CreateProfilesCommand => _createProfilesCommand ?? (_createProfilesCommand = new CreateProfilesCommand(this, _pointCloud3DViewModel));

        /// <summary>
        /// ListenOn makes the cancel button re-query CanExecute whenever IsBusy changes.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ?? (_cancelCommand = new DelegateCommand(CancelExecute, CancelCanExecute).ListenOn(this, vm => vm.IsBusy));

        /// <summary>
        /// Cancelling is allowed only while a run is active and no cancel has been requested yet.
        /// </summary>
        private bool CancelCanExecute(object parameter)
        {
            return IsBusy && !CreateProfilesCommand.IsCancellationRequested;
        }

        /// <summary>
        /// IsBusy stays true until the run actually stops, so CanExecute is raised here directly to
        /// disable the button as soon as the cancel is requested.
        /// </summary>
        private void CancelExecute(object parameter)
        {
            CreateProfilesCommand.Cancel();
            _cancelCommand.RaiseCanExecuteChanged();
        }
        #endregion

        /// <summary>
        /// The group list is rebuilt from the event. The old selection is restored if it is still
        /// contained. Otherwise the first group is selected, or null when the list is empty.
        /// </summary>
        private void MessageBusOnProfileGroupsCollectionChanged(object sender, ProfileGroupsCollectionChangedEventArgs e)
        {
            Logger.Info("Updating Profile Groups");
            var oldSelectedProfileGroup = SelectedProfileGroup;
            AvailableProfileGroups.Clear();
            foreach (var profileGroup in e.ProfileGroups)
            {
                AvailableProfileGroups.Add(profileGroup);
            }

            if (oldSelectedProfileGroup != null && AvailableProfileGroups.Contains(oldSelectedProfileGroup))
            {
                SelectedProfileGroup = oldSelectedProfileGroup;
            }
            else
            {
                SelectedProfileGroup = AvailableProfileGroups.FirstOrDefault();
            }
        }

        /// <summary>
        /// A change in the selected mode's validation errors re-queries whether profiles can be
        /// created.
        /// </summary>
        private void SelectedModeOnErrorsChanged(object sender, System.ComponentModel.DataErrorsChangedEventArgs e)
        {
            CreateProfilesCommand.RaiseCanExecuteChanged();
        }

        protected override IValidator<ProfileCreationTool> Validator()
        {
            return new ProfileCreationToolValidator();
        }
    }
}
