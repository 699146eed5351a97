/*
 * The permission service as the client finds it: its address comes from the setting (environment
 * variable) BRIMETO_PERMISSION_SERVICE_URL, e.g. http://127.0.0.1:5070/PermissionService. Where
 * Windows runs services, installed and running come from the Windows service; elsewhere the
 * service counts as installed when its address is set and as running when that address accepts a
 * connection.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using Brimeto.Rw.Permission.Internal;

namespace Brimeto.Rw.Permission
{
    public static class PermissionService
    {
        public const string AddressSetting = "BRIMETO_PERMISSION_SERVICE_URL";

        /// <summary>
        /// Null while the setting is not set.
        /// </summary>
        public static Uri Address
        {
            get
            {
                var value = Environment.GetEnvironmentVariable(AddressSetting);
                return string.IsNullOrWhiteSpace(value) ? null : new Uri(value);
            }
        }

        public static Version Version => typeof(PermissionService).Assembly.GetName().Version;

        /// <summary>
        /// Null when the service is not installed.
        /// </summary>
        public static ServiceControllerStatus? Status
        {
            get
            {
                if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                {
                    var services = ServiceController.GetServices();
                    try
                    {
                        return services.FirstOrDefault(s => s.ServiceName == Constants.ServiceName)?.Status;
                    }
                    finally
                    {
                        foreach (var service in services)
                        {
                            service.Dispose();
                        }
                    }
                }

                var address = Address;
                if (address == null)
                {
                    return null;
                }

                return Answers(address) ? ServiceControllerStatus.Running : ServiceControllerStatus.Stopped;
            }
        }

        public static bool IsInstalled => Status != null;

        public static bool IsRunning => Status == ServiceControllerStatus.Running;

        private static bool Answers(Uri address)
        {
            using (var client = new TcpClient())
            {
                try
                {
                    return client.ConnectAsync(address.Host, address.Port).Wait(TimeSpan.FromSeconds(2)) && client.Connected;
                }
                catch (AggregateException)
                {
                    return false;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }
    }
}
