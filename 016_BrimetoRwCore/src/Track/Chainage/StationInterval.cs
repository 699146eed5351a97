/*
 * Describes one stretch of marked station values on a chainage line: its position index, lower and
 * upper bound, and the kind of boundary at each end. The boundary kinds say whether each end is
 * the plain start or end of a stretch, the edge of an overlength region, or the edge of a gap of
 * missing values. Together they decide membership and the text form.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Text;

namespace Brimeto.Rw.Core.Track.Chainage
{
    [DebuggerDisplay("{ToString()}")]
    public sealed class StationInterval
    {
        internal StationInterval(int index, double min, StationIntervalBoundaryType minType, double max, StationIntervalBoundaryType maxType)
        {
            Index       = index;
            Min         = min;
            MinType     = minType;
            Max         = max;
            MaxType     = maxType;
        }


        public int Index { get; }


        public double Min { get; }


        public StationIntervalBoundaryType MinType { get; }


        public double Max { get; }


        public StationIntervalBoundaryType MaxType { get; }


        /// <summary>
        /// True only when both ends are overlength boundaries. That is the stretch of repeated
        /// values from an equation's plain station up to that station plus its positive delta.
        /// </summary>
        public Boolean IsOverlengthRegion => (MinType == StationIntervalBoundaryType.OverlengthStart) && (MaxType == StationIntervalBoundaryType.OverlengthEnd);


        /// <summary>
        /// Either end suffices, so a stretch whose lower bound is a gap start or whose upper bound
        /// is a gap end counts as the gap.
        /// </summary>
        public Boolean IsVoidRegion => (MinType == StationIntervalBoundaryType.VoidStart) || (MaxType == StationIntervalBoundaryType.VoidEnd);


        public Boolean Contains(Station globalStation)
        {
            // Values outside [Min, Max] are rejected first. Inside an overlength region the
            // station must also carry the overlength flag, because the same values occur unflagged
            // in the following plain stretch.
            if ((globalStation.Value < Min) || (Max < globalStation.Value))
                return false;
            if (IsOverlengthRegion && (!globalStation.IsOverlength))
                return false;
            // Max is inclusive only when MaxType is End; for any other kind a value equal to Max
            // belongs to the next interval. Example: [0, 1000] ending at OverlengthStart rejects
            // 1000.
            if (MaxType == StationIntervalBoundaryType.End)
                return (globalStation.Value <= Max);
            else
                return (globalStation.Value < Max);
        }


        /// <summary>
        /// Renders a marker for the lower boundary kind, Min, a fill showing plain, gap or
        /// overlength, Max and an upper marker. The invariant culture keeps numbers
        /// locale-independent, and an unhandled kind is written as its enum name.
        /// </summary>
        public override string ToString()
        {
            var info = NumberFormatInfo.InvariantInfo;
            var builder = new StringBuilder();
            switch (MinType)
            {
                case StationIntervalBoundaryType.Start:
                    builder.Append("├─ ");
                    builder.Append(Min.ToString(info));
                    builder.Append(" ─── ");
                    break;
                case StationIntervalBoundaryType.VoidStart:
                    builder.Append("─)! ");
                    builder.Append(Min.ToString(info));
                    builder.Append(" !!! ");
                    break;
                case StationIntervalBoundaryType.VoidEnd:
                    builder.Append("![ ");
                    builder.Append(Min.ToString(info));
                    builder.Append(" ─── ");
                    break;
                case StationIntervalBoundaryType.OverlengthStart:
                    builder.Append("─[ ");
                    builder.Append(Min.ToString(info));
                    builder.Append(" ~OL~ ");
                    break;
                case StationIntervalBoundaryType.OverlengthEnd:
                    builder.Append("~[ ");
                    builder.Append(Min.ToString(info));
                    builder.Append(" ─── ");
                    break;
                default:
                    builder.Append(MinType);
                    break;
            }
            builder.Append(Max.ToString(info));
            switch (MaxType)
            {
                case StationIntervalBoundaryType.VoidStart:
                    builder.Append(" )!");
                    break;
                case StationIntervalBoundaryType.VoidEnd:
                    builder.Append(" ![─");
                    break;
                case StationIntervalBoundaryType.OverlengthStart:
                    builder.Append(" )~");
                    break;
                case StationIntervalBoundaryType.OverlengthEnd:
                    builder.Append(" )─");
                    break;
                case StationIntervalBoundaryType.End:
                    builder.Append(" ─┤");
                    break;
                default:
                    builder.Append(MaxType);
                    break;
            }
            return builder.ToString();
        }
    }
}
