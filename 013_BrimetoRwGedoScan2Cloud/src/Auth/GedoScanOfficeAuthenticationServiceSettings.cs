/*
 * Fixed sign-in settings: the OpenID discovery document to use, the client id to present, and one
 * requested scope.
 */
namespace Brimeto.Rw.GedoScan2.Cloud.Auth;

public sealed class GedoScanOfficeAuthenticationServiceSettings : IBrimetoAuthenticationServiceSettings
{
    public Uri AuthEndpoint { get; } = new Uri("https://id.brimeto.com/.well-known/openid-configuration");

    public Guid AuthClientId { get; } = new Guid("00000000-0000-0000-0000-000000000000");

    public string[] AuthScopes { get; } = ["SeuratAPI"];
}
