/*
 * Carries an overhead line and an edit flag to the handler registered through
 * Mediator.RegisterOverheadLineTool, without null checks.
 */
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

public class ShowOverheadLineRequest
{
    public ShowOverheadLineRequest(IOverheadLine overheadLine, bool edit)
    {
        OverheadLine = overheadLine;
        Edit = edit;
    }

    public IOverheadLine OverheadLine { get; }

    public bool Edit { get; }
}
