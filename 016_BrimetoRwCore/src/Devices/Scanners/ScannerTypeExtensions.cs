/*
 * Maps scanner type values onto other values. TranslateLegacyTypes replaces only the one legacy
 * member with its current equivalent. TranslateToGeneric folds model variants and that legacy
 * member into one generic member, and folds the emulated scanner into a real scanner type.
 */
namespace Brimeto.Rw.Core.Devices.Scanners
{
    public static class ScannerTypeExtensions
    {
        public static ScannerType TranslateLegacyTypes(this ScannerType type)
        {
            if (type == ScannerType.TX5)
                return ScannerType.Velnonor;
            return type;
        }

        public static ScannerType TranslateToGeneric(this ScannerType type)
        {
            switch (type)
            {
                case ScannerType.Velnonor:
                    return ScannerType.Velnonor;
                case ScannerType.VelnonorS:
                    return ScannerType.Velnonor;
                case ScannerType.VelnonorX:
                    return ScannerType.Velnonor;
                case ScannerType.TX5:
                    return ScannerType.Velnonor;
                case ScannerType.BrimetoTX8:
                    return ScannerType.BrimetoTX8;
                case ScannerType.BrimetoGX50:
                    return ScannerType.BrimetoGX50;
                case ScannerType.EmulatedScanner:
                    return ScannerType.BrimetoGX50;
                // Values not listed in the switch are returned unchanged.
                default:
                    return type;
            }
        }
    }
}
