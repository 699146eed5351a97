/*
 * Base for track commands that let the user pick one of the project's existing design tracks. It
 * exposes that list from the project explorer and a menu enable flag, which is refreshed when the
 * context menu opens.
 */
using System.Collections.ObjectModel;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;

/// <summary>
/// <see cref="TrackCommandWithExistingTracksBase"/>
/// </summary>
public abstract class TrackCommandWithExistingTracksBase : TrackCommandBase
{
  protected TrackCommandWithExistingTracksBase(TrackNodeViewModel trackNode) : base(trackNode)
  {
  }

  protected TrackCommandWithExistingTracksBase(LinkedTrackNodeViewModel linkedNode) : base(linkedNode)
  {
  }

  /// <summary>
  /// Null when no project explorer instance exists.
  /// </summary>
  public ObservableCollection<TrackNodeViewModel>? ExistingDesignTracks => ProjectExplorerTool.Instance?.TracksRootNode.DesignTrackFiles;

  /// <summary>
  /// The enable flag depends on collection contents that raise no notification here, so opening the
  /// menu makes bindings read it again.
  /// </summary>
  internal void OnContextMenuOpened()
  {
    OnPropertyChanged(nameof(IsMenuItemEnabled));
  }


  /// <summary>
  /// Requires a modifiable current track and at least one design track; a null list counts as none.
  /// </summary>
  public bool IsMenuItemEnabled => TrackCanBeModified && ExistingDesignTracks?.Any() == true;
}
