/*
 * The known scanner kinds (the names at the end are other spellings of earlier ones); TX5 and GedoScanner carry Obsolete attributes with the message invalid.
 * The plug-ins name the models by their own names: same values, so the broker finds a reader or
 * control for a measurement's type. An enum prints an arbitrary one of several names of a value;
 * the order of the aliases below is one that prints the first names (ScannerTests).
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
        GScanner = BrimetoGX50,
        BrimetoTzf = BrimetoTX8,
        VELNONOR_Freestyle_Xchange = VelnonorS,
        VELNONOR_Freestyle_Pout_ScanReader = Velnonor,
        VELNONOR_Photon_XReg = VelnonorX,
        // further scanner models the tower and geometry editors name
        TS15 = 9,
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
        GX = BrimetoGX50,
        SX = VelnonorS,
        GX50 = BrimetoGX50,
        Brimeto_GX50 = BrimetoGX50,
        X = VelnonorX,
        UnknownScanner = Unknown,
    }
}
