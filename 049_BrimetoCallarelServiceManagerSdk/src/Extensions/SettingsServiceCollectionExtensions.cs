/*
 * Registers the SDK's comparers and its file, drive, verification, transfer, execution and
 * workspace services in one call, and returns the same collection for chaining. The method is
 * marked as Windows-only.
 */
using System.Runtime.Versioning;
using Microsoft.Extensions.DependencyInjection;
using Brimeto.Callarel.ServiceManager.Sdk.Extensions.Factories;
using Brimeto.Callarel.ServiceManager.Sdk.Factories;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using Brimeto.Callarel.ServiceManager.Sdk.Services;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Extensions;

/// <summary>
/// Extension methods for adding service files manager services to the <see cref="IServiceCollection"/>.
/// </summary>
public static class SettingsServiceCollectionExtensions
{
    /// <summary>
    /// Adds service file management services to the specified service collection.
    /// </summary>
    /// <param name="services">The service collection to add the services to.</param>
    /// <returns>The updated service collection with the service files manager services added.</returns>
    [SupportedOSPlatform("windows")]
    public static IServiceCollection AddServiceManagerConfiguration(
        this IServiceCollection services)
    {
        services.Guard(nameof(services));
        // File system access, the file factory, drive detection, the drive info cache and the
        // settings service factory are singletons. The rest are transient and are created anew on
        // each resolve, though a singleton keeps the one transient instance it was given. Calling
        // this twice adds duplicate registrations, and the last one wins for single resolves.
        services.AddTransient<FileNameWithRelativePathComparer>()
            .AddTransient<FileLastModifiedComparer>()
            .AddTransient<FileSizeComparer>()
            .AddSingleton<IFileSystemService, FileSystemService>()
            .AddSingleton<IFileFactory, FileSystemFileFactory>()
            .AddTransient<IDriveEligibilityService, DriveEligibilityService>()
            .AddSingleton<IDriveDetectorService, DriveDetectorService>()
            .AddSingleton<IDriveInfoCache, DriveInfoCache>()
            .AddTransient<IVerificationService, FileVerificationService>()
            .AddSingleton<IWorkspaceSettingsServiceFactory, WorkspaceSettingsServiceFactory>()
            .AddTransient<IDirectoryTransferService, DirectoryTransferService>()
            .AddTransient<IExecutionService, ExecutionService>()
            .AddTransient<IWorkspaceStorageService, WorkspaceStorageService>();

        return services;
    }
}
