/*
 * Carries the analysis whose node is about to be removed. ToString returns the analysis's own
 * text, so log lines name it.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;

public class PreviewAnalysis3DNodeRemovedEventArgs : EventArgs
{
    public PreviewAnalysis3DNodeRemovedEventArgs(IAnalysis3D analysis3D) => Analysis3D = analysis3D;

    public IAnalysis3D Analysis3D { get; }

    public override string ToString() => Analysis3D.ToString();
}
