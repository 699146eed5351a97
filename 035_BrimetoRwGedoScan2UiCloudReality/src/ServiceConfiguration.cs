/*
 * Registers the reality capture upload services on an IServiceCollection while the host starts up:
 * the activities service, the Scan Data client, the shared upload list and the hosted monitor. The
 * monitor checks at its start whether the activities API is installed and stays idle if it is not.
 * The token provider both clients need is registered by AddBrimetoIdentity.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.ScanDataSdk;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Internal;
using Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Monitoring;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture
{
    /// <summary>
    /// Defines extensions for registering services during application startup.
    /// </summary>
    public static class ServiceConfiguration
    {
        /// <summary>
        /// Registers the reality capture services in an <see cref="IServiceCollection"/>.
        /// </summary>
        public static void RegisterRealityCaptureServicesIfInstalled(this IServiceCollection services, HostBuilderContext ctx)
        {
            if (services == null || ctx == null)
            {
                throw new ArgumentNullException(services == null ? nameof(services) : nameof(ctx));
            }

            services.AddSingleton<ICallarelActivitiesService, CallarelActivitiesService>();
            services.AddSingleton<IScanDataSdkClient, ScanDataSdkClient>();
            services.AddSingleton<ISeuratUploadCollections, SeuratUploadCollections>();
            services.AddHostedService<SeuratUploadMonitorBackgroundWorker>();
        }
    }
}
