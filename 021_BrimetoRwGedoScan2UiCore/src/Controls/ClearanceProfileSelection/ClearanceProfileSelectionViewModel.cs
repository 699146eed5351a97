/*
 * Holds the user's choice of static clearance profile and optional dynamic clearance profile, plus
 * the lists they are picked from. Initialize clears everything and loads static profiles from
 * ProfileService. It then reselects the profile whose name is saved in AppSettings.CollisionShape
 * and fills each dynamic source list only when its AppArmor.Check passes. The two selection
 * setters work together: choosing a real static profile clears the dynamic one, while the
 * EmptyClearanceProfile placeholder lets a dynamic profile stay active, and clearing the dynamic
 * profile restores the saved static one. Both setters raise events carrying the current pair, and
 * the commands receive this instance to drive loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.NorraviaWagon3D;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Commands;
using Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection.Dynamic;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Controls.ClearanceProfileSelection
{
  public sealed class ClearanceProfileSelectionViewModel : ViewModelBase
  {
    private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(nameof(ClearanceProfileSelectionViewModel));

    /// <summary>
    /// Track the dynamic profile was chosen for; it stays null after CreateFor3DAnalysis until a
    /// caller sets CurrentTrack.
    /// </summary>
    private BSplineTrack _currentTrack;
    private IClearanceProfile _selectedClearanceProfile;
    private IDynamicClearanceProfile _selectedDynamicClearanceProfile;
    private CommandBase _openClearanceProfileCommand;
    private AsyncCommandBase _selectWagonCompositionsCommand;
    private CommandBase _openDynamicProfileFileCommand;
    private AsyncCommandBase _loadNorraviaDynamicClearanceCommand;
    private AsyncCommandBase _loadCustomFunctionClearanceCommand;
    private CommandBase _removeDynamicProfileCommand;

    #region factory

    /// <summary>
    /// Unlike CreateForProfiles2D this does not call Initialize, so the caller must call it before
    /// any list is filled.
    /// </summary>
    public static ClearanceProfileSelectionViewModel CreateFor3DAnalysis(Func<IAnalysis3D> getAnalysisFunc, IProgress<int> progressCallback)
    {
      return new ClearanceProfileSelectionViewModel(getAnalysisFunc, progressCallback);
    }

    /// <summary>
    /// Throws ArgumentNullException for a null track, then fills all lists at once through
    /// Initialize.
    /// </summary>
    public static ClearanceProfileSelectionViewModel CreateForProfiles2D(BSplineTrack track, ITrackInfo trackInfo)
    {
      var result = new ClearanceProfileSelectionViewModel(track, trackInfo);
      result.Initialize();

      return result;
    }

    #endregion

    #region collections

    public ObservableCollection<IClearanceProfile> AvailableClearanceProfiles { get; } = new ObservableCollection<IClearanceProfile>();
    public ObservableCollection<NorraviaDynamicClearanceParameters> NorraviaClearanceParameters { get; } = new ObservableCollection<NorraviaDynamicClearanceParameters>();

    public ObservableCollection<CustomFunctionMetadata> SbbCustomFunctionFiles { get; } = new ObservableCollection<CustomFunctionMetadata>();
    public ObservableCollection<CustomFunctionMetadata> CisCustomFunctionFiles { get; } = new ObservableCollection<CustomFunctionMetadata>();
    public ObservableCollection<CustomFunctionMetadata> NouvlrCustomFunctionFiles { get; } = new ObservableCollection<CustomFunctionMetadata>();

    #endregion

    private ClearanceProfileSelectionViewModel(Func<IAnalysis3D> getAnalysisFunc, IProgress<int> progressCallback)
    {
      Context = new ClearanceProfileSelectionFor3DAnalysis(getAnalysisFunc, progressCallback);
    }

    private ClearanceProfileSelectionViewModel(BSplineTrack track, ITrackInfo trackInfo)
    {
      // Assigning CurrentTrack runs its setter, which sets the dynamic selection to null; that is
      // already null, so the setter returns early.
      Context = new ClearanceProfileSelectionFor2DProfiles(trackInfo);
      CurrentTrack = track ?? throw new ArgumentNullException(nameof(track));
    }

    /// <summary>
    /// Tells the commands and DesignTrackLoader whether they serve a 3D analysis or 2D profiles;
    /// ToString prints it as well.
    /// </summary>
    internal IClearanceProfileSelectionContext Context { get; }

    #region track for dynamic clearance

    public BSplineTrack CurrentTrack
    {
      get => _currentTrack;
      set
      {
        if (value == _currentTrack) return;

        _currentTrack = value;
        OnPropertyChanged();

        // A dynamic profile belongs to the track it was chosen for, so changing the track drops
        // it.
        SelectedDynamicClearanceProfile = null;
      }
    }

    #endregion

    #region clearance profiles

    public IClearanceProfile SelectedClearanceProfile
    {
      get => _selectedClearanceProfile;
      set
      {
        // Comparing by reference makes repeated or nested assignments of the same value return
        // before any side effect or event.
        if (ReferenceEquals(_selectedClearanceProfile, value)) return;

        _selectedClearanceProfile = value;
        OnPropertyChanged();
        // Null also passes this test, so clearing the static profile clears the dynamic one too;
        // only the Empty placeholder keeps a dynamic profile selected. Removing the placeholder
        // takes it out of the list once a real profile or null is chosen.
        if (value is not EmptyClearanceProfile)
        {
          // The nested setter finds the new static value already stored, so it skips its restore
          // step and only removes the placeholder and raises its own event.
          SelectedDynamicClearanceProfile = null;
          AvailableClearanceProfiles.Remove(EmptyClearanceProfile.Instance);
        }

        // Only real profile names are saved, so Initialize and the dynamic setter can reselect the
        // user's last choice by name.
        if (value != null && value is not EmptyClearanceProfile)
          AppSettings.Default.CollisionShape = value.Name;

        // Raised after both fields have settled, so handlers receive the final static and dynamic
        // pair.
        SelectedClearanceProfileChanged?.Invoke(this, new SelectedClearanceChangedEventArgs(SelectedClearanceProfile, SelectedDynamicClearanceProfile));
      }
    }

    public event EventHandler<SelectedClearanceChangedEventArgs> SelectedClearanceProfileChanged;

    /// <summary>
    /// Returns any placeholder already in the list, or else adds the shared Instance, so repeated
    /// calls never add a duplicate.
    /// </summary>
    internal IClearanceProfile GetOrCreateEmptyProfile()
    {
      IClearanceProfile result = AvailableClearanceProfiles.OfType<EmptyClearanceProfile>().FirstOrDefault();
      if (result != null) return result;

      result = EmptyClearanceProfile.Instance;
      AvailableClearanceProfiles.Add(result);
      return result;
    }

    #endregion

    #region dynamic clearance profiles

    public IDynamicClearanceProfile SelectedDynamicClearanceProfile
    {
      get => _selectedDynamicClearanceProfile;
      set
      {
        if (ReferenceEquals(_selectedDynamicClearanceProfile, value)) return;

        _selectedDynamicClearanceProfile = value;
        OnPropertyChanged();

        // Only clearing the dynamic profile triggers a fallback: if the placeholder held the
        // static slot, the profile named in AppSettings.CollisionShape is reselected, or else the
        // first one. Example: the saved name matches nothing and the list is [A, B], so A is
        // selected.
        if (value == null)
        {
          if (SelectedClearanceProfile is EmptyClearanceProfile)
          {
            // This assignment calls back into this setter with null, which returns at once because
            // the field is already null.
            SelectedClearanceProfile =
              AvailableClearanceProfiles.FirstOrDefault(p => p.Name == AppSettings.Default.CollisionShape) ??
              AvailableClearanceProfiles.FirstOrDefault();
          }
          AvailableClearanceProfiles.Remove(EmptyClearanceProfile.Instance);
        }

        SelectedDynamicClearanceProfileChanged?.Invoke(this, new SelectedClearanceChangedEventArgs(SelectedClearanceProfile, SelectedDynamicClearanceProfile));
      }
    }

    public event EventHandler<EventArgs> DynamicClearanceCalculationStarted;
    public event EventHandler<EventArgs> DynamicClearanceCalculationCompleted;

    public event EventHandler<SelectedClearanceChangedEventArgs> SelectedDynamicClearanceProfileChanged;

    /// <summary>
    /// Internal so that commands can report the start and end of a dynamic clearance calculation;
    /// the given sender is passed on, not this instance.
    /// </summary>
    internal void RaiseDynamicClearanceCalculationStarted(object sender)
    {
      DynamicClearanceCalculationStarted?.Invoke(sender, EventArgs.Empty);
    }

    internal void RaiseDynamicClearanceCalculationCompleted(object sender)
    {
      DynamicClearanceCalculationCompleted?.Invoke(sender, EventArgs.Empty);
    }

    #endregion

    #region Commands

    /// <summary>
    /// Each command is built on first access and then cached, so bindings always receive the same
    /// instance.
    /// </summary>
    public CommandBase OpenClearanceProfileCommand =>
      _openClearanceProfileCommand ??= new OpenClearanceProfileCommand(this);

    public AsyncCommandBase SelectWagonCompositionsCommand =>
      _selectWagonCompositionsCommand ??= new SelectWagonCompositionsCommand(this);

    public CommandBase OpenDynamicProfileFileCommand =>
      _openDynamicProfileFileCommand ??= new OpenDynamicProfileFileCommand(this);

    public AsyncCommandBase LoadNorraviaDynamicClearanceCommand =>
      _loadNorraviaDynamicClearanceCommand ??= new LoadNorraviaDynamicClearanceCommand(this);

    public AsyncCommandBase LoadCustomFunctionClearanceCommand =>
      _loadCustomFunctionClearanceCommand ??= new LoadCustomFunctionClearanceCommand(this);

    /// <summary>
    /// Registered against SelectedDynamicClearanceProfile through ListenOn; its can-execute test
    /// requires a dynamic profile to be selected.
    /// </summary>
    public ICommand RemoveDynamicProfileCommand => _removeDynamicProfileCommand ??=
        new DelegateCommand(RemoveDynamicProfileExecute, RemoveDynamicProfileCanExecute)
          .ListenOn<ClearanceProfileSelectionViewModel, IDynamicClearanceProfile>(this, vm => vm.SelectedDynamicClearanceProfile)
      ;

    private bool RemoveDynamicProfileCanExecute(object parameter)
    {
      return SelectedDynamicClearanceProfile != null;
    }

    /// <summary>
    /// Clearing through the setter also restores the saved static profile when the placeholder held
    /// the static slot.
    /// </summary>
    private void RemoveDynamicProfileExecute(object parameter)
    {
      SelectedDynamicClearanceProfile = null;
    }

    #endregion

    /// <summary>
    /// Can be called again: Clear runs first, so repeated calls never pile up duplicate entries.
    /// </summary>
    public void Initialize()
    {
      Clear();

      Logger.Info("Loading Clearance Profiles...");

      LoadBaseProfiles();

      // Falls back to the first profile when the saved name is not found, and stays null when no
      // profiles were found.
      SelectedClearanceProfile = AvailableClearanceProfiles.FirstOrDefault(p => p.Name == AppSettings.Default.CollisionShape) ??
                                 AvailableClearanceProfiles.FirstOrDefault();

      // Each dynamic source list is filled only when its AppArmor.Check passes; otherwise it stays
      // empty after Clear.
      if (AppArmor.Check(207)) LoadNorravia();
      if (AppArmor.Check(208)) LoadSbb();
      if (AppArmor.Check(209)) LoadCis();
      if (AppArmor.Check(211)) LoadNouvlr();
    }

    public void Clear()
    {
      // Selections are reset before the lists are emptied, so both change events fire with null
      // values; a null selection is never written to AppSettings.
      SelectedClearanceProfile = null;
      SelectedDynamicClearanceProfile = null;

      AvailableClearanceProfiles.Clear();
      NorraviaClearanceParameters.Clear();
      CisCustomFunctionFiles.Clear();
      SbbCustomFunctionFiles.Clear();
      NouvlrCustomFunctionFiles.Clear();
    }

    #region load profiles

    private void LoadBaseProfiles()
    {
      foreach (var profile in ProfileService.EnumerateProfiles())
      {
        AvailableClearanceProfiles.Add(profile);
      }
    }

    private void LoadNorravia()
    {
      foreach (var parameter in ProfileService.EnumerateNorraviaWagonParameters())
      {
        NorraviaClearanceParameters.Add(parameter);
      }
    }

    private void LoadSbb()
    {
      foreach (var file in ProfileService.EnumerateCustomClearanceProfiles(".sbb"))
      {
        // Sbb files are marked as not needing a design track, while the Cis and Nouvlr files below
        // are marked as needing one.
        SbbCustomFunctionFiles.Add(new CustomFunctionMetadata(file, false));
      }
    }

    private void LoadCis()
    {
      foreach (var file in ProfileService.EnumerateCustomClearanceProfiles(".cis"))
      {
        CisCustomFunctionFiles.Add(new CustomFunctionMetadata(file, true));
      }
    }

    private void LoadNouvlr()
    {
      foreach (var file in ProfileService.EnumerateCustomClearanceProfiles(".nouvlr"))
      {
        NouvlrCustomFunctionFiles.Add(new CustomFunctionMetadata(file, true));
      }
    }

    #endregion

    public override string ToString()
    {
      return $"{nameof(ClearanceProfileSelectionViewModel)} for {Context}";
    }
  }
}
