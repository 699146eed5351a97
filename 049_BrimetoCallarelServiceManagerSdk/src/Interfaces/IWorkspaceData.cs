/*
 * Total byte size and file list of a workspace, as returned by ValidateWorkspaceStorage.
 */
using System.Collections.Generic;

namespace Brimeto.Callarel.ServiceManager.Sdk.Interfaces;

public interface IWorkspaceData
{
    long Size { get; }
    IEnumerable<string> Files { get; }
}
