/*
 * Registers identity, core, 3D analysis, 2D profile and project explorer services, plus reality
 * capture services when installed, into the host's service collection. The method has the
 * (HostBuilderContext, IServiceCollection) shape that a host builder's ConfigureServices expects.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture;
using Brimeto.Rw.GedoScan2.Ui.Cloud.TID;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D;

namespace Brimeto.Rw.GedoScan2.App;

internal static class ServiceConfiguration
{
    internal static void ConfigureServices(HostBuilderContext ctx, IServiceCollection services)
    {
        services.AddBrimetoIdentity(ctx);
        services.RegisterGso2CoreServices(ctx);
        services.RegisterAnalysis3DServices(ctx);
        services.RegisterProfiles2DServices(ctx);
        services.RegisterProjectExplorerServices(ctx);
        services.RegisterRealityCaptureServicesIfInstalled(ctx);
    }
}
