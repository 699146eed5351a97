/*
 * Rewrites Color elements serialized in the System.Windows.Media contract format into the
 * System.Drawing format. The element's namespace declaration is repointed, and the A, R, G, B
 * children are replaced by four System.Drawing fields that carry the channels packed into one ARGB
 * value.
 */
using System.Linq;
using System.Xml.Linq;

namespace Brimeto.Rw.GedoScan2.IO.Project;
/// <summary>
/// Migrates to data contract version 4. Changes Color from System.Windows.Media to System.Drawing
/// </summary>
sealed class GedoScan2ProjectMigration4 : GedoScan2ProjectMigration
{
    internal static XName ColorToBeReplaced = NameSpaceGs2 + "Color";
    internal static XNamespace SystemWindowsMedia = "http://schemas.datacontract.org/2004/07/System.Windows.Media";

    internal static XNamespace SystemDrawing = "http://schemas.datacontract.org/2004/07/System.Drawing";

    protected override int TargetDataContractVersion => 4;

    protected override void Migrate(string fileName, XContainer root) => MigrateTo4Recursive(root);

    private static void MigrateTo4Recursive(XContainer root)
    {
        foreach (var e in root.Elements())
        {
            if (e.Name == ColorToBeReplaced)
            {
                MigrateSystemWindowsMediaColor(e);
            }
            else
                MigrateTo4Recursive(e);
        }
    }

    private static void MigrateSystemWindowsMediaColor(XElement color)
    {
        // Only colors whose own attributes declare the System.Windows.Media namespace are
        // converted; any other Color is left unchanged.
        var ns = color.Attributes().FirstOrDefault(f => f.IsNamespaceDeclaration && f.Value == SystemWindowsMedia);
        if (ns is null)
            return; // Abort if not SystemWindowsMedia

        // Read before RemoveNodes below, which deletes the A, R, G, B children.
        var colorValue = ExtractColorValue(color);

        color.RemoveNodes();

        // The declaration is changed in place, so its prefix now maps to the System.Drawing
        // namespace used by the children added below.
        ns.Value = SystemDrawing.NamespaceName;

        color.Add(new XElement(SystemDrawing + "knownColor", 0));
        color.Add(new XElement(SystemDrawing + "name"));
        color.Add(new XElement(SystemDrawing + "state", 2));
        color.Add(new XElement(SystemDrawing + "value", colorValue));
    }

    private static uint ExtractColorValue(XContainer color)
    {
        var strA = color.Element(SystemWindowsMedia + "A")?.Value;
        var strR = color.Element(SystemWindowsMedia + "R")?.Value;
        var strG = color.Element(SystemWindowsMedia + "G")?.Value;
        var strB = color.Element(SystemWindowsMedia + "B")?.Value;

        if (!byte.TryParse(strA, out var valueA)) valueA = 0xFF;
        if (!byte.TryParse(strR, out var valueR)) valueR = 0xFF;
        if (!byte.TryParse(strG, out var valueG)) valueG = 0xFF;
        if (!byte.TryParse(strB, out var valueB)) valueB = 0xFF;

        // Missing or unparseable channels count as 0xFF. For example, A=255, R=16, G=32, B=48
        // gives 0xFF102030, which is 4279246896.
        return ((uint)valueA << 24) | ((uint)valueR << 16) | ((uint)valueG << 8) | valueB;
    }
}
