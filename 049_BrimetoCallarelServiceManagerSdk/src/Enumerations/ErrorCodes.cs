/*
 * Numeric outcomes of service commands; Success is 0 and unexpected failures use 99.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

public enum ErrorCodes
{
    Success = 0,
    ServiceNotFound = 1,
    InsufficientPermissions = 2,
    ServiceOperationTimeout = 3,
    InvalidArguments = 4,
    UnexpectedError = 99
}
