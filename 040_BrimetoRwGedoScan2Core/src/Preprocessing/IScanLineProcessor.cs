/*
 * Processes the raw scan lines of one device among NumberOfDevices. Initialize supplies a trolley
 * data processor and synchronized trolley data, and Process maps each raw line to a processed one.
 * The counters tally processed, skipped, invalid, out-of-range, invalid-time and trolley-component
 * points.
 */
using Brimeto.Rw.GedoScan2.Core.Preprocessing.Internal;
using Brimeto.Rw.IO.Trolley;

namespace Brimeto.Rw.GedoScan2.Core.Preprocessing
{
    public interface IScanLineProcessor
    {
        int NumberOfDevices { get; }
        int DeviceId { get; }

        /// <summary>
        /// Counters are long, so totals beyond the int range still fit.
        /// </summary>
        long TotalProcessedPoints { get; }
        long SkippedInitialPoints { get; }
        long InvalidPoints { get; }
        long PointsOutOfRange { get; }
        long TimestampWithinInvalidRegion { get; }
        long PointsOnTrolleyComponents { get; }
        
        double MinInterPointDistance { get; }

        void Initialize(TrolleyDataProcessor trolleyDataProcessor, TrolleyData synchronizedTrolleyData);
        ProcessedScanLine Process(RawScanLine rawScanLine);
    }
}
