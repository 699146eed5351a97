/*
 * Base settings for every desktop application, bound from configuration through private setters.
 * Paths derive from ProgramDataPath: logs and databases live in fixed sub-folders, and the log and
 * SQLite files are named after Name. The settings override file sits at the root. An optional
 * testing id, set once, moves ProgramDataPath and DataPath to sibling folders with the id
 * appended.
 */
using Brimeto.Callarel.Validation;

namespace Brimeto.Callarel.DesktopApps.Core;

public class DesktopAppSettings : IDesktopAppSettings
{
    // Sub-folder names under program data
    const string Logs = "Logs";
    const string Databases = "Databases";
    const string DataSource = "Data Source=";

    const string SettingsOverrideFileName = "settings-override.json";

    string _programDataPath;
    private string _dataPath;
    string _testingId = string.Empty;
    string _name;
    string _displayName;
    string _description;
    string _environment;
    private bool _testingIdSet;

    /// <summary>
    /// This method contains no awaits, so it runs synchronously. CreateDirectory does nothing for
    /// folders that already exist. DesktopApiSettings calls this before writing its URL.
    /// </summary>
    public virtual async Task InitializeEnvironmentAsync()
    {
        Directory.CreateDirectory(ProgramDataPath);
        Directory.CreateDirectory(DataPath);
        Directory.CreateDirectory(DatabasesPath);
        Directory.CreateDirectory(LogPath);
    }

    /// <summary>
    /// The property is get-only, so binding fills this existing instance from the InstallerSettings
    /// sub-section rather than replacing it.
    /// </summary>
    public IInstallerSettings InstallerSettings { get; } = new InstallerSettings();

    public string Name { get { return _name; } private set { _name = value.Guard(nameof(Name)); } }
    public string DisplayName { get { return _displayName; } private set { _displayName = value.Guard(nameof(DisplayName)); } }
    public string Description { get { return _description; } private set { _description = value.Guard(nameof(Description)); } }
    public string Environment { get { return _environment; } private set { _environment = value.Guard(nameof(Environment)); } }

    public string ProgramDataPath
    {
        get { return _programDataPath + _testingId; }
        private set { _programDataPath = System.Environment.ExpandEnvironmentVariables(value.Guard(nameof(ProgramDataPath))); }
    }

    public string DataPath
    {
        get
        {
            if (string.IsNullOrEmpty(_testingId))
                return _dataPath;

            // The id goes onto the parent folder, not the last segment: C:\Data\App\store with -t1
            // becomes C:\Data\App-t1\store.
            var basePath = Path.GetDirectoryName(_dataPath);
            var dataFile = Path.GetFileName(_dataPath);
            var testPath = Path.Combine(basePath + _testingId, dataFile);

            return testPath;
        }

        private set
        {
            _dataPath = System.Environment.ExpandEnvironmentVariables(value.Guard(nameof(DataPath)));
        }
    }

    public string SettingsOverrideFilePath
    {
        get
        {
            return Path.Combine(ProgramDataPath, SettingsOverrideFileName);
        }
    }

    public string LogPath
    {
        get
        {
            return Path.Combine(ProgramDataPath, Logs);
        }
    }

    public string DatabasesPath
    {
        get
        {
            return Path.Combine(ProgramDataPath, Databases);
        }
    }

    public string LogFilePath
    {
        get
        {
            return Path.Combine(LogPath, Name + ".log");
        }
    }

    public string SqliteConnectionString
    {
        get
        {
            // For the Name Sync this gives Data Source=<ProgramDataPath>\Databases\Sync.db.
            return DataSource + SqliteDatabaseFileName;
        }
    }

    public string SqliteDatabaseFileName
    {
        get
        {
            return Path.Combine(DatabasesPath, Name + ".db");
        }
    }

    public bool IsInstalled
    {
        get
        {
            // Installed here only means the database file exists, so this becomes true once
            // something creates that file.
            return System.IO.File.Exists(SqliteDatabaseFileName);
        }
    }

    /// <summary>
    /// A repeat call throws. A null id throws without using up the single allowed call.
    /// </summary>
    protected void SetTestingId(string testingId)
    {
        if (_testingIdSet) throw new InvalidOperationException("TestingId can only be set once");
        if (testingId is null) throw new ArgumentNullException(nameof(testingId));

        Path.GetFullPath(Path.Combine(_programDataPath, testingId));

        try
        {
            _testingId = testingId;
        }
        finally
        {
            _testingIdSet = true;
        }
    }
}
