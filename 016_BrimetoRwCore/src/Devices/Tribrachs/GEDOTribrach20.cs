/*
 * Sets DhLower to 0.048, DhUpper to 0.117 and only the linear distortion coefficient, to 0.4756,
 * so distortion grows linearly with inclination in gon.
 */
using Brimeto.Rw.Core.Devices.Trolleys;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Devices.Tribrachs
{
    /// <summary>
    /// Represent a GEDO tribrach instrument for a wheel.
    /// </summary>
    public class GEDOTribrach20 : Tribrachs.GEDOTribrach20Base
    {
        public GEDOTribrach20()
            : base(0.048, 0.117, 0.0, 0.0, 0.4756)
        {
        }
    }
}
