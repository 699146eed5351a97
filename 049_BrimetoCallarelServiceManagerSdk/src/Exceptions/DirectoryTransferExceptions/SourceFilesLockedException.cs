/*
 * Directory-transfer exception for locked source files; it cannot wrap an inner exception.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions;

public class SourceFilesLockedException : DirectoryTransferException
{
    public SourceFilesLockedException() { }

    public SourceFilesLockedException(string message) : base(message) { }
}
