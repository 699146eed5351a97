/*
 * Holds a user-edited list of custom profiles, each with its own station and thickness. The valid
 * ones become station intervals sorted by station and are drawn as translucent slices in the 3D
 * view. A CollectionChanged handler keeps a cached array of valid profiles for drawing and raises
 * the count notifications; it is hooked up through MonitorCollectionChanges, which the constructor
 * turns on. Assigning Track re-fits every profile to the new track and drops those that can't be
 * updated. The commands for opening a file and for adding, editing or removing entries are created
 * on first use and receive this view model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using FluentValidation;
using SharpGL;
using SharpGL.Enumerations;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Commands;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator.Modes
{
  /// <summary>
  /// A profile generator for profiles where the user can specify a list of profiles in an external file.
  /// </summary>
  public class MultipleCustomProfileViewModel : ValidatableViewModelBase<MultipleCustomProfileViewModel>, IProfileCreator
  {
    /// <summary>
    /// Track the profiles were last updated against; it is assigned only through the Track
    /// property, so the list always matches it.
    /// </summary>
    private BSplineTrack _track;
    private CustomProfileViewModel _selectedProfile;

    public MultipleCustomProfileViewModel()
    {
      // The collection must exist before MonitorCollectionChanges is set, because turning
      // monitoring on subscribes to it and runs the handler once.
      CustomProfiles = new ObservableCollection<CustomProfileViewModel>();
      MonitorCollectionChanges = true;
    }


    /// <summary>
    /// Gets the profile creation mode.
    /// </summary>
    public ProfileCreationMode Mode => ProfileCreationMode.MultipleCustomProfiles;

    /// <summary>
    /// Gets or sets the track.
    /// </summary>
    public BSplineTrack Track
    {
      get => _track;
      set
      {
        // Keep a copy of the profiles before the track changes; only the profiles that can be
        // updated to the new track are added again.
        var profiles = CustomProfiles.ToArray();
        // Clear and each Add raise CollectionChanged, so with monitoring on, the cache and counts
        // are rebuilt after every step; for example, three profiles where one fails Update leave
        // two in the list after three rebuilds.
        CustomProfiles.Clear();
        _track = value;
        foreach (var profile in profiles)
        {
          // Update receives the new track, which may be null, and its result alone decides whether
          // the profile is kept.
          if (profile.Update(value))
          {
            CustomProfiles.Add(profile);
          }
        }
      }
    }

    /// <summary>
    /// Gets or sets the active analysis.
    /// </summary>
    public IAnalysis3D ActiveAnalysis { get; set; }

    /// <summary>
    /// Gets the expected number of profiles.
    /// </summary>
    public int ExpectedNumberOfProfiles => CustomProfiles.Count;

    /// <summary>
    /// Gets the custom profile collection.
    /// </summary>
    public ObservableCollection<CustomProfileViewModel> CustomProfiles { get; } 

    /// <summary>
    /// Gets or sets the selected profile in the list.
    /// </summary>
    public CustomProfileViewModel SelectedProfile
    {
      get => _selectedProfile;
      set
      {
        // Uses reference comparison, so selecting the same instance again raises no notification;
        // Draw uses the same reference test to pick the highlight colour.
        if (!ReferenceEquals(_selectedProfile, value))
        {
          _selectedProfile = value;
          OnPropertyChanged(nameof(SelectedProfile));
        }
      }
    }

    /// <summary>
    /// Gets or sets wether the <see cref="CustomProfiles"/> collection changes should be monitored, in order to
    /// update the properties accordingly.
    /// </summary>
    internal bool MonitorCollectionChanges
    {
      get => _monitorCollectionChanges;
      set
      {
        // Without this guard the handler could be subscribed twice and would then run twice per
        // change.
        if (value == _monitorCollectionChanges)
        {
          return;
        }

        _monitorCollectionChanges = value;
        if (value)
        {
          CustomProfiles.CollectionChanged += CustomProfilesOnCollectionChanged;
          // A synthetic Reset brings the rendering cache and the ExpectedNumberOfProfiles and
          // HasItems notifications up to date with any changes made while monitoring was off.
          var args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
          CustomProfilesOnCollectionChanged(this, args);
        }
        else
        {
          // While monitoring is off, changes leave _renderingProfiles and the count notifications
          // stale until it is turned on again.
          CustomProfiles.CollectionChanged -= CustomProfilesOnCollectionChanged;
        }

        OnPropertyChanged(nameof(MonitorCollectionChanges));
      }
    }

    /// <summary>
    /// Is true when the tool has at least one item.
    /// </summary>
    public bool HasItems => CustomProfiles.Count > 0;

    /// <summary>
    /// Gets the <see cref="CommandBase"/> for opening a new custom profile file.
    /// </summary>
    public CommandBase OpenCustomProfilesFileCommand
      => _openCustomProfilesFileCommand ?? (_openCustomProfilesFileCommand = new OpenCustomProfilesFileCommand(this));

    /// <summary>
    /// Gets the <see cref="ICommand"/> allowing the user to add a new <see cref="CustomProfileViewModel"/>.
    /// </summary>
    public CommandBase AddCustomProfileCommand
      => _addCustomProfileCommand ?? (_addCustomProfileCommand = new AddCustomProfileCommand(this));

    /// <summary>
    /// Gets the <see cref="ICommand"/> allowing the user to edit an existing <see cref="CustomProfileViewModel"/>.
    /// </summary>
    public CommandBase EditCustomProfileCommand
      => _editCustomProfileCommand ?? (_editCustomProfileCommand = new EditCustomProfileCommand(this));

    /// <summary>
    /// Gets the <see cref="ICommand"/> allowing the user to remove an existing <see cref="CustomProfileViewModel"/> from the list.
    /// </summary>
    public CommandBase RemoveCustomProfileCommand
      => _removeCustomProfileCommand ?? (_removeCustomProfileCommand = new RemoveCustomProfileCommand(this));

    /// <summary>
    /// Gets the profile intervals.
    /// </summary>
    /// <returns>The next profile interval for extracting profiles.</returns>
    public IEnumerable<StationInterval> GetStationIntervals()
    {
      // Invalid profiles are skipped and the rest are ordered by internal station, so intervals
      // follow the track whatever the list order; ExpectedNumberOfProfiles still counts every
      // entry, valid or not.
      var customProfileViewModels = CustomProfiles
                          .Where(w => w.IsValid)
                          .OrderBy(o => o.InternalStation);
      foreach (var viewModel in customProfileViewModels)
      {
        var stationInMeter = viewModel.InternalStation;
        // Thickness is the full width and StationInterval takes half of it; for example, a
        // thickness of 0.2 gives 0.1 on each side of the station.
        var halfThicknessInMeter = viewModel.Thickness / 2.0;
        // Intervals are built lazily as the caller enumerates, using the Track and ActiveAnalysis
        // current at that moment.
        yield return new StationInterval(ActiveAnalysis, Track, stationInMeter, halfThicknessInMeter, ProfileCreationTool.Bounds);
      }
    }

    /// <summary>
    /// Draws the info for this current profile creator. It is responsible for showing the user the current profile creation
    /// setup.
    /// </summary>
    /// <param name="gl">The OpenGL context.</param>
    /// <param name="cameraOffset">The current camera offset.</param>
    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
      // The cached array is read once, so the loop works on one array even if the collection
      // handler replaces the field during drawing; it is null until the first refresh.
      var renderingProfiles = _renderingProfiles;
      if (renderingProfiles == null)
      {
        return;
      }

      gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);
      foreach (var renderingProfile in renderingProfiles)
      {
        // The corners go start-left, start-right, end-right, end-left, so they run around the
        // slice instead of crossing it; each is shifted by the camera offset.
        var start1 = renderingProfile.Start.LeftRailAtInnerEdge - cameraOffset;
        var start2 = renderingProfile.Start.RightRailAtInnerEdge - cameraOffset;
        var end1 = renderingProfile.End.RightRailAtInnerEdge - cameraOffset;
        var end2 = renderingProfile.End.LeftRailAtInnerEdge - cameraOffset;

        var color = ReferenceEquals(renderingProfile, SelectedProfile) ? ColorHighlight : ColorRegular;

        // A translucent fill is drawn first, then an almost opaque outline over the same four
        // corners, so the slice edges stay visible.
        gl.Color(color[0], color[1], color[2], (byte)150);
        gl.Begin(BeginMode.Quads);
        gl.Vertex(start1);
        gl.Vertex(start2);
        gl.Vertex(end1);
        gl.Vertex(end2);
        gl.End();

        gl.Color(color[0], color[1], color[2], (byte)250);
        gl.Begin(BeginMode.LineLoop);
        gl.Vertex(start1);
        gl.Vertex(start2);
        gl.Vertex(end1);
        gl.Vertex(end2);
        gl.End();
      }
    }

    /// <summary>
    /// Called by the UI whenever the owning control is visible or hidden.
    /// </summary>
    /// <param name="visible">If <c>true</c> the profile tool is visible.</param>
    public void OnVisibleChanged(bool visible)
    {
      // The list is cleared on every visibility change, whether the tool is shown or hidden.
      CustomProfiles.Clear();
    }

    /// <summary>
    /// Updates the profiles to render and notifies the dependent properties when the collection changes.
    /// </summary>
    private void CustomProfilesOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
    {
      // Only valid profiles are cached for drawing, which matches the filter in
      // GetStationIntervals.
      _renderingProfiles = CustomProfiles.Where(w => w.IsValid).ToArray();
      OnPropertyChanged(nameof(ExpectedNumberOfProfiles));
      OnPropertyChanged(nameof(HasItems));
    }

    /// <summary>
    /// Gets the fluent validator for this view model.
    /// </summary>
    /// <returns>This view model validator.</returns>
    protected override IValidator<MultipleCustomProfileViewModel> Validator()
    {
      return new MultipleCustomProfileValidator();
    }

    /// <summary>
    /// Defines the validation rules fro this view model.
    /// </summary>
    private sealed class MultipleCustomProfileValidator : AbstractValidator<MultipleCustomProfileViewModel>
    {
      public MultipleCustomProfileValidator()
      {
        // Validation fails while the list is empty, so this mode needs at least one profile.
        RuleFor(vm => vm.HasItems)
          .Must(haveItems => haveItems);
      }
    }


    /// <inheritdoc/>
    public bool LimitScanPointsChanged { get; set; }

    /// <summary>
    /// RGB components for regular and highlighted slices; Draw adds the alpha value in each colour
    /// call.
    /// </summary>
    private static readonly byte[] ColorRegular = { 0, 255, 0 };
    private static readonly byte[] ColorHighlight = { 0, 154, 217 };
    private bool _monitorCollectionChanges;
    private CustomProfileViewModel[] _renderingProfiles;
    private CommandBase _openCustomProfilesFileCommand;
    private CommandBase _addCustomProfileCommand;
    private CommandBase _editCustomProfileCommand;
    private CommandBase _removeCustomProfileCommand;
  }
}
