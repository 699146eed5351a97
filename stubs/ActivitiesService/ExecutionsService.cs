// Stand-in for the local Activities API: the twelve unary calls of activities.ExecutionsApi, bound
// by hand to the message types of part 007 (the repo holds the client side only). Each call needs
// a bearer token; any token is accepted. The calls are virtual: ASP.NET Core gRPC binds a call to
// a virtual method first declared by the type that binds it.
using Brimeto.Callarel.Activities;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Grpc.Core;

namespace ActivitiesService;

[BindServiceMethod(typeof(ExecutionsService), nameof(BindService))]
public class ExecutionsService(ExecutionStore store)
{
    private const string ServiceName = "activities.ExecutionsApi";

    public static void BindService(ServiceBinderBase binder, ExecutionsService? service)
    {
        Add<CreateExecutionRequest, Execution>(binder, nameof(CreateExecution), service is null ? null : service.CreateExecution);
        Add<GetExecutionRequest, Execution>(binder, nameof(GetExecution), service is null ? null : service.GetExecution);
        Add<ListExecutionsRequest, ListExecutionsResponse>(binder, nameof(ListExecutions), service is null ? null : service.ListExecutions);
        Add<DeleteExecutionRequest, Empty>(binder, nameof(DeleteExecution), service is null ? null : service.DeleteExecution);
        Add<UpdateExecutionProgressRequest, Execution>(binder, nameof(UpdateExecutionProgress), service is null ? null : service.UpdateExecutionProgress);
        Add<UpdateExecutionStatusRequest, Execution>(binder, nameof(UpdateExecutionStatus), service is null ? null : service.UpdateExecutionStatus);
        Add<UpdateExecutionOutputRequest, Execution>(binder, nameof(UpdateOutputParameters), service is null ? null : service.UpdateOutputParameters);
        Add<UpdateExecutionStateRequest, Execution>(binder, nameof(UpdateExecutionState), service is null ? null : service.UpdateExecutionState);
        Add<CreateContinuousExecutionEventRequest, ContinuousExecutionEvent>(binder, nameof(CreateContinuousExecutionEvent), service is null ? null : service.CreateContinuousExecutionEvent);
        Add<UpdateContinuousExecutionEventProcessedRequest, ContinuousExecutionEvent>(binder, nameof(UpdateContinuousExecutionEvent), service is null ? null : service.UpdateContinuousExecutionEvent);
        Add<GetContinuousExecutionEventRequest, ContinuousExecutionEvent>(binder, nameof(GetContinuousExecutionEvent), service is null ? null : service.GetContinuousExecutionEvent);
        Add<ListContinuousExecutionEventsRequest, ListContinuousExecutionEventsResponse>(binder, nameof(ListContinuousExecutionEvents), service is null ? null : service.ListContinuousExecutionEvents);
    }

    private static void Add<TRequest, TResponse>(ServiceBinderBase binder, string name, UnaryServerMethod<TRequest, TResponse>? handler)
        where TRequest : class, IMessage<TRequest>, new()
        where TResponse : class, IMessage<TResponse>, new()
    {
        binder.AddMethod(new Method<TRequest, TResponse>(MethodType.Unary, ServiceName, name, Marshaller<TRequest>(), Marshaller<TResponse>()), handler);
    }

    private static Marshaller<T> Marshaller<T>() where T : class, IMessage<T>, new()
    {
        var parser = new MessageParser<T>(() => new T());
        return Marshallers.Create(m => m.ToByteArray(), parser.ParseFrom);
    }

    private static void Authorize(ServerCallContext context)
    {
        if (!(context.RequestHeaders.GetValue("authorization") ?? "").StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
        {
            throw new RpcException(new Status(StatusCode.Unauthenticated, "bearer token required"));
        }
    }

    private Task<T> Run<T>(ServerCallContext context, Func<T> call)
    {
        Authorize(context);
        return Task.FromResult(call());
    }

    public virtual Task<Execution> CreateExecution(CreateExecutionRequest request, ServerCallContext context) =>
        Run(context, () => store.Create(request, context.RequestHeaders.GetValue("x-windows-user-key") ?? ""));

    public virtual Task<Execution> GetExecution(GetExecutionRequest request, ServerCallContext context) =>
        Run(context, () => store.Get(request.ExecutionId));

    public virtual Task<ListExecutionsResponse> ListExecutions(ListExecutionsRequest request, ServerCallContext context) =>
        Run(context, () => new ListExecutionsResponse { Executions = { store.List() } });

    public virtual Task<Empty> DeleteExecution(DeleteExecutionRequest request, ServerCallContext context) =>
        Run(context, () =>
        {
            store.Delete(request.ExecutionId);
            return new Empty();
        });

    public virtual Task<Execution> UpdateExecutionProgress(UpdateExecutionProgressRequest request, ServerCallContext context) =>
        Run(context, () => store.Update(request.ExecutionId, e =>
        {
            e.Progress = request.Progress;
            e.ProgressMessage = request.Message;
        }));

    public virtual Task<Execution> UpdateExecutionStatus(UpdateExecutionStatusRequest request, ServerCallContext context) =>
        Run(context, () => store.Update(request.ExecutionId, e =>
        {
            e.Status = request.Status;
            e.StatusUpdateReason = request.StatusUpdateReason;
            e.StatusUpdatedOn = Timestamp.FromDateTime(DateTime.UtcNow);
        }));

    public virtual Task<Execution> UpdateOutputParameters(UpdateExecutionOutputRequest request, ServerCallContext context) =>
        Run(context, () => store.Update(request.ExecutionId, e =>
        {
            e.OutputParameters.Clear();
            e.OutputParameters.Add(request.OutputParameters);
        }));

    public virtual Task<Execution> UpdateExecutionState(UpdateExecutionStateRequest request, ServerCallContext context) =>
        Run(context, () => store.Update(request.ExecutionId, e =>
        {
            e.StateParameters.Clear();
            e.StateParameters.Add(request.State);
        }));

    public virtual Task<ContinuousExecutionEvent> CreateContinuousExecutionEvent(CreateContinuousExecutionEventRequest request, ServerCallContext context) =>
        Run(context, () => store.AddEvent(request));

    public virtual Task<ContinuousExecutionEvent> UpdateContinuousExecutionEvent(UpdateContinuousExecutionEventProcessedRequest request, ServerCallContext context) =>
        Run(context, () => store.GetEvent(request.ExecutionId, request.EventId, markProcessed: true));

    public virtual Task<ContinuousExecutionEvent> GetContinuousExecutionEvent(GetContinuousExecutionEventRequest request, ServerCallContext context) =>
        Run(context, () => store.GetEvent(request.ExecutionId, request.EventId));

    public virtual Task<ListContinuousExecutionEventsResponse> ListContinuousExecutionEvents(ListContinuousExecutionEventsRequest request, ServerCallContext context) =>
        Run(context, () => new ListContinuousExecutionEventsResponse
        {
            Events = { store.ListEvents(request.ExecutionId, request.HasIsProcessed ? request.IsProcessed : null) }
        });
}
