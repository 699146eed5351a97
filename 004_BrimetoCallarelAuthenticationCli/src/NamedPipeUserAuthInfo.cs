/*
 * Mutable user details with their access token as returned by the service. System.Text.Json builds
 * it through the single public constructor, matching parameter names to properties regardless of
 * case, so a parameter renamed without its property breaks deserialization.
 */
using System.Text.Json;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public class NamedPipeUserAuthInfo : IUserAuthInfo
{
    public NamedPipeUserAuthInfo(string authenticatorId, string id, string emailAddress, string givenName, string familyName, IAccessToken accessToken)
    {
        AuthenticatorId = authenticatorId;
        Id = id;
        EmailAddress = emailAddress;
        GivenName = givenName;
        FamilyName = familyName;
        AccessToken = accessToken;
    }

    public string AuthenticatorId { get; set; }
    public string Id { get; set ; }
    public string EmailAddress { get; set ; }
    public string GivenName { get; set ; }
    public string FamilyName { get; set ; }
    public IAccessToken AccessToken { get; set ; }
}
