using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;

/// <summary>
/// The exception that is thrown when insufficient permissions prevent
/// a service from being started or stopped.
/// </summary>
public class InsufficientPermissionsException : ServiceExecutionException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InsufficientPermissionsException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="result">The execution result containing stdout/stderr from the failed operation.</param>
    public InsufficientPermissionsException(string message, ServiceExecutionResult result) : base(message, result)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InsufficientPermissionsException"/> class with a specified error message,
    /// execution result, and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="result">The execution result containing stdout/stderr from the failed operation.</param>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public InsufficientPermissionsException(string message, ServiceExecutionResult result, Exception inner)
        : base(message, result, inner)
    {
    }
}
