namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

/// <summary>
/// Exception thrown when there are insufficient permissions to execute a service operation.
/// </summary>
public class InsufficientPermissionException : ValidationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="InsufficientPermissionException"/> class.
    /// </summary>
    public InsufficientPermissionException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InsufficientPermissionException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public InsufficientPermissionException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="InsufficientPermissionException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public InsufficientPermissionException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
