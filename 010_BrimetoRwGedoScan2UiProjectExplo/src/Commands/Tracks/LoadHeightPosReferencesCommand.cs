/*
 * Builds a new track from the command's current track combined with the references of another
 * track node passed as the command parameter. The base class then asks for a name and saves the
 * new track. Enabling depends only on the current track being present and not a design track; the
 * parameter is checked only when the command runs.
 */
using System.Windows;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.IO.Track.Factory;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;

/// <summary>
/// Creates a new track from the current track, using the references of the track given as parameter.
/// </summary>
public sealed class LoadHeightPosReferencesCommand : TrackCommandWithExistingTracksBase
{
  /// <summary>
  /// Initializes a new instance of the <see cref="LoadHeightPosReferencesCommand"/> class.
  /// </summary>
  /// <param name="trackNode">The parent node.</param>
  public LoadHeightPosReferencesCommand(TrackNodeViewModel trackNode) : base(trackNode)
  {
  }

  /// <summary>
  /// Used from a linked track node: the base class keeps the analysis header, so the saved track is
  /// also added to that analysis.
  /// </summary>
  public LoadHeightPosReferencesCommand(LinkedTrackNodeViewModel linkedNode) : base(linkedNode)
  {
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    return TrackCanBeModified;
  }

  /// <inheritdoc />
  protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
  {
    // A parameter that is not a track node, or a node whose Track is null, ends the command
    // silently without creating anything.
    if (parameter is not TrackNodeViewModel { Track: { } existingTrack })
    {
      return;
    }

    // The current track is combined with the references of the track chosen by the user.
    var newTrack = BSplineTrackFactory.CreateTrackWithCustomReferences(Track!, existingTrack);

    await AskUserForNameAndSaveNewTrackAsync(newTrack);
  }
}
