/*
 * Installer identifiers bound from configuration through private setters. Any identifier absent
 * from configuration stays Guid.Empty.
 */
using System;

namespace Brimeto.Callarel.DesktopApps.Core;

public class InstallerSettings : IInstallerSettings
{
    private Guid _upgradeCode;
    private Guid _executableGuid;
    private Guid _omahaRegistrationGuid;

    public Guid UpgradeCode { get { return _upgradeCode; } private set { _upgradeCode = value; } }
    public Guid ExecutableGuid { get { return _executableGuid; } private set { _executableGuid = value; } }
    public Guid OmahaRegistrationGuid { get { return _omahaRegistrationGuid; } private set { _omahaRegistrationGuid = value; } }
}
