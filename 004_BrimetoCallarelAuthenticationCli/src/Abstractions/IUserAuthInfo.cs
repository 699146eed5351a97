/*
 * A signed-in user's profile and access token as the authenticator returns them.
 */
namespace Brimeto.Callarel.Authentication.Abstractions;

public interface IUserAuthInfo
{
    string Id { get; }
    string EmailAddress { get; }
    string GivenName { get; }
    string FamilyName { get; }
    IAccessToken AccessToken { get; }
}
