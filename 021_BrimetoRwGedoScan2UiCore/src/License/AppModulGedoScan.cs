/*
 * Licence ids of the 2D profile tools, checked through AppArmor.Check; profile editing belongs to
 * the point cloud module (202).
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

public enum AppModulGedoScan : uint
{
    Profiles = 202
}
