/*
 * Base for failures while changing configuration; without arguments it uses a generic message,
 * otherwise the caller's message and cause.
 */
using System;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ConfigUpdateExceptions;

public class ConfigUpdateException : ServiceManagerException
{
    public ConfigUpdateException() : base("A configuration update operation failed") { }

    public ConfigUpdateException(string message) : base(message) { }

    public ConfigUpdateException(string message, Exception ex) : base(message, ex) { }
}
