/*
 * Texts of this library that the code names through Properties.Resources; the localised text
 * itself comes from the Localizer under the same key.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.Properties;

internal static class Resources
{
    internal static string Line => "Line";
}
