/*
 * Client side of licence checking. It reports the build date and process id, checks access to a
 * module with or without feature flags, and lists module info. Each check can throw the
 * communication or timeout exceptions listed on it. It is disposable, so callers should dispose it
 * when done.
 */
using System;

namespace Brimeto.Rw.Permission
{
    public interface IPermissionClient : IDisposable
    {
        /// <summary>
        /// Held as a DateTimeOffset, so comparisons with other instants are unaffected by the local
        /// time zone.
        /// </summary>
        DateTimeOffset BuildDateUtc { get; }

        int PID { get; }

        /// <exception cref="InternalServerError">Cannot be rectified.</exception>
        /// <exception cref="CommunicationObjectFaultedException">Service communication error (fatal).</exception>
        /// <exception cref="CommunicationException">Service communication error (retry-able).</exception>
        /// <exception cref="TimeoutException">Timeout during service communication.</exception>
        AccessMode CheckAccess(uint moduleId);

        /// <exception cref="InternalServerError">Cannot be rectified.</exception>
        /// <exception cref="CommunicationObjectFaultedException">Service communication error (fatal).</exception>
        /// <exception cref="CommunicationException">Service communication error (retry-able.</exception>
        /// <exception cref="TimeoutException">Timeout during service communication.</exception>
        AccessMode CheckAccess(uint moduleId, Features features);

        ModuleInfo[] GetModules();
    }
}
