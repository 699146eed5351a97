/*
 * Names the supported export formats; None is zero, the default value. Each member follows the
 * other spellings callers use for it (callers that gate by licence module name the same formats:
 * 203 WinLue, 204 ClearRoute, 206 ElroNor, i.e. BaneDanmark). The runtime picks the printed name
 * among same-value names by their order here, and this order makes ToString print the member's
 * own name, which the template list shows and parses back.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum ExportType
    {
        Collision = 6,
        GeoTiff = 5,
        ClearRouteProject = ClearRoute,
        ClearRouteXml = ClearRoute,
        Pdf = ClearRoute,
        Txt = ClearRoute,
        DanishClearRoute = ClearRoute,
        Route = ClearRoute,
        CRoute = ClearRoute,
        ClearRoute = 4,
        DanishElronor = BaneDanmark,
        ElroNor = BaneDanmark,
        Analysis3D = BaneDanmark,
        Bd = BaneDanmark,
        NorvaFen = BaneDanmark,
        CSV = BaneDanmark,
        StanGeo = BaneDanmark,
        BaneDanmark = 3,
        Tid = 8,
        DXF = Dxf,
        DXF_2D = Dxf,
        Dxf = 1,
        Pointcloud = 7,
        Rc = 9,
        None = 0,
        WinLue_2D = WinLue,
        WinLUE = WinLue,
        DataGridView = WinLue,
        WinLue = 2
    }
}
