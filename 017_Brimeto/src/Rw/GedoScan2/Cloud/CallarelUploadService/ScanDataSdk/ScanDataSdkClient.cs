/*
 * Builds the scan-data SDK client from application info and a token provider, then lists projects
 * and fetches quotas through it. Each listed project is wrapped with a reference back to this
 * client. That is how BrimetoConnectProject.LoadQuotaAsync reaches GetQuotaAsync.
 */
using Microsoft.Extensions.Options;
using FenraLor.ScandataServices.Sdk;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;

public sealed class ScanDataSdkClient : IScanDataSdkClient
{

    /// <summary>The environment variable that sets the Scan Data Services address (with a trailing "/").</summary>
    public const string ServiceUrlVariable = "BRIMETO_SCAN_DATA_SERVICES_URL";

    private readonly FenraLor.ScandataServices.Sdk.Client _client;

    public ScanDataSdkClient(IApplicationInfo appInfo, Brimeto.ID.ITokenProvider authProvider)
    {
        ArgumentNullException.ThrowIfNull(appInfo);
        ArgumentNullException.ThrowIfNull(authProvider);

#pragma warning disable CS0618 // Type or member is obsolete
        // The environment variable wins when set; otherwise the built-in address is used. A
        // relative or malformed value makes the constructor throw UriFormatException.
        var options = new ClientOptions
        {
            BaseUri = new Uri(Environment.GetEnvironmentVariable(ServiceUrlVariable) ??
                    "https://cloud.api.brimeto.com/scan-data-services/1.0/"),
            ClientName = appInfo.ApplicationFriendlyName,
            ClientVersion = appInfo.Version.ToString()
        };
#pragma warning restore CS0618 // Type or member is obsolete

        _client = new FenraLor.ScandataServices.Sdk.Client(new OptionsWrapper<ClientOptions>(options), authProvider);
    }


    public async ValueTask<BrimetoConnectProject[]> GetProjectsAsync()
    {
        var projects = await _client.Projects.ListAsync(null).ConfigureAwait(false);
        // ToArray wraps every project once, so enumerating the result again does not create new
        // wrappers.
        return projects.Select(s => new BrimetoConnectProject(s, this)).ToArray();
    }


    internal Task<FenraLor.ScandataServices.Sdk.Model.ProjectQuota> GetQuotaAsync(string projectId)
        => _client.Projects.GetQuotaAsync(projectId);
}
