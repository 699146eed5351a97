/*
 * Eight feature bits in one byte that combine with OR, e.g. Feature1 | Feature3 = 1 | 4 = 5.
 */
namespace Brimeto.Rw.Permission
{
    [System.Flags]
    public enum Features : byte
    {
        None = 0,
        Feature1 = 1 << 0,  // 2^0
        Feature2 = 1 << 1,  // 2^1
        Feature3 = 1 << 2,  // 2^2
        Feature4 = 1 << 3,  // 2^3
        Feature5 = 1 << 4,  // 2^4
        Feature6 = 1 << 5,  // 2^5
        Feature7 = 1 << 6,  // 2^6
        Feature8 = 1 << 7   // 2^7
    }
}
