/*
 * Lets the user enter offset settings in a modal dialog and creates a track parallel to the
 * current one. The base class then names and saves that track. Unlike the references command, it
 * is enabled for design tracks too, because it only needs a track.
 */
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Tracks;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.OffsetTrack;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Tracks;

public sealed class OffsetTrackCommand : TrackCommandBase
{
  /// <summary>
  /// Initializes a new instance of the <see cref="OffsetTrackCommand"/> class.
  /// </summary>
  /// <param name="trackNode">The parent node.</param>
  public OffsetTrackCommand(TrackNodeViewModel trackNode) : base(trackNode)
  {
  }

  /// <summary>
  /// Initializes a new instance of the <see cref="OffsetTrackCommand"/> class.
  /// </summary>
  /// <param name="linkedNode">The parent node.</param>
  public OffsetTrackCommand(LinkedTrackNodeViewModel linkedNode) : base(linkedNode)
  {
  }

  /// <inheritdoc />
  public override bool CanExecute(object parameter)
  {
    // Design tracks are allowed here, unlike commands that check TrackCanBeModified.
    return Track != null;
  }

  /// <inheritdoc />
  protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
  {
    var viewModel = new OffsetTrackSettingsViewModel();

    var window = new OffsetTrackSettingsWindow
    {
      Owner = Application.Current.MainWindow,
      DataContext = viewModel
    };
    // ShowDialog returns a nullable bool, and anything but true (cancel, or the window closed)
    // stops the command before any track is built.
    var result = window.ShowDialog();
    if (result != true)
    {
      return;
    }

    // The view model holds the settings entered in the dialog and builds the parallel track from
    // the current track.
    var newTrack = viewModel.CreateParallelTrack(Track!);

    await AskUserForNameAndSaveNewTrackAsync(newTrack);
  }
}
