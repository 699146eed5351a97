namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions;

/// <summary>
/// Base exception class for all service manager related errors.
/// </summary>
public class ServiceManagerException : Exception
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceManagerException"/> class.
    /// </summary>
    public ServiceManagerException()
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceManagerException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public ServiceManagerException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceManagerException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public ServiceManagerException(string message, Exception inner) : base(message, inner)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ServiceManagerException"/> class with a reference
    /// to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="inner">The exception that is the cause of the current exception.</param>
    public ServiceManagerException(Exception inner) : base(inner.Message, inner)
    {
    }
}
