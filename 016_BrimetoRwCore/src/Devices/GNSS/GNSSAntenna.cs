/*
 * A GNSS antenna mounted on a pickup point (for example on a trolley adapter). Its phase centre
 * lies above the mounting point by the antenna height offset plus the phase centre offset, and
 * CalculateOffsetFromOriginToPhaseCenter maps that point into the origin world space of the
 * device chain, like Prism.CalculateToOrigin.
 */
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.GNSS
{
    public class GNSSAntenna : IPickUpee, IDevice
    {
        private PickUpPoint _pup;

        public GNSSAntenna(string antennaType, double antennaHeightOffset, double phaseCenterOffset)
        {
            AntennaType = antennaType;
            AntennaHeightOffset = antennaHeightOffset;
            PhaseCenterOffset = phaseCenterOffset;
        }

        public string AntennaType { get; }

        /// <summary>
        /// Height of the antenna reference point above the mounting point [m]
        /// </summary>
        public double AntennaHeightOffset { get; set; }

        /// <summary>
        /// Height of the phase centre above the antenna reference point [m]
        /// </summary>
        public double PhaseCenterOffset { get; }

        public PickUpPoint PickUpPoint
        {
            get { return _pup; }
            set
            {
                if (_pup != value)
                {
                    var pup = _pup;
                    _pup = null;
                    if (pup != null)
                        pup.PickUpee = null;
                    _pup = value;
                    if (_pup != null)
                        _pup.PickUpee = this;
                }
            }
        }

        public Point3D CalculateOffsetFromOriginToPhaseCenter()
        {
            var phaseCenter = new Point3D(0, 0, AntennaHeightOffset + PhaseCenterOffset);
            if (PickUpPoint == null)
                return phaseCenter;
            return PickUpPoint.CreateTransformationMatrixToOrigin() * phaseCenter;
        }
    }
}
