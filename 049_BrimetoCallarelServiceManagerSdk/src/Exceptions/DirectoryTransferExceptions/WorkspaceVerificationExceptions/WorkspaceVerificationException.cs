/*
 * Base of the workspace verification exceptions. When no message is given, the parameterless and
 * the inner-exception-only constructors both fall back to "Workspace verification failed".
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;

public class WorkspaceVerificationException : ServiceManagerException
{
    public WorkspaceVerificationException() : base("Workspace verification failed") { }

    public WorkspaceVerificationException(string message) : base(message) { }

    /// <summary>
    /// Lets a caller wrap any underlying exception as a verification failure without writing a
    /// message.
    /// </summary>
    public WorkspaceVerificationException(Exception inner) : base("Workspace verification failed", inner) { }

    public WorkspaceVerificationException(string message, Exception inner) : base(message, inner) { }
}
