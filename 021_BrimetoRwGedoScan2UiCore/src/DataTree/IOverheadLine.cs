/*
 * Wraps an overhead line with its own, analysis and track headers and its owning analysis.
 */
using Brimeto.Rw.Core.Track.Lines;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IOverheadLine
{
    OverheadLine OverheadLine { get; }

    string Header { get; }
    string Analysis3DHeader { get; }
    string TrackHeader { get; }

    IAnalysis3D Parent { get; }
}
