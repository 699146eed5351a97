/*
 * Pairs a refraction coefficient with an earth-curvature switch, offers four presets, and converts
 * to and from the RefractionType enum. Only the preset combinations map to the enum: any other
 * coefficient with curvature on makes ToRefractionType throw InvalidCastException.
 */
using System;

namespace Brimeto.Rw.Core.Devices.Totalstations
{
    /// <summary>
    /// Refraction and curvature constants for atmospheric correction.
    /// </summary>
    public readonly struct AtmosphericCorrection
    {
        /// <summary>
        /// No refraction, no curvature
        /// </summary>
        public static AtmosphericCorrection None
        {
            // Returns the default struct, which has refraction 0 and curvature off.
            get { return new AtmosphericCorrection(); }
        }

        /// <summary>
        /// No refraction, curvature
        /// </summary>
        public static AtmosphericCorrection Curv_Only { get { return new AtmosphericCorrection(0.0, true); } }

        /// <summary>
        /// 0.13 refraction, curvature
        /// </summary>
        public static AtmosphericCorrection Factor_0_13 { get { return new AtmosphericCorrection(0.13, true); } }

        /// <summary>
        /// 0.142 refraction, curvature
        /// </summary>
        public static AtmosphericCorrection Factor_0_142 { get { return new AtmosphericCorrection(0.142, true); } }

        /// <summary>
        /// Refraction coefficient.
        /// </summary>
        public double Refraction { get; }

        /// <summary>
        /// Switches earth curvature correction on or off.
        /// </summary>
        public bool Curvature { get; }

        public AtmosphericCorrection(double Refraction, bool Curvature) 
        {
            this.Refraction = Refraction;
            this.Curvature = Curvature;
        }

        /// <summary>
        /// Curvature off always gives None, whatever the refraction. Otherwise the coefficient is
        /// matched against 0, 0.13 and 0.142, each within a strict tolerance of RefractionEpsilon.
        /// Example with epsilon 0.001: 0.1305 gives Factor_0_13 and 0.2 throws. An epsilon of zero
        /// or less matches nothing.
        /// </summary>
        public RefractionType ToRefractionType(double RefractionEpsilon)
        {
            if (!this.Curvature)
                return RefractionType.None;

            if (Math.Abs(this.Refraction) < RefractionEpsilon)
                return RefractionType.Curv_Only;

            if (Math.Abs(this.Refraction - 0.13) < RefractionEpsilon)
                return RefractionType.Factor_0_13;

            if (Math.Abs(this.Refraction - 0.142) < RefractionEpsilon)
                return RefractionType.Factor_0_142;

            throw new InvalidCastException();
        }

        public static implicit operator AtmosphericCorrection(RefractionType type)
        {
            switch (type)
            {
                case RefractionType.Curv_Only:
                    return AtmosphericCorrection.Curv_Only;
                case RefractionType.Factor_0_13:
                    return AtmosphericCorrection.Factor_0_13;
                case RefractionType.Factor_0_142:
                    return AtmosphericCorrection.Factor_0_142;
                case RefractionType.None:
                    return AtmosphericCorrection.None;
            }

            // An enum value outside the four handled cases throws NotImplementedException.
            throw new NotImplementedException();
        }

    }
}
