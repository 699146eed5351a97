/*
 * Names the supported export formats; None is zero, the default value.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum ExportType
    {
        None = 0,
        Dxf = 1,
        WinLue = 2,
        BaneDanmark = 3,
        ClearRoute = 4,
        GeoTiff = 5
    }
}
