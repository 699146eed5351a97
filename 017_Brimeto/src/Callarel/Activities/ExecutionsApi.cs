/*
 * Builds a typed gRPC client for the activities.ExecutionsApi service, which exposes twelve unary
 * calls for runs and their recurring events. The outer static class keeps its shared state in
 * static readonly fields: one marshaller per protobuf message type and one method descriptor per
 * call. Each descriptor pairs the service name and a call name with the marshallers for its
 * request and response types. The nested client turns a request, plus optional headers, deadline
 * and cancellation token, into CallOptions, then hands the descriptor, options and request to its
 * CallInvoker, either blocking or returning an awaitable call. Static field initializers run in
 * textual order, so the service name and marshallers are set before the descriptors that read them
 * are built.
 */
#pragma warning disable 0414, 1591, 8981
#region Designer generated code

using grpc = global::Grpc.Core;

namespace Brimeto.Callarel.Activities
{
  /// <summary>
  /// Holds no instance state. Everything here is static and built once when the type is first used,
  /// then shared by every client instance and every call on any channel, so the marshallers and
  /// descriptors must stay stateless and read-only.
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
  public static class ExecutionsApi
  {
    /// <summary>
    /// Each descriptor below joins this name with its call name to form the request path, for
    /// example "/activities.ExecutionsApi/CreateExecution". It must match the server's fully
    /// qualified service name exactly, since a single changed character makes every call below fail
    /// as unimplemented.
    /// </summary>
    static readonly string __ServiceName = "activities.ExecutionsApi";

    /// <summary>
    /// Every marshaller in this class uses this one serializer, whatever its message type. It picks
    /// between two paths: messages that can write into a buffer are streamed straight into the
    /// transport's buffer writer, and all others are first turned into a byte array.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static void __Helper_SerializeMessage(global::Google.Protobuf.IMessage message, grpc::SerializationContext context)
    {
      // The check is made for each message at runtime, unlike deserialization, which caches the
      // answer per type. A message that fails it takes the byte-array fallback below.
      if (message is global::Google.Protobuf.IBufferMessage)
      {
        // The payload length has to be declared before any bytes are written, so the transport can
        // size its frame. For a message whose CalculateSize is 0, such as Empty, an empty payload
        // is declared and nothing is written after it.
        context.SetPayloadLength(message.CalculateSize());
        // Writes the encoded message directly into the transport's buffer, so no intermediate byte
        // array is allocated for this path.
        global::Google.Protobuf.MessageExtensions.WriteTo(message, context.GetBufferWriter());
        // Complete with no argument marks the bytes already written through the buffer writer as
        // the whole payload. It must come after WriteTo, or the payload would end before the
        // message was written.
        context.Complete();
        // Returning here keeps the fallback below from completing the same context a second time.
        return;
      }
      // Fallback for messages without buffer support: the whole message is encoded into a new
      // array, which is handed over as the complete payload in one step.
      context.Complete(global::Google.Protobuf.MessageExtensions.ToByteArray(message));
    }

    /// <summary>
    /// Static fields of a generic class exist once per closed type, so each message type gets its
    /// own cached flag. The reflection check therefore runs once per message type rather than once
    /// per received message.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static class __Helper_MessageCache<T>
    {
      /// <summary>
      /// True when T implements IBufferMessage, which decides the parsing path used by the
      /// deserializer. Because it is computed once per T, it reflects the type's interfaces and not
      /// any single instance.
      /// </summary>
      public static readonly bool IsBufferMessage = global::System.Reflection.IntrospectionExtensions.GetTypeInfo(typeof(global::Google.Protobuf.IBufferMessage)).IsAssignableFrom(typeof(T));
    }

    /// <summary>
    /// Every marshaller uses this one deserializer, each passing in the parser for its own message
    /// type. The constraint means T must be a protobuf message that parses into itself, which holds
    /// for every type registered below.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static T __Helper_DeserializeMessage<T>(grpc::DeserializationContext context, global::Google.Protobuf.MessageParser<T> parser) where T : global::Google.Protobuf.IMessage<T>
    {
      // Reads the flag cached per T, so this branch costs no reflection for each incoming message.
      if (__Helper_MessageCache<T>.IsBufferMessage)
      {
        // Parses directly from the received segments without copying them into one array. Parse
        // errors from malformed data are thrown by the parser and end the call.
        return parser.ParseFrom(context.PayloadAsReadOnlySequence());
      }
      // Messages without buffer support need a contiguous array, so the payload is copied into a
      // new buffer before parsing.
      return parser.ParseFrom(context.PayloadAsNewBuffer());
    }

