/*
 * Verification failure for extra files in the destination. The parameterless constructor supplies
 * a default message, while the others take the caller's message and optional inner exception.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;

public class ExtraFileInDestinationException : WorkspaceVerificationException
{
    public ExtraFileInDestinationException() : base("Extra files found in the destination directory") { }

    public ExtraFileInDestinationException(string message) : base(message) { }

    public ExtraFileInDestinationException(string message, Exception innerException) : base(message, innerException) { }
}
