/*
 * Parses the semicolon-separated trolley log row by row into item objects, keeping state across
 * rows so that odometers stay continuous. Each row has six columns: type number, point number,
 * timestamp in microseconds, odometer, and two values whose meaning depends on the type. An offset
 * is added to each raw odometer and reset in two places: inside a region of interest, and at each
 * evacuation pause end, where the jump is closed using the gap from the row. Rows must therefore
 * be parsed in file order by a single reader instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.CsvFiles;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.IO.Trolley.IO
{
    internal class TrolleyDataReader : CsvStreamReader<ITrolleyItem>
    {
        /// <summary>
        /// Shared with TrolleyDataWriter, so both sides split and join columns on the same
        /// character.
        /// </summary>
        public const char Separator = ';';

        /// <summary>
        /// The last evacuation pause start that no end row has closed yet; the end row needs its
        /// odometer.
        /// </summary>
        private TrolleyEvacPauseStartTrigger _lastEvacStart;
        /// <summary>
        /// Non-null while a region of interest is open, from its begin row until its end row.
        /// </summary>
        private TrolleyRegionOfInterestBeginTrigger _roiStart;
        /// <summary>
        /// Starts at zero, so a log without regions or pauses keeps its raw odometers.
        /// </summary>
        private double _odometerOffset;

        public TrolleyDataReader(Stream stream) : base(stream)
        {
            FieldSeparator = Separator;
            CommentQualifier = null;
            // The invariant format requires a point as decimal separator, e.g. '12.5', whatever
            // the machine culture.
            NumberFormatInfo = NumberFormatInfo.InvariantInfo;
        }

        public TrolleyDataReader(string filename) : base(filename)
        {
            FieldSeparator = Separator;
            CommentQualifier = null;
            NumberFormatInfo = NumberFormatInfo.InvariantInfo;
        }

        protected override ITrolleyItem ParseFields(IList<string> fields)
        {
            // Every row, including a scanner trigger, must have exactly six columns, which is what
            // the writer always emits.
            if (fields.Count != 6)
            {
                throw new ArgumentException("Expected 6 columns separated by semicolon, but got: " +
                                            string.Join(";", fields.ToArray()));
            }
            var nf = NumberFormatInfo;
            // Any integer is cast to the enum without a check; a number with no matching case
            // reaches the default branch and throws.
            var type = (TrolleyDataItemType) int.Parse(fields[0], NumberStyles.Integer, nf);
            // Trimmed once here, so codes lose surrounding spaces before they are compared or
            // written back.
            var ptno = fields[1].Trim();
            var ts = long.Parse(fields[2], NumberStyles.Integer, nf);
            double odo;
            // The region state is read before the switch, so a region begin row still gets the
            // normal offset and only the rows after it are held.
            if (_roiStart == null)
            {
                odo = double.Parse(fields[3], NumberStyles.Float, nf) + _odometerOffset;
            }
            else
            {
                // Inside a region every row, including the end row, takes the begin row's
                // odometer. The offset is recomputed each time so the raw counter continues from
                // there after the region. Example: begin at 120.0, end row raw 2.0 gives offset
                // 118.0, and a later raw 2.3 becomes 120.3.
                var tmp = double.Parse(fields[3], NumberStyles.Float, nf);
                // the start of the ROI is set to odometer value of zero,
                // calculate the offset for subsequent entries 

                odo = _roiStart.Odometer;
                _odometerOffset = odo - tmp;
            }

            // Both value columns are parsed for every type, so rows that carry no values still
            // need numbers there.
            var f1 = double.Parse(fields[4], NumberStyles.Float, nf);
            var f2 = double.Parse(fields[5], NumberStyles.Float, nf);
            switch (type)
            {
                case TrolleyDataItemType.Measurement:
                    return new TrolleyMeasurement(ptno, ts, odo, f1, f2);
                case TrolleyDataItemType.SynchronizationPoint:
                    return new TrolleySynchronizationPoint(ptno, ts, odo);
                case TrolleyDataItemType.ScannerStartTrigger:
                    // Scanner triggers keep only the timestamp, and the parsed odometer and values
                    // are dropped.
                    return new TrolleyScannerStartTrigger(ts);
                case TrolleyDataItemType.ScannerStopTrigger:
                    return new TrolleyScannerStopTrigger(ts);
                case TrolleyDataItemType.ChainageInfo:
                    return CreateChainageInfo(ptno, ts, odo, f1, f2);
                case TrolleyDataItemType.RegionOfInterestBegin:
                    var angMin = Angle.FromRad(f1);
                    var angMax = Angle.FromRad(f2);
                    _roiStart = new TrolleyRegionOfInterestBeginTrigger(ts, odo, angMin, angMax);
                    return _roiStart;
                case TrolleyDataItemType.RegionOfInterestEnd:
                    // The end item's odometer was already taken from the region start above, so
                    // clearing the region here does not affect it.
                    _roiStart = null;
                    return new TrolleyRegionOfInterestEndTrigger(ts, odo);
                case TrolleyDataItemType.EvacPauseBegin:
                    var evacId = SafeParseEvacIdFromPtNo(ptno);
                    var evacStart = new TrolleyEvacPauseStartTrigger(evacId, ts, odo);
                    _lastEvacStart = evacStart;
                    return evacStart;
                case TrolleyDataItemType.EvacPauseEnd:
                    var id = SafeParseEvacIdFromPtNo(ptno);
                    // An end row needs an open start, and a second end row after the same pause
                    // also fails because the start is cleared below.
                    if (_lastEvacStart == null)
                    {
                        throw new InvalidDataException("EvacPause end-item without preceeding start-item");
                    }
                    // everytime odometers 'jump' after the evac ramp, 
                    // we need to fill the gap and thus adjust subsequent odometers

                    var gap = f1; // grag 'offset'/'gap' size 
                    // The corrected end odometer is the start odometer plus the gap from column
                    // five. Removing the current offset recovers the raw reading, and the new
                    // offset maps that raw reading onto the corrected value. Example: start at
                    // 50.0, gap 2.0 and raw end 10.0 with offset 0 give 52.0 and offset 42.0, so a
                    // later raw 10.5 becomes 52.5.
                    var odo2 = _lastEvacStart.Odometer + gap;
                    odo -= _odometerOffset;
                    _odometerOffset = odo2 - odo;
                    _lastEvacStart = null;

                    return new TrolleyEvacPauseEndTrigger(id, ts, odo2, gap);
                default:
                    throw new ArgumentOutOfRangeException("unknown type: " + type);
            }
        }

        private static ITrolleyItem CreateChainageInfo(string code, long timeStamp, double odometer,
            double station, double direction)
        {
            // Any direction above zero means Ahead, and zero or a negative value means Backward,
            // which matches the writer's 1 and -1.
            var dir = direction > 0 ? Core.Direction.Ahead : Core.Direction.Backward;
            // A non-empty point number makes a point-number chainage and the station column is
            // ignored; an empty one makes a chainage value from the station.
            if (code.Length > 0)
            {
                return new TrolleyChainagePointNumber(code, timeStamp, odometer, dir);
            }
            return new TrolleyChainageValue(station, timeStamp, odometer, dir);
        }

        /// <summary>
        /// Drops as many leading characters as the writer's prefix has, without checking that they
        /// match it. 'evac_7' gives 7, 'evac_' or anything shorter gives -1, and 'evac_x' gives -2.
        /// A written 'evac_-1' also reads back as -1.
        /// </summary>
        internal static int SafeParseEvacIdFromPtNo(string ptno)
        {
            if (ptno.Length <= TrolleyDataWriter.EvacPausePtNoPrefix.Length)
            {
                return -1;
            }
            if (int.TryParse(ptno.Substring(TrolleyDataWriter.EvacPausePtNoPrefix.Length), NumberStyles.Integer,
                NumberFormatInfo.InvariantInfo, out var id))
            {
                return id;
            }
            return -2;
        }
    }
}
