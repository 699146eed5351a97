/*
 * Builds the mini-track string for a position on an alignment: a signed distance to the first
 * element in range, then one text block for each alignment element within StationOffset before and
 * after the position, then the smallest radius and largest cant among those elements. The
 * constructor loads the alignment once and turns its elements into MiniTrackInfo entries sorted by
 * internal station; these are shared by every later call. Each CreateMiniTrack call also
 * overwrites Easting, Northing, Elevation and Bearing with the position at the requested station,
 * so read those only after the call they belong to.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ASTCalc;
using JalneLin;
using SurvComCE;
using SurvComCE.Berechnung;
using Brimeto.Rw.JalneLin;

namespace ValraVan.LiraExport.Minitrack
{
    public class MiniTrackFactory : IMiniTrackFactory
    {
        private const char Separator = '/';
        private const bool IndirectChainageCalculation = true;
        private const bool CalculationPerpendicularToVertAlign = false;
        private const bool CalculationPerpendicularToCantAlign = false;

        private readonly Alignment _alignment;
        private readonly double _cantBase;
        private readonly List<MiniTrackInfo> _trackInfos;

        public MiniTrackFactory(string horizontalAlignmentFile,
            string verticalAlignmentFile,
            string cantFile,
            string chainageFile,
            bool vertAlignRefersToChainageline,
            bool cantAlignRefersToChainageline)
        {
            if (horizontalAlignmentFile == null) throw new ArgumentNullException("horizontalAlignmentFile");
            if (verticalAlignmentFile == null) throw new ArgumentNullException("verticalAlignmentFile");
            if (cantFile == null) throw new ArgumentNullException("cantFile");

            // With no chainage file, neither alignment may refer to a chainage line, so both flags
            // are forced to false and an empty name is passed on.
            if (string.IsNullOrEmpty(chainageFile))
            {
                vertAlignRefersToChainageline = cantAlignRefersToChainageline = false;
                chainageFile = "";
            }

            StationOffset = 40;

            _alignment = CreateAlignment(horizontalAlignmentFile, verticalAlignmentFile,
                cantFile, chainageFile,
                vertAlignRefersToChainageline, cantAlignRefersToChainageline);

            // The cant base is read once here and used both for the position height in
            // CreateMiniTrack and for turning cant angles into millimetres.
            _cantBase = _alignment.Achse.BasisUE;
            // Sorting by InternalStation is needed because FindFirstRelevantElement and
            // FindLastRelevantElement scan the list by position.
            _trackInfos = CreateTrackInfos(_alignment)
                .Where(w => w.Type != 6) // sorte radau kurven raus
                .OrderBy(i => i.InternalStation)
                .ToList();
        }

        /// <summary>
        /// Half-width of the station window. CreateMiniTrack uses stations from internalStation -
        /// StationOffset to internalStation + StationOffset.
        /// </summary>
        public double StationOffset { get; set; }
        public double Easting { get; private set; }
        public double Northing { get; private set; }
        public double Elevation { get; private set; }
        public double Bearing { get; private set; }

        // +/-40m car deflection
        public string CreateMiniTrack(double internalStation)
        {
            // car position
            try
            {
                var z = _cantBase - 0.06499999999999995;
                // The position is taken on the axis, with both offsets 0.0 and a height derived
                // from the cant base. Bearing then uses the station that Align2Cart returns, not
                // the requested one.
                var tr = _alignment.Align2Cart(internalStation, 0.0, 0.0, z, _cantBase);
                Easting = tr.RefLinePoint.East;
                Northing = tr.RefLinePoint.North;
                Elevation = tr.RefLinePoint.Elevation;
                Bearing = _alignment.Bearing(tr.Station);
            }
            catch (GedoException)
            {
                // e.g. tangent calculation error
                Easting = double.NaN;
                Northing = double.NaN;
                Elevation = double.NaN;
                Bearing = double.NaN;
            }

            // mini track
            MiniTrackInfo minRadiusEl = null;
            MiniTrackInfo maxCantEl = null;
            var miniTrack = new StringBuilder();

            // FindRelevantElements is an iterator, so its ArgumentException is raised here at
            // ToList, after the position properties have already been updated.
            var allRelevantElements = FindRelevantElements(_trackInfos, internalStation, StationOffset).ToList();
            // Usually zero or negative, because the first element starts at or before the window.
            // For example, an element starting at 1200.4 with the station at 1230 gives
            // Math.Round(-29.6) = -30.
            int firstDist = (int) Math.Round(allRelevantElements[0].InternalStation - internalStation);
            miniTrack.Append(firstDist);

            // For each element, Separator and the element's ToString text are appended, and the
            // accumulators keep the earlier element on ties. A result looks like
            // "-30/1*50*0*0/2*80*600*100/r=600/u=100/".
            foreach (var element in allRelevantElements)
            {
                miniTrack.Append(Separator);
                miniTrack.Append(element);
                minRadiusEl = MiniTrackInfo.GetElementWithSmallerRadius(element, minRadiusEl);
                maxCantEl = MiniTrackInfo.GetElementWithLargerCant(element, maxCantEl);
            }

            miniTrack.Append(Separator); // last data element
            // When every element in the window is a tangent, no element is chosen and the summary
            // writes r=0. An empty cant result writes u=0.
            var minRadius = minRadiusEl != null ? minRadiusEl.SmallestRadius : 0;
            var maxCant = maxCantEl != null ? maxCantEl.LargestCant : 0;
            miniTrack.AppendFormat("r={0}", minRadius);
            miniTrack.Append(Separator);
            miniTrack.AppendFormat("u={0}", maxCant);
            miniTrack.Append(Separator); // end of line (empty 10th element)

            return miniTrack.ToString();
        }

        /// <summary>
        /// Splits a string into consecutive pieces of at most maxChunkSize characters. Length 600
        /// with size 250 gives 250, 250 and 100. An empty string gives no pieces.
        /// </summary>
        public IEnumerable<string> Chunks(string str, int maxChunkSize)
        {
            for (int i = 0; i < str.Length; i += maxChunkSize)
                yield return str.Substring(i, Math.Min(maxChunkSize, str.Length - i));
        }

        /// <summary>
        /// Each end of the window falls back to the element that contains the station itself when
        /// the window edge lies outside every element, for example at the start of the track. The
        /// range includes both ends.
        /// </summary>
        private static IEnumerable<MiniTrackInfo> FindRelevantElements(List<MiniTrackInfo> minitrack,
            double internalStation, double offset)
        {
            var firstElement = FindFirstRelevantElement(minitrack, internalStation - offset);
            if (firstElement < 0)
                firstElement = FindFirstRelevantElement(minitrack, internalStation);
            if (firstElement < 0)
                throw new ArgumentException(
                    string.Format(
                        "Requested start station ({0} - 40) [m] not found in given track.\nAlignment element not completely on chainage line?",
                        internalStation),
                    "internalStation");

            var lastElement = FindLastRelevantElement(minitrack, internalStation + offset);
            if (lastElement < 0)
                lastElement = FindLastRelevantElement(minitrack, internalStation);
            if (lastElement < 0)
                throw new ArgumentException(
                    string.Format(
                        "requested end station ({0} + 40) [m] not found in given track.\nAlignment element not completely on chainage line?",
                        internalStation),
                    "internalStation");

            for (int i = firstElement; i <= lastElement; i++)
                yield return minitrack[i];
        }

        /// <summary>
        /// Scans from the front, so when two adjacent elements both contain a boundary station, the
        /// earlier one is chosen.
        /// </summary>
        private static int FindFirstRelevantElement(List<MiniTrackInfo> miniTrack, double internalStation)
        {
            for (int i = 0; i < miniTrack.Count; i++)
            {
                if (miniTrack[i].ContainsInternalStation(internalStation)) return i;
            }
            return -1;
        }

        /// <summary>
        /// Scans from the back, so at a shared boundary the later element is chosen, which keeps
        /// the widest range between the two ends.
        /// </summary>
        private static int FindLastRelevantElement(List<MiniTrackInfo> miniTrack, double internalStation)
        {
            for (int i = miniTrack.Count - 1; i >= 0; i--)
            {
                if (miniTrack[i].ContainsInternalStation(internalStation)) return i;
            }
            return -1;
        }

        private static Alignment CreateAlignment(string horizontalAlignmentFile, string verticalAlignmentFile,
            string cantFile, string chainageFile,
            bool vertAlignRefersToChainageLine, bool cantAlignRefersToChainageLine)
        {

            var alignment = new Alignment(
                TrackType.Line,
                IndirectChainageCalculation, // no tangent lines!
                vertAlignRefersToChainageLine,
                CalculationPerpendicularToVertAlign, // no tangent lines!
                cantAlignRefersToChainageLine,
                CalculationPerpendicularToCantAlign, // no tangent lines!
                horizontalAlignmentFile,
                chainageFile,
                verticalAlignmentFile,
                cantFile,
                VerticalCurveType.DinFuerStrassenbau,
                1000
            );
            return alignment;
        }

        /// <summary>
        /// Elements for which CreateTrackInfo returns null are left out, so the list can have gaps
        /// wherever a station or cant could not be found.
        /// </summary>
        private IEnumerable<MiniTrackInfo> CreateTrackInfos(Alignment alignment)
        {
            var list = new List<MiniTrackInfo>();

            foreach (CTrasse.ELEMENT_KURVE el in alignment.Achse.K)
            {
                var trackInfo = CreateTrackInfo(el);
                if (trackInfo != null)
                {
                    list.Add(trackInfo);
                }
            }

            return list;
        }

        /// <summary>
        /// Length and radii are rounded with Math.Round's default to-even rule, so 48.5 becomes 48
        /// and 49.5 becomes 50. The cant is read at the element's local start and at its local end.
        /// </summary>
        private MiniTrackInfo CreateTrackInfo(CTrasse.ELEMENT_KURVE el)
        {
            var type = el.art;
            var start = el.station;
            var length = (int) Math.Round(el.laenge);
            var radius1 = (int) Math.Round(el.radius1);
            var radius2 = (int) Math.Round(el.radius2);

            try
            {
                double internalStation;
                // An element whose start and end both fail to map to an internal station is left
                // out, not reported as an error.
                if (!TryGetInternalStation(el, out internalStation))
                {
                    return null;
                }
                int cant1;
                int cant2;
                if (!TryGetCantInMillimeter(start, out cant1) ||
                    !TryGetCantInMillimeter(SafeAddStation(start, el.laenge), out cant2))
                {
                    return null;
                }
                return new MiniTrackInfo(start, internalStation, type, length, radius1, radius2, cant1, cant2);
            }
            catch (GedoException)
            {
                // e.g. vert. element contains jump
            }
            return null;
        }

        /// <summary>
        /// Tries the local start first. If that throws or gives NaN or infinity, the code maps the
        /// local end and subtracts the length; an end at internal 1500 with length 120 gives 1380.
        /// </summary>
        private bool TryGetInternalStation(CTrasse.ELEMENT_KURVE el, out double internalStation)
        {
            var alignment = _alignment;
            var localStartStation = el.station;
            try
            {
                internalStation = alignment.LocalToInternalChainage(localStartStation);
                if (!double.IsNaN(internalStation) && !double.IsInfinity(internalStation))
                {
                    return true;
                }
            }
            catch (Exception) { }

            var localEndStation = el.station + el.laenge;
            try
            {
                internalStation = alignment.LocalToInternalChainage(localEndStation);
                if (!double.IsNaN(internalStation) && !double.IsInfinity(internalStation))
                {
                    internalStation = internalStation - el.laenge;
                    return true;
                }
            }
            catch (Exception) { }

            internalStation = double.NaN;
            return false;
        }

        private bool TryGetCantInMillimeter(double localStation, out int cantMm)
        {
            double cant = double.NaN;
            // Failure is marked by returning false, with int.MaxValue as an unused placeholder, so
            // callers must check the return value.
            if (_alignment.Achse.NeigungInStation(localStation, ref cant) != RETURNCODE.SUCCESS)
            {
                cantMm = int.MaxValue;
                return false;
            }
            if (double.IsNaN(cant) || double.IsInfinity(cant))
            {
                cantMm = int.MaxValue;
                return false;
            }
            // The angle becomes a height over the cant base. With a base of 1.5 and sin(cant) =
            // 0.1, the result is 1000 * 1.5 * 0.1 = 150.
            cantMm = (int) Math.Round(1000*_cantBase*Math.Sin(cant));
            return true;
        }

        /// <summary>
        /// Both values are cut, not rounded, to four decimals before they are added. 1200.12349 +
        /// 80.00006 gives 1200.1234 + 80.0000 = 1280.1234. For non-negative inputs the sum never
        /// exceeds the unrounded end of the element.
        /// </summary>
        private static double SafeAddStation(double chainage, double length)
        {
            var chainageM = Math.Floor(chainage * 10000) / 10000;
            var lengthM = Math.Floor(length * 10000) / 10000;
            return chainageM + lengthM;
        }
    }
}
