using System;

namespace Brimeto.Callarel.DesktopApps.Core
{
    /// <summary>
    /// Settings that describe a desktop app's installer.
    /// </summary>
    public interface IInstallerSettings
    {
        /// <summary>
        /// The installer's upgrade code GUID.
        /// </summary>
        Guid UpgradeCode { get; }

        /// <summary>
        /// The installer's executable GUID.
        /// </summary>
        Guid ExecutableGuid { get; }

        /// <summary>
        /// The installer's Omaha Registration GUID.
        /// </summary>
        Guid OmahaRegistrationGuid { get; }
    }
}
