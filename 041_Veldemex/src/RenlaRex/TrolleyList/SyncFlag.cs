/*
 * Defines sync markers with None as zero. The other members take consecutive values 1 to 6, so
 * each is a distinct value rather than a separate bit. NoFlag and TriggerSignal are other names
 * for None and TriggerStart.
 */
namespace RenlaRex.TrolleyList
{
    /// <summary>
    /// Sync flag bit
    /// </summary>
    public enum SyncFlag
    {
        /// <summary>
        /// Not Sync..
        /// </summary>
        None = 0,
        /// <summary>
        /// default
        /// </summary>
        SyncPosition,
        /// <summary>
        /// For Scanner trigger start event.
        /// </summary>
        TriggerStart,
        /// <summary>
        /// For Scanner trigger pause event.
        /// </summary>
        TriggerPause,
        StationsWert,
        DesignDataDummy,
        CrossingSignal,
        NoFlag = None,
        TriggerSignal = TriggerStart
    }
}
