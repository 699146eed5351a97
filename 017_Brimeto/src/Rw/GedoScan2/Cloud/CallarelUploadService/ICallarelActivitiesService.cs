/*
 * Contract for Seurat executions on the activities service: fetch the schema, create an execution
 * from an upload request, raise file-ready and copying-completed events, and list, update or
 * delete executions.
 */
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.RealityCapture;
using Brimeto.Callarel.Activities;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService;

public interface ICallarelActivitiesService
{
    bool EnsureInitialized();

    bool? IsInstalled { get; }

    bool? IsRunning { get; }

    ValueTask<ActivitySchema> GetSeuratActivitySchemaAsync();

    /// <summary>
    /// BrimetoSeuratUploadRequest converts implicitly to CreateExecutionRequest.
    /// </summary>
    ValueTask<Execution> CreateSeuratExecutionAsync(BrimetoSeuratUploadRequest request);

    ValueTask RaiseFileReadyForUploadEvent(Execution execution, string file);

    ValueTask RaiseCopyingCompletedEvent(Execution execution);

    void DeleteExecution(string id);

    IEnumerable<Execution> GetSeuratExecutions();

    ValueTask UpdateExecutionAsync(Execution execution);
}
