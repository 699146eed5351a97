/*
 * An access token's text and the time it expires, as the authenticator hands it out.
 */
using System;

namespace Brimeto.Callarel.Authentication.Abstractions;

public interface IAccessToken
{
    string Token { get; }
    DateTimeOffset ExpiresOn { get; }
}
