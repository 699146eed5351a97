/*
 * Writes trolley log items as six-column rows that TrolleyDataReader can read back. The item's
 * Type tag picks a formatter, which casts the item to its class. The formatter lays out the type
 * number, point number, microsecond timestamp, odometer and two values. Unused value columns get
 * zeros because the reader parses both value columns on every row. Numbers use the invariant
 * culture, so the decimal separator does not depend on the machine.
 */
using System;
using System.Globalization;
using System.IO;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.IO.Trolley.IO
{
    /// <summary>
    ///     A writer of <see cref="ITrolleyItem" />.
    /// </summary>
    public class TrolleyDataWriter : CsvStreamWriter<ITrolleyItem>
    {
        /// <summary>
        /// The reader strips this many characters from an evacuation pause point number to get its
        /// id, so this prefix ties both sides together.
        /// </summary>
        internal const string EvacPausePtNoPrefix = "evac_";

        /// <summary>
        /// Invariant culture keeps the decimal separator a point, which the reader's invariant
        /// number format expects.
        /// </summary>
        private static readonly CultureInfo Culture = CultureInfo.InvariantCulture;

        /// <summary>
        ///     Constructor of <see cref="TrolleyDataWriter" />
        /// </summary>
        /// <param name="stream">The output stream.</param>
        public TrolleyDataWriter(Stream stream)
            : base(stream)
        {
            FieldSeparator = TrolleyDataReader.Separator;
            CommentQualifier = null;
        }

        /// <summary>
        ///     Constructor of <see cref="TrolleyDataWriter" />
        /// </summary>
        /// <param name="filename">The output filename.</param>
        public TrolleyDataWriter(string filename)
            : base(filename)
        {
            FieldSeparator = TrolleyDataReader.Separator;
            CommentQualifier = null;
        }

        /// <inheritdoc />
        protected override string[] ToColumns(ITrolleyItem item)
        {
            // A null item throws before its Type is read.
            if (item == null)
            {
                throw new ArgumentNullException();
            }
            return ToColumnsInternal(item);
        }

        private string[] ToColumnsInternal(ITrolleyItem item)
        {
            // The Type tag decides the cast. An item whose tag does not match its class fails with
            // an invalid cast, and an unlisted tag throws out of range.
            switch (item.Type)
            {
                case TrolleyDataItemType.Measurement:
                    return FormatMeasurement((TrolleyMeasurement) item);
                case TrolleyDataItemType.ScannerStartTrigger:
                case TrolleyDataItemType.ScannerStopTrigger:
                    return FormatScannerTrigger(item);
                case TrolleyDataItemType.SynchronizationPoint:
                    return FormatSynchronizationPoint((TrolleySynchronizationPoint) item);
                case TrolleyDataItemType.ChainageInfo:
                    return FormatChainageInfo((ITrolleyOdometerItem) item);
                case TrolleyDataItemType.RegionOfInterestBegin:
                case TrolleyDataItemType.RegionOfInterestEnd:
                    return FormatRegionOfInterest((ITrolleyOdometerItem) item);
                case TrolleyDataItemType.EvacPauseBegin:
                    return FormatEvacPauseBegin((TrolleyEvacPauseStartTrigger) item);
                case TrolleyDataItemType.EvacPauseEnd:
                    return FormatEvacPauseEnd((TrolleyEvacPauseEndTrigger) item);
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        private static string[] FormatMeasurement(TrolleyMeasurement item)
        {
            // Column order matches the reader: the inclination goes to column five and the gauge
            // to column six.
            return new[]
            {
                FormatType(item.Type), item.PointNumber, item.TimeStamp.ToString(Culture),
                FormatDouble(item.Odometer), FormatDouble(item.InclinationCw), FormatDouble(item.Gauge)
            };
        }

        private static string[] FormatSynchronizationPoint(TrolleySynchronizationPoint item)
        {
            // A synchronization point has no values of its own, so zeros fill both value columns.
            return new[]
            {
                FormatType(item.Type), item.PointNumber, item.TimeStamp.ToString(Culture),
                FormatDouble(item.Odometer), "0", "0"
            };
        }

        private static string[] FormatScannerTrigger(ITrolleyItem item)
        {
            // Scanner triggers have no odometer, so the point number is empty and the odometer and
            // both values are written as zero; the reader ignores them.
            return new[]
            {
                FormatType(item.Type), "", item.TimeStamp.ToString(Culture),
                "0", "0", "0"
            };
        }

        private static string[] FormatChainageInfo(ITrolleyOdometerItem item)
        {
            string pt;
            double chainage;
            int dir;
            // A point-number chainage writes 0 as its chainage, which the reader ignores because
            // the point number is not empty. Every other item is cast to TrolleyChainageValue.
            if (item is TrolleyChainagePointNumber pointNumber)
            {
                chainage = 0;
                pt = pointNumber.PointNumber;
                // Direction is written as 1 or -1, and the reader maps anything above zero back to
                // Ahead.
                dir = pointNumber.ChainageDirection == Core.Direction.Ahead ? 1 : -1;
            }
            else
            {
                var val = (TrolleyChainageValue) item;
                chainage = val.Chainage;
                pt = string.Empty;
                dir = val.ChainageDirection == Core.Direction.Ahead ? 1 : -1;
            }
            return new[]
            {
                FormatType(item.Type), pt, item.TimeStamp.ToString(Culture),
                FormatDouble(item.Odometer), FormatDouble(chainage), dir.ToString(Culture)
            };
        }

        private static string[] FormatRegionOfInterest(ITrolleyOdometerItem item)
        {
            // for roi-end values are hardcoded zero
            if (item is TrolleyRegionOfInterestBeginTrigger start)
            {
                // 'ROI' fills the point-number column, which the reader does not use for region
                // rows. The angles are written in radians and read back with Angle.FromRad.
                return new[]
                {
                    FormatType(item.Type), "ROI", item.TimeStamp.ToString(Culture),
                    FormatDouble(item.Odometer),
                    FormatDouble(start.AngleMin.Rad), FormatDouble(start.AngleMax.Rad)
                };
            }
            return new[]
            {
                FormatType(item.Type), "ROI", item.TimeStamp.ToString(Culture), FormatDouble(item.Odometer),
                "0", "0"
            };
        }

        private string[] FormatEvacPauseBegin(TrolleyEvacPauseStartTrigger item)
        {
            // The id goes into the point-number column behind the prefix, e.g. id 3 becomes
            // 'evac_3'.
            return new[]
            {
                FormatType(item.Type), FormatEvacPauseId(item.Id), item.TimeStamp.ToString(Culture),
                FormatDouble(item.Odometer), "0", "0"
            };
        }

        private string[] FormatEvacPauseEnd(TrolleyEvacPauseEndTrigger item)
        {
            // The offset goes in column five, which the reader adds as the gap to the open pause
            // start's odometer.
            return new[]
            {
                FormatType(item.Type), FormatEvacPauseId(item.Id), item.TimeStamp.ToString(Culture),
                FormatDouble(item.Odometer), FormatDouble(item.Offset), "0"
            };
        }

        /// <summary>
        /// Writes the enum's integer value, which the reader turns back into the type with
        /// int.Parse and a cast.
        /// </summary>
        private static string FormatType(TrolleyDataItemType type)
        {
            // cast to integer without radix - compatibility reasons
            return ((int) type).ToString(Culture);
        }

        private static string FormatDouble(double value)
        {
            // F5 rounds to five decimals, so 0.123456789 is written as 0.12346; odometers and
            // gauges keep a resolution of 0.01 mm.
            return value.ToString("F5", Culture);
        }

        /// <summary>
        /// A negative id keeps its sign, so -1 becomes 'evac_-1'.
        /// </summary>
        private string FormatEvacPauseId(int evacPauseId)
        {
            return EvacPausePtNoPrefix + evacPauseId;
        }
    }
}
