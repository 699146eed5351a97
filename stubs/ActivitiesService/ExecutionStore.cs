// Stand-in for the local Activities API: the executions and their continuous events, kept in
// memory. It also plays the upload activity: a "file ready" event (Update) checks and counts the
// announced file, a "copying completed" event (Completion) finishes the execution with its outputs
// and, where delete_files_after_upload is set, removes the upload folder.
using Brimeto.Callarel.Activities;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace ActivitiesService;

public sealed class ExecutionStore
{
    private readonly object _lock = new();
    private readonly Dictionary<string, Execution> _executions = new();
    private readonly Dictionary<string, List<ContinuousExecutionEvent>> _events = new();

    /// <summary>The server's own address; the Connect links of finished executions start with it.</summary>
    public Uri BaseUri { get; set; } = new("http://127.0.0.1/");

    public Execution Create(CreateExecutionRequest request, string windowsUserKey)
    {
        var now = Timestamp.FromDateTime(DateTime.UtcNow);
        var e = new Execution
        {
            Id = Guid.NewGuid().ToString(),
            ActivityId = request.ActivityId,
            ActivityVersion = request.ActivityVersion,
            IsContinuous = request.IsContinuous,
            Name = request.Name,
            Status = ExecutionStatus.Queued,
            CreationTime = now,
            StatusUpdatedOn = now,
            ExecuteOnBehalfOfWindowsUserKey = windowsUserKey,
            InputParameters = { request.InputParameters }
        };
        lock (_lock)
        {
            _executions[e.Id] = e;
            _events[e.Id] = new List<ContinuousExecutionEvent>();
            return e.Clone();
        }
    }

    public Execution Get(string id)
    {
        lock (_lock)
        {
            return Find(id).Clone();
        }
    }

    public Execution[] List()
    {
        lock (_lock)
        {
            return _executions.Values.OrderBy(e => e.CreationTime).Select(e => e.Clone()).ToArray();
        }
    }

    public void Delete(string id)
    {
        lock (_lock)
        {
            Find(id);
            _executions.Remove(id);
            _events.Remove(id);
        }
    }

    /// <summary>Changes an execution under the lock and returns a copy of the result.</summary>
    public Execution Update(string id, Action<Execution> change)
    {
        lock (_lock)
        {
            var e = Find(id);
            change(e);
            return e.Clone();
        }
    }

    public ContinuousExecutionEvent AddEvent(CreateContinuousExecutionEventRequest request)
    {
        lock (_lock)
        {
            var e = Find(request.ExecutionId);
            var ev = new ContinuousExecutionEvent
            {
                Id = Guid.NewGuid().ToString(),
                ExecutionId = e.Id,
                CreatedAt = Timestamp.FromDateTime(DateTime.UtcNow),
                Type = request.Type,
                EventParameters = { request.EventParameters }
            };
            _events[e.Id].Add(ev);
            Process(e, ev);
            return ev.Clone();
        }
    }

    public ContinuousExecutionEvent GetEvent(string executionId, string eventId, bool markProcessed = false)
    {
        lock (_lock)
        {
            Find(executionId);
            var ev = _events[executionId].FirstOrDefault(v => v.Id == eventId) ??
                     throw new RpcException(new Status(StatusCode.NotFound, "event " + eventId));
            ev.IsProcessed |= markProcessed;
            return ev.Clone();
        }
    }

    public ContinuousExecutionEvent[] ListEvents(string executionId, bool? isProcessed)
    {
        lock (_lock)
        {
            Find(executionId);
            return _events[executionId].Where(v => isProcessed is null || v.IsProcessed == isProcessed)
                .Select(v => v.Clone()).ToArray();
        }
    }

    private Execution Find(string id) =>
        _executions.TryGetValue(id, out var e) ? e : throw new RpcException(new Status(StatusCode.NotFound, "execution " + id));

    private void Process(Execution e, ContinuousExecutionEvent ev)
    {
        var now = Timestamp.FromDateTime(DateTime.UtcNow);
        if (ev.Type == ContinuousExecutionEventType.Update)
        {
            var file = ev.EventParameters.FirstOrDefault(p => p.ValueCase == Parameter.ValueOneofCase.StringValue)?.StringValue;
            if (file is null || !File.Exists(file))
            {
                SetStatus(e, ExecutionStatus.Failed, "file not found: " + file);
                return;
            }

            if (e.Status == ExecutionStatus.Queued)
            {
                e.StartTime = now;
                SetStatus(e, ExecutionStatus.Executing, "");
            }

            var files = _events[e.Id].Count(v => v.Type == ContinuousExecutionEventType.Update && v.IsProcessed) + 1;
            e.ProgressMessage = files + " file(s) uploaded";
            ev.IsProcessed = true;
            return;
        }

        var projectId = Input(e, "connect_project_id")?.StringValue ?? "";
        var pointCloudId = Guid.NewGuid().ToString();
        e.OutputParameters.Clear();
        e.OutputParameters.Add(new[]
        {
            new Parameter { Name = "point_cloud_id", StringValue = pointCloudId },
            // The stand-in knows no project names: the project is named by its id.
            new Parameter { Name = "connect_project_name", StringValue = projectId },
            new Parameter { Name = "view_in_connect_url", StringValue = new Uri(BaseUri, $"projects/{projectId}/pointclouds/{pointCloudId}").ToString() },
            new Parameter { Name = "ingestion_id", StringValue = Guid.NewGuid().ToString() }
        });
        var root = Input(e, "upload_data_root_directory")?.StringValue;
        if (Input(e, "delete_files_after_upload")?.BoolValue == true && Directory.Exists(root))
        {
            Directory.Delete(root, true);
        }

        e.Progress = 100;
        e.FinishTime = now;
        SetStatus(e, ExecutionStatus.Finished, "");
        ev.IsProcessed = true;
    }

    private static Parameter? Input(Execution e, string name) => e.InputParameters.FirstOrDefault(p => p.Name == name);

    private static void SetStatus(Execution e, ExecutionStatus status, string reason)
    {
        e.Status = status;
        e.StatusUpdateReason = reason;
        e.StatusUpdatedOn = Timestamp.FromDateTime(DateTime.UtcNow);
    }
}
