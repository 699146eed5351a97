/*
 * Names which of two analysis tools Mediator.ShowTool asks the registered handler to show.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Requests;

public sealed class ShowAnalysis3DToolRequest
{
    public ShowAnalysis3DToolRequest(Tool requestedTool)
    {
        RequestedTool = requestedTool;
    }

    public Tool RequestedTool { get; }

    public enum Tool
    {
        RegisteredPointsTool,
        ObjectRegistrationTool,
        // the names the 3D analysis host handles
        RegisteredPoints = RegisteredPointsTool,
        ObjectRegistration = ObjectRegistrationTool,
        Analysis3DRegisteredPoints = RegisteredPointsTool,
    }
}
