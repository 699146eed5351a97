/*
 * Starts and stops Windows services by running an elevated helper executable from a ServiceManager
 * folder under the app's base directory, waiting for it to exit and turning its exit code into a
 * ServiceExecutionResult. The single-service methods first ask the Service Control Manager whether
 * the service is already in the wanted state, and launch the helper only when it is not. When the
 * helper reports failure they throw a typed exception. The paired methods fix the order: the
 * primary service starts before the runner, and the runner stops before the primary.
 */
using System.Diagnostics;
using System.ServiceProcess;
using Microsoft.Extensions.Logging;
using Brimeto.Callarel.ServiceManager.Sdk.Constants;
using Brimeto.Callarel.ServiceManager.Sdk.Enumerations;
using Brimeto.Callarel.ServiceManager.Sdk.Exceptions.ServiceExecutionExceptions;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using static Brimeto.Callarel.Validation.GuardApiExtensions;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services;

internal class ExecutionService : IExecutionService
{
    private const string ServiceManagerExe = "Brimeto.Callarel.ServiceManager.exe";
    private const string ServiceManagerDirectory = "ServiceManager";
    private readonly ILogger<ExecutionService> _logger;
    private readonly IFileSystemService _fileSystemService;
    /// <summary>
    /// Upper bound on how long the helper is awaited: 120000 ms is two minutes. It does not depend
    /// on the timeoutInSeconds argument that the helper receives. Being static, it is shared by all
    /// instances.
    /// </summary>
    private static int _processTimeoutMs = 120000;

    public ExecutionService(ILogger<ExecutionService> logger, IFileSystemService fileSystemService)
    {
        _logger = logger.Guard(nameof(logger));
        _fileSystemService = fileSystemService.Guard(nameof(fileSystemService));
    }


    /// <summary>
    /// Helper problems come back as results, not exceptions: anything thrown inside the outer try
    /// is caught and returned as UnexpectedError with the exception attached. That includes the
    /// missing-executable error raised below. timeoutInSeconds is only forwarded to the helper as
    /// its third argument.
    /// </summary>
    public async Task<ServiceExecutionResult> ExecuteServiceCommand(string serviceName, string action,
        int timeoutInSeconds = 10)
    {
        try
        {
            var baseDirectory = AppContext.BaseDirectory;
            // The helper must ship in the ServiceManager subfolder beside the app, because the
            // path is built from the base directory, that folder and the executable name.
            var serviceManagerPath = _fileSystemService.CombinePaths(baseDirectory, ServiceManagerDirectory, ServiceManagerExe);

            if (!_fileSystemService.FileExists(serviceManagerPath))
            {
                _logger?.LogError("Could not find the ServiceManager executable at {ServiceManagerPath}",
                    serviceManagerPath);
                throw new InvalidOperationException(
                    $"Could not find the ServiceManager executable at {serviceManagerPath}.");
            }

            _logger?.LogInformation("Starting the ServiceManager process for {Action} on service {ServiceName}",
                action, serviceName);

            // Shell execution with the runas verb asks Windows to run the helper elevated, which
            // can show a consent prompt. Output cannot be redirected under shell execution, so the
            // exit code is the only result channel. The arguments are service name, action and
            // seconds, e.g. MyService Stop 60.
            var processStartInfo = new ProcessStartInfo
            {
                FileName = serviceManagerPath,
                ArgumentList = { serviceName, action, timeoutInSeconds.ToString() },
                UseShellExecute = true,
                Verb = "runas",
                WindowStyle = ProcessWindowStyle.Hidden,
                CreateNoWindow = true
            };

            using var process = new Process { StartInfo = processStartInfo };
            // Exited fires only when this is set, and it is set before Start so that an early exit
            // is not missed.
            process.EnableRaisingEvents = true;

            // Use TaskCompletionSource to handle the Exited event
            var tcs = new TaskCompletionSource<bool>();
            // TrySetResult is used because the completion can also be set in the already-exited
            // branch below, and a second set must not throw.
            process.Exited += (_, _) => tcs.TrySetResult(true);

            if (!process.Start())
            {
                _logger?.LogError("Failed to start ServiceManager process");
                return new ServiceExecutionResult(ErrorCodes.UnexpectedError, "Failed to start ServiceManager process");
            }

            // Check if the process has already exited
            if (process.HasExited)
            {
                // This covers a process that ended before waiting began; control goes straight to
                // reading its exit code.
                tcs.TrySetResult(true);
            }
            else
            {
                // Wait for the process to exit with a timeout
                try
                {
                    // WaitAsync throws TimeoutException if Exited has not completed the task
                    // within the limit. The helper keeps running until it is killed below.
                    await tcs.Task.WaitAsync(TimeSpan.FromMilliseconds(_processTimeoutMs));
                }
                catch (System.TimeoutException)
                {
                    _logger?.LogWarning("Timeout waiting for ServiceManager process to complete after {TimeoutMs}ms",
                        _processTimeoutMs);

                    // Try to kill the process if it's still running
                    if (!process.HasExited)
                    {
                        try
                        {
                            // If the kill fails, the failure is logged and the timeout result is
                            // still returned.
                            process.Kill();
                            _logger?.LogInformation("Terminated unresponsive ServiceManager process");
                        }
                        catch (Exception ex)
                        {
                            _logger?.LogError(ex, "Failed to terminate ServiceManager process");
                        }
                    }

                    // With the default limit this message reports 120 seconds.
                    return new ServiceExecutionResult(ErrorCodes.ServiceOperationTimeout,
                        $"Timeout waiting for service operation to complete ({_processTimeoutMs / 1000} seconds elapsed)");
                }
            }

            var exitCode = process.ExitCode;
            var errorMessage = GetErrorMessage(exitCode);

            // The exit code is cast straight to ErrorCodes, so a code outside the enum still gives
            // a result, paired with the Unknown error text.
            return new ServiceExecutionResult((ErrorCodes)exitCode, errorMessage);
        }
        catch (Exception ex)
        {
            _logger?.LogError(ex, "Error executing service command: {Message}", ex.Message);
            return new ServiceExecutionResult(ErrorCodes.UnexpectedError, ex.Message, ex);
        }
    }

