/*
 * Immutable token text with its expiry; responses deserialize their access token into this type.
 */
using System;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public record NamedPipeAccessToken(string Token, DateTimeOffset ExpiresOn)
    : IAccessToken;
