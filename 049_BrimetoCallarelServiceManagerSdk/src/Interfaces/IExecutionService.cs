/*
 * Controls Windows services, either one at a time by name or as the group described by an
 * IServiceSettings. It can run a command with a timeout, check whether a service is running or
 * stopped, and start, stop or ensure services are running, with cancellation supported.
 */
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Callarel.ServiceManager.Sdk.Models;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IExecutionService
{
    /// <summary>
    /// The action argument is a string such as ServiceActions.Start or Stop; the timeout defaults
    /// to 10 seconds.
    /// </summary>
    Task<ServiceExecutionResult> ExecuteServiceCommand(string serviceName, string action, int timeoutInSeconds = 10);
    string GetErrorMessage(int errorCode);

    bool IsServiceRunning(string serviceName);

    bool IsServiceStopped(string serviceName);

    Task EnsureServicesRunningAsync(IServiceSettings serviceSettings, CancellationToken cancellationToken = default);
    Task StopServiceAsync(string serviceName, CancellationToken cancellationToken = default);
    Task StopServicesAsync(IServiceSettings serviceSettings, CancellationToken cancellationToken = default);

    Task StartServiceAsync(string serviceName, CancellationToken cancellationToken = default);
    Task StartServicesAsync(IServiceSettings serviceSettings, CancellationToken cancellationToken = default);
}
