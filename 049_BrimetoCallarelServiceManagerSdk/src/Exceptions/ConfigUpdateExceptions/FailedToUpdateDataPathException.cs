/*
 * Configuration-update failure for writing the data path to the settings file. Its parameterless
 * constructor uses a default message, and the others pass through the caller's message and cause.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ConfigUpdateExceptions;

public class FailedToUpdateDataPathException : ConfigUpdateException
{
    public FailedToUpdateDataPathException() : base("Failed to update data path in settings file") { }

    public FailedToUpdateDataPathException(string message) : base(message) { }

    public FailedToUpdateDataPathException(string message, Exception innerException) : base(message, innerException) { }
}
