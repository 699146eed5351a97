/*
 * Action strings for the action argument of ExecuteServiceCommand. Because they are const, their
 * values are compiled into callers.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Constants;

/// <summary>
/// Holds actions for service management.
/// Used to standardize the string representation of service actions.
/// </summary>
public static class ServiceActions
{
    public const string Start = "Start";
    public const string Stop = "Stop";
}
