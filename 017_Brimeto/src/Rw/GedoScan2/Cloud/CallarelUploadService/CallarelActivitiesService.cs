// The upload service over the local Activities API (gRPC-Web): finds the API through its
// config.json, creates and lists the upload executions, raises their continuous events and
// deletes them. Written from the callers of ICallarelActivitiesService.
using Brimeto.Callarel.Activities;
using Brimeto.ID;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.Internal;
using Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService.RealityCapture;
using Grpc.Core;

namespace Brimeto.Rw.GedoScan2.Cloud.CallarelUploadService;

/// <summary>
/// Holds one client that is created lazily. EnsureInitialized must have returned true before any
/// other call; until then Client throws InvalidOperationException.
/// </summary>
public sealed class CallarelActivitiesService : ICallarelActivitiesService
{
    /// <summary>The event parameter that names the file a "file ready" event announces.</summary>
    public const string FilePathEventParameter = "file_path";

    private readonly ITokenProvider _tokenProvider;
    /// <summary>
    /// Serializes EnsureInitialized, so concurrent callers read the config and probe the service
    /// only once.
    /// </summary>
    private readonly object _lock = new();
    /// <summary>
    /// Stays null until a probe call has succeeded.
    /// </summary>
    private ExecutionsApi.ExecutionsApiClient? _client;

    public CallarelActivitiesService(ITokenProvider tokenProvider)
    {
        _tokenProvider = tokenProvider ?? throw new ArgumentNullException(nameof(tokenProvider));
    }


    /// <summary>
    /// Null until EnsureInitialized has read the config. False when the config file was not found.
    /// </summary>
    public bool? IsInstalled { get; private set; }

    /// <summary>
    /// Null until a probe has run, and it stays null when the config was missing.
    /// </summary>
    public bool? IsRunning { get; private set; }

    private ExecutionsApi.ExecutionsApiClient Client
        => _client ?? throw new InvalidOperationException("not initialized");


    /// <summary>
    /// After one success, later calls return true at once. A failed attempt leaves _client null, so
    /// the next call repeats the config read and the probe.
    /// </summary>
    public bool EnsureInitialized()
    {
        lock (_lock)
        {
            if (_client is not null)
            {
                return true;
            }

            Uri url;
            try
            {
                // Only FileNotFoundException counts as "not installed"; any other exception from
                // reading the config propagates to the caller.
                url = CallarelActivitiesConfig.ReadServiceUrl();
                IsInstalled = true;
            }
            catch (FileNotFoundException)
            {
                IsInstalled = false;
                return false;
            }

            var client = new ExecutionsApi.ExecutionsApiClient(GrpcChannelTools.CreateChannel(url, _tokenProvider));
            try
            {
                // A ListExecutions call serves as the liveness probe. An RpcException means the
                // service is not reachable, and the new client is discarded.
                client.ListExecutions(new ListExecutionsRequest());
                IsRunning = true;
            }
            catch (RpcException)
            {
                IsRunning = false;
                return false;
            }

            // Stored only after the probe succeeds, so callers never get a client that has not
            // been checked.
            _client = client;
            return true;
        }
    }


    /// <summary>
    /// Always throws NotSupportedException.
    /// </summary>
    public ValueTask<ActivitySchema> GetSeuratActivitySchemaAsync()
    {
        // The service description (activities.ExecutionsApi) holds no call that returns a schema.
        throw new NotSupportedException("The activities API offers no activity schema call.");
    }


    public async ValueTask<Execution> CreateSeuratExecutionAsync(BrimetoSeuratUploadRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        // A null request throws before any call is made.
        return await Client.CreateExecutionAsync(request);
    }


    public async ValueTask RaiseFileReadyForUploadEvent(Execution execution, string file)
    {
        // Sends an Update event carrying the file name in the file_path parameter.
        await Client.CreateContinuousExecutionEventAsync(new CreateContinuousExecutionEventRequest
        {
            ExecutionId = execution.Id,
            Type = ContinuousExecutionEventType.Update,
            EventParameters = { new Parameter { Name = FilePathEventParameter, StringValue = file } }
        });
    }


    public async ValueTask RaiseCopyingCompletedEvent(Execution execution)
    {
        // Sends a Completion event with no parameters.
        await Client.CreateContinuousExecutionEventAsync(new CreateContinuousExecutionEventRequest
        {
            ExecutionId = execution.Id,
            Type = ContinuousExecutionEventType.Completion
        });
    }


    public void DeleteExecution(string id)
    {
        Client.DeleteExecution(new DeleteExecutionRequest { ExecutionId = id });
    }


    public IEnumerable<Execution> GetSeuratExecutions()
    {
        // Fetches every execution, then keeps only the Seurat upload activity. ToArray returns a
        // snapshot that is filtered once.
        return Client.ListExecutions(new ListExecutionsRequest()).Executions
            .Where(e => e.ActivityId == BrimetoSeuratUploadRequest.ActivityId)
            .ToArray();
    }


    public async ValueTask UpdateExecutionAsync(Execution execution)
    {
        // Progress, status and output are sent as three separate calls in this order, each awaited
        // before the next. If one throws, the later ones are not sent and the earlier updates
        // remain applied.
        await Client.UpdateExecutionProgressAsync(new UpdateExecutionProgressRequest
        {
            ExecutionId = execution.Id, Progress = execution.Progress, Message = execution.ProgressMessage
        });
        await Client.UpdateExecutionStatusAsync(new UpdateExecutionStatusRequest
        {
            ExecutionId = execution.Id, Status = execution.Status, StatusUpdateReason = execution.StatusUpdateReason
        });
        await Client.UpdateOutputParametersAsync(new UpdateExecutionOutputRequest
        {
            ExecutionId = execution.Id, OutputParameters = { execution.OutputParameters }
        });
    }
}
