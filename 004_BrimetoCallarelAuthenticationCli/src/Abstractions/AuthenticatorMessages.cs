/*
 * The lines exchanged with the authenticator over its named pipe. A request is one line: the JSON
 * of AuthenticatorRequest, protected with IProtectData. The answer is one protected line that
 * unprotects to the user's JSON or to an error text.
 */
using System;
using System.Text.Json;

namespace Brimeto.Callarel.Authentication.Abstractions;

public record AuthenticatorRequest(string AuthenticatorId, string ApplicationName, bool IsStaging, string UserId, string ClientId, string? Token, string? Email, string[]? Scopes);

public static class AuthenticatorMessages
{
    public static string ProtectDataToAuthenticator(this IProtectData dataProtector, string authenticatorId, string applicationName, bool isStaging, string userId, string clientId, string? token, string? email, string[]? scopes)
    {
        var request = new AuthenticatorRequest(authenticatorId, applicationName, isStaging, userId, clientId, token, email, scopes);
        return dataProtector.Protect(JsonSerializer.Serialize(request));
    }

    /// <summary>
    /// Returns the unprotected text of an answer line, or null when the line cannot be unprotected.
    /// </summary>
    public static string? ReadFromAuthenticator(this IProtectData dataProtector, string line)
    {
        try
        {
            return dataProtector.Unprotect(line);
        }
        catch (Exception ex) when (ex is FormatException || ex is System.Security.Cryptography.CryptographicException)
        {
            return null;
        }
    }
}
