/*
 * Error for an unusable destination path; it derives directly from ServiceManagerException, so
 * validation catch blocks miss it.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

public class InvalidDestinationDataPathException : ServiceManagerException
{
    public InvalidDestinationDataPathException(string message) : base(message)
    {
    }
}
