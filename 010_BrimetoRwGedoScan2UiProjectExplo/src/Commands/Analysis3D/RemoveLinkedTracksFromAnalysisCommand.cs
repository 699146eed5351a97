/*
 * Removes linked tracks from the 3D analysis whose header matches the clicked track's
 * Analysis3DHeader: every selected linked track in that analysis plus the clicked one. Each track
 * is hidden before it leaves the analysis; afterwards the analysis picks a primary track again if
 * the primary one was removed. If no analysis matches, nothing happens.
 */
using System;
using System.Linq;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Analysis3D
{
    public sealed class RemoveLinkedTracksFromAnalysisCommand : CommandBase
    {
        private readonly LinkedTrackNodeViewModel _linkedTrack;

        public RemoveLinkedTracksFromAnalysisCommand(LinkedTrackNodeViewModel linkedTrack)
        {
            _linkedTrack = linkedTrack ?? throw new ArgumentNullException(nameof(linkedTrack));
        }

        public override bool CanExecute(object parameter)
        {
            return !AppArmor.IsDemo();
        }

        protected override void DoExecute(object parameter)
        {
            var analysis3D =
                ProjectExplorerTool.Instance?.Analysis3DRootNode?.FirstOrDefault(f => f.Header == _linkedTrack.Analysis3DHeader);

            if (analysis3D == null)
                return;

            var relatedTracks = analysis3D.LinkedTracks.Where(w => w.IsSelected).ToList();
            if (!relatedTracks.Contains(_linkedTrack))
                relatedTracks.Add(_linkedTrack);

            foreach (var track in relatedTracks)
            {
                track.IsDisplayed = false;
                analysis3D.Remove(track);
            }

            analysis3D.EnsurePrimaryTrack();
        }
    }
}
