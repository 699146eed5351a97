/*
 * Holds the workspace data path in memory and keeps it in step with a JSON settings file at
 * SettingsConfigPath. The starting value comes from the options section, or else from the primary
 * app settings. The two read methods parse the file case-insensitively on every call and never
 * throw. On a missing file or any error they fall back, to the current path or to null. The update
 * method merges the new path into whatever the file already holds and writes indented camelCase
 * JSON. Only after the write succeeds does it change the in-memory value and raise
 * DataPathChanged.
 */
using System.Text.Json;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Brimeto.Callarel.ServiceManager.Sdk.Events;
using Brimeto.Callarel.ServiceManager.Sdk.Interfaces;
using Brimeto.Callarel.ServiceManager.Sdk.Models;
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.ServiceManager.Sdk.Services;

/// <summary>
/// Service for managing workspace settings and configuration
/// </summary>
public class WorkspaceSettingsService : IWorkspaceSettingsService
{
    private readonly IFileSystemService _fileSystem;
    private readonly ILogger<WorkspaceSettingsService> _logger;
    private readonly IPrimaryAppSettings _primaryAppSettings;
    /// <summary>
    /// Changed only by UpdateConfigurationFileAsync, after the file write succeeds. The read
    /// methods never alter it.
    /// </summary>
    private string _currentDataPath;

    /// <summary>
    /// Event that is raised when the data path changes.
    /// </summary>
    public event EventHandler<DataPathChangedEventArgs>? DataPathChanged;

    /// <summary>
    /// Initializes a new instance of the <see cref="WorkspaceSettingsService"/> class.
    /// </summary>
    /// <param name="fileSystem">The file system service.</param>
    /// <param name="primaryAppSettings">The primary application settings.</param>
    /// <param name="initialSettings">The initial application configuration.</param>
    /// <param name="logger">The logger.</param>
    public WorkspaceSettingsService(
        IFileSystemService fileSystem,
        IPrimaryAppSettings primaryAppSettings,
        IOptions<AppConfiguration> initialSettings,
        ILogger<WorkspaceSettingsService> logger)
    {
        _fileSystem = fileSystem.Guard(nameof(fileSystem));
        _primaryAppSettings = primaryAppSettings.Guard(nameof(primaryAppSettings));
        _logger = logger.Guard(nameof(logger));

        // The null-conditional chain means a missing options object, section or DataPath all fall
        // back to the primary app settings value.
        _currentDataPath = initialSettings?.Value?.LocalDatasetWorkspacesApiSettings?.DataPath ?? _primaryAppSettings.DataPath;
    }

    /// <summary>
    /// Gets the current data path being used by the application.
    /// </summary>
    public string CurrentDataPath => _currentDataPath;

