/*
 * Verification failure for a destination without enough storage. Its parameterless constructor
 * passes no text, so the base message "Workspace verification failed" applies.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions.WorkspaceVerificationExceptions;

public class InsufficientDestinationStorageException : WorkspaceVerificationException
{
    public InsufficientDestinationStorageException() {}

    public InsufficientDestinationStorageException(string message) : base(message) {}
}
