/*
 * Verification failure raised when a file differs between source and destination. The
 * parameterless constructor supplies a default message, while the others take the caller's text
 * and optionally an inner cause.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;

public class FileMismatchFoundDuringVerificationException : WorkspaceVerificationException
{
    public FileMismatchFoundDuringVerificationException() : base("File mismatch found during verification") { }

    public FileMismatchFoundDuringVerificationException(string message) : base(message) { }

    public FileMismatchFoundDuringVerificationException(string message, Exception innerException) : base(message, innerException) { }
}
