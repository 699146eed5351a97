/*
 * Wraps a scan-data SDK project, copying its id, name and region. It keeps the creating client so
 * the quota can be loaded later.
 */
namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;

#pragma warning disable S3236 // Caller information arguments should not be provided explicitly

public sealed class BrimetoConnectProject
{
    private readonly ScanDataSdkClient _client;
    public string Id { get; }
    public string Name { get; }
    public string ConnectRegion { get; }

    internal BrimetoConnectProject(FenraLor.ScandataServices.Sdk.Model.Project sdkProject,
        ScanDataSdkClient client)
    {
        ArgumentNullException.ThrowIfNull(sdkProject);
        _client = client ?? throw new ArgumentNullException(nameof(client));

        Id = sdkProject.Id;
        Name = sdkProject.Name;
        ConnectRegion = sdkProject.ConnectRegion;
    }

    /// <summary>
    /// Every failure is rethrown with the original error as inner exception. Messages matching the
    /// account-not-allowed pattern become RealityCaptureAccountNotAllowedException; all others
    /// become RealityCaptureQuotaRequestException.
    /// </summary>
    public async Task<BrimetoConnectProjectQuota> LoadQuotaAsync()
    {
        try
        {
            var quota = await _client.GetQuotaAsync(Id).ConfigureAwait(false);
            return new BrimetoConnectProjectQuota(quota);
        }
        catch (Exception e)
        {
            if (Exceptions.RealityCaptureAccountNotAllowedException.IsMatch(e.Message))
            {
                throw new Exceptions.RealityCaptureAccountNotAllowedException(this, e);
            }

            throw new Exceptions.RealityCaptureQuotaRequestException(this, e);
        }
    }
}
