/*
 * Builds a workspace settings service for one primary app's settings, passing it the shared file
 * system service and a logger made for that service type. The constructor rejects any missing
 * dependency up front, and Create rejects missing settings before building anything.
 */
using Microsoft.Extensions.Logging;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Services;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Factories;

/// <summary>
/// Factory implementation for creating WorkspaceSettingsService instances.
/// </summary>
public class WorkspaceSettingsServiceFactory : IWorkspaceSettingsServiceFactory
{
    private readonly IFileSystemService _fileSystem;
    private readonly IDirectoryTransferService _directoryTransfer;
    private readonly IExecutionService _executionService;
    private readonly ILoggerFactory _loggerFactory;

    /// <summary>
    /// Initializes a new instance of the WorkspaceSettingsServiceFactory class.
    /// </summary>
    /// <param name="fileSystem">File system service</param>
    /// <param name="directoryTransfer">Directory transfer service</param>
    /// <param name="executionService">Execution service</param>
    /// <param name="loggerFactory">Logger factory</param>
    public WorkspaceSettingsServiceFactory(
        IFileSystemService fileSystem,
        IDirectoryTransferService directoryTransfer,
        IExecutionService executionService,
        ILoggerFactory loggerFactory)
    {
        _fileSystem = fileSystem.Guard(nameof(fileSystem));
        _directoryTransfer = directoryTransfer.Guard(nameof(directoryTransfer));
        _executionService = executionService.Guard(nameof(executionService));
        _loggerFactory = loggerFactory.Guard(nameof(loggerFactory));
    }

    /// <inheritdoc/>
    public IWorkspaceSettingsService Create(IPrimaryAppSettings primaryAppSettings)
    {
        // Guard is called only for its check; its return value is not used.
        primaryAppSettings.Guard(nameof(primaryAppSettings));

        // Each call returns a new service instance with a null third argument and its own logger
        // for the WorkspaceSettingsService category.
        return new WorkspaceSettingsService(
            _fileSystem,
            primaryAppSettings,
            null,
            _loggerFactory.CreateLogger<WorkspaceSettingsService>());
    }
}
