/*
 * Base error for failed service start or stop runs, which keeps the execution result on the
 * exception so handlers can inspect it. The two-argument constructor takes the inner exception
 * from the result. The three-argument constructor uses the cause passed in.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;

/// <summary>
/// Represents an exception that occurs when a service execution operation fails.
/// </summary>
public class ServiceExecutionException : ServiceManagerException
{
    /// <summary>
    /// Gets the service execution result associated with this exception.
    /// </summary>
    public ServiceExecutionResult ExecutionResult { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceExecutionException"/> class with a specified error message and execution result.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="result">The result of the service execution that caused the exception.</param>
    public ServiceExecutionException(string message, ServiceExecutionResult result) : base(message, result.Exception)
    {
        // The base call reads result.Exception before this line runs, so a null result fails
        // there; the inner exception is whatever the result carries.
        ExecutionResult = result;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceExecutionException"/> class with a specified error message,
    /// service execution result, and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="result">The result of the service execution that caused the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public ServiceExecutionException(string message, ServiceExecutionResult result, Exception inner)
        : base(message, inner)
    {
        // Here the given cause becomes InnerException, and the result's own Exception is not
        // consulted.
        ExecutionResult = result;
    }
}
