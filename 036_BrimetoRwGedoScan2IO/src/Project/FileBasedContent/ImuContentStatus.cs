namespace Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent
{
    /// <summary>
    /// Status of the load operation for IMU data.
    /// </summary>
    public enum ImuContentStatus
    {
        /// <summary>
        /// The load attempt failed.
        /// </summary>
        FailedToLoad,

        /// <summary>
        /// File was found, but not in its entirety. Some tracks to this file may not be loaded.
        /// </summary>
        PartiallyLoaded,

        /// <summary>
        /// File was found and succesfully loaded. All tracks related to this file are loaded.
        /// </summary>
        FullyLoaded,

        /// <summary>
        /// File was found does not contain any meaningful data. If there are related tracks,
        /// they will not be synchronized.
        /// </summary>
        NoData,

        /// <summary>
        /// Job with the given name not found.
        /// </summary>
        JobNotFound,

        /// <summary>
        /// The measurement needs no IMU data.
        /// </summary>
        NotRequired,

        // other spellings used by callers
        Complete = FullyLoaded,
        Partial = PartiallyLoaded,
        CorruptFile = FailedToLoad,
        MissingFile = JobNotFound,
    }
}
