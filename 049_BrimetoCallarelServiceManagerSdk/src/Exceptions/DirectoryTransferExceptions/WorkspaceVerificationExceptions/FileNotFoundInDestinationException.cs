/*
 * Verification failure for files missing from the destination directory. The parameterless
 * constructor supplies a default message, while the others accept custom text and an inner
 * exception.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;

public class FileNotFoundInDestinationException : WorkspaceVerificationException
{
    public FileNotFoundInDestinationException() : base("Files are missing in the destination directory") { }

    public FileNotFoundInDestinationException(string message) : base(message) { }

    public FileNotFoundInDestinationException(string message, Exception innerException) : base(message, innerException) { }
}
