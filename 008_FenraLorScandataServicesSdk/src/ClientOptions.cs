using System;

namespace FenraLor.ScandataServices.Sdk
{
    /// <summary>Client options</summary>
    public class ClientOptions
    {
        /// <summary>
        /// Client name
        /// </summary>
        public string ClientName { get; set; }

        /// <summary>
        /// Client version
        /// </summary>
        public string ClientVersion { get; set; }

        /// <summary>
        /// Maximum number of retries
        /// </summary>
        public int? Retries { get; set; }

        /// <summary>
        /// Base Uri for the service
        /// </summary>
        public Uri BaseUri { get; set; } = APIUris.GetBrimetoCloudAPIProxyUri(APIUris.DEV);

        /// <summary>
        /// Timeout for commands
        /// </summary>
        public TimeSpan CommandTimeout { get; set; } = TimeSpan.Zero;

        /// <summary>
        /// Interval to wait between retry attempts
        /// </summary>
        public TimeSpan RetryInterval { get; set; } = TimeSpan.Zero;
    }
}
