/*
 * Names the supported export formats; None is zero, the default value. The names at the end are
 * other spellings of earlier ones.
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
        GeoTiff = 5,
        Collision = 6,
        Pointcloud = 7,
        Tid = 8,
        Rc = 9,
        // other spellings used by callers
        DXF = Dxf,
        WinLUE = WinLue,
        ElroNor = BaneDanmark,
        NorvaFen = BaneDanmark,
        ClearRouteXml = ClearRoute,
        // callers that gate by licence module name the same formats: 203 WinLue, 204 ClearRoute,
        // 206 ElroNor (BaneDanmark)
        DXF_2D = Dxf,
        WinLue_2D = WinLue,
        DataGridView = WinLue,
        Bd = BaneDanmark,
        DanishElronor = BaneDanmark,
        Analysis3D = BaneDanmark,
        StanGeo = BaneDanmark,
        CSV = BaneDanmark,
        CRoute = ClearRoute,
        Route = ClearRoute,
        DanishClearRoute = ClearRoute,
        ClearRouteProject = ClearRoute,
        Pdf = ClearRoute,
        Txt = ClearRoute
    }
}
