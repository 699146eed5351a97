namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

/// <summary>
/// Exception thrown when an operation is attempted with identical source and destination data paths.
/// </summary>
public class IdenticalSourceAndDestinationDataPathsException : ValidationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="IdenticalSourceAndDestinationDataPathsException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public IdenticalSourceAndDestinationDataPathsException(string message) : base(message)
    {
    }
}
