/*
 * Error for a service that cannot be found; it carries no execution result, unlike the execution
 * exceptions.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;

public class ServiceNotFoundException : ServiceManagerException
{
    public ServiceNotFoundException()
    {
    }

    public ServiceNotFoundException(string message) : base(message)
    {
    }

    public ServiceNotFoundException(string message, Exception inner) : base(message, inner)
    {
    }
}
