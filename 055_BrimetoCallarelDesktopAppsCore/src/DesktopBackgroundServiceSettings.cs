/*
 * Extends the base application settings with sign-in settings, which are bound from the section's
 * AuthenticationSettings entries.
 */
namespace Brimeto.Callarel.DesktopApps.Core;

public class DesktopBackgroundServiceSettings : DesktopAppSettings, IDesktopWorkerAppSettings
{
    public IAuthenticationSettings AuthenticationSettings { get; } = new AuthenticationSettings();
}
