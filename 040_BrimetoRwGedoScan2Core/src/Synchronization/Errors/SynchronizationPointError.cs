/*
 * Pairs a synchronisation point with the reason it is invalid. Its text shows the point's chainage
 * in metres to three decimals when there is one, otherwise the point's identifier, and just "null"
 * when there is no point.
 */
namespace Brimeto.Rw.GedoScan2.Core.Synchronization.Errors
{
    public class SynchronizationPointError
    {
        public SynchronizationPointError(SynchronizationPoint synchronizationPoint, InvalidSynchronizationPointReason reason)
        {
            SynchronizationPoint = synchronizationPoint;
            Reason = reason;
        }

        public SynchronizationPoint SynchronizationPoint { get; }

        public InvalidSynchronizationPointReason Reason { get; }

        public override string ToString()
        {
            if (SynchronizationPoint == null)
                return "null " + Reason;
            else if (SynchronizationPoint.Chainage.HasValue)
                return $"{SynchronizationPoint.Chainage:F3}m: {Reason}";
            return $"{SynchronizationPoint.Identifier}: {Reason}";
        }
    }
}
