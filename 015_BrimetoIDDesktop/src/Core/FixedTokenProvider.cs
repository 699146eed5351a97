/*
 * Identity core (Brimeto.ID): hands out one token given up front, which never expires.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Brimeto.ID
{
    public class FixedTokenProvider : ITokenProvider
    {
        private readonly string _token;

        public FixedTokenProvider(string token)
        {
            _token = token;
        }

        public Task<string> RetrieveToken()
        {
            return Task.FromResult(_token);
        }

        public ValueTask<AccessToken> RetrieveTokenAsync(CancellationToken cancellationToken = default)
        {
            return new ValueTask<AccessToken>(new AccessToken(_token, DateTimeOffset.MaxValue));
        }
    }
}
