/*
 * Carries a finished track, its name and the target analysis to the handler registered through
 * Mediator.RegisterRootAnalysis3DNode. The constructor stores the values without checks.
 * SelectAsPrimaryTrack defaults to false and is set after construction. ToString reports the flag,
 * for example 'T1' (should become the primary track).
 */
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

/// <summary>
/// Requests adding a new <see cref="BSplineTrack"/> to a given <see cref="IAnalysis3D"/> element, so that
/// it gets saved in the Analysis3D Tools data directory: &lt;project&gt;/ToolData/Analyis3D/Tools
/// </summary>
public sealed class AddTrackToAnalysisRequest
{
    public AddTrackToAnalysisRequest(BSplineTrack resultingTrack, string trackName, IAnalysis3D targetAnalysis3D)
    {
        ResultingTrack = resultingTrack;
        TrackName = trackName;
        TargetAnalysis3D = targetAnalysis3D;
    }
    public BSplineTrack ResultingTrack { get; }
    public string TrackName { get; }
    public IAnalysis3D TargetAnalysis3D { get; }
    public bool SelectAsPrimaryTrack { get; set; }
    public override string ToString()
        => SelectAsPrimaryTrack
            ? $"'{TrackName}' (should become the primary track)"
            : $"'{TrackName}'";
}
