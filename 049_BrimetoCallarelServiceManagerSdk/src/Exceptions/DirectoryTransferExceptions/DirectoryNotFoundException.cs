/*
 * Directory-transfer exception for a missing directory. It shares its name with
 * System.IO.DirectoryNotFoundException, so the using directives in a file decide which type an
 * unqualified name refers to.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.DirectoryTransferExceptions;

public class DirectoryNotFoundException : DirectoryTransferException
{
    public DirectoryNotFoundException(string message) : base(message) { }

    public DirectoryNotFoundException(string message, Exception inner) : base(message, inner) { }
}
