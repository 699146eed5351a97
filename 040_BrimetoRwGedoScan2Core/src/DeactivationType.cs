/*
 * Marks something as deactivated (1) or activated (2), leaving zero unused.
 */
namespace Brimeto.Rw.GedoScan2.Core;

public enum DeactivationType
{
    Deactivated = 1,

    Activated = 2
}
