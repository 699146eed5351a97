/*
 * Design-time linked track node with fixed placeholder analysis and track headers.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D.LinkedTracks
{
    internal class DesignData : LinkedTrackNodeViewModel
    {
        public DesignData() : base("parent", "Demo Child") { }
    }
}
