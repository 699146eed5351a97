/*
 * Point kinds numbered 0 to 3; the default value 0 is Digital.
 */
namespace ValraVan.LiraExport.Enums
{
    public enum PointType : int
    {
        Digital = 0,
        Manual = 1,
        Computed = 2,
        PelimSymbolPoint = 3,
    }
}
