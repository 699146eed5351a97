/*
 * Places the rails around a reference point that is itself the track center. The inner edges lie
 * half the gauge to either side along the cant-tilted right axis, and the middles of the rail
 * heads lie a further HalfRailWidth out. Cant, axis, elevation and frame all come unchanged from
 * LocalTrackInfoBase.
 */
namespace Brimeto.Rw.Core.Track.TrackInfo
{
    using VectorMath;

    /// <summary> A track class. </summary>
    internal class LocalTrackInfoCenter : LocalTrackInfoBase
    {
        /// <summary> Constructor for class TrackInfo. </summary>
        /// <param name="t"> The t. </param>
        /// <param name="localStation"> The chainage. </param>
        /// <param name="trackCenter"> The center. </param>
        /// <param name="tangent"> The tangent. </param>
        /// <param name="inclination"> The inclination. </param>
        /// <param name="gauge"> The gauge. </param>
        /// <param name="cantOffset"></param>
        /// <param name="heightReferenceRail"> The reference rail for cant and elevation computation. </param>
        /// <param name="positionReferenceRail"> The reference rail for computation of center position. </param>
        /// <param name="referenceGauge"> The reference gauge. </param>
        /// <param name="cantBase"> Nominal axis distance for cant offset computation. </param>
        public LocalTrackInfoCenter(double t, double localStation, Point3D trackCenter, Vector3D tangent, double inclination, double gauge, double cantOffset, Side heightReferenceRail, Side positionReferenceRail, double referenceGauge, double cantBase)
            : base(t, localStation, trackCenter, tangent, inclination, gauge, cantOffset, heightReferenceRail, positionReferenceRail, referenceGauge, cantBase)
        {
        }

        /// <summary> Gets the left rail at inner edge. </summary>
        public override Point3D LeftRailAtInnerEdge
        {
            get
            {
                // A negative amount along DirectionRight means left. DirectionRight carries the
                // cant tilt, so the two inner edges differ in height on a canted track.
                var deltaGauge = -this.Gauge / 2.0;
                return this.TrackCenter + deltaGauge * this.DirectionRight;
            }
        }

        /// <summary> Gets the left rail at outer edge. </summary>
        public override Point3D LeftRailAtMidOfRailHead
        {
            get
            {
                // HalfRailWidth is (CantBase − ReferenceGauge)/2. Example: with gauge equal to the
                // reference gauge of 1.435 and CantBase 1.5, the rail-head middle lies 0.7175 +
                // 0.0325 = 0.75 from center, exactly half the CantBase.
                var deltaGauge = -(this.Gauge / 2.0 + this.HalfRailWidth);
                return this.TrackCenter + deltaGauge * this.DirectionRight;
            }
        }

        /// <summary> Gets the center of the track. </summary>
        public override Point3D TrackCenter => this.ReferencePoint;

        /// <summary> Gets the right rail at inner edge. </summary>
        public override Point3D RightRailAtInnerEdge
        {
            get
            {
                // This mirrors the left inner edge, half the gauge to the right.
                var deltaGauge = this.Gauge / 2.0;
                return this.TrackCenter + deltaGauge * this.DirectionRight;
            }
        }

        /// <summary> Gets the right rail at outer edge. </summary>
        public override Point3D RightRailAtMidOfRailHead
        {
            get
            {
                // This mirrors the left rail-head middle. With the gauge above the reference gauge
                // it lies beyond CantBase/2 from the center.
                var deltaGauge = this.Gauge / 2.0 + this.HalfRailWidth;
                return this.TrackCenter + deltaGauge * this.DirectionRight;
            }
        }
    }
}
