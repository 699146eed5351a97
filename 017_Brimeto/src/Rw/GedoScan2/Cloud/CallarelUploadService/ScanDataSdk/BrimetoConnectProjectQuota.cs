/*
 * Read-only view of a project quota that reports zero and invalid when no quota was received.
 */
using FenraLor.ScandataServices.Sdk.Model;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;

public readonly struct BrimetoConnectProjectQuota
{
    private readonly ProjectQuota? _quota;

    public BrimetoConnectProjectQuota(ProjectQuota? quota)
        => _quota = quota;


    /// <summary>
    /// A null quota lifts to null, and null &gt; 0 is false.
    /// </summary>
    public bool IsValid => _quota?.Quota > 0;

    public long Quota => _quota?.Quota ?? 0;

    public long QuotaUsedByAccount => _quota?.QuotaUsedByAccount ?? 0;
}
