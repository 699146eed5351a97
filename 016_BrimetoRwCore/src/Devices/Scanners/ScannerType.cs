/*
 * The known scanner kinds (the names at the end are other spellings of earlier ones); TX5 and GedoScanner carry Obsolete attributes with the message invalid.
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
        [Obsolete("invalid")] GedoScanner,
        // scan readers and controls of the plug-ins
        GScanner,
        BrimetoTzf,
        VELNONOR_Freestyle_Xchange,
        VELNONOR_Photon_XReg,
        VELNONOR_Freestyle_Pout_ScanReader,
        // further scanner models the tower and geometry editors name
        TS15,
        FX,
        X_Pro,
        Gsi,
        IncidentLaserFix,
        LeicaSlsCyclone3D,
        RTCTrolley,
        ScannerGenericHorizontal,
        ScannerVQX,
        TimeOfFlight,
        Wpp,
        XfsLx50,
        XfsLx80,
        // scanner kinds the preprocessing tells apart
        Brimeto5DX,
        BrimetoX7,
        LeicaP40,
        LeicaP50,
        VelnonorPlus,
        // other spellings of the models above
        UnknownScanner = Unknown,
        GX = BrimetoGX50,
        GX50 = BrimetoGX50,
        Brimeto_GX50 = BrimetoGX50,
        X = VelnonorX,
        SX = VelnonorS,
    }
}
