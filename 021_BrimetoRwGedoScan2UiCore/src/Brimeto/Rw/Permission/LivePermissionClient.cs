/*
 * Permission client that asks the permission service on every call, through the IPermissionService
 * contract over plain SOAP HTTP (BasicHttpBinding) at PermissionService.Address. It registers the
 * program (machine id, process id, build date, application path) when it is created; a refused
 * registration ends the client, so nothing is granted without the service.
 */
using System;
using System.Diagnostics;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using Brimeto.Rw.Permission.Internal;

namespace Brimeto.Rw.Permission
{
    /// <summary>
    /// Every service call carries the machine id and process id that were sent with the
    /// registration in the constructor.
    /// </summary>
    public sealed class LivePermissionClient : IPermissionClient
    {
        /// <summary>
        /// The factory creates _service; Dispose closes both of them.
        /// </summary>
        private readonly ChannelFactory<IPermissionService> _factory;
        private readonly IPermissionService _service;
        private readonly Guid _machineId;
        /// <summary>
        /// The module ids that GetModules sends to the service.
        /// </summary>
        private readonly uint[] _modules;

        /// <exception cref="EndpointNotFoundException">No address is set, or nothing answers there.</exception>
        /// <exception cref="UnauthorizedAccessException">The service refused the registration.</exception>
        public LivePermissionClient(DateTimeOffset buildDateUtc, string appPath, string tmpPathToGenerateHwInfo, uint[] modules)
        {
            BuildDateUtc = buildDateUtc;
            // Checked before any channel exists, so this throw needs no clean-up.
            _modules = modules ?? throw new ArgumentNullException(nameof(modules));
            // The process object is disposed at once because only its id is kept.
            using (var process = Process.GetCurrentProcess())
            {
                PID = process.Id;
            }

            _machineId = MachineId();

            // A missing address throws before the factory is built, so there is nothing to
            // dispose.
            var address = PermissionService.Address
                ?? throw new EndpointNotFoundException("No permission service address is set (" + PermissionService.AddressSetting + ")");
            _factory = new ChannelFactory<IPermissionService>(new BasicHttpBinding(), new EndpointAddress(address));
            _service = _factory.CreateChannel();

            bool registered;
            try
            {
                // The build date goes out as UTC ticks (100 ns units since year 1). The same
                // register call also names a temporary path and the application path.
                registered = Call(() => _service.Register(_machineId, PID, buildDateUtc.UtcTicks, appPath, tmpPathToGenerateHwInfo));
            }
            catch
            {
                // Any failure, including InternalServerError from Call, closes the channel and
                // factory before the exception is rethrown unchanged.
                Dispose();
                throw;
            }

            // A plain false answer also releases the channel, then throws, so no half-registered
            // client is left behind.
            if (!registered)
            {
                Dispose();
                throw new UnauthorizedAccessException("The permission service refused the registration");
            }
        }

        public DateTimeOffset BuildDateUtc { get; }

        public int PID { get; }

        public AccessMode CheckAccess(uint moduleId)
        {
            var access = Call(() => _service.CheckAccess(_machineId, PID, moduleId));
            // A null reply counts as Denied.
            return access?.Mode ?? AccessMode.Denied;
        }

        public AccessMode CheckAccess(uint moduleId, Features features)
        {
            var access = Call(() => _service.CheckFeatureAccess(_machineId, PID, moduleId, features));
            return access?.Mode ?? AccessMode.Denied;
        }

        public ModuleInfo[] GetModules()
        {
            // A null reply becomes an empty array, so callers can iterate without a null check.
            return Call(() => _service.GetModules(_machineId, PID, _modules)) ?? new ModuleInfo[0];
        }

        public void Dispose()
        {
            // The proxy from CreateChannel implements ICommunicationObject. The channel is handled
            // before its factory.
            var channel = (ICommunicationObject)_service;
            foreach (var communicationObject in new[] { channel, _factory })
            {
                if (communicationObject == null)
                {
                    continue;
                }

                try
                {
                    // Only an opened object is closed politely; objects in any other state, such
                    // as Faulted, are aborted.
                    if (communicationObject.State == CommunicationState.Opened)
                    {
                        communicationObject.Close();
                    }
                    else
                    {
                        communicationObject.Abort();
                    }
                }
                catch (CommunicationException)
                {
                    communicationObject.Abort();
                }
                catch (TimeoutException)
                {
                    communicationObject.Abort();
                }
            }
        }

        /// <summary>
        /// Only service faults are wrapped. Connection errors such as EndpointNotFoundException or
        /// TimeoutException reach the caller as they are.
        /// </summary>
        private static T Call<T>(Func<T> call)
        {
            try
            {
                return call();
            }
            catch (FaultException ex)
            {
                throw new InternalServerError(ex.Message, ex);
            }
        }

        /// <summary>
        /// A fixed id per machine, derived from its name.
        /// </summary>
        private static Guid MachineId()
        {
            // MD5 gives 16 bytes, the length the Guid constructor needs. The same machine name
            // always gives the same id, and a different casing of the name gives a different one.
            using (var md5 = MD5.Create())
            {
                return new Guid(md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName)));
            }
        }
    }
}
