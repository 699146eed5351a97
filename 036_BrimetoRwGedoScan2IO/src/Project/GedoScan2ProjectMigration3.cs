/*
 * Moves the scanner fields of every ScanGeo element into a single ScanGeometryDevice. That device
 * is wrapped in Devices next to NumberOfDevices set to 1, and the ScanGeo children are re-sorted
 * by local name.
 */
using System.Linq;
using System.Xml.Linq;

namespace Brimeto.Rw.GedoScan2.IO.Project;
/// <summary>
/// Migrates to data contract version 3. Changes ScanGeo.ScannerCalibrationDate
/// </summary>
sealed class GedoScan2ProjectMigration3 : GedoScan2ProjectMigration
{
    protected override int TargetDataContractVersion => 3;

    protected override void Migrate(string fileName, XContainer root) => MigrateTo3Recursive(root);

    /// <summary>
    /// Recursion stops at a ScanGeo match, so a ScanGeo nested inside another ScanGeo is not
    /// visited.
    /// </summary>
    private static void MigrateTo3Recursive(XContainer root)
    {
        var searchedName = NameSpaceGs2 + "ScanGeo";
        foreach (var e in root.Elements())
        {
            if (e.Name == searchedName)
            {
                MigrateTo3ScanGeo(e);
            }
            else
                MigrateTo3Recursive(e);
        }
    }

    private static void MigrateTo3ScanGeo(XElement scanGeo)
    {
        var device = new XElement(NamespaceRwCore + "ScanGeometryDevice");
        foreach (var name in new[]
                 {
                     NamespaceRwCore + "ScannerCalibrationDate",
                     NamespaceRwCore + "ScannerCalibrationX",
                     NamespaceRwCore + "ScannerCalibrationY",
                     NamespaceRwCore + "ScannerCalibrationZ",
                     NamespaceRwCore + "ScannerDh",
                     NamespaceRwCore + "ScannerDq",
                     NamespaceRwCore + "ScannerDs",
                     NamespaceRwCore + "ScannerSerialNo",
                     NamespaceRwCore + "ScannerType",
                 })
        {
            var el = scanGeo.Element(name);
            if (el is not null)
            {
                el.Remove();
                device.Add(el);
            }
        }

        // A ScanGeo with none of the listed fields is left unchanged, so running this again adds
        // no second device.
        if (device.HasElements)
        {
            // Tags must be sorted alphabetically (previously this was done automatically by DataContractSerializer)
            var tags = scanGeo.Elements().ToList();
            tags.Add(new XElement(NamespaceRwCore + "Devices", device));
            tags.Add(new XElement(NamespaceRwCore + "NumberOfDevices", "1"));
            scanGeo.RemoveNodes();
            // Sorting uses LocalName only, ignoring namespaces. For example, children named
            // ScanId, Devices and NumberOfDevices are written back as Devices, NumberOfDevices,
            // ScanId.
            scanGeo.Add(tags.OrderBy(o => o.Name.LocalName));
        }
    }
}