    /// <summary>
    /// Each marshaller pairs the shared serializer with a lambda that binds its own type's parser.
    /// A marshaller built with the wrong parser would still compile, but responses would be decoded
    /// as the wrong message.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.CreateExecutionRequest> __Marshaller_activities_CreateExecutionRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.CreateExecutionRequest.Parser));
    /// <summary>
    /// Execution is the response type shared by six calls: create, get, and the four update calls
    /// for progress, status, output and state. A change to its parser affects all of them.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.Execution> __Marshaller_activities_Execution = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.Execution.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.GetExecutionRequest> __Marshaller_activities_GetExecutionRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.GetExecutionRequest.Parser));
    /// <summary>
    /// The list request and its response each have their own marshaller, because a call's request
    /// and response usually travel as different message types.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.ListExecutionsRequest> __Marshaller_activities_ListExecutionsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.ListExecutionsRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.ListExecutionsResponse> __Marshaller_activities_ListExecutionsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.ListExecutionsResponse.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.DeleteExecutionRequest> __Marshaller_activities_DeleteExecutionRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.DeleteExecutionRequest.Parser));
    /// <summary>
    /// The well-known Empty message is the response of DeleteExecution only. Its size is 0, so a
    /// successful delete carries no payload back.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Google.Protobuf.WellKnownTypes.Empty> __Marshaller_google_protobuf_Empty = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Google.Protobuf.WellKnownTypes.Empty.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest> __Marshaller_activities_UpdateExecutionProgressRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest> __Marshaller_activities_UpdateExecutionStatusRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest.Parser));
    /// <summary>
    /// Used by the call named UpdateOutputParameters, whose name does not follow this request
    /// type's name. Matching goes by the descriptor fields, not by the names.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest> __Marshaller_activities_UpdateExecutionOutputRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest> __Marshaller_activities_UpdateExecutionStateRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest.Parser));
    /// <summary>
    /// Create, update and get calls for recurring events all answer with the same
    /// ContinuousExecutionEvent message, through the marshaller on the next line.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest> __Marshaller_activities_CreateContinuousExecutionEventRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> __Marshaller_activities_ContinuousExecutionEvent = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.ContinuousExecutionEvent.Parser));
    /// <summary>
    /// Request marshaller for the call sent as UpdateContinuousExecutionEvent. The request type
    /// name and the call name differ, so search for this type, not the call name, when tracing the
    /// call.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest> __Marshaller_activities_UpdateContinuousExecutionEventProcessedRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest> __Marshaller_activities_GetContinuousExecutionEventRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest.Parser));
    /// <summary>
    /// The two event list marshallers mirror the run list pair, with a request type and a separate
    /// response wrapper.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest> __Marshaller_activities_ListContinuousExecutionEventsRequest = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest.Parser));
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Marshaller<global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse> __Marshaller_activities_ListContinuousExecutionEventsResponse = grpc::Marshallers.Create(__Helper_SerializeMessage, context => __Helper_DeserializeMessage(context, global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse.Parser));

    /// <summary>
    /// Unary means exactly one request message and one response message per call. The fourth and
    /// fifth arguments fix which marshallers encode the request and decode the response, so they
    /// must match the generic types given to Method.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.CreateExecutionRequest, global::Brimeto.Callarel.Activities.Execution> __Method_CreateExecution = new grpc::Method<global::Brimeto.Callarel.Activities.CreateExecutionRequest, global::Brimeto.Callarel.Activities.Execution>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateExecution",
        __Marshaller_activities_CreateExecutionRequest,
        __Marshaller_activities_Execution);

