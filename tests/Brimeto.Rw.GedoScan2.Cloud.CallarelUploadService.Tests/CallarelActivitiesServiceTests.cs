/*
 * Drives CallarelActivitiesService against an activities server that is started for each test
 * under a temporary ProgramData folder. One test takes an upload execution through its events and
 * reads the execution's state after each one. Another checks that a missing config makes the
 * service report itself not installed. A third checks schema validation of the request parameters.
 */
using System.Xml.Schema;
using ActivitiesService;
using Brimeto.Callarel.Activities;
using Brimeto.ID;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.RealityCapture;
using Xunit;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Tests;

/// <summary>
/// Upload executions through CallarelActivitiesService over gRPC-Web, against the activities
/// stand-in, which names its address in the config.json under %ProgramData%.
/// </summary>
public class CallarelActivitiesServiceTests : IAsyncLifetime
{
    private readonly string _programData = Path.Combine(Path.GetTempPath(), "ProgramData-" + Guid.NewGuid().ToString("N"));
    private ActivitiesServer _server = null!;

    public async Task InitializeAsync()
    {
        // ProgramData is redirected before the server starts, so the config.json it names goes
        // into the temporary folder that DisposeAsync deletes.
        Environment.SetEnvironmentVariable("ProgramData", _programData);
        _server = await ActivitiesServer.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await _server.DisposeAsync();
        Directory.Delete(_programData, true);
    }

    private static CallarelActivitiesService NewService() => new(new FixedTokenProvider("token"));

    /// <summary>
    /// Delete-after-upload is switched on, which is why the upload root must be gone once the
    /// execution finishes.
    /// </summary>
    private static BrimetoSeuratUploadRequest NewRequest(string root) =>
        new(brimetoConnectProjectId: "p-us", pointCloudName: "Scan 1", localStorage: root, coordinateSystemCsibBase64: null!,
            clientApplicationName: "tests", clientApplicationVersion: "1.0", isContinuousUpload: true, isDeletePointCloudData: true);

    [Fact]
    public async Task AnUploadExecutionFollowsItsEventsToCompletionAndIsDeleted()
    {
        var service = NewService();
        var request = NewRequest(Path.Combine(_programData, "upload"));
        // The point cloud folder is derived from the local storage root; the file in it holds 16
        // zero bytes.
        Directory.CreateDirectory(request.UploadDataPointCloudsDirectory);
        var file = Path.Combine(request.UploadDataPointCloudsDirectory, "scan.laz");
        File.WriteAllBytes(file, new byte[16]);

        // Initialization succeeds because the server's config.json is in place.
        Assert.True(service.EnsureInitialized());
        var execution = await service.CreateSeuratExecutionAsync(request);
        await service.RaiseFileReadyForUploadEvent(execution, file);
        // The execution list is read after each event: the execution is Executing once a file is
        // ready, and Finished with progress 100 once copying completes.
        var running = Assert.Single(service.GetSeuratExecutions());
        await service.RaiseCopyingCompletedEvent(execution);
        var finished = Assert.Single(service.GetSeuratExecutions());

        Assert.Equal(BrimetoSeuratUploadRequest.ActivityId, execution.ActivityId);
        // The object returned at creation reports Queued.
        Assert.Equal(ExecutionStatus.Queued, execution.Status);
        Assert.Equal("Scan 1", execution.InputParameters.Single(p => p.Name == BrimetoSeuratUploadRequest.Input.PointCloudName.Name).StringValue);
        Assert.Equal(ExecutionStatus.Executing, running.Status);
        Assert.Equal(ExecutionStatus.Finished, finished.Status);
        Assert.Equal(100, finished.Progress);
        Assert.Contains(finished.OutputParameters, p => p.Name == BrimetoSeuratUploadRequest.Output.ConnectUri.Name);
        Assert.False(Directory.Exists(request.UploadDataRootDirectory));

        // Deleting the execution by id empties the list again.
        service.DeleteExecution(execution.Id);

        Assert.Empty(service.GetSeuratExecutions());
    }

    [Fact]
    public void WithoutItsConfigFileTheServiceCountsAsNotInstalled()
    {
        // ProgramData is pointed at a folder without config.json before the service is created.
        Environment.SetEnvironmentVariable("ProgramData", Path.Combine(_programData, "empty"));
        var service = NewService();

        Assert.False(service.EnsureInitialized());
        Assert.False(service.IsInstalled);
    }

    [Fact]
    public void TheActivitySchemaMustMatchTheRequestParameters()
    {
        // Builds a schema that matches the request: five required and two optional inputs, and
        // four required and one optional output.
        var schema = new ActivitySchema { Id = BrimetoSeuratUploadRequest.ActivityId };
        foreach (var name in new[] { "connect_project_id", "publish_name", "upload_data_root_directory", "client_name", "client_version" })
        {
            schema.InputParameters.Add(new ParameterSchema(name, true, ParameterType.String));
        }
        schema.InputParameters.Add(new ParameterSchema("exported_laz_crs", false, ParameterType.String));
        schema.InputParameters.Add(new ParameterSchema("delete_files_after_upload", false, ParameterType.Bool));
        foreach (var name in new[] { "point_cloud_id", "connect_project_name", "view_in_connect_url", "ingestion_id" })
        {
            schema.OutputParameters.Add(new ParameterSchema(name, true, ParameterType.String));
        }
        schema.OutputParameters.Add(new ParameterSchema("uploaded_alignments", false, ParameterType.StringArray));

        BrimetoSeuratUploadRequest.ValidateSchema(schema);
        // Removing the first required input, connect_project_id, makes validation fail with
        // XmlSchemaException.
        schema.InputParameters.RemoveAt(0);
        Assert.Throws<XmlSchemaException>(() => BrimetoSeuratUploadRequest.ValidateSchema(schema));
    }
}
