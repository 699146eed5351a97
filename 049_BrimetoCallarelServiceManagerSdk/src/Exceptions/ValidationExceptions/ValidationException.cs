namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

/// <summary>
/// Exception thrown when validation fails for service-related operations or configurations.
/// </summary>
public class ValidationException : ServiceManagerException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationException"/> class.
    /// </summary>
    public ValidationException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ValidationException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ValidationException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="ex">The exception that is the cause of the current exception.</param>
    public ValidationException(string message, Exception ex) : base(message, ex)
    {
    }
}
