/*
 * Identity core (Brimeto.ID): a source of bearer tokens for calls to the cloud services.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.ID
{
    /// <summary>
    /// Provides the access token that authorizes calls to the services.
    /// </summary>
    public interface ITokenProvider
    {
        /// <summary>
        /// Retrieves the current access token as plain text.
        /// </summary>
        Task<string> RetrieveToken();

        /// <summary>
        /// Retrieves the current access token with its expiry, renewing it where needed.
        /// </summary>
        ValueTask<AccessToken> RetrieveTokenAsync(CancellationToken cancellationToken = default);
    }
}
