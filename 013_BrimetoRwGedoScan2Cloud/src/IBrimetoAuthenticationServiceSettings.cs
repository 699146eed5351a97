/*
 * Values needed to reach the identity provider and request tokens.
 */
namespace Brimeto.Rw.GedoScan2.Cloud;

public interface IBrimetoAuthenticationServiceSettings
{
    Uri AuthEndpoint { get; }
    Guid AuthClientId { get; }
    string[] AuthScopes { get; }
}
