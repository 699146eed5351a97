/*
 * Builds a workspace settings service tied to one primary application's settings.
 */
namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IWorkspaceSettingsServiceFactory
{
    IWorkspaceSettingsService Create(IPrimaryAppSettings primaryAppSettings);
}
