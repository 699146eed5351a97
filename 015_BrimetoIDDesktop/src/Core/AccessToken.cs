/*
 * Identity core (Brimeto.ID): an access token and the time it expires.
 */
using System;

namespace Brimeto.ID
{
    /// <summary>
    /// An access token together with its expiry.
    /// </summary>
    public readonly struct AccessToken
    {
        public AccessToken(string token, DateTimeOffset expiresOn)
        {
            Token = token;
            ExpiresOn = expiresOn;
        }

        public string Token { get; }

        public DateTimeOffset ExpiresOn { get; }
    }
}
