using System.Diagnostics.CodeAnalysis;

namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

/// <summary>
/// Represents an exception that is triggered when the current drive cannot be found during validation.
/// </summary>
[SuppressMessage("Microsoft.Design", "CA1032: Implement standard exception constructors")]
public class CurrentDriveNotFoundException : ValidationException
{
    /// <summary>
    /// Initializes a new instance of the <see cref="CurrentDriveNotFoundException"/> class with a predefined error message.
    /// </summary>
    public CurrentDriveNotFoundException()
        : base("The current drive could not be found.")
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CurrentDriveNotFoundException"/> class with a specified error message.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    public CurrentDriveNotFoundException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="CurrentDriveNotFoundException"/> class with a specified error message
    /// and a reference to the inner exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">The message that describes the error.</param>
    /// <param name="innerException">The exception that is the cause of the current exception.</param>
    public CurrentDriveNotFoundException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
