using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;

/// <summary>
/// The exception that is thrown when a service failed to start.
/// </summary>
public class FailedToStartServiceException : ServiceExecutionException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="FailedToStartServiceException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="result">The result of the process execution that caused the exception.</param>
    public FailedToStartServiceException(string message, ServiceExecutionResult result) : base(message, result)
    {
    }
}
