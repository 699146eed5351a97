using System;
using System.Threading.Tasks;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Settings that describe a desktop app.
    /// </summary>
    public interface IDesktopAppSettings
    {
        /// <summary>
        /// The internal name of the desktop app.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The display name of the desktop app.
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// The description of the desktop app.
        /// </summary>
        public string Description { get; }

        /// <summary>
        /// The ASP.NET Core environment that the desktop app should run under.
        /// </summary>
        public string Environment { get; }

        /// <summary>
        /// The ProgramData path to the desktop app.
        /// </summary>
        public string ProgramDataPath { get; }

        /// <summary>
        /// The local data path to the desktop app.
        /// </summary>
        public string DataPath { get; }

        /// <summary>
        /// The local databases data path to the desktop app.
        /// </summary>
        public string DatabasesPath { get; }

        /// <summary>
        /// The log path for the desktop app.
        /// </summary>
        public string LogPath { get; }

        /// <summary>
        /// The log file path for the desktop app.
        /// </summary>
        public string LogFilePath { get; }

        /// <summary>
        /// The settings override file path for the desktop app.
        /// </summary>
        public string SettingsOverrideFilePath { get; }

        /// <summary>
        /// The SQLite database connection string for the desktop app.
        /// </summary>
        public string SqliteConnectionString { get; }
        
        /// <summary>
        /// The SQLite database file name for the desktop app.
        /// </summary>
        public string SqliteDatabaseFileName { get; }
        
        /// <summary>
        /// Indicates if the app is currently installed or not.
        /// </summary>
        public bool IsInstalled { get; }

        /// <summary>
        /// The installer settings for the app.
        /// </summary>
        public IInstallerSettings InstallerSettings { get; }

        /// <summary>
        /// Initializes the desktop app's environment. It will create the necessary directories if they do not
        /// exist. It may also perform database migrations if needed.
        /// </summary>
        /// <returns></returns>
        Task InitializeEnvironmentAsync();
    }

    /// <summary>
    /// Settings that describe a desktop worker app.
    /// </summary>
    public interface IDesktopWorkerAppSettings : IDesktopAppSettings
    {
        /// <summary>
        /// The authentication settings for the desktop worker app.
        /// </summary>
        IAuthenticationSettings AuthenticationSettings { get; }
    }
}
