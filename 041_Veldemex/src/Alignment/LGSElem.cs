/*
 * Holds one vertical break point of a gradient profile, stored exactly as given: its station, the
 * gradients on either side, the curve radius, the tangent and the heights.
 */
namespace Alignment
{
    /// <summary>
    /// A longitudinal gradient point element.
    /// </summary>
    public class LGSElem
    {
        /// <summary>
        /// Arguments follow the order stat, s1, s2, R, H, T, HA, with T after H; all are double, so
        /// a swapped pair still compiles.
        /// </summary>
        public LGSElem(double stat, double s1, double s2, double R, double H, double T, double HA)
        {
            Stat = stat;
            // The this qualifier is needed because the parameters share the property names;
            // without it each parameter would be assigned to itself.
            this.s1 = s1;
            this.s2 = s2;
            this.R = R;
            this.H = H;
            this.T = T;
            this.HA = HA;
        }

        /// <summary>
        /// Unlike INTElem, the default station is 0, not NaN.
        /// </summary>
        public LGSElem() : this(0, 0, 0, 0, 0, 0, 0) { }

        /// <summary>
        /// The station.
        /// </summary>
        public double Stat { get; set; }

        /// <summary>
        /// The gradient value in percent (measured in meters) of the previous element.
        /// </summary>
        public double s1 { get; set; }

        /// <summary>
        /// The gradient value in percent (measured in meters) of the current element.
        /// </summary>
        public double s2 { get; set; }

        /// <summary>
        /// The radius in meters of the sag curve or summit curve element.
        /// </summary>
        public double R { get; set; }

        /// <summary>
        /// The height in meters of the long vertical axis from the twist curve to the summit or within the sag to the twist curve.
        /// </summary>
        public double H { get; set; }

        /// <summary>
        /// The tangent in meters.
        /// </summary>
        public double T { get; set; }

        /// <summary>
        /// The height curve (z-axis).
        /// </summary>
        public double HA { get; set; }
    }
}
