/*
 * Base of the directory-transfer exceptions, itself derived from ServiceManagerException. The
 * missing-directory and locked-source exceptions derive from it.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions;

public class DirectoryTransferException : ServiceManagerException
{
    public DirectoryTransferException() { }

    public DirectoryTransferException(string message) : base(message) { }

    public DirectoryTransferException(string message, Exception ex) : base(message, ex) { }
}
