/*
 * Relates positions on a chainage line's spline, given as parametric locations, to internal
 * station values, and keeps an ordered set of such pairs as serializable metadata. CheckOrder is
 * the shared validator: it requires strictly increasing parametric locations and strictly monotone
 * stations, and it reports which way the stations run. TryCreateImplicitStart and
 * TryCreateImplicitEnd use that direction to extrapolate a pair at the spline's first or last
 * knot, adding or subtracting the 2D arc length to the nearest given point.
 * ChainageScalePointsMetadata accepts only ascending sets of at least two points, converts to and
 * from parallel interpolation arrays, and writes an int count followed by two doubles per point.
 */
using System;
using Brimeto.Rw.Core.Track.Chainage;
using Brimeto.Rw.Core.Serialization;
using JetBrains.Annotations;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.Serialization;

namespace Brimeto.Rw.Core.Track.Metadata.Generic.ChainageScalePoints
{
    /// <summary>
    ///     Parametric location and corresponding internal station connection to define the scale of a chainage line.
    /// </summary>
    public readonly struct ChainageScalePoint : IEquatable<ChainageScalePoint>
    {
        /// <summary>
        ///     Parametric location on the spline backbone of the chainage line.
        ///     Value range: unit interval <c>[0,1]</c>.
        /// </summary>
        public readonly double ParametricLocation;

        /// <summary>
        ///     Internal station corresponding with <see cref="ParametricLocation"/>.
        ///     Value range: any value inside min...max range of internal station of chainage line, inclusive.
        /// </summary>
        public readonly double InternalStation;

        /// <summary>
        /// Attempt to create an implicit <see cref="ChainageScalePoint"/> at the start of the
        /// given <see cref="ChainageLine"/> baseline.
        /// </summary>
        /// <param name="chainage">Chainage line to create the start point for.</param>
        /// <param name="scalePoints">Existing scale points (to determine sign).</param>
        /// <param name="start">
        /// Resulting implicit scale point at parametric location
        /// <see cref="ChainageLine.Spline">chainage.Spline</see>
        /// <c>.Knots[0]</c></param>
        /// <returns>
        /// <c>true</c> if implicit scale point could be constructed; <c>false</c> if there
        /// was no need (distance <paramref name="start"/> to
        /// <paramref name="scalePoints">first scale point (default/provided)</paramref> not
        /// significant).
        /// </returns>
        public static bool TryCreateImplicitStart(
            [NotNull] ChainageLine chainage, [CanBeNull, ItemNotNull] IList<ChainageScalePoint> scalePoints,
            out ChainageScalePoint start)
        {
            // Callers receive this default value, location 0 and station 0, whenever the method
            // returns false.
            start = new ChainageScalePoint();

            if (scalePoints == null || scalePoints.Count == 0)
            {
                return false;
            }

            var spline = chainage.Spline;
            var knots = spline.Knots;
            var startKnotPLoc = knots[0];
            var firstScalePoint = scalePoints[0];

            // A first point already at or before the first knot leaves no stretch to extrapolate
            // over.
            if (firstScalePoint.ParametricLocation <= startKnotPLoc)
            {
                return false;
            }

            // The 2D arc length between the first knot and the first point becomes the station
            // offset of the new start point.
            var length = spline.Length2D(startKnotPLoc, firstScalePoint.ParametricLocation);
            if (length <= 0.001) // less than 1mm difference
            {
                return false;
            }

            // CheckOrder throws when fewer than two points exist or the order is broken. A single
            // scale point lying more than 1 mm past the start knot therefore ends in an
            // ArgumentException rather than false.
            var ascending = CheckOrder(scalePoints);
            // Example: a first point at station 150 with 25 units of arc length before it gives a
            // start station of 125 when stations ascend and 175 when they descend.
            var startKP = ascending ? firstScalePoint.InternalStation - length : firstScalePoint.InternalStation + length;

            start = new ChainageScalePoint(startKnotPLoc, startKP);
            return true;
        }

        /// <summary>
        /// Attempt to create an implicit <see cref="ChainageScalePoint"/> at the end of the
        /// given <see cref="ChainageLine"/> baseline.
        /// </summary>
        /// <param name="chainage">Chainage line to create the end point for.</param>
        /// <param name="scalePoints">Existing scale points (to determine sign).</param>
        /// <param name="end">
        /// Resulting implicit scale point at parametric location
        /// <see cref="ChainageLine.Spline">chainage.Spline</see>
        /// <c>.Knots[knotCount-1]</c></param>
        /// <returns>
        /// <c>true</c> if implicit scale point could be constructed; <c>false</c> if there
        /// was no need (distance <paramref name="end"/> to
        /// <paramref name="scalePoints">last scale point (default/provided)</paramref> not
        /// significant).
        /// </returns>
        public static bool TryCreateImplicitEnd(
            [NotNull] ChainageLine chainage, [CanBeNull, ItemNotNull] IList<ChainageScalePoint> scalePoints,
            out ChainageScalePoint end)
        {
            end = new ChainageScalePoint();

            if (scalePoints == null || scalePoints.Count == 0)
            {
                return false;
            }

            var spline = chainage.Spline;
            var knots = spline.Knots;
            var endKnotPLoc = knots[knots.Length - 1];
            var lastScalePoint = scalePoints[scalePoints.Count - 1];

            // Mirror of the start case: a last point at or beyond the final knot needs no
            // extension.
            if (lastScalePoint.ParametricLocation >= endKnotPLoc)
            {
                return false;
            }

            // Arc length runs from the last point forward to the final knot; as at the start, 1 mm
            // or less is treated as no gap.
            var length = spline.Length2D(lastScalePoint.ParametricLocation, endKnotPLoc);
            if (length <= 0.001) // less than 1mm difference
            {
                return false;
            }

            var ascending = CheckOrder(scalePoints);
            // Example: a last point at station 900 with 40 units of arc length after it gives 940
            // when stations ascend and 860 when they descend.
            var endKP = ascending ? lastScalePoint.InternalStation + length : lastScalePoint.InternalStation - length;

            end = new ChainageScalePoint(endKnotPLoc, endKP);
            return true;
        }

        /// <summary>
        /// Validates the whole sequence and returns true for increasing stations and false for
        /// decreasing ones. Every failure is reported as an exception, never as a return value.
        /// </summary>
        internal static bool CheckOrder(IList<ChainageScalePoint> scalePoints)
        {
            if (scalePoints == null)
            {
                throw new ArgumentNullException(nameof(scalePoints));
            }

            var count = scalePoints.Count;
            if (count < 2)
            {
                throw new ArgumentException(count.ToString(), nameof(scalePoints));
            }

            // The direction comes from the two end points only, and the loop then demands that
            // every neighbouring pair follow it. Stations 10, 20, 15 count as ascending because 10
            // < 15, so the step from 20 to 15 throws. Equal first and last stations count as
            // descending and always fail the strict check.
            var ascending = scalePoints[0].InternalStation < scalePoints[count - 1].InternalStation;
            for (var i = 1; i < count; i++)
            {
                var previous = scalePoints[i - 1];
                var current = scalePoints[i];
                // Equal parametric locations are rejected too, so each spline position maps to
                // exactly one station.
                if (previous.ParametricLocation >= current.ParametricLocation)
                {
                    throw new ArgumentException("parametric locations are not strictly ascending");
                }

                if (ascending)
                {
                    if (previous.InternalStation >= current.InternalStation)
                    {
                        throw new ArgumentException("internal station values are not strictly ascending");
                    }
                }
                else
                {
                    if (previous.InternalStation <= current.InternalStation)
                    {
                        throw new ArgumentException("internal station values are not strictly descending");
                    }
                }
            }

            return ascending;
        }

        /// <summary>
        /// Creates <see cref="ChainageScalePoint"/> from the given values.
        /// </summary>
        /// <param name="parametricLocation">Spline parametric location, between 0 and 1</param>
        /// <param name="internalStation">Corresponding internal station value</param>
        public ChainageScalePoint(double parametricLocation, double internalStation)
        {
            ParametricLocation = parametricLocation;
            InternalStation = internalStation;
        }

        /// <inheritdoc />
        public override string ToString()
        {
            // For example: "47.2% 112.566m" or "97.3% -5.217m"
            return string.Format(
                NumberFormatInfo.InvariantInfo,
                "{0:F1}% {1:0.0##}m",
                100 * ParametricLocation, InternalStation);
        }

        #region Equality

        /// <summary>
        /// Uses double.Equals, under which two NaN values compare equal, unlike the == operator on
        /// doubles.
        /// </summary>
        public bool Equals(ChainageScalePoint other)
        {
            return ParametricLocation.Equals(other.ParametricLocation) &&
                   InternalStation.Equals(other.InternalStation);
        }

        public override bool Equals(object obj)
        {
            if (obj is ChainageScalePoint p)
            {
                return Equals(p);
            }

            return false;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The 397 multiplier spreads the first hash before the XOR, so swapped values
                // usually hash differently; unchecked lets the product wrap instead of throwing.
                return (ParametricLocation.GetHashCode() * 397) ^ InternalStation.GetHashCode();
            }
        }

