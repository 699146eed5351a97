/*
 * Holds the limits used to grade a join between two track pieces and checks every value when it is
 * built. Station distance caps a join outright. Direction, lateral and vertical limits widen
 * linearly, from their near values at zero distance to their far values at MaximumSegmentDistance.
 * The far lateral and vertical limits are derived rather than given: the near value plus the
 * sideways drift that the far direction tolerance causes over the maximum distance.
 * GetConnectionQuality applies the checks in a fixed order and returns the first failure.
 */
using System;
using System.Globalization;
using Brimeto.Rw.Core.Devices.IMU.Merge.Connection;

namespace Brimeto.Rw.Core.Devices.IMU.Merge
{
    public class ImuMergeSettings
    {
        /// <summary>
        /// Angles are in radians.
        /// </summary>
        private const double DefaultNearDirectionTolerance = 2 * Math.PI / 180; //2°
        private const double DefaultFarDirectionTolerance = 4 * Math.PI / 180; //4°
        private const double DefaultNearLateralDeviationTolerance = 0.030; //3.0cm
        private const double DefaultNearVerticalDeviationTolerance = 0.030; //3.0cm

        /// <summary>
        /// Direction limits stored as 1 - cos(angle), so a join is checked directly against 1 minus
        /// the forward dot product without an arccos.
        /// </summary>
        private readonly double _nearDirectionDotProductTolerance;
        private readonly double _farDirectionDotProductTolerance;

        public ImuMergeSettings(double maximumSegmentDistance, double targetSplineResolution)
            : this(maximumSegmentDistance, targetSplineResolution,
                  DefaultNearDirectionTolerance, DefaultFarDirectionTolerance,
                  DefaultNearLateralDeviationTolerance, DefaultNearVerticalDeviationTolerance)
        { }

        public ImuMergeSettings(double maximumSegmentDistance, double targetSplineResolution,
            double nearDirectionTolerance, double farDirectionTolerance,
            double nearLateralDeviationTolerance, double nearVerticalDeviationTolerance)
        {
            VerifyRange( 0.1, maximumSegmentDistance, 10.0, nameof(maximumSegmentDistance));
            VerifyRange( 0.1, targetSplineResolution, 10.0, nameof(targetSplineResolution));

            // The far direction tolerance may not be below the near one, so the limits never
            // narrow with distance.
            VerifyRange( 0.1 * Math.PI / 180, nearDirectionTolerance, 5 * Math.PI / 180, nameof(nearDirectionTolerance));
            VerifyRange(nearDirectionTolerance, farDirectionTolerance, 10 * Math.PI / 180, nameof(farDirectionTolerance));

            VerifyRange( 0.001, nearLateralDeviationTolerance, 0.05, nameof(nearLateralDeviationTolerance));
            VerifyRange( 0.001, nearVerticalDeviationTolerance, 0.05, nameof(nearVerticalDeviationTolerance));

            this.MaximumSegmentDistance = maximumSegmentDistance;
            this.TargetSplineResolution = targetSplineResolution;

            this.NearDirectionTolerance = nearDirectionTolerance;
            this.FarDirectionTolerance = farDirectionTolerance;
            this.NearLateralDeviationTolerance = nearLateralDeviationTolerance;
            this.NearVerticalDeviationTolerance = nearVerticalDeviationTolerance;

            // increase deviation tolerances with scale
            {
                // E.g. 2° gives about 0.000609 and 4° about 0.00244.
                this._nearDirectionDotProductTolerance = 1 - Math.Cos(nearDirectionTolerance);
                this._farDirectionDotProductTolerance = 1 - Math.Cos(farDirectionTolerance);

                // Sideways drift over the maximum distance at the far angle; with defaults 1.0 *
                // sin(4°) ≈ 0.0698, which makes both far deviation limits about 0.0998.
                var t = maximumSegmentDistance * Math.Sin(farDirectionTolerance);

                this.FarLateralDeviationTolerance = nearLateralDeviationTolerance + t;
                this.FarVerticalDeviationTolerance = nearVerticalDeviationTolerance + t;
            }
        }

