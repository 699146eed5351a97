/*
 * Adapter whose single connector is a pick-up point offset by Dq (across) and Dh (up). The
 * PickUpPoint setter keeps the two-way link like the tribrachs do.
 */
using System.Collections.Generic;

namespace Brimeto.Rw.Core.Devices.Adapters
{
    public class Adapter : IAdapter
    {
        private readonly PickUpPoint.CommonPickUpPoint _pupExtension;

        private PickUpPoint _pup;

        public Adapter()
        {
            this._pupExtension = new PickUpPoint.CommonPickUpPoint(this);
        }

        public double Dq
        {
            get { return this._pupExtension.Dq; }
            set { this._pupExtension.Dq = value; }
        }

        public double Dh
        {
            get { return this._pupExtension.Dh; }
            set { this._pupExtension.Dh = value; }
        }

        public PickUpPoint PupExtension
        {
            get { return this._pupExtension; }
        }

        public PickUpPoint PickUpPoint
        {
            get { return this._pup; }
            set
            {
                if (this._pup != value)
                {
                    PickUpPoint previous = this._pup;
                    this._pup = null;
                    if (previous != null) previous.PickUpee = null;
                    this._pup = value;
                    if (this._pup != null) this._pup.PickUpee = this;
                }
            }
        }

        public ICollection<PickUpPoint> Connectors
        {
            get { return new List<PickUpPoint>() { this._pupExtension }; }
        }
    }
}
