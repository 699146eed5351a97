/*
 * Exception for a destination directory that could not be cleaned up; it can wrap the exception
 * that caused it.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions;

public class CleanupDestinationDirectoryFailedException : ServiceManagerException
{
    public CleanupDestinationDirectoryFailedException() { }

    public CleanupDestinationDirectoryFailedException(Exception ex) : base(ex) { }
}