        /// <summary>
        /// Shared instance with maximum distance 1.0 and resolution 1.0, plus the default angle and
        /// deviation limits.
        /// </summary>
        public static readonly ImuMergeSettings Default = new ImuMergeSettings(1.0, 1.0);

        public double MaximumSegmentDistance { get; }
        public double TargetSplineResolution { get; }

        public double NearDirectionTolerance { get; }
        public double FarDirectionTolerance { get; }
        public double NearLateralDeviationTolerance { get; }
        public double FarLateralDeviationTolerance { get; }
        public double NearVerticalDeviationTolerance { get; }
        public double FarVerticalDeviationTolerance { get; }

        internal ImuDataConnectionQuality GetConnectionQuality(ImuDataConnection connection)
        {
            // Station part of the offset. Gaps and overlaps beyond the maximum fail before any
            // other check, with the label chosen by the connection's overlap flag.
            var len = connection.Offset.Station;
            if (Math.Abs(len) > this.MaximumSegmentDistance)
            {
                return connection.IsOverlap
                    ? ImuDataConnectionQuality.TooMuchOverlap
                    : ImuDataConnectionQuality.TooFarAway;
            }
            // Non-positive station offsets use the near limits. E.g. with defaults, a station
            // offset of 0.5 gives scale 0.5 and a lateral limit of 0.030 + 0.5 * 0.0698 ≈ 0.0649.
            var scale = len > 0 ? len / this.MaximumSegmentDistance : 0.0;

            // check direction
            {
                var d = this._nearDirectionDotProductTolerance;
                var D = this._farDirectionDotProductTolerance;
                // The blend runs on 1 - cos, not on the angle; at scale 0.5 with defaults the
                // limit is about 0.00152, roughly 3.2°.
                var t = ScaledTolerance(scale, d, D);

                var dp = connection.DirectionDotProduct;
                // Grows as the two forward directions diverge; a piece facing the opposite way
                // gives a dot product near -1 and fails here.
                if (Math.Abs(1 - dp) > t)
                {
                    return ImuDataConnectionQuality.DirectionMissMatch;
                }
            }

            // check lateral
            {
                var d = this.NearLateralDeviationTolerance;
                var D = this.FarLateralDeviationTolerance;
                var t = ScaledTolerance(scale, d, D);

                var dl = connection.Offset.Lateral;
                if (Math.Abs(dl) > t)
                {
                    return ImuDataConnectionQuality.LateralError;
                }
            }

            // check vertical
            {
                var d = this.NearVerticalDeviationTolerance;
                var D = this.FarVerticalDeviationTolerance;
                var t = ScaledTolerance(scale, d, D);

                // Checks run direction, then lateral, then vertical, and the first limit exceeded
                // decides the reported quality.
                var dh = connection.Offset.Height;
                if (Math.Abs(dh) > t)
                {
                    return ImuDataConnectionQuality.VerticalError;
                }
            }


            return ImuDataConnectionQuality.Valid;
        }

        /// <summary>
        /// Linear blend: scale 0 gives near, scale 1 gives far.
        /// </summary>
        private static double ScaledTolerance(double scale, double near, double far)
        {
            return near + scale * (far - near);
        }

        private static void VerifyRange(double min, double x, double max, string paramName)
        {
            // NaN and infinity are rejected first, because NaN fails both comparisons below and
            // would otherwise pass the range test.
            if (Double.IsNaN(x) || Double.IsInfinity(x)) { throw new ArgumentOutOfRangeException(paramName, $"{paramName} is {x}"); }
            if(x < min || x > max)
            {
                // Invariant culture, so the numbers in the message use a dot as decimal separator
                // whatever the thread culture.
                var msg = string.Format(NumberFormatInfo.InvariantInfo, "{0}={1} is out of range [ {2} : {3} ]", paramName, x, min, max);
                throw new ArgumentOutOfRangeException(paramName, msg);
            }
        }
    }
}
