using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;

/// <summary>
/// Exception that is thrown when a service operation (start, stop, restart) fails to complete successfully.
/// </summary>
public class ServiceOperationFailedException : ServiceExecutionException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceOperationFailedException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="result">The result of the service operation.</param>
    public ServiceOperationFailedException(string message, ServiceExecutionResult result)
        : base(message, result)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceOperationFailedException"/> class
    /// with a specified error message and a reference to the inner exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="result">The result of the service operation.</param>
    /// <param name="innerException">The exception that is the cause of this exception.</param>
    public ServiceOperationFailedException(string message, ServiceExecutionResult result, Exception innerException)
        : base(message, result, innerException)
    {
    }
}
