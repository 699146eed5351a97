using System;
using System.Threading.Tasks;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Settings that describe a desktop API client.
    /// </summary>
    public interface IDesktopApiClientSettings
    {
        /// <summary>
        /// Indicates if the API client is currently installed or not.
        /// </summary>
        bool IsInstalled { get; }

        /// <summary>
        /// Indicates the environment that the API client is using.
        /// </summary>
        string Environment { get; }

        /// <summary>
        /// The name of the API client.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The API client's ProgramData path.
        /// </summary>
        string ProgramDataPath { get; }

        /// <summary>
        /// Get's the API client's URL.
        /// </summary>
        /// <returns></returns>
        Task<Uri> GetUrlAsync();
    }
}
