/*
 * Result of an access check; values start at 1, so 0 names no member.
 */
namespace Brimeto.Rw.Permission
{
    public enum AccessMode : byte
    {
        Granted = 1,

        Denied = 2,

        // 'Denied' by server, revokes license, including build time
        DeniedRevoked = 3
    }
}