    /// <summary>
    /// Gets the data path from the appsettings.json file.
    /// </summary>
    public async Task<string> GetDataPathAsync()
    {
        // The file is read fresh on every call, so edits made outside this class are seen. The
        // cached path is returned when the file is absent.
        var configFilePath = _primaryAppSettings.SettingsConfigPath;
            
        if (!_fileSystem.FileExists(configFilePath))
        {
            _logger.LogInformation("Configuration file not found at {Path}", configFilePath);
            return _currentDataPath;
        }

        try
        {
            var jsonString = await _fileSystem.ReadAllTextAsync(configFilePath);
            // Case-insensitive matching lets this read the camelCase property names that
            // UpdateConfigurationFileAsync writes.
            var appConfig = JsonSerializer.Deserialize<AppConfiguration>(jsonString, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            // A JSON "null" document, a missing section or a missing value all fall back to the
            // cached path. A read or parse error does the same through the catch below.
            return appConfig?.LocalDatasetWorkspacesApiSettings?.DataPath ?? _currentDataPath;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read configuration from {Path}", configFilePath);
            return _currentDataPath;
        }
    }

    /// <summary>
    /// Gets the override data path, if it is set in the appsettings.json file.
    /// This is used to determine if the user has explicitly set a different data path.
    /// </summary> 
    /// <returns>The value of the override data path setting, or null if the file doesn't exist or the setting is not present.</returns>
    public async Task<string?> GetOverrideDataPathAsync()
    {    
        // Reads the same file as GetDataPathAsync. The difference is that every fallback here is
        // null, so a caller can tell "no path in the file" apart from the cached value.
        var overrideFilePath = _primaryAppSettings.SettingsConfigPath;
            
        if (!_fileSystem.FileExists(overrideFilePath))
        {
            _logger.LogInformation("Settings override file not found at {Path}", overrideFilePath);
            return null;
        }

        try
        {
            var jsonString = await _fileSystem.ReadAllTextAsync(overrideFilePath);
            var appConfig = JsonSerializer.Deserialize<AppConfiguration>(jsonString, new JsonSerializerOptions
            {
                PropertyNameCaseInsensitive = true
            });

            return appConfig?.LocalDatasetWorkspacesApiSettings?.DataPath;
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to read override configuration from {Path}", overrideFilePath);
            return null;
        }
    }

    /// <summary>
    /// Updates the configuration file with a new data path. Creates the file if it does not exist.
    /// Preserves existing configuration values while updating the data path.
    /// </summary>
    /// <param name="newPath">The new data path.</param>
    /// <exception cref="ArgumentException">Thrown if the new path is null or empty.</exception>
    public async Task UpdateConfigurationFileAsync(string newPath)
    {
        // Only null and "" are rejected, before any file access. A whitespace-only path passes.
        if (string.IsNullOrEmpty(newPath))
        {
            throw new ArgumentException("Path cannot be null or empty", nameof(newPath));
        }

        var configFilePath = _primaryAppSettings.SettingsConfigPath;
        // This default is what gets written when the file is missing, unreadable or deserializes
        // to null. In those cases the written file holds only the data path section.
        AppConfiguration config = new AppConfiguration()
        {
            LocalDatasetWorkspacesApiSettings = new WorkspaceSettings { DataPath = newPath }
        };
            
        // If file exists, need to preserving existing configuration values while updating the data path.
        if (_fileSystem.FileExists(configFilePath))
        {
            try
            {
                var jsonString = await _fileSystem.ReadAllTextAsync(configFilePath);
                var deserializedConfig = JsonSerializer.Deserialize<AppConfiguration>(jsonString, new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true
                });

                if (deserializedConfig != null)
                {
                    // The deserialized object replaces the default, so every other value it
                    // carries is written back with just DataPath changed. The ??= line creates the
                    // section when the file lacks it.
                    config = deserializedConfig;
                    config.LocalDatasetWorkspacesApiSettings ??= new WorkspaceSettings();
                    config.LocalDatasetWorkspacesApiSettings.DataPath = newPath;
                }
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Failed to read existing configuration, creating new file");
                // Continue with the default config we created above
            }
        }

        // Ensure the directory exists
        var directory = _fileSystem.GetDirectoryName(configFilePath);
        // The directory is skipped when its name is null or empty, and created only when it does
        // not already exist.
        if (!string.IsNullOrEmpty(directory) && !_fileSystem.DirectoryExists(directory))
        {
            _fileSystem.CreateDirectory(directory);
        }

        // Write the updated configuration
        var updatedJson = JsonSerializer.Serialize(config, new JsonSerializerOptions
        {
            WriteIndented = true,
            PropertyNamingPolicy = JsonNamingPolicy.CamelCase
        });

        // If this write throws, the in-memory path and the event are left untouched, so the cached
        // path never gets ahead of the file.
        await _fileSystem.WriteAllTextAsync(configFilePath, updatedJson);
        _logger.LogInformation("Updated configuration with new data path: {Path}", newPath);

        var oldPath = _currentDataPath;
        _currentDataPath = newPath;
        // Raised on every successful update, even when newPath equals the old path. Handlers run
        // synchronously on the calling thread before this method completes.
        OnDataPathChanged(oldPath, newPath);
    }
        
    /// <summary>
    /// Raises the DataPathChanged event.
    /// </summary>
    protected virtual void OnDataPathChanged(string oldPath, string newPath)
    {
        // The null-conditional reads the delegate once. A null check and the call therefore see
        // the same handler list, even if subscribers change in between.
        DataPathChanged?.Invoke(this, new DataPathChangedEventArgs(oldPath, newPath));
    }
}
