/*
 * Validation error for a destination drive that cannot be found, with an optional message.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

public class DestinationDriveNotFoundException : ValidationException
{
    public DestinationDriveNotFoundException()
    {
    }

    public DestinationDriveNotFoundException(string message) : base(message)
    {
    }
}
