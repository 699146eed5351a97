/*
 * The known scanner kinds; TX5 and GedoScanner carry Obsolete attributes with the message invalid.
 */
using System;

namespace Brimeto.Rw.Core.Devices.Scanners
{
	public enum ScannerType
    {
        Unknown,
        Velnonor,
        [Obsolete("invalid")] TX5,
        BrimetoTX8,
        VelnonorX,
        VelnonorS,
        EmulatedScanner,
        BrimetoGX50,
        [Obsolete("invalid")] GedoScanner
    }
}
