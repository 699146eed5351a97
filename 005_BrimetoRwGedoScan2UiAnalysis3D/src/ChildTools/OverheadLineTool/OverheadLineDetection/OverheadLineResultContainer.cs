/*
 * Wraps a detected overhead line with its header and owning 3D analysis, exposes the line's
 * reference track name, and saves the line through LinesService under the analysis and line
 * headers.
 */
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineDetection;

public class OverheadLineResultContainer : IOverheadLine
{
    public OverheadLineResultContainer(OverheadLine overheadLine, string header, IAnalysis3D analysis)
    {
        OverheadLine = overheadLine;
        Header = header;
        // The analysis header is read once here, so Save keeps using this value even if the
        // analysis header changes later.
        Analysis3DHeader = analysis.Header;
        Parent = analysis;
    }

    public OverheadLine OverheadLine { get; }

    public string Header { get; }

    public string Analysis3DHeader { get; }

    public IAnalysis3D Parent { get; }
    
    public string TrackHeader => OverheadLine.ReferenceTrackName;

    public void Save()
    {
        LinesService.WriteOverheadLine(OverheadLine, Analysis3DHeader, Header);
    }
}
