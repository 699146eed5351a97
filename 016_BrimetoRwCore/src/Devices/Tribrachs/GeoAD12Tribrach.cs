/*
 * Supplies DhLower 0.162, DhUpper 0.0586 and only the quadratic coefficient 0.0039, so distortion
 * grows with the square of the inclination in gon.
 */
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Tribrachs
{
    public class GeoAD12Tribrach : GEDOTribrach20Base
    {
        public GeoAD12Tribrach()
            : base(0.162, 0.0586, 0.0, 0.0039, 0.0)
        {
        }
    }
}
