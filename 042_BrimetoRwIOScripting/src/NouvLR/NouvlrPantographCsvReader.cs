/*
 * Reads semicolon-separated rows of internal station and height above rails, maps each station to
 * the track's local stationing, and joins consecutive rows into pantograph height elements.
 * LoadPantographHeight drives the reader, checks that the covered station range overlaps the
 * track, and cuts the local track down when the track extends past that range. It then builds a
 * new BSplineTrack whose interval metadata also holds the new elements. The parsed internal
 * stations are recorded in fields during enumeration and read back once enumeration has finished.
 * Rows may use a decimal comma, and a leading header row is tolerated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Track.Metadata;
using Brimeto.Rw.Core.Track.Metadata.ChainageData;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;

namespace Brimeto.Rw.IO.Scripting.NouvLR
{
    public sealed class NouvlrPantographCsvReader : IDisposable
    {
        private const char ColumnSeparator = ';';

        /// <summary>
        /// The StreamReader created here is owned by this instance and closed by Dispose.
        /// </summary>
        public NouvlrPantographCsvReader(string filename, BSplineTrack track)
            : this(new StreamReader(filename), track)
        {
        }

        public NouvlrPantographCsvReader(TextReader reader, BSplineTrack track)
        {
            _reader = reader ?? throw new ArgumentNullException(nameof(reader));
            _track = track ?? throw new ArgumentNullException(nameof(track));
        }

        /// <summary>
        /// The result is lazy, and the first row only seeds the chain, so n data rows yield n-1
        /// elements. Example: rows (100, 5.0), (110, 5.2), (120, 5.1) give 100→110 with heights
        /// 5.0→5.2, then 110→120 with 5.2→5.1, all in local stations.
        /// </summary>
        public IEnumerable<PantographHeightElement> ReadPantographHeightElements()
        {
            (double internalMin, double internalMax) = (_track.InternalBeginStation, _track.InternalEndStation);
            (double localMin, double localMax) = (_track.LocalBeginStation, _track.LocalEndStation);

            var lastItem = (PantographHeightElement)null;

            foreach ((double internalStation, double heightAboveRails) in ReadCsvRows())
            {
                double localStation;
                // Outside the internal range the station keeps its offset from the nearer end one
                // to one. Example: internalMin 50, localMin 1000, row at 40 gives 990.
                if (internalStation <= internalMin)
                {
                    // Static extrapolation from internal beginning of track to local beginning
                    localStation = localMin - (internalMin - internalStation);
                }
                else if (internalStation >= internalMax)
                {
                    // Static extrapolation from internal ending of track to local ending
                    localStation = localMax + (internalStation - internalMax);
                }
                else
                {
                    localStation = _track.ConvertInternalToLocalStation(internalStation);
                }

                if (lastItem is null)
                {
                    lastItem = new PantographHeightElement(localStation, localStation,
                        heightAboveRails, heightAboveRails);
                    // The first row's station is recorded here; the max field ends up holding the
                    // station of the last row that produced an element.
                    _parsedInternalMinStation = internalStation;
                    continue;
                }

                var item = new PantographHeightElement(lastItem.LocalEndChainage, localStation,
                    lastItem.PantographEndHeight, heightAboveRails);

                yield return item;

                lastItem = item;
                _parsedInternalMaxStation = internalStation;
            }
        }

        /// <summary>
        /// A line that does not parse is skipped only when it is the first line. A blank line also
        /// ends that allowance, so a header after a blank line throws. Any later non-numeric line
        /// raises InvalidDataException with the line text.
        /// </summary>
        private IEnumerable<(double, double)> ReadCsvRows()
        {
            bool firstLine = true;
            for (string line = _reader.ReadLine(); line != null; line = _reader.ReadLine())
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    firstLine = false;
                    continue;
                }

                if (TryParse(line, out double globalStation, out double heightAboveRails))
                {
                    firstLine = false;
                    yield return (globalStation, heightAboveRails);
                    continue;
                }

                // first line most likely contains variable titles
                if (firstLine)
                {
                    firstLine = false;
                    continue;
                }

                throw new InvalidDataException(line);
            }
        }

        /// <summary>
        /// Only the first two columns are read, and fewer than two fails. Because the separator is
        /// ';', commas are free to be turned into periods: "12,5;1,3" parses as 12.5 and 1.3.
        /// </summary>
        private static bool TryParse(string line, out double globalStation, out double heightAboveRails)
        {
            globalStation = double.NaN;
            heightAboveRails = double.NaN;

            if (line == null)
            {
                return false;
            }

            var columns = line.Trim().Split(ColumnSeparator);

            if (columns.Length < 2)
            {
                return false;
            }

            // Handle localized formats where decimal comma is used
            for (int i = 0; i < columns.Length; i++)
            {
                columns[i] = columns[i].Replace(',', '.');
            }

            var numberFormat = NumberFormatInfo.InvariantInfo;
            return double.TryParse(columns[0], NumberStyles.Float, numberFormat, out globalStation) &&
                double.TryParse(columns[1], NumberStyles.Float, numberFormat, out heightAboveRails);
        }

        private readonly TextReader _reader;
        private readonly BSplineTrack _track;
        /// <summary>
        /// Both fields are set only while ReadPantographHeightElements is enumerated and are
        /// meaningful only after it completes.
        /// </summary>
        private double _parsedInternalMinStation;
        private double _parsedInternalMaxStation;

        public void Dispose()
        {
            _reader.Dispose();
        }

        public static BSplineTrack LoadPantographHeight(BSplineTrack track, string csvFilename)
        {
            if (track is null)
            {
                throw new ArgumentNullException(nameof(track));
            }
            var pantographHeightElements = new List<PantographHeightElement>();
            double parsedInternalMinStation;
            double parsedInternalMaxStation;

            using (var reader = new NouvlrPantographCsvReader(csvFilename, track))
            {
                // AddRange enumerates fully inside the using block, so the reader is still open
                // while rows are read and the station fields are filled before they are read back.
                pantographHeightElements.AddRange(reader.ReadPantographHeightElements());
                parsedInternalMinStation = reader._parsedInternalMinStation;
                parsedInternalMaxStation = reader._parsedInternalMaxStation;
            }

            // Fewer than two data rows produce no elements.
            if (pantographHeightElements.Count == 0)
            {
                throw new InvalidDataException(string.Format("No matching pantograph height found in '{0}' for track from {1} to {2}",
                    csvFilename, track.BeginStation, track.EndStation));
            }

            // These are local stations, taken from the first and last elements.
            double globalStart = pantographHeightElements[0].LocalStartChainage;
            double globalEnd = pantographHeightElements[pantographHeightElements.Count - 1].LocalEndChainage;

            LocalBSplineTrack localTrack = track.LocalTrack;
            // Throws only when there is no overlap at all; the message reports the file's internal
            // stations.
            if (localTrack.LocalBeginStation > globalEnd ||
                localTrack.LocalEndStation < globalStart)
            {
                throw new ArgumentOutOfRangeException(nameof(csvFilename),
                    string.Format(NumberFormatInfo.InvariantInfo, "Pantograph CSV station interval [{0:0.###}:{1:0.###}] out of track's range [{2}:{3}]",
                    parsedInternalMinStation, parsedInternalMaxStation,
                    track.BeginStation, track.EndStation));
            }

            // Cuts only when the track extends past the covered range, so the result never spans
            // more than the CSV covers.
            if (localTrack.LocalBeginStation < globalStart ||
                 localTrack.LocalEndStation > globalEnd)
            {
                localTrack = localTrack.CutLocalBSplineTrack(globalStart, globalEnd);
            }

            // Existing chainage, interval and generic metadata are carried over, with the new
            // elements appended to the interval items; the chainage line is reused unchanged.
            IEnumerable<ChainageMetadataItemBase> chainage = track.Metadata.ChainageItems.OfType<ChainageMetadataItemBase>();
            IEnumerable<IntervalMetadataItemBase> interval = track.Metadata.IntervalItems.OfType<IntervalMetadataItemBase>()
                .Concat(pantographHeightElements);
            System.Collections.Generic.IEnumerable<Core.Track.Metadata.Generic.GenericMetadata> generic = track.Metadata.GenericItems;

            var trackMetadata = new TrackMetadata(chainage, interval, generic);

            return new BSplineTrack(localTrack, track.ChainageLine, trackMetadata);
        }
    }
}
