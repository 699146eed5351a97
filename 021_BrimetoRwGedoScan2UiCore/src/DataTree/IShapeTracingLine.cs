/*
 * Wraps a shape-tracing line with its own, analysis and track headers and its owning 3D analysis.
 */
using Brimeto.Rw.Core.Track.Lines;

namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

public interface IShapeTracingLine
{
    ShapeTracingLine ShapeTracingLine { get; }
    string Header { get; }
    string Analysis3DHeader { get; }
    string TrackHeader { get; }
    IAnalysis3D Analysis3D { get; }
}
