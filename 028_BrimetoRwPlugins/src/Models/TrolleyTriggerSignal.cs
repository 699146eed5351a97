/*
 * Immutable trolley trigger event: a counter timestamp plus whether the edge started or stopped
 * the signal. Offset matching uses only the timestamp.
 */
namespace Brimeto.Rw.Plugins.Models
{
    public struct TrolleyTriggerSignal
    {
        private readonly long _timestamp;
        private readonly bool _isStartSignal;

        public TrolleyTriggerSignal(long timestamp, bool isStartSignal)
        {
            _timestamp = timestamp;
            _isStartSignal = isStartSignal;
        }

        /// <summary>
        /// The counter value of the reader at the time of the signal event, i.e.
        /// when the falling or rising edge of the signal event has been met.
        /// </summary>
        public long TimeStamp => _timestamp;

        /// <summary>
        /// Gets whether this is a start signal.
        /// </summary>
        public bool IsStartSignal => _isStartSignal;

        /// <summary>
        /// Gets whether this is a stop signal.
        /// </summary>
        public bool IsStopSignal => !_isStartSignal;

        /// <summary>
        /// Prints as ON@ or OFF@ followed by the timestamp, for example "ON@1500", which is the
        /// form signals take in the sync log.
        /// </summary>
        public override string ToString() => IsStartSignal ? "ON@" + TimeStamp : "OFF@" + TimeStamp;
    }
}
