/*
 * Defines a closed set of background job warnings, each pairing a warning kind with the job stage
 * that raises it. Six belong to preprocessing and two to synchronization.
 */
namespace Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages
{
    public class BackgroundJobWarning : IBackgroundJobMessage
    {
        /// <summary>
        /// Preprocessing warnings cover trigger counts, trigger agreement between trolley and
        /// scanner, scan orientation, and missing or corrupted scan files.
        /// </summary>
        public static readonly BackgroundJobWarning LessThanFourTrolleyTriggers = new(BackgroundJobType.Preprocessing, BackgroundJobWarningType.LessThanFourTrolleyTriggers);
        public static readonly BackgroundJobWarning LessThanFourScannerTriggers = new(BackgroundJobType.Preprocessing, BackgroundJobWarningType.LessThanFourScannerTriggers);
        public static readonly BackgroundJobWarning TriggerMismatch = new(BackgroundJobType.Preprocessing, BackgroundJobWarningType.TriggerMismatch);
        public static readonly BackgroundJobWarning BadScanOrientation = new(BackgroundJobType.Preprocessing, BackgroundJobWarningType.BadScanOrientation);
        public static readonly BackgroundJobWarning MissingScanFile = new(BackgroundJobType.Preprocessing, BackgroundJobWarningType.MissingScanFile);
        public static readonly BackgroundJobWarning CorruptedScanFile = new(BackgroundJobType.Preprocessing, BackgroundJobWarningType.CorruptedScanFile);
        
        public static readonly BackgroundJobWarning ExcessiveOdometerCorrection = new(BackgroundJobType.Synchronization, BackgroundJobWarningType.ExcessiveOdometerCorrection);
        public static readonly BackgroundJobWarning InconsistentScanGeometry = new(BackgroundJobType.Synchronization, BackgroundJobWarningType.InconsistentScanGeometry);

        /// <summary>
        /// The constructor is private, so only these static instances exist; each kind has exactly
        /// one shared instance, which lets reference equality identify a warning.
        /// </summary>
        BackgroundJobWarning(BackgroundJobType jobType, BackgroundJobWarningType warning)
        {
            Warning = warning;
            JobType = jobType;
        }

        public BackgroundJobType JobType { get; }

        public BackgroundJobWarningType Warning { get; }
    }
}
