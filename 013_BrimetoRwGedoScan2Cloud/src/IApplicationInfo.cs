/*
 * Display name and version that identify the calling application.
 */
namespace Brimeto.Rw.GedoScan2.Cloud;

public interface IApplicationInfo
{
    string ApplicationFriendlyName { get; }

    Version Version { get; }
}