        public static bool operator ==(ChainageScalePoint left, ChainageScalePoint right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(ChainageScalePoint left, ChainageScalePoint right)
        {
            return !left.Equals(right);
        }

        #endregion
    }

    /// <summary>
    /// Holds at least two scale points with ascending parametric locations and ascending stations.
    /// </summary>
    public sealed class ChainageScalePointsMetadata : GenericMetadata
    {
        private const int Version = 1;

        /// <summary>
        /// Optimized constructor for constructing <see cref="ChainageScalePointsMetadata"/> from
        /// internal station and knot internal maps.
        /// </summary>
        [NotNull]
        internal static ChainageScalePointsMetadata FromInterpolationArrays(
            [NotNull] double[] internalStationKnots,
            [NotNull] double[] knotInternalStations)
        {
            if (internalStationKnots == null)
            {
                throw new ArgumentNullException(nameof(internalStationKnots));
            }

            if (knotInternalStations == null)
            {
                throw new ArgumentNullException(nameof(knotInternalStations));
            }

            // The two arrays pair up by index, so their lengths must match; ordering and the
            // two-point minimum are checked by the constructor.
            var count = internalStationKnots.Length;
            if (knotInternalStations.Length != count)
            {
                throw new ArgumentException(count.ToString(), nameof(knotInternalStations));
            }

            var scalePoints = new ChainageScalePoint[count];
            for (var i = 0; i < count; i++)
            {
                // Element i of the first array becomes the parametric location of point i, and
                // element i of the second array its station.
                scalePoints[i] = new ChainageScalePoint(internalStationKnots[i], knotInternalStations[i]);
            }
            return new ChainageScalePointsMetadata(scalePoints);
        }

