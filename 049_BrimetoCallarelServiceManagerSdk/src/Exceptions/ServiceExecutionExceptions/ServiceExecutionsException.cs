/*
 * Error for a failure across several service runs, which keeps the combined results for handlers.
 * Unlike the single-result exception, it never takes its inner exception from the results, and the
 * message-only form leaves InnerException null.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;

/// <summary>
/// Represents an exception that occurs when a service execution operation fails.
/// </summary>
public class ServiceExecutionsException : ServiceManagerException
{
    /// <summary>
    /// Gets the service execution result associated with this exception.
    /// </summary>
    public ServiceExecutionResults ExecutionResults { get; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceExecutionsException"/> class with a specified error message and execution result.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="results">The result of the service execution that caused the exception.</param>
    public ServiceExecutionsException(string message, ServiceExecutionResults results) : base(message)
    {
        // Only the message goes to the base class, so the results appear in Message only if the
        // caller wrote them into it.
        ExecutionResults = results;
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceExecutionsException"/> class with a specified error message,
    /// service execution result, and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="results">The result of the service execution that caused the exception.</param>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public ServiceExecutionsException(string message, ServiceExecutionResults results, Exception inner)
        : base(message, inner)
    {
        // The given cause becomes InnerException, and the results are kept beside it in their own
        // property.
        ExecutionResults = results;
    }
}
