/*
 * Holds the sampling step, the minimum shared length and the tangential angle limit for
 * BSplineTrackAveraging, and IsValid checks them before use; the defaults of 3, 5 and 45° pass
 * that check.
 */
using Brimeto.Rw.Core.Units;

namespace Brimeto.Rw.Core.Track.Averaging
{
    public sealed class BSplineTrackAveragingSettings
    {
        public BSplineTrackAveragingSettings()
        {
            this.SplinePointResolution = 3;
            this.MinimumSharedRange = 5;
            this.AllowedTangentialDeviation = Angle.FromDeg(45);
        }

        public double SplinePointResolution { get; set; }

        public double MinimumSharedRange { get; set; }

        public Angle AllowedTangentialDeviation { get; set; }

        public bool IsValid()
        {
            if (double.IsNaN(this.SplinePointResolution) || double.IsInfinity(this.SplinePointResolution) ||
                this.SplinePointResolution <= 0) {
                return false;
            }

            // MinimumSharedRange must be finite and at least one sampling step, so any range that
            // passes has room for at least one step.
            if (double.IsNaN(this.MinimumSharedRange) || double.IsInfinity(this.MinimumSharedRange) ||
                this.MinimumSharedRange < this.SplinePointResolution) {
                return false;
            }

            // The angle must be defined and lie in (0°, 45°]; 45° is both the default and the
            // upper bound.
            if (this.AllowedTangentialDeviation.IsUndefined ||
                this.AllowedTangentialDeviation.Deg <= 0 ||
                this.AllowedTangentialDeviation.Deg > 45) {
                return false;
            }

            return true;
        }
    }
}
