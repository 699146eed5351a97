/*
 * Describes a track point whose gauge is widened separately on each side. The reference point
 * stays the center of the unwidened gauge, and each rail's inner edge moves outward by its own
 * extension. The track center becomes the midpoint of the two inner edges, and Gauge reports the
 * widened value while GaugeExtension keeps the parts apart. The base class's axis reads
 * GaugeWithoutExtension, so widening shifts the rails and TrackCenter but not the reference-rail
 * axis or the gradient elevation.
 */
namespace Brimeto.Rw.Core.Track.TrackInfo
{
    using VectorMath;

    /// <summary> A track class. </summary>
    internal class LocalTrackInfoCenterWithGaugeExtension : LocalTrackInfoBase
    {
        /// <summary> The gauge extension left. </summary>
        private readonly double _gaugeExtensionLeft;

        /// <summary> The gauge extension right. </summary>
        private readonly double _gaugeExtensionRight;

        /// <summary> Constructor for class TrackInfo. </summary>
        /// <param name="t"> The t. </param>
        /// <param name="localStation"> The chainage. </param>
        /// <param name="trackCenter"> The center. </param>
        /// <param name="tangent"> The tangent. </param>
        /// <param name="inclination"> The inclination. </param>
        /// <param name="gauge"> The gauge. </param>
        /// <param name="cantOffset"></param>
        /// <param name="gaugeExtL"> Gauge extension left: the amount of gauge widening on the left rail (positive values denote a negative deviation from the nominal gauge). </param>
        /// <param name="gaugeExtR"> Gauge extension right: the amount of gauge widening on the right rail (positive values denote a positive deviation from the nominal gauge). </param>
        /// <param name="heightReferenceRail"> The reference rail for cant and elevation computation. </param>
        /// <param name="positionReferenceRail"> The reference rail for computation of center position. </param>
        /// <param name="referenceGauge"> The reference gauge. </param>
        /// <param name="cantBase"> Nominal axis distance for cant offset computation. </param>
        public LocalTrackInfoCenterWithGaugeExtension(double t, double localStation, Point3D trackCenter, Vector3D tangent, double inclination, double gauge, double cantOffset, double gaugeExtL, double gaugeExtR, Side heightReferenceRail, Side positionReferenceRail, double referenceGauge, double cantBase)
            : base(t, localStation, trackCenter, tangent, inclination, gauge, cantOffset, heightReferenceRail, positionReferenceRail, referenceGauge, cantBase)
        {
            _gaugeExtensionLeft = gaugeExtL;
            _gaugeExtensionRight = gaugeExtR;
        }

        /// <summary> Gets the gauge. </summary>
        public override double Gauge => _gaugeExtensionLeft + base.Gauge + _gaugeExtensionRight;

        /// <summary> Details about the gauge extension. </summary>
        public override GaugeExtensionDetails GaugeExtension => new GaugeExtensionDetails(_gaugeExtensionLeft, base.Gauge, _gaugeExtensionRight);

        /// <summary> Gets the left rail at inner edge. </summary>
        public override Point3D LeftRailAtInnerEdge
        {
            get
            {
                // The left inner edge lies half the unwidened gauge plus the left extension from
                // the reference point. Example: unwidened 1.435 with left extension 0.010 places
                // it 0.7275 to the left.
                var deltaGauge = -(this.GaugeExtension.GaugeWithoutExtension / 2.0 + _gaugeExtensionLeft);
                return this.ReferencePoint + deltaGauge * this.DirectionRight;
            }
        }

        /// <summary> Gets the left rail at mid of rail head. </summary>
        public override Point3D LeftRailAtMidOfRailHead
        {
            get
            {
                // This is the same edge moved a further HalfRailWidth outward, to the middle of
                // the rail head.
                var deltaGauge = -(this.GaugeExtension.GaugeWithoutExtension / 2.0 + _gaugeExtensionLeft + this.HalfRailWidth);
                return this.ReferencePoint + deltaGauge * this.DirectionRight;
            }
        }

        /// <summary> Gets the center of the track. </summary>
        public override Point3D TrackCenter
        {
            get
            {
                // The center is the midpoint of the two inner edges: (−(G/2+L) + (G/2+R))/2 = (R −
                // L)/2. Example: left 0 and right 0.020 put the center 0.010 right of the
                // reference point, while Gauge grows from 1.435 to 1.455. TransformPointFromCenter
                // starts from this shifted point.
                var deltaGauge = (-_gaugeExtensionLeft + _gaugeExtensionRight) / 2.0;
                return this.ReferencePoint + deltaGauge * this.DirectionRight;
            }
        }

        /// <summary> Gets the right rail at inner edge. </summary>
        public override Point3D RightRailAtInnerEdge
        {
            get
            {
                // The right inner edge mirrors the left one using the right extension; a positive
                // value on either side widens the gauge.
                var deltaGauge = this.GaugeExtension.GaugeWithoutExtension / 2.0 + _gaugeExtensionRight;
                return this.ReferencePoint + deltaGauge * this.DirectionRight;
            }
        }

        /// <summary> Gets the right rail at mid of rail head. </summary>
        public override Point3D RightRailAtMidOfRailHead
        {
            get
            {
                // The right rail-head middle lies HalfRailWidth beyond the widened right inner
                // edge.
                var deltaGauge = this.GaugeExtension.GaugeWithoutExtension / 2.0 + _gaugeExtensionRight + this.HalfRailWidth;
                return this.ReferencePoint + deltaGauge * this.DirectionRight;
            }
        }
    }
}
