/*
 * Line styles numbered 1 to 5; the default value 0 is None.
 */
namespace ValraVan.LiraExport.Enums
{
    public enum LineType : int
    {
        None = 0,
        Solid = 1,
        Dashed = 2,
        Dotted = 3,
        DashDot = 4,
        DashDotDot = 5,
    }
}
