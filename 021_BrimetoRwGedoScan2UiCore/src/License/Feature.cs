/*
 * Licence ids of the registered-point evaluation, checked through AppArmor.Check: the basic
 * package (module 201) and the module licence (module 202).
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

public enum Feature : uint
{
    GedoBasicPackage = 201,
    GedoModuleLicense = 202
}
