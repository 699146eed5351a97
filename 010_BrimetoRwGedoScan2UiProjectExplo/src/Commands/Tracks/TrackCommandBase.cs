/*
 * Shared base for commands that derive a new track from a track node: it keeps the node's current
 * track, asks the user for a unique name and saves the result at the tracks root. Built from a
 * plain track node, it follows the node's property changes so Track and the enabling flags stay
 * current. Built from a linked node, it reads the track once and remembers the analysis header, so
 * a saved track is also added to that analysis. Derived commands build the new track first and
 * then call AskUserForNameAndSaveNewTrackAsync.
 */
using FluentValidation;

using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Windows.TextInputDialog;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;

/// <summary>
/// Base class for any command that has tracks.
/// <see cref="TrackCommandBase"/>
/// </summary>
public abstract class TrackCommandBase : AsyncCommandBase
{
  /// <summary>
  /// Header of the source node: it is the default text in the name dialog and is also counted as a
  /// name already in use.
  /// </summary>
  private readonly string _uniqueTrackName;
  /// <summary>
  /// Null for plain track nodes. For linked nodes it picks the analysis that receives the new
  /// track.
  /// </summary>
  private readonly string? _analysisHeader;

  /// <summary>
  /// Initializes a new instance of the <see cref="TrackCommandBase"/> class.
  /// </summary>
  protected TrackCommandBase(TrackNodeViewModel trackNode)
  {
    ArgumentNullException.ThrowIfNull(trackNode);
    _uniqueTrackName = trackNode.Header;
    _analysisHeader = null;

    // Track may change, e.g. when the heightpos were changed
    trackNode.PropertyChanged += TrackNodeOnPropertyChanged;
    // The first call with null event args picks up the node's current track at once; otherwise
    // Track would stay null until the node's first property change.
    TrackNodeOnPropertyChanged(trackNode, null);
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="TrackCommandBase"/> class.
  /// </summary>
  protected TrackCommandBase(LinkedTrackNodeViewModel linkedNode)
  {
    ArgumentNullException.ThrowIfNull(linkedNode);
    _uniqueTrackName = linkedNode.Header;
    _analysisHeader = linkedNode.Analysis3DHeader;
    // A linked node's track is read once with no subscription, so later changes on that node do
    // not update Track.
    Track = linkedNode.Track;
  }

  /// <summary>
  /// Gets the track of the command.
  /// </summary>
  protected Brimeto.Rw.Core.Track.BSplineTrack? Track { get; private set; }

  #region Event Handling of TrackNode

  private void TrackNodeOnPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs? e)
  {
    // Every property change runs this check, but notifications are raised only when the track
    // instance changes (a reference comparison). A sender that is not a track node yields a null
    // track.
    var track = (sender as TrackNodeViewModel)?.Track;
    if (!ReferenceEquals(Track, track))
    {
      Track = track;
      RaiseCanExecuteChanged();
      OnPropertyChanged(nameof(IsDesignTrack));
      OnPropertyChanged(nameof(TrackCanBeModified));
    }
  }

  #endregion

  /// <summary>
  /// With no track, both this and TrackCanBeModified are false, so the two flags are not simple
  /// opposites.
  /// </summary>
  public bool IsDesignTrack => Track != null && Track.TrackSource == Brimeto.Rw.Core.Track.BSplineTrackSource.DesignTrack;

  public bool TrackCanBeModified => Track != null && Track.TrackSource != Brimeto.Rw.Core.Track.BSplineTrackSource.DesignTrack;

  #region Okay, this gets stupid

  /// <summary>
  /// Adds the new track also to the analysis tool (if header was set in ctor)
  /// </summary>
  protected async ValueTask AskUserForNameAndSaveNewTrackAsync(Brimeto.Rw.Core.Track.BSplineTrack newTrack)
  {
    // Null means the user cancelled or there is no tracks root; nothing is saved then.
    var nameSetByUser = AskUserForUniqueName();
    if (nameSetByUser is null)
    {
      return;
    }

    TrackService.SaveTrackAtRoot(newTrack, nameSetByUser);

    if (_analysisHeader is not null)
    {
      // The target is the first analysis node whose header equals the one remembered from the
      // linked node.
      var analysis3D = ProjectExplorerTool.Instance.Analysis3DRootNode.Nodes.FirstOrDefault(f => f.Header == _analysisHeader);
      var linkedTrack = await Mediator.AddTrackToAnalysisAsync(new AddTrackToAnalysisRequest(newTrack, nameSetByUser, analysis3D!));
      if (linkedTrack is not null)
      {
        // The track returned by the mediator becomes the primary track of that analysis.
        linkedTrack.IsPrimaryTrack = true;
      }
    }
  }

  private string? AskUserForUniqueName()
  {
    var existingTracksNode = ProjectExplorerTool.Instance?.TracksRootNode;
    if (existingTracksNode is null)
    {
      return null;
    }

    // Names in use are all headers under the tracks root plus the source name. For example, root
    // tracks "A" and "B" with source "A" give the validator "A", "B", "A".
    var existingNames = existingTracksNode.Select(s => s.Header).ToList();
    existingNames.Add(_uniqueTrackName);

    IValidator<TextInputViewModel> validator = new NameInputValidator(existingNames.ToArray());
    var dialog = new TextInputDialog(Application.Current.MainWindow, "RenameDialog/Title", "RenameDialog/Message", validator)
    {
      Text = _uniqueTrackName
    };
    var dialogResult = dialog.ShowDialog();
    // GetValueOrDefault turns a null result (window closed without an answer) into false, so it
    // counts as a cancel.
    if (dialogResult.GetValueOrDefault() == false)
    {
      return null;
    }

    return dialog.Text;
  }

  #endregion
}
