/*
 * Models a two-axle bogie riding on a spline track. Placing the rear axle at a chainage solves for
 * the front axle at the given chord length and derives the center pin between the axles. The
 * latest axle positions are kept and used as the starting guess for the next placement, so small
 * successive moves converge quickly. PushBogieToRadius and PullBogieToRadius move the bogie along
 * the track until its center pin lies a given distance from a point.
 */
using System;

namespace Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model
{
    using Track;
    using Track.Geometry;
    using VectorMath;

    public sealed class Bogie
    {
        /// <summary>
        /// Tolerance, in track length units, for both the chord iteration and the radius iteration.
        /// </summary>
        public const double BogiePrecision = 0.001;

        public Bogie(double rearAxleOffset, double frontAxleOffset)
        {
            if (frontAxleOffset < 0) throw new ArgumentOutOfRangeException(nameof(frontAxleOffset),
                "front axle offset must be >= zero");

            if (rearAxleOffset < 0) throw new ArgumentOutOfRangeException(nameof(rearAxleOffset),
                "rear axle offset must be >= zero");

            this.RearAxleOffset = rearAxleOffset;
            this.FrontAxleOffset = frontAxleOffset;
            Length = frontAxleOffset + rearAxleOffset;
            CenterPin = Point3D.Undefined;
        }

        /// <summary>
        /// Splits the length evenly, which puts the center pin midway between the axles.
        /// </summary>
        public Bogie(double length)
            : this(length / 2, length / 2)
        {
        }

        public double RearAxleOffset { get; }
        public double FrontAxleOffset { get; }
        public double Length { get; }

        public ILocalTrackInfo RearAxleInfo { get; private set; }
        public ILocalTrackInfo FrontAxleInfo { get; private set; }

        public Point3D CenterPin { get; private set; }


        public bool SetRearAxleToLocalChainage(LocalBSplineTrack localTrack, double rearLocalChainage)
        {
            // The Front Axle will be a leap frog away front the Rear Axle
            double frontLocalCainageGuess;
            // The first placement guesses the front one full length ahead of the rear. Later
            // placements shift the previous front by the rear's move dS.
            if ((FrontAxleInfo == null) || (RearAxleInfo == null))
            {
                frontLocalCainageGuess = rearLocalChainage + Length;
            }
            else
            {
                var dS = rearLocalChainage - RearAxleInfo.LocalStation;
                // For a negligible move, success is judged from whether the previous front's
                // parametric location lies in [0,1], and nothing is moved.
                if (Math.Abs(dS) < 1E-5)
                {
                    // no need to recompute the rear axle if the difference to previous guess is less then 0.01mm
                    var frontParametric = FrontAxleInfo.ParametricSplineLocation;
                    return 0 <= frontParametric && frontParametric <= 1;
                }

                frontLocalCainageGuess = FrontAxleInfo.LocalStation + dS;
            }

            // The rear is extrapolated at its parametric location, so it may sit beyond the track
            // ends, while the front search fails outside the track range.
            var rearParametric = localTrack.LocalChainage2Parametric(rearLocalChainage);
            var rearInfo = localTrack.ExtrapolateAtParametric(rearParametric);
            var isSuccessful = IterativelyNarrowFrontBogie(localTrack, rearInfo, Length, frontLocalCainageGuess, out var frontInfo);

            // State is updated even when the front search fails, so CenterPin then reflects the
            // extrapolated front.
            RearAxleInfo = rearInfo;
            FrontAxleInfo = frontInfo;
            CenterPin = ComputeCenterPin(rearInfo, frontInfo, RearAxleOffset, FrontAxleOffset);

            return isSuccessful;
        }

        public bool PushBogieToRadius(LocalBSplineTrack localTrack,
            Point3D circleCenter, double radius,
            double rearLocalChainageGuess)
        {
            return PushPullBogieToRadius(localTrack, circleCenter, radius, rearLocalChainageGuess, true);
        }

        public bool PullBogieToRadius(LocalBSplineTrack localTrack,
            Point3D circleCenter, double radius,
            double rearLocalChainageGuess)
        {
            return PushPullBogieToRadius(localTrack, circleCenter, radius, rearLocalChainageGuess, false);
        }

        private bool PushPullBogieToRadius(LocalBSplineTrack localTrack,
            Point3D circleCenter, double radius,
            double rearLocalChainageGuess, bool forward)
        {
            double err;
            var iterations = 0;
            var convergenceWasGood = true;
            do
            {
                if (!SetRearAxleToLocalChainage(localTrack, rearLocalChainageGuess))
                {
                    convergenceWasGood = false;
                }

                var distanceToCenter = Point3D.Distance(circleCenter, CenterPin);
                err = radius - distanceToCenter;
                // Pushing moves the rear forward by the remaining radius error and pulling moves
                // it back. The loop ends once the error is within BogiePrecision, after 100
                // passes, or on the first failed placement.
                if (forward)
                {
                    rearLocalChainageGuess += err;
                }
                else
                {
                    rearLocalChainageGuess -= err;
                }

                ++iterations;
            } while (convergenceWasGood && (Math.Abs(err) > BogiePrecision) && (iterations < 100));

            // Example: with R=25, after a failed placement the error may reach 1.25 before this
            // throws; after good convergence the bound is 0.01.
            var stopCondition = convergenceWasGood
                ? 0.01
                : 0.05 * radius // accept a larger deviation in case there is no further progress, first sample: R=25m
                ;

            if (Math.Abs(err) > stopCondition)
            {
                throw new InvalidOperationException(
                    $"PushPullBogieToRadius did not converge after {iterations} iterations, err={err:F3}m for " +
                    $"R={radius}m ({(convergenceWasGood ? 'i' : 'e')})"
                );
            }

            return convergenceWasGood;
        }

        private static bool IterativelyNarrowFrontBogie(LocalBSplineTrack localTrack, ILocalTrackInfo rear, double targetChordLength, double frontLocalChainageGuess, out ILocalTrackInfo front)
        {
            double err;
            int iterations = 0;
            do
            {
                // Outside the track range, the front is extrapolated at the current guess and the
                // search gives up.
                if ((frontLocalChainageGuess < localTrack.LocalBeginStation) || (frontLocalChainageGuess > localTrack.LocalEndStation))
                {
                    var parametric = localTrack.LocalChainage2Parametric(frontLocalChainageGuess);
                    front = localTrack.ExtrapolateAtParametric(parametric);
                    return false;
                }
                else
                {
                    front = localTrack.EvaluateAtLocalStation(frontLocalChainageGuess);
                }

                var actualChordLength = Point3D.Distance(front.TrackCenter, rear.TrackCenter);
                err = targetChordLength - actualChordLength;
                // Adds the chord shortfall to the chainage, treating arc and chord as nearly equal
                // over one bogie length. The return value reports only leaving the track, not
                // whether the error fell below BogiePrecision.
                frontLocalChainageGuess += err;
            } while ((Math.Abs(err) > BogiePrecision) && (iterations++ < 100));

            return true;
        }


        private static Point3D ComputeCenterPin(ILocalTrackInfo rear, ILocalTrackInfo front,
            double rearOffset, double frontOffset)
        {
            var bogieLength = frontOffset + rearOffset;
            if (bogieLength <= 0) return rear.TrackCenter;

            // This is the fraction of the way from rear to front: rear offset 1 and front offset 3
            // place the pin a quarter of the way from the rear axle.
            var lerpFunctor = rearOffset / bogieLength;

            return Point3D.Lerp(rear.TrackCenter, front.TrackCenter, lerpFunctor);
        }
    }
}
