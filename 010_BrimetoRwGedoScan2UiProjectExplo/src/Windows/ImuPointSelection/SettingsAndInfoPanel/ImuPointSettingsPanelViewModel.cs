/*
 * Holds the panel's choices: the reference point file, the picking mode with its settings, and the
 * design track. Every project fix point file is wrapped in a FixPointNodeWithLock. Once IMU
 * reference points exist, the selection locks. Unlocking puts every file in lock mode, so only
 * files containing all current point ids can be chosen. Choosing a file outside lock mode clears
 * the IMU service, while inside lock mode the points are kept and the lock is re-evaluated. Both
 * paths raise FixPointSelectionChanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Rw.Core.Devices.IMU.Processing;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services.Imu;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.SettingsAndInfoPanel;

public class  ImuPointSettingsPanelViewModel : ViewModelBase
{
   private readonly ImuService _imuService;

   private PointPickingType _selectedPickingType;

   private bool _fixPointSelectionLocked;

   private CommandBase _unlockFixPointSelectionCommand;

   private FixPointNodeWithLock _selectedFixPointNodeWithLock;


   private bool _designTracksLocked;

   private string _selectedDesignTrackName;

   internal ImuPointSettingsPanelViewModel(ImuService imuService, FixPointsNodeViewModel fixPointNode)
   {
      _imuService = imuService ?? throw new ArgumentNullException(nameof(imuService));
      // The file list is built once, from the project's fix point files at construction time.
      this.ProjectFixPoints = new ObservableCollection<FixPointNodeWithLock>(ProjectExplorerTool.Instance.FixPointsRootNode
         .FixPointFiles
         .Select(f => new FixPointNodeWithLock(f))
         .ToArray());

      // The field is set directly rather than through the setter, so construction never clears the
      // IMU service or raises FixPointSelectionChanged. If no header matches, or fixPointNode is
      // null, the first file is used. With no files the selection is null.
      _selectedFixPointNodeWithLock = this.ProjectFixPoints.FirstOrDefault(f => f.FixPointNode.Header == fixPointNode?.Header) ?? this.ProjectFixPoints.FirstOrDefault();
      this.PointPickingOptions = new ObservableCollection<PointPickingType>
      {
            PointPickingType.CheckerBoard,
            PointPickingType.DirectSelection
      };

      SelectedPickingType = PointPickingOptions.FirstOrDefault();

      FixPointSelectionLocked = false;

      CheckerBoardSettings = new CheckerBoardMode();
      PlaneSettings = new PlaneMode();

      // Any change inside the checkerboard settings is reported as a change of
      // CheckerBoardSettings, so bindings read it again.
      CheckerBoardSettings.PropertyChanged += (_, _) =>
      {
         OnPropertyChanged(nameof(CheckerBoardSettings));
      };

      // The localized "none" entry comes first and is the default selection. SelectedDesignTrack
      // returns null for it unless a track has that exact name.
      DesignTracks = new List<string>
      {
         Localizer.Get("ImuPointSynchronizationDialog/None")
      };

      DesignTracks.AddRange(ProjectExplorerTool.Instance.TracksRootNode.DesignTrackFiles.Select(t => t.Name).ToArray());
      SelectedDesignTrackName = DesignTracks.First();
   }

   public ObservableCollection<FixPointNodeWithLock> ProjectFixPoints { get; }

   public ObservableCollection<PointPickingType> PointPickingOptions { get; }

   public CheckerBoardMode CheckerBoardSettings { get; }

   public PlaneMode PlaneSettings { get; }

   /// <summary>
   /// Gets or sets the selected fix point file.
   /// </summary>
   public FixPointNodeWithLock SelectedFixPointNodeWithLock
   {
      get => _selectedFixPointNodeWithLock;
      set
      {
         // Files are compared by FileName. Choosing the same file again, or another wrapper with
         // the same file name, is ignored. Going from null to null is also ignored.
         if (_selectedFixPointNodeWithLock?.FixPointNode.FileName == value?.FixPointNode.FileName)
         {
            return;
         }

         // Records the file that was selected before. Switching back to that file resets the
         // record to null. For example, going from A to B stores A, and going from B back to A
         // clears it.
         PreviouslySelectedFixPointNode = PreviouslySelectedFixPointNode == value ? null : _selectedFixPointNodeWithLock;

         _selectedFixPointNodeWithLock = value;

         // Outside lock mode a new file makes the picked points invalid, so the service is
         // cleared. In lock mode only files holding every point id could be chosen, so the points
         // are kept.
         if (value == null || !value.LockMode)
         {
            _imuService.Clear();
            // The event starts with an empty handler, so Invoke needs no null check. The arguments
            // are passed as null.
            this.FixPointSelectionChanged.Invoke(this, null);
         }
         else
         {
            this.ReevaluateFixPoints();
         }

         OnPropertyChanged(nameof(SelectedFixPointNodeWithLock));
      }
   }

   public bool FixPointSelectionLocked
   {
      get => _fixPointSelectionLocked;
      set
      {
         if (_fixPointSelectionLocked != value)
         {
            _fixPointSelectionLocked = value;
            OnPropertyChanged(nameof(FixPointSelectionLocked));
            OnPropertyChanged(nameof(FixPointSelectionEnabled));
         }
      }
   }

   public PointPickingType SelectedPickingType
   {
      get => _selectedPickingType;
      set
      {
         if (_selectedPickingType != value)
         {
            _selectedPickingType = value;
            OnPropertyChanged(nameof(SelectedPickingType));
            OnPropertyChanged(nameof(ShowCheckerBoardSettings));
            OnPropertyChanged(nameof(ShowPlaneSettings));
            OnPropertyChanged(nameof(ShowSphereSettings));

            switch (value)
            {
               case PointPickingType.CheckerBoard:
                  CheckerBoardSettings.OnSelected();
                  break;
               case PointPickingType.DirectSelection:
                  PlaneSettings.OnSelected();
                  break;
               // Only the two listed modes have settings to activate. Any other value throws after
               // it has already been stored and announced.
               default:
                  throw new NotSupportedException(value.ToString());
            }
         }
      }
   }

   public FixPointNodeWithLock PreviouslySelectedFixPointNode { get; private set; }
   /// <summary>
   /// SelectedFixPointNodeWithLock must not be null when this is read.
   /// </summary>
   public FixPointsNodeViewModel SelectedFixPointNode => SelectedFixPointNodeWithLock.FixPointNode;

   public bool FixPointSelectionEnabled => !FixPointSelectionLocked;

   public bool ShowCheckerBoardSettings => SelectedPickingType == PointPickingType.CheckerBoard;

   public bool ShowPlaneSettings => SelectedPickingType == PointPickingType.DirectSelection;

   public bool ShowSphereSettings => SelectedPickingType == PointPickingType.Sphere;
  
   public List<string> DesignTracks { get; }

   public string SelectedDesignTrackName
   {
      get => _selectedDesignTrackName;

      set
      {
         // Assigns and notifies without checking whether the value changed.
         _selectedDesignTrackName = value;
         OnPropertyChanged(nameof(SelectedDesignTrackName));
      }
   }

   /// <summary>
   /// Looks up the track by name on every read, using an ordinal, case-sensitive comparison.
   /// Returns null for the "none" entry or for a name that matches no track.
   /// </summary>
   public BSplineTrack SelectedDesignTrack =>
      ProjectExplorerTool.Instance.TracksRootNode.DesignTrackFiles.Where(d => d.Name.Equals(SelectedDesignTrackName))
         .Select(d => d.Track).FirstOrDefault();

   public bool DesignTracksLocked
   {
      get => _designTracksLocked;
      set
      {
         if (_designTracksLocked != value)
         {
            _designTracksLocked = value;
            OnPropertyChanged(nameof(DesignTracksLocked));
            OnPropertyChanged(nameof(DesignTracksEnabled));
         }
      }
   }

   public event EventHandler<EventArgs> FixPointSelectionChanged = delegate { };

   public bool DesignTracksEnabled => !DesignTracksLocked;

   public CommandBase UnlockFixPointSelectionCommand
   {
      get
      {
         // The command is created once, on first use. ListenOn re-checks CanExecute whenever
         // FixPointSelectionLocked changes, so the button is enabled only while the selection is
         // locked.
         return _unlockFixPointSelectionCommand ??= new DelegateCommand(this.UnlockFixPointSelectionExecute,
               this.UnlockFixPointSelectionCanExecute, nameof(this.UnlockFixPointSelectionCommand))
            .ListenOn(this, viewModel => viewModel.FixPointSelectionLocked);
      }
   }

   private bool UnlockFixPointSelectionCanExecute(object parameter)
   {
      return FixPointSelectionLocked;
   }

   /// <summary>
   /// Enables the file selector and turns on lock mode for every file. A file is locked when it
   /// lacks any current point id. For example, with points P1 and P2, a file holding only P1 gets
   /// Locked true and IsAvailable false.
   /// </summary>
   private void UnlockFixPointSelectionExecute(object parameter)
   {
      FixPointSelectionLocked = false;

      foreach (var file in ProjectFixPoints)
      {
         file.LockMode = true;
         file.Locked = !this.CheckFixPointNodeViability(file.FixPointNode);
      }
   }

   private bool CheckFixPointNodeViability(IReferencePointDictionary fixPointNode)
   {
      // All returns true for an empty point list, so every file counts as viable when no points
      // are picked.
      return _imuService.ReferencePoints.All(point => fixPointNode.ReferencePoints.ContainsKey(point.Id));
   }

   /// <summary>
   /// Runs after a file is chosen in lock mode. It notifies listeners, locks again if points exist,
   /// and ends lock mode so every file shows as available.
   /// </summary>
   private void ReevaluateFixPoints()
   {
      this.FixPointSelectionChanged.Invoke(this, null);
      this.FixPointSelectionLocked = _imuService.ReferencePoints.Any();

      foreach (var file in this.ProjectFixPoints)
      {
         file.LockMode = false;
      }
   }
}
