/*
 * Protobuf-style enums for the activities service: event kinds for continuous executions,
 * execution lifecycle states and parameter value types. OriginalName ties each C# member to its
 * wire name.
 */
using Google.Protobuf.Reflection;

namespace Brimeto.Callarel.Activities;

public enum ContinuousExecutionEventType
{
    [OriginalName("Update")] Update = 0,
    [OriginalName("Completion")] Completion = 1,
}

public enum ExecutionStatus
{
    [OriginalName("Created")] Created = 0,
    [OriginalName("Queued")] Queued = 1,
    [OriginalName("Executing")] Executing = 2,
    [OriginalName("Failed")] Failed = 3,
    [OriginalName("Finished")] Finished = 4,
    [OriginalName("Cancelled")] Cancelled = 5,
    [OriginalName("Halted")] Halted = 6,
}

/// <summary>
/// ExecutionParameter declarations use these values, and BrimetoSeuratUploadRequest.ValidateSchema
/// rejects a schema whose parameter type differs.
/// </summary>
public enum ParameterType
{
    [OriginalName("STRING")] String = 0,
    [OriginalName("INT")] Int = 1,
    [OriginalName("DOUBLE")] Double = 2,
    [OriginalName("BOOL")] Bool = 3,
    [OriginalName("STRING_ARRAY")] StringArray = 4,
    [OriginalName("INT_ARRAY")] IntArray = 5,
    [OriginalName("DOUBLE_ARRAY")] DoubleArray = 6,
    [OriginalName("BOOL_ARRAY")] BoolArray = 7,
}