    public string GetErrorMessage(int errorCode)
    {
        // Any code not listed falls to the default arm; e.g. 42 gives "Unknown error: 42".
        return errorCode switch
        {
            (int) ErrorCodes.Success => "Success",
            (int) ErrorCodes.ServiceNotFound => "Service Not Found",
            (int) ErrorCodes.InsufficientPermissions => "Insufficient Permissions",
            (int) ErrorCodes.ServiceOperationTimeout => "Service Operation Timeout",
            (int) ErrorCodes.InvalidArguments => "Invalid Arguments",
            (int) ErrorCodes.UnexpectedError => "Unexpected Error",
            _ => $"Unknown error: {errorCode}"
        };
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public bool IsServiceRunning(string serviceName)
    {
        // The name is matched with case-sensitive equality. A missing service reports false here
        // and in IsServiceStopped, as do pending states such as StartPending, so the callers still
        // issue the command.
        var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
        return service != null && service.Status == ServiceControllerStatus.Running;
    }

    [System.Runtime.Versioning.SupportedOSPlatform("windows")]
    public bool IsServiceStopped(string serviceName)
    {
        var service = ServiceController.GetServices().FirstOrDefault(s => s.ServiceName == serviceName);
        return service != null && service.Status == ServiceControllerStatus.Stopped;
    }

    public async Task EnsureServicesRunningAsync(IServiceSettings serviceSettings, CancellationToken cancellationToken = default)
    {
        // This only guards the settings object, whereas StartServicesAsync calls Validate. The
        // start order is the same.
        serviceSettings.Guard(nameof(serviceSettings));

        var primaryServiceName = serviceSettings.PrimaryAppSettings.Name;
        var runnerServiceName = serviceSettings.RunnerAppSettings.Name;
        cancellationToken.ThrowIfCancellationRequested();

        // The runner is attempted only after the primary starts; a start failure throws before the
        // runner is reached.
        await StartServiceAsync(primaryServiceName, cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();

        await StartServiceAsync(runnerServiceName, cancellationToken);
    }

    public async Task StopServiceAsync(string serviceName, CancellationToken cancellationToken = default)
    {
        serviceName.Guard(nameof(serviceName));

        cancellationToken.ThrowIfCancellationRequested();
        
        // An already stopped service returns early, so a repeated stop does nothing. A service
        // that is not found is not reported as stopped, so the helper is still run.
        if (IsServiceStopped(serviceName))
        {
            _logger?.LogInformation("Service {ServiceName} is already stopped", serviceName);
            return;
        }

        _logger?.LogInformation("Stopping service {ServiceName}", serviceName);
        // Stopping gives the helper 60 seconds, whereas starting passes the 10-second default.
        var result = await ExecuteServiceCommand(serviceName, ServiceActions.Stop, 60);

        if (!result.Success)
        {
            _logger?.LogError("Failed to stop service {ServiceName}: {ErrorCode} {Message}",
                serviceName, result.ErrorCode, result.Message);
            throw new FailedToStopServiceException(result.Message, result);
        }
    }

    public async Task StopServicesAsync(IServiceSettings serviceSettings, CancellationToken cancellationToken = default)
    {
        serviceSettings.Validate();

        var primaryServiceName = serviceSettings.PrimaryAppSettings.Name;
        var runnerServiceName = serviceSettings.RunnerAppSettings.Name;
        cancellationToken.ThrowIfCancellationRequested();

        // If the runner fails to stop, its exception propagates and the primary is left untouched.
        await StopServiceAsync(runnerServiceName, cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();
        try
        {
            await StopServiceAsync(primaryServiceName, cancellationToken);
        }
        catch (Exception)
        {
            // When the primary fails to stop, the runner is started again so that the pair is not
            // left with only the runner down. Only a FailedToStartServiceException from that
            // restart is wrapped. Any other exception from it propagates in place of the original.
            // If the restart succeeds, the bare throw rethrows the stop failure with its stack
            // trace.
            try
            {
                await StartServiceAsync(runnerServiceName, CancellationToken.None);
            }
            catch (FailedToStartServiceException innerEx)
            {
                throw new ServiceOperationFailedException(
                    "CRITICAL FAILURE: Unable to restart services after successful data migration. Data has been moved but services cannot be started. Application is in an inconsistent state.",
                    innerEx.ExecutionResult, innerEx);
            }
                
            throw;
        }
    }

    public async Task StartServiceAsync(string serviceName, CancellationToken cancellationToken = default)
    {
        serviceName.Guard(nameof(serviceName));

        cancellationToken.ThrowIfCancellationRequested();
        
        if (IsServiceRunning(serviceName))
        {
            _logger?.LogInformation("Service {ServiceName} is already running", serviceName);
            return;
        }

        _logger?.LogInformation("Starting service {ServiceName}", serviceName);
        // No timeout is passed, so the helper receives the 10-second default.
        var result = await ExecuteServiceCommand(serviceName, ServiceActions.Start);

        if (!result.Success)
        {
            _logger?.LogError("Failed to start service {ServiceName}: {ErrorCode} {Message}",
                serviceName, result.ErrorCode, result.Message);
            throw new FailedToStartServiceException(result.Message, result);
        }
    }

    public async Task StartServicesAsync(IServiceSettings serviceSettings, CancellationToken cancellationToken = default)
    {
        serviceSettings.Validate();

        var primaryServiceName = serviceSettings.PrimaryAppSettings.Name;
        var runnerServiceName = serviceSettings.RunnerAppSettings.Name;
        cancellationToken.ThrowIfCancellationRequested();

        _logger?.LogInformation("Starting primary service {ServiceName}", primaryServiceName);
        await StartServiceAsync(primaryServiceName, cancellationToken);

        cancellationToken.ThrowIfCancellationRequested();
        await StartServiceAsync(runnerServiceName, cancellationToken);
    }
}