        [NotNull, ArrayElementsNotNullAttribute]
        public ChainageScalePoint[] ScalePoints { get; }

        /// <summary>
        /// GetSizeInBytes runs first in the base call, so a null array fails there with
        /// ArgumentNullException before the checks below.
        /// </summary>
        public ChainageScalePointsMetadata([NotNull, ArrayElementsNotNullAttribute] ChainageScalePoint[] scalePoints)
            : base(GetSizeInBytes(scalePoints), GenericMetadataType.ChainageScalePoints, Version)
        {
            if (scalePoints.Length < 2)
            {
                throw new ArgumentException(scalePoints.Length.ToString(), nameof(scalePoints));
            }

            // Nicety, it might actually be possible but we'll come back to that only if we have to
            if (!ChainageScalePoint.CheckOrder(scalePoints))
            {
                // CheckOrder already throws ArgumentException for a broken order, so this line is
                // reached only for a valid descending set.
                throw new NotSupportedException("inverse order");
            }

            // The caller's array is stored as it is; Clone produces an independent copy.
            ScalePoints = scalePoints;
        }

        /// <summary>
        /// Optimized getter for obtaining two arrays for interpolation purposes.
        /// </summary>
        /// <param name="internalStationKnots">
        /// Parametric locations of the <see cref="ScalePoints"/>.
        /// </param>
        /// <param name="knotInternalStations">
        /// Internal stations of the <see cref="ScalePoints"/>.
        /// </param>
        internal void GetInterpolationArrays(
            out double[] internalStationKnots,
            out double[] knotInternalStations)
        {
            // Fills two new arrays, so callers can change them without touching ScalePoints.
            var scalePoints = ScalePoints;
            var count = scalePoints.Length;

            internalStationKnots = new double[count];
            knotInternalStations = new double[count];
            for (var i = 0; i < count; i++)
            {
                var point = scalePoints[i];
                internalStationKnots[i] = point.ParametricLocation; // from interval 0...1, inclusive
                knotInternalStations[i] = point.InternalStation; // must have min/max internal stations
            }
        }

