/*
 * Marks something as deactivated (1) or activated (2), leaving zero unused.
 */
namespace Brimeto.Rw.GedoScan2.Core;

public enum DeactivationType
{
    Deactivated = 1,

    Activated = 2,

    // other spellings used by callers: a deactivated region takes out the points inside it, an
    // activated one those outside it
    Inner = Deactivated,
    Outer = Activated
}
