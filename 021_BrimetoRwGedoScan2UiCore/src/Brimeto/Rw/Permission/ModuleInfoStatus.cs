/*
 * Module licence states numbered from 1, so 0 names no member.
 */
namespace Brimeto.Rw.Permission
{
    public enum ModuleInfoStatus
    {
        Valid = 0x01,                    // Default if access is granted - no error occurred
        LicenseExpired = 0x02,
        LicenseExpiredBeforeAppWasBuilt = 0x03,
        LicenseInvalidForUpdate = 0x04
    }
}
