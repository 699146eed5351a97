/*
 * WCF contract of the permission service. Registration takes a machine id, process id, build-date
 * ticks, the application path and a temporary path for hardware info. Module listing and the
 * module or feature access checks are likewise keyed by machine id and process id.
 */
using System;
using System.ServiceModel;

namespace Brimeto.Rw.Permission.Internal
{
    [ServiceContract]
    interface IPermissionService
    {
        [OperationContract]
        bool Register(Guid machineId, int pid, long buildDateTicks, string appPath, string tmpPathToGenerateHwInfo);

        [OperationContract]
        ModuleInfo[] GetModules(Guid machineId, int pid, uint[] moduleIds);

        [OperationContract]
        Access CheckAccess(Guid machineId, int pid, uint moduleId);

        [OperationContract]
        Access CheckFeatureAccess(Guid machineId, int pid, uint moduleId, Features feature);
    }
}
