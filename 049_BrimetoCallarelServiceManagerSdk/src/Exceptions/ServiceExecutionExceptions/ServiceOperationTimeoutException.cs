/*
 * Signals that a service operation ran out of time, and carries a ServiceExecutionResult
 * describing the failure for callers that catch it.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;

public class ServiceOperationTimeoutException : ServiceExecutionException
{
    public ServiceOperationTimeoutException(string message, ServiceExecutionResult result)
        : base(message, result) { }

    /// <summary>
    /// Builds the result from the error code and the same message, passing null as its third
    /// argument.
    /// </summary>
    public ServiceOperationTimeoutException(string message, ErrorCodes errorCode)
        : base(message, new ServiceExecutionResult(errorCode, message, null)) { }
}
