/*
 * Models a tribrach without tilt parameters. Its single connector is a pick-up point created in
 * the constructor with a fixed Dh of 0.054, and DhLower reports that value. DhUpper is zero and
 * the three polynomial coefficients are NaN. The PickUpPoint setter keeps a two-way link: it
 * detaches the old point from this tribrach and attaches the new one.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Tribrachs
{
    /// <summary>
    /// Represents the standard tribrach instrument for a wheel.
    /// </summary>
    public class FixedTribrach : ITribrach
    {
        private readonly PickUpPoint.CommonPickUpPoint _pupCenter;

        private PickUpPoint _pup;

        public FixedTribrach()
        {
            this._pupCenter = new PickUpPoint.CommonPickUpPoint(this);
            this._pupCenter.Dh = 0.054;
        }

        /// <summary>
        /// The vertical distance from the wheel pick up point (horizontal contact point) to the pick up point of the transponder (centre point).
        /// </summary>
        public double DhLower
        {
            get { return this._pupCenter.Dh; }
        }

        /// <summary>
        /// The vertical distance from the transponder (pick up point - centre point) to the upper prism.
        /// </summary>
        public double DhUpper
        {
            get { return 0.0; }
        }

        /// <summary>
        /// Isn't used from standard instruments.
        /// </summary>
        public double PolyA
        {
            get { return double.NaN; }
        }

        /// <summary>
        /// Isn't used from standard instruments.
        /// </summary>
        public double PolyB
        {
            get { return double.NaN; }
        }

        /// <summary>
        /// Isn't used from standard instruments.
        /// </summary>
        public double PolyC
        {
            get { return double.NaN; }
        }

        public PickUpPoint PupExtension
        {
            get { return this._pupCenter; }
        }

        public PickUpPoint PickUpPoint
        {
            get { return this._pup; }
            set
            {
                // Assigning the current point again does nothing, so an existing link is not torn
                // down and rebuilt.
                if (this._pup != value)
                {
                    PickUpPoint previous = this._pup;

                    // _pup is cleared before the old point's PickUpee is reset. Anything that
                    // reads this tribrach's PickUpPoint during that reset therefore already sees
                    // null.
                    this._pup = null;
                    if (previous != null) previous.PickUpee = null;
                    this._pup = value;
                    if (this._pup != null) this._pup.PickUpee = this;
                }
            }
        }

        public ICollection<PickUpPoint> Connectors
        {
            // Builds a new list on every call, so a caller that changes the returned collection
            // does not change this tribrach's connectors.
            get { return new List<PickUpPoint>() { this._pupCenter }; }
        }
    }
}
