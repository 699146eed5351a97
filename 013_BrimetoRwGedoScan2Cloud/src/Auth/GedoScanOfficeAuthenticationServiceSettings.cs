/*
 * Sign-in settings: the OpenID discovery document to use (the environment variable
 * BRIMETO_ID_DISCOVERY_URL points it at another provider), the client id to present, and one
 * requested scope.
 */
namespace Brimeto.Rw.GedoScan2.Cloud.Auth;

public sealed class GedoScanOfficeAuthenticationServiceSettings : IBrimetoAuthenticationServiceSettings
{
    public Uri AuthEndpoint { get; } = new Uri(Environment.GetEnvironmentVariable("BRIMETO_ID_DISCOVERY_URL") ??
        "https://id.brimeto.com/.well-known/openid-configuration");

    public Guid AuthClientId { get; } = new Guid("00000000-0000-0000-0000-000000000000");

    public string[] AuthScopes { get; } = ["SeuratAPI"];
}
