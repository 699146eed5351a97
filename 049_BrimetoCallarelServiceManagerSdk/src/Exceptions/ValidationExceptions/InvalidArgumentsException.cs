/*
 * Validation error for settings or arguments that fail checks, with an optional message and inner
 * cause.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

public class InvalidArgumentsException : ValidationException
{
    public InvalidArgumentsException()
    {
    }

    public InvalidArgumentsException(string message) : base(message)
    {
    }

    public InvalidArgumentsException(string message, Exception inner) : base(message, inner)
    {
    }
}
