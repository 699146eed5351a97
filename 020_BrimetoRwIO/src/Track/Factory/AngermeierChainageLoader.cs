/*
 * Builds a ChainageLine from SurvCom alignment data, taken either from an JalneLin alignment or
 * from a .tdt file. Files holding Vienna arc or station equation elements are rejected before
 * reading. Every element start station becomes a main point. ComputeStationValuesForSplineKnots
 * fills the gaps between main points with evenly spaced stations no more than one unit apart. Each
 * station is evaluated to an east and north point. The resulting points and stations, together
 * with the lazily converted horizontal elements, form the chainage line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Track.Metadata.IntervalData;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.IO.Track.Factory
{
    public static class AngermeierChainageLoader
    {
        public class ChainageContainsViennaArcException : Exception
        {
            public ChainageContainsViennaArcException() : base("Chainage line contains 'Wiener Bogen'")
            {
            }
        }

        /// <summary>
        /// The points of the chainage cannot be closer together than this. In case the stations are closer to each other, intermediate points are added.
        /// </summary>
        public const double MinStationSamplingDistance = 1.0;
        /// <summary>
        /// The points of the chainage cannot be closer together than this. In case the stations are closer to each other, intermediate points are removed.
        /// </summary>
        public const double MinPointDistance = 0.01;

        /// <summary>
        /// Loads a chainage line from an alignment. The alignment must either have a station at rail level or along the axis (the kilometration).
        /// </summary>
        /// <param name="alignment">The railway alignment</param>
        /// <returns>A chainage line. If something went wrong with the point computation, an exception is thrown.</returns>
        public static ChainageLine GetChainageLine(global::JalneLin.Alignment alignment)
        {
            // Prefers the kilometration and falls back to the axis only when Kilometer is null.
            var ak = alignment.Kilometer ?? alignment.Achse;
            return ExtractChainageLine(ak);
        }

        /// <summary>
        /// Loads a chainage tdt file and returns its proper representation as a Chainageline.
        /// </summary>
        /// <exception cref="NotSupportedException">If loading the file failed for some reason.</exception>
        /// <exception cref="ChainageContainsViennaArcException"></exception>
        /// <exception cref="AmbiguousStationEquationException"></exception>
        public static ChainageLine LoadChainageFromFile(string chainageFile)
        {
            // The extension check ignores case, so ".TDT" is accepted.
            if (string.IsNullOrEmpty(chainageFile) || !chainageFile.EndsWith(".tdt", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Invalid chainage filename: '" + chainageFile + "'");
            }
            try
            {
                var ak = new SurvComCE.Berechnung.CTrasse(chainageFile);
                if (Contains(ak, HorizontalTrackElementType.ViennaArc))
                {
                    throw new ChainageContainsViennaArcException();
                }
                if (Contains(ak, HorizontalTrackElementType.StationSprung))
                {
                    throw new AmbiguousStationEquationException(-1, -1);
                }
                // Tell SurvCom to read data from tdt file
                var dummy = new System.Collections.Generic.List<SurvComCE.CAlignmStruct.VertAlignment>();
                // need to pass min and max start stations, otherwise the data types in Anger chainage are wrong
                dummy.Add(new SurvComCE.CAlignmStruct.VertAlignment(ak.StatMinK, 0, 0));
                dummy.Add(new SurvComCE.CAlignmStruct.VertAlignment(ak.StatMaxK, 0, 0));
                ak.lesenHoehenband(dummy);
                return ExtractChainageLine(ak);
            }
            catch (SurvComCE.Berechnung.CTrasse.CTrasse_Exception e)
            {
                throw new NotSupportedException("Failed to load chainage from tdt file. Load the chainage from a track file instead.", e);
            }
        }

        private static bool Contains(SurvComCE.Berechnung.CTrasse angerChainage, HorizontalTrackElementType targetType)
        {
            var target = (int)targetType;
            // Compares the raw element type code against the enum's integer value.
            return angerChainage.K.Any(element => element.art == target);
        }

        /// <summary>
        /// Extracts a chainage line from a SurvCom chainage object
        /// </summary>
        /// <param name="angerChainage">The SurvCom chainage</param>
        private static ChainageLine ExtractChainageLine(SurvComCE.Berechnung.CTrasse angerChainage)
        {
            // Every element's start station becomes a main point of the additional type, with the
            // same value in station and stationgeom.
            var mainpoints = new List<SurvComCE.Berechnung.CTrasse.ELEMENT_HPTPKT>();
            foreach (var element in angerChainage.K)
            {
                var mp = new SurvComCE.Berechnung.CTrasse.ELEMENT_HPTPKT()
                {
                    station = element.station,
                    stationgeom = element.station,
                    typ = SurvComCE.Berechnung.CTrasse.HAUPTPKTBEZ.zusatz
                };
                mainpoints.Add(mp);
            }

            // Berechnung des Bearbeitungsbereichs
            var stations = ComputeStationValuesForSplineKnots(mainpoints);
            var xyPointList = new List<Point3D>(stations.Length);
            var stationList = new List<double>(stations.Length);

            foreach (var station in stations)
            {
                double data = -1;
                SurvComCE.CCommon.Coo3D newPoint = new SurvComCE.CCommon.Coo3D();
                // Stations that SurvCom cannot evaluate are skipped, so stationList may have gaps,
                // and Z is always 0.
                if (angerChainage.berechnePunkt(station, newPoint, ref data) != SurvComCE.RETURNCODE.AH_SUCCESS)
                {
                    continue;
                }

                xyPointList.Add(new Point3D(newPoint.dEast, newPoint.dNorth, 0));
                stationList.Add(station);
            }

            // At least two evaluated points are required to form a line.
            if (xyPointList.Count < 2)
            {
                throw new InvalidDataException("Failed to load chainage line, not enough valid points");
            }

            // The range comes from the first and last station that evaluated successfully, not
            // from the requested range.
            var stationRange = new[] { stationList[0], stationList[stationList.Count - 1] };
            var horVert = new[] { 0.0, 0 };

            // ExtractHorizontalElements is an iterator, so its station equation exception is
            // raised only when the ChainageLine enumerates the elements.
            var ChainageHorizontalElements = ExtractHorizontalElements(angerChainage);
            return new ChainageLine(xyPointList, stationList, stationRange, horVert, ChainageHorizontalElements);
        }

        /// <summary>
        /// Starts with a list of station equation intervals, each stored in a "Hauptpunkt" object.
        /// Using those, determines distinct stations (double) that shall be used to instantiate the spline.
        /// </summary>
        /// <param name="mainpoints">The main points from the Anger format defining station equation intervals</param>
        /// <returns>A list of stations that are 1) not in the same station equation interval and 2) not too close together</returns>
        internal static double[] ComputeStationValuesForSplineKnots(List<SurvComCE.Berechnung.CTrasse.ELEMENT_HPTPKT> mainpoints)
        {
            // Berechnung des Bearbeitungsbereichs
            var count = mainpoints.Count;
            if (count < 2)
            {
                throw new ArgumentException("CGedoCalc returned only " + count + " mainpoints? Eventually, the files don't match?");
            }
            var stations = new List<double>();
            var prevStation = mainpoints[0].station;
            for (var mpIdx = 1; mpIdx < count; mpIdx++)
            {
                var station = mainpoints[mpIdx].station;
                var stationdif = station - prevStation;
                // Steps of 0.01 or less, and decreasing stations, are skipped without moving
                // prevStation, so the next gap is measured from the last accepted station.
                if (stationdif <= MinPointDistance)
                {
                    continue;
                }
                var bysample = (int)Math.Ceiling(stationdif / MinStationSamplingDistance);
                var incrementalStationSpacing = stationdif / bysample;
                for (var i = 0; i < bysample; i++)
                {
                    var newStationValue = prevStation + i * incrementalStationSpacing;
                    stations.Add(newStationValue);
                }
                prevStation = station;
            }
            // The loop adds only the start of each interval, so the last accepted station is added
            // here.
            stations.Add(prevStation);
            return stations.ToArray();
        }

        /// <summary>
        /// All inner horizontal elements
        /// </summary>
        private static IEnumerable<HorizontalTrackElement> ExtractHorizontalElements(SurvComCE.Berechnung.CTrasse chainage)
        {
            foreach (var k in chainage.K)
            {
                var st = k.station;
                var art = (HorizontalTrackElementType)k.art;
                // A slope change becomes a direction change element whose length is divided by the
                // meter conversion factor.
                if (art == HorizontalTrackElementType.LangsneigungsWechsel)
                {
                    var len = k.laenge / UnitExtensions.ConversionFactor(Unit.Meter);
                    yield return new HorizontalDirectionChangeElement(st, len);
                }
                else if (art == HorizontalTrackElementType.StationSprung)
                {
                    throw new InvalidDataException("station equation is invalid on the _axis_");
                }
                else if (art == HorizontalTrackElementType.AltesClothoidenSegment)
                {
                    // Elements of this type produce no output.
                    continue;
                }
                else
                {
                    // Any other type spans from its station to the station plus its length, with
                    // both radii passed through.
                    var en = k.station + k.laenge;
                    yield return new HorizontalTrackElement(st, en, art, k.radius1, k.radius2);
                }

            }
        }
    }
}
