/*
 * Maps marked (global) station values of a chainage line to a continuous internal distance and
 * back, given strictly ascending global stations and one delta per station. A positive delta d at
 * station g is an overlength: the track reaches g, carries the values g to g+d again flagged as
 * overlength, then resumes plain values at g. A negative delta is a gap in which values from g+d
 * up to g do not exist. The constructor validates the arrays and derives internal stations as
 * running delta sums. Every conversion, membership test and interval lookup then walks one of the
 * arrays through FindIndexAndSumDeltas, and instances round-trip through a tagged, versioned byte
 * form.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Text;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.Serialization;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Rw.Core.Track.Chainage.Internal
{
    [DebuggerDisplay("{ToString()}")]
    internal class GlobalInternalStationConverter : IEquatable<GlobalInternalStationConverter>
    {
        /// <summary>
        /// Set once by CalculateInternalStations: true when any delta is non-zero.
        /// </summary>
        private readonly Boolean _hasStationEquations;


        /// <summary>
        /// True when any delta is positive.
        /// </summary>
        private readonly Boolean _hasOverlengthRegions;


        private const string SerializerTagString = "GlobalInternalStationConverter";


        /// <summary>
        /// The two arrays are stored as passed, not copied, so changes made by the caller or by
        /// Offset show through both; Copy gives an independent instance.
        /// </summary>
        public GlobalInternalStationConverter(double[] globalStations, double[] stationDeltas)
        {
            if (globalStations == null)
                throw new ArgumentNullException(nameof(globalStations));
            if (stationDeltas == null)
                throw new ArgumentNullException(nameof(stationDeltas));

            var n = globalStations.Length;
            if (n < 2)
                throw new ArgumentException("cannot create chainage from less than two station values (start, end are required at least)");
            if (stationDeltas.Length != n)
                throw new ArgumentException($"number of station values {n} does not match number of deltas {stationDeltas.Length}");
            // FindIndexAndSumDeltas can return the last index from inside its loop, where the last
            // delta is not summed, or after it, where it is. The two sums agree only because that
            // delta is zero.
            if (!stationDeltas[0].Equals(0.0) ||
                !stationDeltas[n-1].Equals(0.0))
                throw new ArgumentException("station equations are not allowed at the start / end of the chainage line.");
            // Global stations must strictly increase. A NaN, infinite or non-increasing interior
            // value is reported as an ambiguous equation with its overlength-side and plain
            // values; a non-increasing end station is a plain argument error.
            ValidateStationOrder(globalStations, stationDeltas, n);

            GlobalStations = globalStations;
            Deltas         = stationDeltas; 
            // Example: stations [0, 1000, 3000] with deltas [0, 50, 0] give internal stations [0,
            // 1050, 3050].
            InternalStations = CalculateInternalStations(globalStations, stationDeltas, out _hasStationEquations, out _hasOverlengthRegions);
            UpdateMinMaxValues(n);
        }


        private static void ValidateStationOrder(double[] globalStations, double[] stationDeltas, int n)
        {
            for (var i = 1; i < n-1; i++)
            {
                var prev = globalStations[i-1];
                var curr = globalStations[i];
                if (double.IsNaN(curr) || double.IsInfinity(curr) || (curr <= prev))
                    throw new AmbiguousStationEquationException(stationFrom: curr + stationDeltas[i], stationTo: curr);
            }
            if (globalStations[n-1] <= globalStations[n-2])
                throw new ArgumentException(string.Format(NumberFormatInfo.InvariantInfo, "End station {0} <= previous {1}", globalStations[n-1], globalStations[n-2]));
        }


        /// <summary>
        /// The four bounds are the first and last array entries, refreshed by UpdateMinMaxValues
        /// after construction and after Offset.
        /// </summary>
        public double GlobalMin    { get; private set; }


        public double GlobalMax    { get; private set; }


        public double InternalMin  { get; private set; }


        public double InternalMax  { get; private set; }


        public double[] GlobalStations { get; }


        public double[] Deltas { get; }


        public double[] InternalStations { get; }


        public bool HasStationEquations => _hasStationEquations;


        public bool HasOverlengthRegions => _hasOverlengthRegions;


        /// <summary>
        /// Values just outside the internal range are snapped onto it; anything still outside
        /// throws, unlike ToGlobalAndExtrapolate.
        /// </summary>
        public Station ToGlobal(double internalStation)
        {
            // convert tolerance onto min / max bound
            internalStation = Station.ApplyTolerance(internalStation, InternalMin, InternalMax);
            // now check bounds
            if ((internalStation < InternalMin) || (internalStation > InternalMax))
            {
                var message = string.Format(CultureInfo.InvariantCulture, "internal station {0}m out of range [{1}m, {2}m]", internalStation, InternalMin, InternalMax);
                throw new ArgumentOutOfRangeException(nameof(internalStation), message);
            }
            // finally calculate value 
            return InternalToGlobal(internalStation);
        }


        /// <summary>
        /// No range check. Below the start the search returns index 0 with a zero sum, so the value
        /// comes back unchanged. Past the end the full delta sum is subtracted, and since the last
        /// delta is zero the result is never flagged overlength.
        /// </summary>
        public Station ToGlobalAndExtrapolate(double internalStation)
        {
            return InternalToGlobal(internalStation);
        }


        /// <summary>
        /// A value inside a gap passes this range check but still throws an ArgumentException from
        /// ToInternalUnsafe.
        /// </summary>
        public double ToInternal(Station globalStation)
        {
            var globalValue = globalStation.Value;
            // restrict station value by converting tolerance onto min / max bounds 
            globalValue = Station.ApplyTolerance(globalValue, GlobalMin, GlobalMax);
            // now check bounds
            if ((globalValue < GlobalMin) || (globalValue > GlobalMax))
            {
                var message = string.Format(CultureInfo.InvariantCulture, "global station {0} out of range [{1}m, {2}m]", globalStation, GlobalMin, GlobalMax);
                throw new ArgumentOutOfRangeException(nameof(globalStation), message);
            }
            // finally calculate value 
            return ToInternalUnsafe(globalValue, globalStation.IsOverlength);
        }


        /// <summary>
        /// Values before the start come back unchanged (index 0, sum 0), and values past the end
        /// are shifted by the total of all deltas.
        /// </summary>
        public double ToInternalAndExtrapolate(Station globalStation)
        {
            return ToInternalUnsafe(globalStation.Value, globalStation.IsOverlength);
        }


        public Boolean Contains(Station globalStation)
        {
            // check bounds to quickly determine if it is not contained at all
            var value = Station.ApplyTolerance(globalStation.Value, GlobalMin, GlobalMax);
            if ((value < GlobalMin) || (value > GlobalMax))
                return false;
            // find station; if it is an overlength region it is contained
            var index = FindIndexAndSumDeltas(GlobalStations, value, out var _);
            // An overlength station is contained when it lies in the region opened by the previous
            // equation, below that station plus its positive delta.
            if (globalStation.IsOverlength)
            {
                var previousDelta = Deltas[index-1];
                if ((previousDelta > 0.0) && (value - previousDelta < GlobalStations[index-1]))
                    return true;
            }
            // check for voids
            var delta = Deltas[index];
            // A negative delta at the found index means values from station+delta up to, but not
            // including, station are missing from the line.
            if (delta < 0.0)
            {
                var station    = GlobalStations[index];
                var startValue = station + delta;
                if ((startValue <= value) && (value < station))
                    return false;
            }
            // no other reason to exclude valid station 
            return true;
        }


        /// <summary>
        /// Shifts both ends of a line without interior stations by the same amount, changing the
        /// stored arrays in place so every holder of them sees the new values. Lines with interior
        /// stations are refused.
        /// </summary>
        public void Offset(double offset)
        {
            if (Deltas.Length != 2)
                throw new NotSupportedException("Offsetting station equations is not supported");
            for (var i = 0; i < 2; i++)
            {
                GlobalStations[i]  += offset; 
                InternalStations[i] += offset;
            }
            UpdateMinMaxValues(2);
        }


        /// <summary>
        /// Yields one equation per interior station, ends excluded: the overlength-side value
        /// g+delta, the plain value g and its internal station. Example: g 1000 with delta 50 and
        /// no earlier deltas yields (1050, 1000, 1050).
        /// </summary>
        public IEnumerable<StationEquation> EnumerateStationEquations()
        {
            for (int i = 1, n = GlobalStations.Length; i < n - 1; i++)
            {
                var plainStation    = GlobalStations[i];
                var olStation       = plainStation + Deltas[i];
                var internalStation = InternalStations[i];
                yield return new StationEquation(olStation, plainStation, internalStation);
            }
        }


        /// <summary>
        /// An overlength value inside the region after the previous equation gets that region, and
        /// a value inside the gap before the found station gets the gap. Otherwise the plain
        /// stretch is built, with its lower kind taken from the previous delta and its upper kind
        /// from the current one.
        /// </summary>
        public StationInterval GetStationInterval(Station globalStation)
        {
            var plainStation = globalStation.Value;
            var index = FindIndexAndSumDeltas(GlobalStations, plainStation, out var cumDelta);
            if (globalStation.IsOverlength && (index > 0))
            {
                var prevStation = GlobalStations[index-1];
                var prevDelta = Deltas[index-1];
                if ((prevDelta > 0.0) && (plainStation < prevStation + prevDelta))
                    return new StationInterval(
                            index - 1, 
                            prevStation, StationIntervalBoundaryType.OverlengthStart, 
                            prevStation + prevDelta, StationIntervalBoundaryType.OverlengthEnd);
            }

            var delta = Deltas[index];
            if (delta < 0.0)
            {
                var station = GlobalStations[index];
                var start = station + delta;
                if ((start <= plainStation) && (plainStation < station))
                    return new StationInterval(index, start, StationIntervalBoundaryType.VoidStart, station, StationIntervalBoundaryType.VoidEnd);
            }
            StationIntervalBoundaryType minType;
            double minValue; 
            // Example with stations [0, 1000, 3000] and deltas [0, 50, 0]: overlength 1020 gives
            // [1000, 1050] as an overlength region; plain 1020 gives 1000 OverlengthEnd to 3000
            // End; plain 500 gives 0 Start to 1000 OverlengthStart.
            if (index == 0)
            {
                minType  = StationIntervalBoundaryType.Start;
                minValue = GlobalStations[index];
            }
            else if (Deltas[index - 1] > 0.0)
            {
                minType  = StationIntervalBoundaryType.OverlengthEnd;
                minValue = GlobalStations[index-1];
            }
            else if (Deltas[index-1] < 0.0)
            {
                minType  = StationIntervalBoundaryType.VoidEnd;
                minValue = GlobalStations[index-1];
            }
            else
            {
                minType  = StationIntervalBoundaryType.Start;
                minValue = GlobalStations[index-1];
            }
            StationIntervalBoundaryType maxType;
            double maxValue;
            if (delta > 0.0)
            {
                maxType  = StationIntervalBoundaryType.OverlengthStart; 
                maxValue = GlobalStations[index];
            }
            else if (delta < 0.0)
            {
                maxType  = StationIntervalBoundaryType.VoidStart;
                // Before a gap the plain stretch stops where the missing values begin, at the
                // station plus its negative delta.
                maxValue = GlobalStations[index] + delta;
            }
            else
            {
                maxType  = StationIntervalBoundaryType.End;
                maxValue = GlobalStations[index];
            }
            return new StationInterval(index, minValue, minType, maxValue, maxType);
        }


        /// <summary>
        /// Compares the four bounds and all three arrays with EqualsExcatly.
        /// </summary>
        public bool Equals(GlobalInternalStationConverter other)
            => (other != null) &&
               (GlobalMin.Equals(other.GlobalMin)) && (GlobalMax.Equals(other.GlobalMax)) &&
               (InternalMin.Equals(other.InternalMin)) && (InternalMax.Equals(other.InternalMax)) &&
               (GlobalStations.EqualsExcatly(other.GlobalStations)) &&
               (Deltas.EqualsExcatly(other.Deltas)) &&
               (InternalStations.EqualsExcatly(other.InternalStations));


        /// <summary>
        /// Produces the start, one entry per equation and the end in brackets. Each entry is a
        /// station of the equation followed by its signed delta, and negative deltas get a trailing
        /// '!'.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            var info = NumberFormatInfo.InvariantInfo;
            builder.Append('[');
            builder.Append(GlobalMin.ToString("0.0##", info));
            foreach (var equation in EnumerateStationEquations())
            {
                builder.Append(' ');
                var station = equation.IsOverLength ? equation.PlainEndStation : equation.PlainStartStation;
                builder.Append(station.ToString("0.0##", info));
                builder.Append(equation.Delta.ToString("+0.0##;-0.0##!", info));
            }
            builder.Append(' ');
            builder.Append(GlobalMax.ToString("0.0##", info));
            builder.Append(']');
            return builder.ToString();
        }


        /// <summary>
        /// Copies both input arrays and reruns the constructor, so the result shares no arrays and
        /// internal stations are recomputed.
        /// </summary>
        internal GlobalInternalStationConverter Copy()
        {
            var globalStations = new double[GlobalStations.Length];
            Array.Copy(GlobalStations, globalStations, GlobalStations.Length);
            var deltas = new double[Deltas.Length];
            Array.Copy(Deltas, deltas, Deltas.Length);
            return new GlobalInternalStationConverter(globalStations, deltas);
        }


        /// <summary>
        /// Internal station i is global station i plus the deltas 0..i, so an equation's own delta
        /// is already included at that station. Example: stations [0, 2000, 5000] with deltas [0,
        /// -30, 0] give [0, 1970, 4970], placing 2000 right where the gap opened.
        /// </summary>
        private static double[] CalculateInternalStations(double[] globalStations, double[] stationDeltas, out bool hasStationEquations, out bool hasOverlength)
        {
            var n = globalStations.Length;
            var internalStations = new double[n];
            var cumulatedDelta = 0.0;
            hasStationEquations = false;
            hasOverlength = false;
            for (var i = 0; i < n; i++)
            {
                var delta = stationDeltas[i];
                if (delta > 0.0)
                {   // ol
                    hasStationEquations = true;
                    hasOverlength = true;
                }
                else if (delta < 0.0)
                {   // ne
                    hasStationEquations = true;
                }
                cumulatedDelta += delta;
                internalStations[i] = globalStations[i] + cumulatedDelta;
            }
            return internalStations;
        }


        private void UpdateMinMaxValues(int n)
        {
            GlobalMin = GlobalStations[0];
            GlobalMax = GlobalStations[n - 1];
            InternalMin = InternalStations[0];
            InternalMax = InternalStations[n - 1];
        }


        /// <summary>
        /// The search yields the first station above the value and the summed deltas before it,
        /// which a plain value simply adds. An overlength value in the region after the previous
        /// equation drops that equation's delta, because it lies before the plain values that
        /// resume there. Example with [0, 1000, 3000] and [0, 50, 0]: plain 1020 gives 1070,
        /// overlength 1020 gives 1020.
        /// </summary>
        private double ToInternalUnsafe(double globalValue, bool isOverlength)
        {
            var index = FindIndexAndSumDeltas(GlobalStations, globalValue, out var sumDelta);
            if (isOverlength && (index > 0))
            {
                // overlength region ? 
                var previousStation = GlobalStations[index-1];
                var previousDelta   = Deltas[index-1];
                if ((previousDelta > 0.0) && (globalValue < previousStation+previousDelta))
                {
                    sumDelta -= previousDelta; 
                    return globalValue + sumDelta;
                }
            }
            // void region ? -> NOT VALID
            if (Deltas[index] < 0.0)
            {
                var station = GlobalStations[index];
                if (station + Deltas[index] <= globalValue && globalValue < station)
                    throw new ArgumentException(
                        string.Format(CultureInfo.InvariantCulture,
                                      "station {0} is invalid (station equation at {1}, missing length {2}m)", 
                                      globalValue,
                                      new Station(station),
                                      Deltas[index]));
            }
            return globalValue + sumDelta;
        }


        /// <summary>
        /// Linear search returning the first index whose station exceeds the value, and in sumDelta
        /// the deltas of all earlier indices. Deltas is read whichever array is searched, since
        /// global and internal arrays share indices, and a value at or past the last station yields
        /// the last index.
        /// </summary>
        private int FindIndexAndSumDeltas(double[] stations, double station, out double sumDelta)
        {
            var n = stations.Length;
            sumDelta = 0;
            for (var i = 0; i < n; i++)
            {
                if (station < stations[i])
                    return i;
                sumDelta += Deltas[i];
            }
            return n - 1;
        }


        /// <summary>
        /// Subtracting earlier deltas gives the marked value. It is flagged overlength only when
        /// the found station's delta is positive and the value lies within that many metres before
        /// its internal station. Example with internal [0, 1050, 3050]: 1020 gives overlength 1020,
        /// and 1070 gives plain 1020.
        /// </summary>
        private Station InternalToGlobal(double internalStation)
        {
            var i = FindIndexAndSumDeltas(InternalStations, internalStation, out var cumSumDelta);
            var station = internalStation - cumSumDelta;
            var delta = Deltas[i];
            // was it really in OL region ? 
            if ((delta <= 0.0) || (internalStation < InternalStations[i] - delta))
                return new Station(station, false, null);
            // ok, it is ol 
            return new Station(station, true, null);
        }


        /// <summary>
        /// Writes the tag with version 1, then global stations and deltas; internal stations are
        /// not stored because the constructor derives them. The buffer is the tag length plus one
        /// byte plus the sizes ByteConverter reports for both arrays.
        /// </summary>
        public static byte[] ToBytes(GlobalInternalStationConverter stationConverter)
        {
            var globalStations = stationConverter.GlobalStations;
            var deltas = stationConverter.Deltas;
            var buffer = new byte[SerializerTag.Length + 1 + ByteConverter.SizeOf(globalStations) + ByteConverter.SizeOf(deltas)];

            var offset = 0;
            offset = ByteConverter.WriteSerializerTag(buffer, offset, SerializerTag, version: 1);
            offset = ByteConverter.Write(buffer, offset, globalStations);
            offset = ByteConverter.Write(buffer, offset, deltas);

            return buffer;
        }


        /// <summary>
        /// Returns the offset just past the read data so a caller can keep reading. Only version 1
        /// is accepted, and the constructor reruns all validation on the read arrays.
        /// </summary>
        public static Int32 FromBytes(Byte[] buffer, Int32 offset, out GlobalInternalStationConverter stationConverter)
        {
            offset = ByteConverter.ReadSerializerTag(buffer, offset, SerializerTag, out var ver);
            if (ver != 1)
                throw new NotSupportedException("unknown GlobalInternalStationConverter serializer version " + ver);

            offset = ByteConverter.Read(buffer, offset, out double[] globalStations);
            offset = ByteConverter.Read(buffer, offset, out double[] deltas);

            stationConverter = new GlobalInternalStationConverter(globalStations, deltas);
            return offset;
        }


        /// <summary>
        /// Byte form of SerializerTagString, written and checked at the start of every serialized
        /// converter.
        /// </summary>
        private static readonly byte[] SerializerTag = ByteConverter.ConvertSerializerTag(SerializerTagString);
    }
}
