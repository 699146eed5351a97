/*
 * Marks the start of a region of interest in the trolley log, with the odometer where the region
 * begins and a lower and upper gating angle. While this item is the reader's open region start,
 * TrolleyDataReader gives every following row this item's odometer. The writer stores both angles
 * in radians in the last two columns, and the reader turns them back into Angle values with
 * Angle.FromRad.
 */
using System.Globalization;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.Trolley.Items.Base;

namespace Brimeto.Rw.IO.Trolley.Items
{
    /// <summary>
    ///     Represents a <see cref="TrolleyDataItemType.RegionOfInterestBegin" /> item <see cref="TrolleyData" />.
    /// </summary>
    public class TrolleyRegionOfInterestBeginTrigger : TrolleyOdometerItemBase
    {
        /// <summary>
        ///     Constructor of <see cref="TrolleyRegionOfInterestBeginTrigger" />.
        /// </summary>
        /// <param name="timeStamp">The timestamp [Microseconds].</param>
        /// <param name="odometer">The odometer value [Meter].</param>
        /// <param name="angleMin">The Gating lower limit [Angle].</param>
        /// <param name="angleMax">The Gating upper limit [Angle].</param>
        public TrolleyRegionOfInterestBeginTrigger(long timeStamp, double odometer, Angle angleMin, Angle angleMax)
            : base(TrolleyDataItemType.RegionOfInterestBegin, timeStamp, odometer)
        {
            // The angles are stored as given, and nothing checks that AngleMin is below AngleMax.
            AngleMin = angleMin;
            AngleMax = angleMax;
        }

        /// <summary>
        ///     The Gating lower limit [Angle].
        /// </summary>
        public Angle AngleMin { get; }

        /// <summary>
        ///     The Gating upper limit [Angle].
        /// </summary>
        public Angle AngleMax { get; }

        /// <inheritdoc />
        public override ITrolleyItem Clone()
        {
            return new TrolleyRegionOfInterestBeginTrigger(TimeStamp, Odometer, AngleMin, AngleMax);
        }

        /// <inheritdoc />
        public override bool Equals(ITrolleyItem other)
        {
            // Requires the exact class, then compares the timestamp, the odometer and both angles
            // through their own Equals.
            var o = other as TrolleyRegionOfInterestBeginTrigger;
            return o != null
                   && o.TimeStamp == TimeStamp
                   && o.Odometer.Equals(Odometer)
                   && o.AngleMin.Equals(AngleMin)
                   && o.AngleMax.Equals(AngleMax);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // Converts microseconds to seconds and splits them into whole minutes and remaining
            // seconds. For example, 125,500,000 µs is 125.5 s and prints as '002:05.500', followed
            // by the region text with both angles in degrees to one decimal.
            var timeSec = TimeStamp / 1e6;
            return string.Format(NumberFormatInfo.InvariantInfo,
                "{0:D3}:{1:00.000} !!! BEGIN REGION OF INTEREST !!! from {2:F1}° to {3:F1}°",
                (int) (timeSec / 60), timeSec % 60,
                AngleMin.Deg, AngleMax.Deg
            );
        }
    }
}
