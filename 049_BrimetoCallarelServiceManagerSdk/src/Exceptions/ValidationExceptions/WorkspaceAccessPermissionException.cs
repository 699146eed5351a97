/*
 * Validation error for denied workspace access, with an optional message and inner cause.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

public class WorkspaceAccessPermissionException : ValidationException
{
    public WorkspaceAccessPermissionException()
    {
    }

    public WorkspaceAccessPermissionException(string message) : base(message)
    {
    }

    public WorkspaceAccessPermissionException(string message, Exception inner) : base(message, inner)
    {
    }
}