    /// <summary>
    /// Sends the path "/activities.ExecutionsApi/GetExecution" and reuses the Execution marshaller
    /// for its answer.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.GetExecutionRequest, global::Brimeto.Callarel.Activities.Execution> __Method_GetExecution = new grpc::Method<global::Brimeto.Callarel.Activities.GetExecutionRequest, global::Brimeto.Callarel.Activities.Execution>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetExecution",
        __Marshaller_activities_GetExecutionRequest,
        __Marshaller_activities_Execution);

    /// <summary>
    /// The response is a wrapper message rather than a bare stream of runs, because the call is
    /// unary; every listed run arrives in that single reply.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.ListExecutionsRequest, global::Brimeto.Callarel.Activities.ListExecutionsResponse> __Method_ListExecutions = new grpc::Method<global::Brimeto.Callarel.Activities.ListExecutionsRequest, global::Brimeto.Callarel.Activities.ListExecutionsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListExecutions",
        __Marshaller_activities_ListExecutionsRequest,
        __Marshaller_activities_ListExecutionsResponse);

    /// <summary>
    /// The only call whose response is Empty. A caller learns that the delete succeeded from the
    /// call completing without an exception, not from any returned data.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.DeleteExecutionRequest, global::Google.Protobuf.WellKnownTypes.Empty> __Method_DeleteExecution = new grpc::Method<global::Brimeto.Callarel.Activities.DeleteExecutionRequest, global::Google.Protobuf.WellKnownTypes.Empty>(
        grpc::MethodType.Unary,
        __ServiceName,
        "DeleteExecution",
        __Marshaller_activities_DeleteExecutionRequest,
        __Marshaller_google_protobuf_Empty);

    /// <summary>
    /// The four update calls that follow each send their own request type but all decode the answer
    /// as Execution.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest, global::Brimeto.Callarel.Activities.Execution> __Method_UpdateExecutionProgress = new grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest, global::Brimeto.Callarel.Activities.Execution>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateExecutionProgress",
        __Marshaller_activities_UpdateExecutionProgressRequest,
        __Marshaller_activities_Execution);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest, global::Brimeto.Callarel.Activities.Execution> __Method_UpdateExecutionStatus = new grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest, global::Brimeto.Callarel.Activities.Execution>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateExecutionStatus",
        __Marshaller_activities_UpdateExecutionStatusRequest,
        __Marshaller_activities_Execution);

    /// <summary>
    /// The string "UpdateOutputParameters" goes on the wire and must match the server's method
    /// name, even though the request type is named UpdateExecutionOutputRequest.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest, global::Brimeto.Callarel.Activities.Execution> __Method_UpdateOutputParameters = new grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest, global::Brimeto.Callarel.Activities.Execution>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateOutputParameters",
        __Marshaller_activities_UpdateExecutionOutputRequest,
        __Marshaller_activities_Execution);

    /// <summary>
    /// Last of the four run update calls. Its response is decoded as Execution like the other
    /// three.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest, global::Brimeto.Callarel.Activities.Execution> __Method_UpdateExecutionState = new grpc::Method<global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest, global::Brimeto.Callarel.Activities.Execution>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateExecutionState",
        __Marshaller_activities_UpdateExecutionStateRequest,
        __Marshaller_activities_Execution);

    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest, global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> __Method_CreateContinuousExecutionEvent = new grpc::Method<global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest, global::Brimeto.Callarel.Activities.ContinuousExecutionEvent>(
        grpc::MethodType.Unary,
        __ServiceName,
        "CreateContinuousExecutionEvent",
        __Marshaller_activities_CreateContinuousExecutionEventRequest,
        __Marshaller_activities_ContinuousExecutionEvent);

    /// <summary>
    /// The wire name is UpdateContinuousExecutionEvent while the request type is
    /// UpdateContinuousExecutionEventProcessedRequest, and the client methods below use the wire
    /// name.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest, global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> __Method_UpdateContinuousExecutionEvent = new grpc::Method<global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest, global::Brimeto.Callarel.Activities.ContinuousExecutionEvent>(
        grpc::MethodType.Unary,
        __ServiceName,
        "UpdateContinuousExecutionEvent",
        __Marshaller_activities_UpdateContinuousExecutionEventProcessedRequest,
        __Marshaller_activities_ContinuousExecutionEvent);

    /// <summary>
    /// Fetches one event, sending the get request type and decoding the answer as
    /// ContinuousExecutionEvent.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest, global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> __Method_GetContinuousExecutionEvent = new grpc::Method<global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest, global::Brimeto.Callarel.Activities.ContinuousExecutionEvent>(
        grpc::MethodType.Unary,
        __ServiceName,
        "GetContinuousExecutionEvent",
        __Marshaller_activities_GetContinuousExecutionEventRequest,
        __Marshaller_activities_ContinuousExecutionEvent);

    /// <summary>
    /// Last descriptor; like all the others here it is unary, so this file contains no streaming
    /// calls.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
    static readonly grpc::Method<global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest, global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse> __Method_ListContinuousExecutionEvents = new grpc::Method<global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest, global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse>(
        grpc::MethodType.Unary,
        __ServiceName,
        "ListContinuousExecutionEvents",
        __Marshaller_activities_ListContinuousExecutionEventsRequest,
        __Marshaller_activities_ListContinuousExecutionEventsResponse);

    /// <summary>Service descriptor</summary>
    public static global::Google.Protobuf.Reflection.ServiceDescriptor Descriptor
    {
      // Takes the first service in the file descriptor from the reflection class. The index
      // assumes this service is declared first in that file, and adding a service before it would
      // shift the result.
      get { return global::Brimeto.Callarel.Activities.ExecutionsReflection.Descriptor.Services[0]; }
    }

    /// <summary>Client for ExecutionsApi</summary>
    public class ExecutionsApiClient : grpc::ClientBase<ExecutionsApiClient>
    {
      /// <summary>Creates a new client for ExecutionsApi</summary>
      /// <param name="channel">The channel to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public ExecutionsApiClient(grpc::ChannelBase channel) : base(channel)
      {
      }
      /// <summary>Creates a new client for ExecutionsApi that uses a custom <c>CallInvoker</c>.</summary>
      /// <param name="callInvoker">The callInvoker to use to make remote calls.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public ExecutionsApiClient(grpc::CallInvoker callInvoker) : base(callInvoker)
      {
      }
      /// <summary>Protected parameterless constructor to allow creation of test doubles.</summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected ExecutionsApiClient() : base()
      {
      }
      /// <summary>Protected constructor to allow creation of configured clients.</summary>
      /// <param name="configuration">The client configuration.</param>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected ExecutionsApiClient(ClientBaseConfiguration configuration) : base(configuration)
      {
      }

      /// <summary>
      /// Every call has four overloads. The two that take headers, a deadline and a token build
      /// CallOptions and delegate, so a null deadline means none is set and the default token means
      /// no cancellation.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution CreateExecution(global::Brimeto.Callarel.Activities.CreateExecutionRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        // Delegates through a virtual overload, so a test double that overrides only the
        // CallOptions version also intercepts calls made through this convenience version.
        return CreateExecution(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution CreateExecution(global::Brimeto.Callarel.Activities.CreateExecutionRequest request, grpc::CallOptions options)
      {
        // Blocks the calling thread until the response arrives or the call fails. A non-OK status
        // is thrown as an RpcException instead of being returned. The null argument is the host,
        // meaning the channel's default target is used.
        return CallInvoker.BlockingUnaryCall(__Method_CreateExecution, null, options, request);
      }
      /// <summary>
      /// Returns at once with an AsyncUnaryCall. Awaiting it gives the created Execution, and the
      /// call also exposes response headers and status.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> CreateExecutionAsync(global::Brimeto.Callarel.Activities.CreateExecutionRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CreateExecutionAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> CreateExecutionAsync(global::Brimeto.Callarel.Activities.CreateExecutionRequest request, grpc::CallOptions options)
      {
        // The call starts as soon as this returns, and a failure surfaces only when the result is
        // awaited. Disposing the returned object before it completes cancels the call.
        return CallInvoker.AsyncUnaryCall(__Method_CreateExecution, null, options, request);
      }
      /// <summary>
      /// Fetches one run. It uses the same two-step delegation as the create overloads above, so
      /// overriding the CallOptions overload covers both.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution GetExecution(global::Brimeto.Callarel.Activities.GetExecutionRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetExecution(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution GetExecution(global::Brimeto.Callarel.Activities.GetExecutionRequest request, grpc::CallOptions options)
      {
        // Blocking variant. Errors from the server, such as a missing run, arrive as an
        // RpcException carrying the server's status code.
        return CallInvoker.BlockingUnaryCall(__Method_GetExecution, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> GetExecutionAsync(global::Brimeto.Callarel.Activities.GetExecutionRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetExecutionAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> GetExecutionAsync(global::Brimeto.Callarel.Activities.GetExecutionRequest request, grpc::CallOptions options)
      {
        // Non-blocking variant of GetExecution that uses the same descriptor as the blocking one.
        return CallInvoker.AsyncUnaryCall(__Method_GetExecution, null, options, request);
      }
      /// <summary>
      /// Returns the whole ListExecutionsResponse wrapper, so any paging or filter fields must be
      /// read from or set on the request and response messages themselves.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ListExecutionsResponse ListExecutions(global::Brimeto.Callarel.Activities.ListExecutionsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListExecutions(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ListExecutionsResponse ListExecutions(global::Brimeto.Callarel.Activities.ListExecutionsRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread for the whole list reply.
        return CallInvoker.BlockingUnaryCall(__Method_ListExecutions, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ListExecutionsResponse> ListExecutionsAsync(global::Brimeto.Callarel.Activities.ListExecutionsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListExecutionsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ListExecutionsResponse> ListExecutionsAsync(global::Brimeto.Callarel.Activities.ListExecutionsRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_ListExecutions, null, options, request);
      }
      /// <summary>
      /// The blocking variant returns Empty, so its result carries no data about the deleted run.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty DeleteExecution(global::Brimeto.Callarel.Activities.DeleteExecutionRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return DeleteExecution(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Google.Protobuf.WellKnownTypes.Empty DeleteExecution(global::Brimeto.Callarel.Activities.DeleteExecutionRequest request, grpc::CallOptions options)
      {
        // Completes normally only on an OK status; any other outcome is thrown as an exception.
        return CallInvoker.BlockingUnaryCall(__Method_DeleteExecution, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> DeleteExecutionAsync(global::Brimeto.Callarel.Activities.DeleteExecutionRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return DeleteExecutionAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Google.Protobuf.WellKnownTypes.Empty> DeleteExecutionAsync(global::Brimeto.Callarel.Activities.DeleteExecutionRequest request, grpc::CallOptions options)
      {
        // Awaiting the returned call yields Empty, or throws if the server rejected the delete.
        return CallInvoker.AsyncUnaryCall(__Method_DeleteExecution, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateExecutionProgress(global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateExecutionProgress(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateExecutionProgress(global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest request, grpc::CallOptions options)
      {
        // Blocking form of the progress update. A caller that reports progress often can use the
        // async form instead, so its own thread does not wait on each reply.
        return CallInvoker.BlockingUnaryCall(__Method_UpdateExecutionProgress, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateExecutionProgressAsync(global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateExecutionProgressAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateExecutionProgressAsync(global::Brimeto.Callarel.Activities.UpdateExecutionProgressRequest request, grpc::CallOptions options)
      {
        // Non-blocking form of the progress update, driven by the same descriptor as the blocking
        // one.
        return CallInvoker.AsyncUnaryCall(__Method_UpdateExecutionProgress, null, options, request);
      }
      /// <summary>
      /// Sends a status update for a run and receives the run back as Execution.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateExecutionStatus(global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateExecutionStatus(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateExecutionStatus(global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread for the status update's reply.
        return CallInvoker.BlockingUnaryCall(__Method_UpdateExecutionStatus, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateExecutionStatusAsync(global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateExecutionStatusAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateExecutionStatusAsync(global::Brimeto.Callarel.Activities.UpdateExecutionStatusRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_UpdateExecutionStatus, null, options, request);
      }
      /// <summary>
      /// Client method named after the wire call UpdateOutputParameters, while its request type is
      /// UpdateExecutionOutputRequest.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateOutputParameters(global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateOutputParameters(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateOutputParameters(global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread for the reply to the output update.
        return CallInvoker.BlockingUnaryCall(__Method_UpdateOutputParameters, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateOutputParametersAsync(global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateOutputParametersAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateOutputParametersAsync(global::Brimeto.Callarel.Activities.UpdateExecutionOutputRequest request, grpc::CallOptions options)
      {
        // Non-blocking form of the output update, sent under the path
        // "/activities.ExecutionsApi/UpdateOutputParameters".
        return CallInvoker.AsyncUnaryCall(__Method_UpdateOutputParameters, null, options, request);
      }
      /// <summary>
      /// Sends a state update and, like the other three update calls, returns Execution.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateExecutionState(global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateExecutionState(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.Execution UpdateExecutionState(global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread for the reply to the state update.
        return CallInvoker.BlockingUnaryCall(__Method_UpdateExecutionState, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateExecutionStateAsync(global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateExecutionStateAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.Execution> UpdateExecutionStateAsync(global::Brimeto.Callarel.Activities.UpdateExecutionStateRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_UpdateExecutionState, null, options, request);
      }
      /// <summary>
      /// Creates a recurring event and returns it as ContinuousExecutionEvent.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ContinuousExecutionEvent CreateContinuousExecutionEvent(global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CreateContinuousExecutionEvent(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ContinuousExecutionEvent CreateContinuousExecutionEvent(global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread until the new event comes back or the call fails.
        return CallInvoker.BlockingUnaryCall(__Method_CreateContinuousExecutionEvent, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> CreateContinuousExecutionEventAsync(global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return CreateContinuousExecutionEventAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> CreateContinuousExecutionEventAsync(global::Brimeto.Callarel.Activities.CreateContinuousExecutionEventRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_CreateContinuousExecutionEvent, null, options, request);
      }
      /// <summary>
      /// Takes the ...ProcessedRequest message, which is the request type sent by the call named
      /// UpdateContinuousExecutionEvent.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ContinuousExecutionEvent UpdateContinuousExecutionEvent(global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateContinuousExecutionEvent(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ContinuousExecutionEvent UpdateContinuousExecutionEvent(global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread for the updated event.
        return CallInvoker.BlockingUnaryCall(__Method_UpdateContinuousExecutionEvent, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> UpdateContinuousExecutionEventAsync(global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return UpdateContinuousExecutionEventAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> UpdateContinuousExecutionEventAsync(global::Brimeto.Callarel.Activities.UpdateContinuousExecutionEventProcessedRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_UpdateContinuousExecutionEvent, null, options, request);
      }
      /// <summary>
      /// Fetches one recurring event and returns it as ContinuousExecutionEvent.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ContinuousExecutionEvent GetContinuousExecutionEvent(global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetContinuousExecutionEvent(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ContinuousExecutionEvent GetContinuousExecutionEvent(global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread for the event, throwing an RpcException on any status other
        // than OK.
        return CallInvoker.BlockingUnaryCall(__Method_GetContinuousExecutionEvent, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> GetContinuousExecutionEventAsync(global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return GetContinuousExecutionEventAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ContinuousExecutionEvent> GetContinuousExecutionEventAsync(global::Brimeto.Callarel.Activities.GetContinuousExecutionEventRequest request, grpc::CallOptions options)
      {
        return CallInvoker.AsyncUnaryCall(__Method_GetContinuousExecutionEvent, null, options, request);
      }
      /// <summary>
      /// Lists recurring events in one unary reply wrapped in
      /// ListContinuousExecutionEventsResponse.
      /// </summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse ListContinuousExecutionEvents(global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListContinuousExecutionEvents(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse ListContinuousExecutionEvents(global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest request, grpc::CallOptions options)
      {
        // Waits on the calling thread for the whole event list reply.
        return CallInvoker.BlockingUnaryCall(__Method_ListContinuousExecutionEvents, null, options, request);
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse> ListContinuousExecutionEventsAsync(global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest request, grpc::Metadata headers = null, global::System.DateTime? deadline = null, global::System.Threading.CancellationToken cancellationToken = default(global::System.Threading.CancellationToken))
      {
        return ListContinuousExecutionEventsAsync(request, new grpc::CallOptions(headers, deadline, cancellationToken));
      }
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      public virtual grpc::AsyncUnaryCall<global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsResponse> ListContinuousExecutionEventsAsync(global::Brimeto.Callarel.Activities.ListContinuousExecutionEventsRequest request, grpc::CallOptions options)
      {
        // Last async call. Like every call in this client it passes a null host, so it always uses
        // the channel's default target.
        return CallInvoker.AsyncUnaryCall(__Method_ListContinuousExecutionEvents, null, options, request);
      }
      /// <summary>Creates a new instance of client from given <c>ClientBaseConfiguration</c>.</summary>
      [global::System.CodeDom.Compiler.GeneratedCodeAttribute("grpc_csharp_plugin", null)]
      protected override ExecutionsApiClient NewInstance(ClientBaseConfiguration configuration)
      {
        // ClientBase calls this when it needs a copy of the client with a changed configuration,
        // for example through WithHost. Returning this subclass keeps the typed methods on the
        // copy, and a further subclass must override it again so its copies are not built as the
        // base client.
        return new ExecutionsApiClient(configuration);
      }
    }

  }
}
#endregion
