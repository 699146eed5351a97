/*
 * Lists scan-data projects as BrimetoConnectProject wrappers.
 */
namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;

public interface IScanDataSdkClient
{
    ValueTask<BrimetoConnectProject[]> GetProjectsAsync();
}
