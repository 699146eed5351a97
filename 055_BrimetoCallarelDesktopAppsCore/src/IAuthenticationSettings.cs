using Brimeto.ID;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Settings that describe a desktop app's authentication.
    /// </summary>
    public interface IAuthenticationSettings
    {
        /// <summary>
        /// Brimeto Identity's consumer key
        /// </summary>
        public string ConsumerKey { get; }

        /// <summary>
        /// Brimeto Identity's application name.
        /// </summary>
        public string ApplicationName { get; }

        /// <summary>
        /// Is this desktop app using the staging environment?
        /// </summary>
        public bool IsStaging { get; }

        /// <summary>
        /// An endpoint provider that describes information about Brimeto Identity's endpoints.
        /// </summary>
        public IEndpointProvider EndpointProvider { get; }
    }
}
