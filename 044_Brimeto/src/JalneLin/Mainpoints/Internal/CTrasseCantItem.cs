/*
 * Holds one cant record (its two stations and its left and right cant) and classifies it as a ramp
 * start or end. It does this by comparing the magnitude of its cants with those of its neighbours.
 * The ramp type of this record or of the previous one then selects the point type.
 */
using System;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.JalneLin.Mainpoints;


namespace JalneLin.Mainpoints.Internal
{
    internal struct CTrasseCantItem
    {
        public readonly double StationLocal;
        /// <summary>
        /// GetCantItems passes the internal station here in both of its branches.
        /// </summary>
        public readonly double StationGlobal;
        public readonly double CantLeft;
        public readonly double CantRight;
        public readonly CantTrackElementRampType RampType;

        public CTrasseCantItem(double stationLocal, double stationGlobal, double cantLeft, double cantRight, CantTrackElementRampType rampType)
        {
            StationLocal = stationLocal;
            StationGlobal = stationGlobal;
            CantLeft = cantLeft;
            CantRight = cantRight;
            RampType = rampType;
        }

        /// <summary>
        /// Both stations must be known: GetCantMainPoints skips invalid items, and
        /// GetCantMainPointType throws on them.
        /// </summary>
        public bool IsValid => !double.IsNaN(StationLocal) && !double.IsNaN(StationGlobal);

        /// <summary>
        /// Slopes are taken on the incoming side (prev to this) and the outgoing side (this to
        /// next), with the two rails merged by a bitwise or. If the incoming side is XRamp (one rail rising, one falling),
        /// the result is an end of prev's RampType; if only the outgoing side is, it is an end of
        /// this item's RampType. Example: cants 0, 0, 80 on both rails give Flat in and
        /// Rising out, so the result is a start of this item's type, RA for Straight.
        /// </summary>
        public MainpointType GetCantMainPointType(CTrasseCantItem prev, CTrasseCantItem next)
        {
            if (!IsValid)
                throw new InvalidOperationException();

            Slope prevCantSlope = GetRampSlope(prev.CantLeft, CantLeft) | GetRampSlope(prev.CantRight, CantRight);
            Slope nextCantSlope = GetRampSlope(CantLeft, next.CantLeft) | GetRampSlope(CantRight, next.CantRight);
            if (prevCantSlope == Slope.XRamp && nextCantSlope == Slope.XRamp)
            {
                return MainpointType.NONE;
            }

            if (prevCantSlope == Slope.XRamp)
            {
                return GetCantMainPointType(prev.RampType, false);
            }

            if (nextCantSlope == Slope.XRamp)
            {
                return GetCantMainPointType(RampType, false);
            }

            if (prevCantSlope == Slope.Flat && nextCantSlope == Slope.Flat)
            {
                return MainpointType.NONE;
            }

            if (prevCantSlope == Slope.Flat)
            {
                bool isRampStart = (nextCantSlope == Slope.Rising);
                return GetCantMainPointType(RampType, isRampStart);
            }

            if (nextCantSlope == Slope.Flat)
            {
                // With a flat outgoing side, the type comes from prev, and the point is a start
                // unless the incoming slope is Rising.
                bool isRampStart = (prevCantSlope != Slope.Rising);
                return GetCantMainPointType(prev.RampType, isRampStart);
            }

            // Both sides slope: the type comes from prev, and the point is a start unless the
            // incoming side is Rising.
            return GetCantMainPointType(prev.RampType, (prevCantSlope != Slope.Rising));
        }

        private static Slope GetRampSlope(double cant1, double cant2)
        {
            // Compares magnitudes, so the sign of the cant is ignored: going from 0 to -60 counts
            // as Rising, just like going from 0 to 60.
            double delta = Math.Abs(cant2) - Math.Abs(cant1);
            if (delta > 0)
            {
                return Slope.Rising;
            }
            else if (delta < 0)
            {
                return Slope.Falling;
            }
            else
            {
                return Slope.Flat;
            }
        }


        /// <summary>
        /// Maps each supported ramp type to its start or end point type. Any other value throws an
        /// ArgumentException carrying the value's name.
        /// </summary>
        private static MainpointType GetCantMainPointType(CantTrackElementRampType rampType, bool isRampStart)
        {
            switch (rampType)
            {
                case CantTrackElementRampType.Straight:
                    return isRampStart ? MainpointType.RA : MainpointType.RE;
                case CantTrackElementRampType.AntiParallelOutline:
                    return isRampStart ? MainpointType.RAwb : MainpointType.REwb;
                case CantTrackElementRampType.CrossRoll:
                    return isRampStart ? MainpointType.RAcoss : MainpointType.REcoss;
                case CantTrackElementRampType.Parallel:
                    return isRampStart ? MainpointType.RAB : MainpointType.REB;
                case CantTrackElementRampType.ParallelOutline:
                    return isRampStart ? MainpointType.RAbs : MainpointType.REbs;
                case CantTrackElementRampType.Sinoid0:
                    return isRampStart ? MainpointType.RAs : MainpointType.REs;
                case CantTrackElementRampType.Sinoid3:
                    return isRampStart ? MainpointType.RAss : MainpointType.REss;
            }

            throw new ArgumentException(rampType.ToString());
        }
    }
}
