/*
 * Names the analysis to close for the handler from Mediator.RegisterAnalysis3DTool, and refuses a
 * null analysis.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

public sealed class CloseAnalysisRequest
{
    public CloseAnalysisRequest(IAnalysis3D analysis) => Analysis = analysis ?? throw new ArgumentNullException(nameof(analysis));

    public IAnalysis3D Analysis { get; }
}
