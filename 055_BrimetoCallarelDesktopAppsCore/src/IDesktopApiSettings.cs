using System;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Settings that describe a Desktop API.
    /// </summary>
    public interface IDesktopApiSettings : IDesktopAppSettings
    {
        /// <summary>
        /// The version of the Desktop API.
        /// </summary>
        public string Version { get; }

        /// <summary>
        /// The preferred port the Desktop API should use. If that port is not available, a closely related
        /// port number will be used.
        /// </summary>
        public int PreferredPort { get; }

        /// <summary>
        /// Returns the open port that the Desktop API is currently using.
        /// </summary>
        /// <returns></returns>
        Task<int> GetPortAsync();

        /// <summary>
        /// Returns the URL the Desktop API is currently using.
        /// </summary>
        /// <returns></returns>
        Task<Uri> GetUrlAsync();

        /// <summary>
        /// Returns the OAuth2 Redirect URL the Desktop API is currently using.
        /// </summary>
        /// <returns></returns>
        Task<Uri> GetRedirectUrlAsync();

        /// <summary>
        /// Gets the certificate used by the Desktop API to serve HTTPS requests. If the certificate
        /// can't be found it will automatically generate a new certificate and export a copy to the
        /// ProgramData path.
        /// </summary>
        /// <returns></returns>
        X509Certificate2 GetCertificate();
    }
}
