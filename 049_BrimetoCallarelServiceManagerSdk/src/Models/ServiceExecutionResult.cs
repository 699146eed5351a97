/*
 * Outcome of a service operation: an error code, a message and an optional exception. Success is
 * derived from ErrorCode being 0, and SuccessResult builds that case through the private int
 * constructor. The public constructor casts an ErrorCodes value to int.
 */
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

public class ServiceExecutionResult
{
  public bool Success => ErrorCode == 0;
  public int ErrorCode { get; }
  public string Message { get; }
  public Exception Exception { get; }

  // Private constructor for success paths without an error
  private ServiceExecutionResult(int errorCode, string message, Exception exception = null)
  {
    ErrorCode = errorCode;
    Message = message;
    Exception = exception;
  }

  public ServiceExecutionResult(ErrorCodes errorCode, string message, Exception exception = null)
      : this((int)errorCode, message, exception)
  {
  }

  public static ServiceExecutionResult SuccessResult()
  {
    return new ServiceExecutionResult(0, "Operation completed successfully");
  }
}
