/*
 * Background job messages tag themselves with a BackgroundJobType, and the using directive lets
 * the interface see that enum, which is declared further down.
 */
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;

namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs
{
    public interface IBackgroundJobMessage
    {
        BackgroundJobType JobType { get; }
    }
}

namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages
{
    public enum BackgroundJobType
    {
        Preprocessing,
        Synchronization,
        ImuDataIntegration,
        CloudUploadService,
        // other spelling used by the IMU integration job
        PreprocessedScanDataImport = ImuDataIntegration
    }

    /// <summary>
    /// Warnings a job can report, ranging from too few trolley or scanner triggers to missing or
    /// corrupted scan files and inconsistent geometry.
    /// </summary>
    public enum BackgroundJobWarningType
    {
        LessThanFourTrolleyTriggers,
        LessThanFourScannerTriggers,
        TriggerMismatch,
        BadScanOrientation,
        MissingScanFile,
        CorruptedScanFile,
        ExcessiveOdometerCorrection,
        InconsistentScanGeometry
    }
}
