/*
 * Maps trolley odometer readings to travel distances along a fitted B-spline track, and from there
 * to the track's parametric coordinate, using synchronization points whose odometers and travel
 * distances are both known. The constructor sorts the points by odometer, rejects near-duplicates,
 * decides whether the odometer runs against the track's parameter, and computes each point's
 * travel distance on the rail that decision selects. Conversions interpolate linearly between
 * neighbouring sync points and extrapolate one-to-one outside them. A second piecewise-linear
 * table built from the track's knots turns travel distance into the parametric value. All state is
 * fixed once the constructor returns.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Utils;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.IO.Trolley.Items;

namespace Brimeto.Rw.GedoScan2.Core.Synchronization
{
    public class OdometerCorrection
    {
        /// <summary>
        /// Sorted by ascending odometer, so entry i belongs with TrolleyOdometers[i]; FindSyncCode
        /// searches this array.
        /// </summary>
        private readonly SynchronizationPoint[] _syncPoints;
        private readonly int _count;
        /// <summary>
        /// Maps travel distance along the odometer rail to the track's parametric value, so it is
        /// exact at the knots and linear between them.
        /// </summary>
        private readonly IInterpolation _nonLinearCorrection;

        public OdometerCorrection(SynchronizationPoint[] syncPoints, BSplineTrackWithSyncPoints track)
        {
            if (track == null)
            {
                throw new ArgumentNullException("track");
            }

            if (syncPoints == null || syncPoints.Length == 0)
            {
                throw new ArgumentException("syncPoints is null or empty");
            }

            // Sorting makes TrolleyOdometers ascending, which the neighbour gap check below and
            // the binary search in Interpolate depend on.
            _syncPoints = syncPoints.OrderBy(o => o.Odometer).ToArray();
            TrolleyOdometers = _syncPoints.Select(s => s.Odometer).ToArray();
            _count = syncPoints.Length;

            // Because the odometers are sorted, only neighbours need checking; a gap under 1E-3
            // would make the division in LinearCorrectionFactors nearly singular. Example:
            // odometers 12.0004 and 12.0009 differ by 0.0005 and throw.
            for (int index = 1; index < _count; index++)
            {
                double deltaOdometer = Math.Abs(TrolleyOdometers[index] - TrolleyOdometers[index - 1]);
                if (deltaOdometer < 1E-3)
                {
                    throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "Synchronization points {0} and {1} are too close to each other, delta odo={2}", _syncPoints[index - 1], _syncPoints[index], deltaOdometer));
                }
            }

            // On a reversed track the odometer is taken from the left rail, otherwise from the
            // right, and that rail is used for every travel distance below.
            if (CheckIsTrackReversed(track, _syncPoints))
            {
                IsTrackReversed = true;
                OdometerRail = Side.Left;
            }
            else
            {
                IsTrackReversed = false;
                OdometerRail = Side.Right;
            }

            SplineTravelDistances = new double[_count];
            for (int i = 0; i < syncPoints.Length; i++)
            {
                SplineTravelDistances[i] = track.ComputeTravelDistance(_syncPoints[i], OdometerRail);
            }

            double[] parametricSegmentValues = track.ComputeLinearizedKnotValues();
            double[] travelDistances = track.ComputeTravelDistances(parametricSegmentValues, OdometerRail);
            _nonLinearCorrection = new LinearInterpolation(travelDistances, parametricSegmentValues);
        }

        public bool IsTrackReversed { get; }

        public Side OdometerRail { get; }

        public double[] TrolleyOdometers { get; }

        public double[] SplineTravelDistances { get; }

        /// <summary>
        /// Yields one factor per consecutive pair of sync points, so count minus one in all. Each
        /// is the change in travel distance divided by the change in odometer. Example: odometers 0
        /// and 100 with travel distances 0 and 100.5 give 1.005.
        /// </summary>
        public IEnumerable<double> LinearCorrectionFactors
        {
            get
            {
                for (int i = 1; i < _count; i++)
                {
                    double o0 = TrolleyOdometers[i - 1];
                    double c0 = SplineTravelDistances[i - 1];
                    double o1 = TrolleyOdometers[i];
                    double c1 = SplineTravelDistances[i];
                    yield return (c1 - c0) / (o1 - o0);
                }
            }
        }

        /// <summary>
        /// Splits the travel-distance span between the first and last sync point into count minus
        /// one equal steps. For each step it yields the share of the parametric range covered
        /// divided by the share of the distance covered, so 1 means the parameter advances evenly
        /// with distance. Example: count 3, with 0.4 of the parametric range in the first half,
        /// gives 0.8 and then 1.2. A count below 2 yields nothing.
        /// </summary>
        public IEnumerable<double> GetNonlinearCorrectionFactors(int count)
        {
            double minT = SplineTravelDist2Parametric(SplineTravelDistances[0]);
            double maxT = SplineTravelDist2Parametric(SplineTravelDistances[_count - 1]);
            double rangeT = maxT - minT;
            double rangeSplineTravelDist = SplineTravelDistances[_count - 1] - SplineTravelDistances[0];
            double splineTravelDistWas = SplineTravelDistances[0];
            double tWas = minT;
            for (int i = 1; i < count; i++)
            {
                double splineOdo = SplineTravelDistances[0] + (i / (count - 1D)) * rangeSplineTravelDist;
                double t = SplineTravelDist2Parametric(splineOdo);
                double deltaSplineTravelDist = (splineOdo - splineTravelDistWas) / rangeSplineTravelDist;
                double deltaT = (t - tWas) / rangeT;

                yield return deltaT / deltaSplineTravelDist;

                splineTravelDistWas = splineOdo;
                tWas = t;
            }
        }

        public double Trolley2Spline(double trolleyOdometer)
        {
            return Interpolate(trolleyOdometer, TrolleyOdometers, SplineTravelDistances, IsTrackReversed);
        }

        public double Trolley2Parametric(double trolleyOdometer)
        {
            double splineOdometer = Trolley2Spline(trolleyOdometer);
            return SplineTravelDist2Parametric(splineOdometer);
        }

        /// <summary>
        /// On a reversed track the operands swap. Example: travel distances 40 and 45 give 5 when
        /// not reversed and -5 when reversed.
        /// </summary>
        public double RelativeSplineDifference(double trolleyOdometer1, double trolleyOdometer2)
        {
            double travelDist1 = Trolley2Spline(trolleyOdometer1);
            double travelDist2 = Trolley2Spline(trolleyOdometer2);
            if (!IsTrackReversed)
            {
                return travelDist2 - travelDist1;
            }

            return travelDist1 - travelDist2;
        }

        /// <summary>
        /// The first sync point has no factor; each later point shows the linear factor of the
        /// segment that ends at it.
        /// </summary>
        public override string ToString()
        {
            var entries = new List<string>();
            double[] linearCorrectionFactors = LinearCorrectionFactors.ToArray();
            for (int i = 0; i < _count; i++)
            {
                string syncCode = _syncPoints[i].Identifier;
                double trolleyOdo = TrolleyOdometers[i];
                double travelDist = SplineTravelDistances[i];
                string display;
                if (i == 0)
                {
                    display = $"{syncCode}({trolleyOdo:0.0##} -> {travelDist:0.0##})";
                }
                else
                {
                    display = $"{syncCode}({trolleyOdo:0.0##} -> {travelDist:0.0##} f={linearCorrectionFactors[i - 1]:0.0##})";
                }

                entries.Add(display);
            }

            string trackReversedIndicator = IsTrackReversed ? "v" : "^";
            return "odometer correction(" + trackReversedIndicator + "): " + string.Join("; ", entries.ToArray());
        }

        internal double SplineTravelDist2Parametric(double splineOdometer)
        {
            return _nonLinearCorrection.Evaluate(splineOdometer)[0];
        }

        /// <summary>
        /// Both lookups use the first sync point with that identifier and throw
        /// ArgumentOutOfRangeException when none matches.
        /// </summary>
        internal double Sync2Trolley(string syncCode)
        {
            int index = FindSyncCode(syncCode);

            return TrolleyOdometers[index];
        }

        internal double Sync2Spline(string syncCode)
        {
            int index = FindSyncCode(syncCode);

            return SplineTravelDistances[index];
        }

        /// <summary>
        /// Inverse of Trolley2Spline: the same interpolation with the two tables swapped. On a
        /// reversed track both tables are also reversed, so the travel distances searched ascend.
        /// </summary>
        internal double Spline2Trolley(double realOdometer)
        {
            if (IsTrackReversed)
            {
                return Interpolate(realOdometer, SplineTravelDistances.Reverse().ToArray(), TrolleyOdometers.Reverse().ToArray(), IsTrackReversed);
            }

            return Interpolate(realOdometer, SplineTravelDistances, TrolleyOdometers, IsTrackReversed);
        }

        private int FindSyncCode(string syncCode)
        {
            int index = Array.FindIndex(_syncPoints, s => s.Identifier == syncCode);

            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("syncCode", "syncCode " + syncCode + " not found");
            }

            return index;
        }

        /// <summary>
        /// Piecewise-linear lookup of x in xs that returns the matching y. Outside the covered
        /// range it extends from the nearest end point with slope 1, or -1 when isReverse, so one
        /// odometer unit counts as one travel distance unit there.
        /// </summary>
        private static double Interpolate(double x, double[] xs, double[] ys, bool isReverse)
        {
            int count = xs.Length;
            int di = ArrayUtils.BinarySearchIndexBefore(xs, x);
            // before first point -> extrapolate at the beginning
            if (di < 0)
            {
                // Example: xs[0] = 10, ys[0] = 500, reversed and x = 8 give 500 + (-1) * (8 - 10)
                // = 502.
                double oneOrMinusOne = isReverse ? -1 : 1;
                return ys[0] + oneOrMinusOne * (x - xs[0]);
            }

            // after last point -> extrapolate at the end
            if (di >= count - 1)
            {
                double oneOrMinusOne = isReverse ? -1 : 1;
                return ys[count - 1] + oneOrMinusOne * (x - xs[count - 1]);
            }

            // inside -> interpolate in-between
            return LinearInterpolation.Interpolate(x, xs[di], xs[di + 1], ys[di], ys[di + 1]);
        }

        /// <summary>
        /// Tells if the odometer is reversed in the track.
        /// Reversed if low chainage in high odometer, not reversed else.
        /// </summary>
        private static bool CheckIsTrackReversed(BSplineTrackWithSyncPoints track, SynchronizationPoint[] commonSynchronizationPoints)
        {
            // Without a synchronization mode the track counts as not reversed.
            if (commonSynchronizationPoints == null || commonSynchronizationPoints.Length == 0 || track.Mode == SynchronizationMode.None)
            {
                return false;
            }

            int syncPointsCount = commonSynchronizationPoints.Length;
            double lastSynchronizationPoint;
            // A single point has no second location to compare with, so the chainage direction
            // stored on the item decides; a plain reference point carries none and is rejected.
            if (syncPointsCount == 1)
            {
                // only one sync point: use the chainage direction of the item
                SynchronizationPoint singleSynchronizationPoint = commonSynchronizationPoints[0];
                if (singleSynchronizationPoint.Item is TrolleyChainagePointNumber chainagePointNumber)
                {
                    return chainagePointNumber.ChainageDirection == Direction.Decrease;
                }

                if (singleSynchronizationPoint.Item is TrolleyChainageValue chainageValue)
                {
                    return chainageValue.ChainageDirection == Direction.Decrease;
                }

                throw new InvalidOperationException("Cannot synchronize with single sync point " + singleSynchronizationPoint.Item);
            }

            // With two or more points, the parametric locations of the first and last array
            // entries are compared.
            double firstSynchronizationPoint = track.GetParametricLocation(commonSynchronizationPoints[0]);
            lastSynchronizationPoint = track.GetParametricLocation(commonSynchronizationPoints[syncPointsCount - 1]);

            // first point >= last point => high parametric location is at low odometer, odometer is reversed
            return firstSynchronizationPoint >= lastSynchronizationPoint;
        }
    }
}
