/*
 * Holds the line export dialog's choices: the track, the export mode, and how registered points
 * get chainages and distances. The registered-point choice is one enum field exposed as three
 * booleans for radio buttons, and setting one to true notifies all three. Platform report settings
 * are built only from design-source tracks, and the PlatformReport mode is offered only when those
 * settings found at least one norm. CanExport is announced again whenever the track or the mode
 * changes, because the platform report depends on both.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog.PlatFormControlReport;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ObjectRegistrationTool.LineExportDialog
{
    /// <summary>
    /// View model for the line export dialog.
    /// </summary>
    /// <seealso cref="Brimeto.Rw.Wpf.Core.ViewModels.ViewModelBase" />
    public class LineExportDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// The selected track, export mode and registered-point mode behind the properties below.
        /// </summary>
        private ILinkedTrack _selectedTrack;
        private LineExportMode _selectedExportMode;
        private RegisteredPointExportMode _registeredPointMode;

        public LineExportDialogViewModel(System.Collections.Generic.IEnumerable<ILinkedTrack> availableTracks)
        {
            this.AvailableTracks =
                new ObservableCollection<ILinkedTrack>(availableTracks);

            // Null when no tracks are available, which blocks PlatformReport export through
            // CanExport.
            this.SelectedTrack = this.AvailableTracks.FirstOrDefault();

            this.ExportModes = new ObservableCollection<LineExportMode>
            {
                LineExportMode.Polyline,
                LineExportMode.RegisteredPoints
            };

            // The dialog opens with Polyline selected.
            SelectedExportMode = ExportModes.First();

            // Only tracks whose source is Design are passed on, while SelectedTrack can still be
            // any available track.
            ControlReport = new PlatformControlExportSettingsViewModel(
                AvailableTracks.Where(t => t.Track.TrackSource == BSplineTrackSource.Design));

            // PlatformReport is appended last and only when at least one norm was loaded.
            if (ControlReport.NormList.Any())
            {
                this.ExportModes.Add(LineExportMode.PlatformReport);
            }
        }

        /// <summary>
        /// Gets the available tracks for export.
        /// </summary>
        /// <value>
        /// The available tracks for export.
        /// </value>
        public ObservableCollection<ILinkedTrack> AvailableTracks { get; }

        /// <summary>
        /// Gets the export modes.
        /// </summary>
        /// <value>
        /// The export modes.
        /// </value>
        public ObservableCollection<LineExportMode> ExportModes { get; }
        
        /// <summary>
        /// Gets the additional control report settings based on platform control.
        /// </summary>
        public PlatformControlExportSettingsViewModel ControlReport { get; }


        /// <summary>
        /// Gets a value indicating whether track calculation is allowed for the current settings.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [show track calculation]; otherwise, <c>false</c>.
        /// </value>
        public bool ShowTrackCalculation => this.SelectedExportMode == LineExportMode.RegisteredPoints;

        /// <summary>
        /// Gets or sets a value indicating whether to use the track at registration time for calculating chainages and distances.
        /// </summary>
        public bool UseTrackAtRegistrationTime
        {
            get => _registeredPointMode == RegisteredPointExportMode.TrackAtRegistrationTime;
            set
            {
                // Setting false is ignored: a radio group switches by setting another option to
                // true, which changes the enum and notifies all three properties.
                if (value)
                {
                    _registeredPointMode = RegisteredPointExportMode.TrackAtRegistrationTime;
                    OnPropertyChanged(nameof(UseTrackAtRegistrationTime));
                    OnPropertyChanged(nameof(UseSelectedTrack));
                    OnPropertyChanged(nameof(UseNoTrack));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to use the <see cref="SelectedTrack"/> for calculating chainages and distances.
        /// </summary>
        public bool UseSelectedTrack
        {
            get => _registeredPointMode == RegisteredPointExportMode.NewTrack;
            set
            {
                // Same pattern as UseTrackAtRegistrationTime: only true changes the mode.
                if (value)
                {
                    _registeredPointMode = RegisteredPointExportMode.NewTrack;
                    OnPropertyChanged(nameof(UseSelectedTrack));
                    OnPropertyChanged(nameof(UseTrackAtRegistrationTime));
                    OnPropertyChanged(nameof(UseNoTrack));
                }
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether to not use a track for calculating chainages and distances.
        /// </summary>
        public bool UseNoTrack
        {
            get => _registeredPointMode == RegisteredPointExportMode.WithoutTrack;
            set
            {
                // Same pattern: only true changes the mode.
                if (value)
                {
                    _registeredPointMode = RegisteredPointExportMode.WithoutTrack;
                    OnPropertyChanged(nameof(UseNoTrack));
                    OnPropertyChanged(nameof(UseTrackAtRegistrationTime));
                    OnPropertyChanged(nameof(UseSelectedTrack));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected track for status calculation during export.
        /// </summary>
        public ILinkedTrack SelectedTrack
        {
            get => _selectedTrack;
            set
            {
                // Compares references, so reassigning the same track raises nothing.
                if (_selectedTrack != value)
                {
                    _selectedTrack = value;
                    OnPropertyChanged(nameof(SelectedTrack));
                    OnPropertyChanged(nameof(CanExport));
                }
            }
        }

        /// <summary>
        /// Gets or sets the selected export mode.
        /// </summary>
        /// <value>
        /// The selected export mode.
        /// </value>
        public LineExportMode SelectedExportMode
        {
            get => _selectedExportMode;
            set
            {
                if (_selectedExportMode != value)
                {
                    _selectedExportMode = value;
                    OnPropertyChanged(nameof(SelectedExportMode));
                    // ShowTrackCalculation and CanExport are both derived from the mode, so they
                    // are announced with it.
                    OnPropertyChanged(nameof(ShowTrackCalculation));
                    OnPropertyChanged(nameof(CanExport));
                }
            }
        }

        /// <summary>
        /// Gets a value indicating whether the current export settings are valid.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance can export; otherwise, <c>false</c>.
        /// </value>
        public bool CanExport
        {
            get
            {
                // Only PlatformReport has conditions; every other listed mode can always export.
                switch (this.SelectedExportMode)
                {
                    case LineExportMode.CoordinateList:
                        return true;

                    case LineExportMode.Polyline:
                        return true;

                    case LineExportMode.RegisteredPoints:
                        return true;
                    case LineExportMode.PlatformReport:
                        // Needs AppArmor.Check(212u) to pass and a selected track, so an empty
                        // track list disables this mode.
                        return AppArmor.Check(212u) && SelectedTrack != null;

                    default:
                        // Any mode not listed here throws when CanExport is read.
                        throw new System.NotSupportedException(SelectedExportMode.ToString());
                }
            }
        }
    }
}
