/*
 * Contract for creating authenticators in two ways: asynchronously for a user, service name,
 * environment, client id and scopes, with login optionally forced, or synchronously from an
 * existing token and email.
 */
using System.Threading.Tasks;
using System.Threading;
using Brimeto.ID;
using Brimeto.Callarel.Authentication.Abstractions;

namespace Brimeto.Callarel.Authentication.Client;

public interface IAuthenticatorFactory
{
    Task<IAuthenticator> CreateAuthenticatorAsync(string userId, string desktopServiceName, bool isStaging, string clientId, CancellationToken cancellationToken, string[] scopes, bool forceLogin = false);
    IAuthenticator CreateAuthenticatedAuthenticator(string userId, string token, string email);
}
