/*
 * Holds the primary and runner settings and lets the primary data path be swapped at runtime.
 * LoadDataPathAsync reads the user override path from the workspace settings service and passes it
 * to UpdateDataPathAsync. UpdateDataPathAsync swaps in a new PrimaryAppSettings only when the path
 * differs, and returns whether it did.
 */
using Microsoft.Extensions.Logging;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Models;

internal class ServiceSettings : IServiceSettings, IRefreshableSettings
{
  internal ServiceSettings(IPrimaryAppSettings appSettings,
                           IRunnerAppSettings runnerSettings,
                           IWorkspaceSettingsService workspaceSettingsService,
                           ILogger<ServiceSettings> logger)
  {
    _primaryAppSettings = appSettings.Guard();
    _runnerAppSettings = runnerSettings.Guard();
    _logger = logger.Guard();
    _workspaceSettingsService = workspaceSettingsService;
  }

  public IPrimaryAppSettings PrimaryAppSettings => _primaryAppSettings;
  public IRunnerAppSettings RunnerAppSettings => _runnerAppSettings;

  /// <summary>
  /// Runs synchronously and returns a completed task: true means the path changed, false means it
  /// matched the current one.
  /// </summary>
  public Task<bool> UpdateDataPathAsync(string newDataPath)
  {
    newDataPath.Guard();

    // Uses an exact, case-sensitive string comparison, so a path differing only in case or by a
    // trailing separator counts as a change.
    if (newDataPath == _primaryAppSettings.DataPath)
    {
      _logger.LogInformation("DataPath unchanged, no update needed");
      return Task.FromResult(false);
    }

    _logger.LogInformation("Updating DataPath from {OldPath} to {NewPath}", _primaryAppSettings.DataPath, newDataPath);

    // The fresh instance keeps the config path and name; callers that already took
    // PrimaryAppSettings still hold the old path.
    _primaryAppSettings = new PrimaryAppSettings(newDataPath,
                                                 _primaryAppSettings.SettingsConfigPath,
                                                 _primaryAppSettings.Name);

    _logger.LogInformation("Successfully updated settings to new DataPath");
    return Task.FromResult(true);
  }

  public async Task<bool> LoadDataPathAsync()
  {
    // The returned path goes through the same Guard and unchanged-path check as a direct update.
    var userConfiguredServiceDataPath = await _workspaceSettingsService.GetOverrideDataPathAsync();

    return await UpdateDataPathAsync(userConfiguredServiceDataPath);
  }

  /// <summary>
  /// Not readonly, because UpdateDataPathAsync replaces it.
  /// </summary>
  IPrimaryAppSettings _primaryAppSettings;
  readonly IRunnerAppSettings _runnerAppSettings;
  readonly ILogger<ServiceSettings> _logger;
  private readonly IWorkspaceSettingsService _workspaceSettingsService;
}
