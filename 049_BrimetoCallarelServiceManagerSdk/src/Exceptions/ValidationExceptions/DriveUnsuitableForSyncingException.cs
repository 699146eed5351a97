namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

/// <summary>
/// Exception thrown when a drive is not suitable for synchronization.
/// </summary>
public class DriveUnsuitableForSyncingException : ValidationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="DriveUnsuitableForSyncingException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public DriveUnsuitableForSyncingException(string message) : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DriveUnsuitableForSyncingException"/> class.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public DriveUnsuitableForSyncingException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
