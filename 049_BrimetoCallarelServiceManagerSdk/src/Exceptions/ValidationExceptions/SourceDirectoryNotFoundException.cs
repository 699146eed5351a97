/*
 * Validation error for a missing source directory; it carries only the default message.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ValidationExceptions;

public class SourceDirectoryNotFoundException : ValidationException
{
    public SourceDirectoryNotFoundException()
    {
    }
}
