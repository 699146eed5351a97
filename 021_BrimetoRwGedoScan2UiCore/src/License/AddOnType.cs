/*
 * Licence ids of the add-ons of the 2D profile tools, checked through AppArmor.Check; dimensioning
 * in a 2D profile belongs to the point cloud module (202), like the other profile tools.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

public enum AddOnType : uint
{
    Profile2dDimensioning = 202
}