        #region Overrides of GenericMetadataItem

        internal override bool SupportsLocalChainageTransform => true;

        /// <summary>
        /// Two sets are equal only when both have the same length and their points match pairwise
        /// by index.
        /// </summary>
        public override bool Equals(GenericMetadata other)
        {
            if (!(other is ChainageScalePointsMetadata sp))
            {
                return false;
            }

            var thisScalePoints = ScalePoints;
            var thatScalePoints = sp.ScalePoints;
            if (thisScalePoints.Length != thatScalePoints.Length)
            {
                return false;
            }

            for (var i = 0; i < thisScalePoints.Length; i++)
            {
                if (!thisScalePoints[i].Equals(thatScalePoints[i]))
                {
                    return false;
                }
            }

            return true;
        }

        internal override void ModifyLocalChainage(Func<double, double> localChainageTransform)
        {
            // nothing to do
        }

        internal override GenericMetadata Clone()
        {
            // Array.Copy of a struct array duplicates the values themselves, and the constructor
            // validates the copy again.
            var count = ScalePoints.Length;
            var copy = new ChainageScalePoint[count];
            Array.Copy(ScalePoints, copy, count);
            return new ChainageScalePointsMetadata(copy);
        }

        #endregion

        #region IO

        /// <inheritdoc />
        protected override int WriteCustomData([NotNull] byte[] buffer, int offset)
        {
            var scalePoints = ScalePoints;
            // Layout: an int count, then the parametric location and the station as two doubles
            // per point.
            offset = ByteConverter.Write(buffer, offset, scalePoints.Length);
            foreach (var point in scalePoints)
            {
                offset = ByteConverter.Write(buffer, offset, point.ParametricLocation);
                offset = ByteConverter.Write(buffer, offset, point.InternalStation);
            }

            return offset;
        }

        [NotNull]
        internal static int Read(
            int typeVersion,
            [NotNull] byte[] buffer,
            int offset,
            out GenericMetadata item)
        {
            if (typeVersion > Version)
            {
                throw new NotSupportedException(typeVersion.ToString());
            }

            offset = ByteConverter.Read(buffer, offset, out int count);
            // Each point takes 16 bytes, so the count is capped at the remaining bytes divided by
            // 16; with 100 bytes left at most 6 points pass.
            if (count < 0 || count > (buffer.Length - offset) / (sizeof(double) + sizeof(double)))
            {
                throw new SerializationException();
            }

            var scalePoints = new ChainageScalePoint[count];
            for (var i = 0; i < count; i++)
            {
                offset = ByteConverter.Read(buffer, offset, out double parametricLocation);
                offset = ByteConverter.Read(buffer, offset, out double internalStation);
                scalePoints[i] = new ChainageScalePoint(parametricLocation, internalStation);
            }

            // The constructor validates what was read. Fewer than two points or an unordered
            // sequence throws ArgumentException, and a descending one throws
            // NotSupportedException, instead of producing an object.
            item = new ChainageScalePointsMetadata(scalePoints);
            return offset;
        }

        #endregion

        #region Serialization

        private static int GetSizeInBytes([NotNull] ChainageScalePoint[] items)
        {
            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            // Example: three points give 16 + 3 * 16 = 64 bytes.
            var count = items.Length;
            const int generalMetaDataOverhead = 16;
            const int scalePointSize = sizeof(double) + sizeof(double);
            // generic overhead + size of all scale points
            return generalMetaDataOverhead + (count * scalePointSize);
        }

        #endregion
    }
}
