/*
 * Builds, once per process, the protobuf descriptor for the run and event messages and their two
 * enums, so that Execution and ContinuousExecutionEvent can be parsed, serialized and inspected
 * through protobuf reflection. The static constructor decodes an embedded Base64 descriptor and
 * links it to the Timestamp and Parameter descriptors it depends on. It then binds each enum and
 * message in it to its CLR type, parser and property names. The enums below fix the numbers
 * carried on the wire for a run's status and for the kind of event sent to a continuous run.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Brimeto.Callarel.Activities {

  /// <summary>
  /// Holds one descriptor and no other state, and all of its work happens in the static constructor
  /// before Descriptor is first read.
  /// </summary>
  public static class ExecutionReflection {

    #region Descriptor
    /// <summary>
    /// The runtime runs the static constructor before this getter's first use. If that constructor
    /// threw, every later access throws TypeInitializationException instead of returning null.
    /// </summary>
    public static pbr::FileDescriptor Descriptor {
      get { return descriptor; }
    }
    /// <summary>
    /// Written once in the static constructor and only read after that.
    /// </summary>
    private static pbr::FileDescriptor descriptor;

    /// <summary>
    /// Runs once, on first use of the type, and the runtime holds back concurrent first readers
    /// until it has finished, so they all see the completed descriptor.
    /// </summary>
    static ExecutionReflection() {
      // The chunks are joined and decoded into the serialized descriptor bytes. A malformed chunk
      // makes FromBase64String throw FormatException, which callers see as
      // TypeInitializationException.
      byte[] descriptorData = global::System.Convert.FromBase64String(
          string.Concat(
            "Cg9leGVjdXRpb24ucHJvdG8SCmFjdGl2aXRpZXMaH2dvb2dsZS9wcm90b2J1",
            "Zi90aW1lc3RhbXAucHJvdG8aD3BhcmFtZXRlci5wcm90byKOBQoJRXhlY3V0",
            "aW9uEgoKAmlkGAEgASgJEhMKC2FjdGl2aXR5X2lkGAIgASgJEhgKEGFjdGl2",
            "aXR5X3ZlcnNpb24YAyABKAUSKwoGc3RhdHVzGAQgASgOMhsuYWN0aXZpdGll",
            "cy5FeGVjdXRpb25TdGF0dXMSEAoIcHJvZ3Jlc3MYBSABKAUSGAoQcHJvZ3Jl",
            "c3NfbWVzc2FnZRgGIAEoCRIxCg1jcmVhdGlvbl90aW1lGAcgASgLMhouZ29v",
            "Z2xlLnByb3RvYnVmLlRpbWVzdGFtcBI1ChFzdGF0dXNfdXBkYXRlZF9vbhgI",
            "IAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASLgoKc3RhcnRfdGlt",
            "ZRgJIAEoCzIaLmdvb2dsZS5wcm90b2J1Zi5UaW1lc3RhbXASLwoLZmluaXNo",
            "X3RpbWUYCiABKAsyGi5nb29nbGUucHJvdG9idWYuVGltZXN0YW1wEhwKFHN0",
            "YXR1c191cGRhdGVfcmVhc29uGAsgASgJEhUKDWlzX2NvbnRpbnVvdXMYDCAB",
            "KAgSLwoQaW5wdXRfcGFyYW1ldGVycxgNIAMoCzIVLmFjdGl2aXRpZXMuUGFy",
            "YW1ldGVyEjAKEW91dHB1dF9wYXJhbWV0ZXJzGA4gAygLMhUuYWN0aXZpdGll",
            "cy5QYXJhbWV0ZXISLwoQc3RhdGVfcGFyYW1ldGVycxgPIAMoCzIVLmFjdGl2",
            "aXRpZXMuUGFyYW1ldGVyEhwKFGV4ZWN1dGVfb25fYmVoYWxmX29mGBAgASgJ",
            "EgwKBG5hbWUYESABKAkSLQolZXhlY3V0ZV9vbl9iZWhhbGZfb2Zfd2luZG93",
            "c191c2VyX2tleRgSIAEoCSLrAQoYQ29udGludW91c0V4ZWN1dGlvbkV2ZW50",
            "EgoKAmlkGAEgASgJEhQKDGV4ZWN1dGlvbl9pZBgCIAEoCRIuCgpjcmVhdGVk",
            "X2F0GAMgASgLMhouZ29vZ2xlLnByb3RvYnVmLlRpbWVzdGFtcBIvChBldmVu",
            "dF9wYXJhbWV0ZXJzGAQgAygLMhUuYWN0aXZpdGllcy5QYXJhbWV0ZXISFAoM",
            "aXNfcHJvY2Vzc2VkGAUgASgIEjYKBHR5cGUYBiABKA4yKC5hY3Rpdml0aWVz",
            "LkNvbnRpbnVvdXNFeGVjdXRpb25FdmVudFR5cGUqbgoPRXhlY3V0aW9uU3Rh",
            "dHVzEgsKB0NyZWF0ZWQQABIKCgZRdWV1ZWQQARINCglFeGVjdXRpbmcQAhIK",
            "CgZGYWlsZWQQAxIMCghGaW5pc2hlZBAEEg0KCUNhbmNlbGxlZBAFEgoKBkhh",
            "bHRlZBAGKjoKHENvbnRpbnVvdXNFeGVjdXRpb25FdmVudFR5cGUSCgoGVXBk",
            "YXRlEAASDgoKQ29tcGxldGlvbhABQhmqAhZUcmltYmxlLlNjcy5BY3Rpdml0",
            "aWVzYgZwcm90bzM="));
      // FromGeneratedCode parses the bytes and resolves their imports against this dependency
      // list, so the list must contain every file the bytes refer to; reading
      // ParameterReflection.Descriptor here runs that type's own static constructor first. The
      // enum array and the message entries must follow the order in which those types appear in
      // the bytes, and each property-name array must follow field declaration order. The null
      // after the enums means no file-level extensions, and the four nulls per message mean no
      // oneofs, nested enums, extensions or nested messages.
      descriptor = pbr::FileDescriptor.FromGeneratedCode(descriptorData,
          new pbr::FileDescriptor[] { global::Google.Protobuf.WellKnownTypes.TimestampReflection.Descriptor, global::Brimeto.Callarel.Activities.ParameterReflection.Descriptor, },
          new pbr::GeneratedClrTypeInfo(new[] {typeof(global::Brimeto.Callarel.Activities.ExecutionStatus), typeof(global::Brimeto.Callarel.Activities.ContinuousExecutionEventType), }, null, new pbr::GeneratedClrTypeInfo[] {
            new pbr::GeneratedClrTypeInfo(typeof(global::Brimeto.Callarel.Activities.Execution), global::Brimeto.Callarel.Activities.Execution.Parser, new[]{ "Id", "ActivityId", "ActivityVersion", "Status", "Progress", "ProgressMessage", "CreationTime", "StatusUpdatedOn", "StartTime", "FinishTime", "StatusUpdateReason", "IsContinuous", "InputParameters", "OutputParameters", "StateParameters", "ExecuteOnBehalfOf", "Name", "ExecuteOnBehalfOfWindowsUserKey" }, null, null, null, null),
            new pbr::GeneratedClrTypeInfo(typeof(global::Brimeto.Callarel.Activities.ContinuousExecutionEvent), global::Brimeto.Callarel.Activities.ContinuousExecutionEvent.Parser, new[]{ "Id", "ExecutionId", "CreatedAt", "EventParameters", "IsProcessed", "Type" }, null, null, null, null)
          }));
    }
    #endregion

  }
#region Messages
/// <summary>
/// ExecutionStatus defines the current state of this ActivityTypeExecution.
/// </summary>
public enum ExecutionStatus {
  /// <summary>
  /// Created means this activity has been created, but is not executing yet.
  /// Your activity implementations should not return a Created status.
  /// </summary>
  [pbr::OriginalName("Created")] Created = 0,
  /// <summary>
  /// Queued means this activity is in the queue to be executed by an ActivityTypeExecutor.
  /// Your activity implementations should not return a Queued status.
  /// </summary>
  [pbr::OriginalName("Queued")] Queued = 1,
  /// <summary>
  /// Executing means this activity is currently being executed by an ActivityTypeExecutor.
  /// </summary>
  [pbr::OriginalName("Executing")] Executing = 2,
  /// <summary>
  /// Failed means this activity failed for some reason and cannot complete.
  /// The reason will reside in the status_update_reason field
  /// </summary>
  [pbr::OriginalName("Failed")] Failed = 3,
  /// <summary>
  /// Faished means that the activity is complete. It returns to idle, and is waiting to execute again.
  /// </summary>
  [pbr::OriginalName("Finished")] Finished = 4,
  /// <summary>
  /// Cancelled means that execution was cancelled either by the activty, or by the user through UI or API
  /// </summary>
  [pbr::OriginalName("Cancelled")] Cancelled = 5,
  /// <summary>
  /// Halted is a special status used by continuous activities only.  It means the activity is no longer
  /// running but should not be restarted without user input.
  /// </summary>
  [pbr::OriginalName("Halted")] Halted = 6,
  /// <summary>Same-value names used by the upload UI (035).</summary>
  [pbr::OriginalName("Waiting", PreferredAlias = false)] Waiting = Created,
  [pbr::OriginalName("Scheduled", PreferredAlias = false)] Scheduled = Queued,
  [pbr::OriginalName("InProgress", PreferredAlias = false)] InProgress = Executing,
  [pbr::OriginalName("Fail", PreferredAlias = false)] Fail = Failed,
  [pbr::OriginalName("Complete", PreferredAlias = false)] Complete = Finished,
  [pbr::OriginalName("Canceled", PreferredAlias = false)] Canceled = Cancelled,
}

/// <summary>
/// Continuous execution are monitored for certain events like:
/// Newly imported files
/// New DC fields
/// New Job messages
/// The type of event that is passed to the execution
/// </summary>
public enum ContinuousExecutionEventType {
  /// <summary>
  /// Update means field data was updated
  /// </summary>
  [pbr::OriginalName("Update")] Update = 0,
  /// <summary>
  /// Completion Means the data daat was set to zero
  /// This tells the execution that no more data will be send for this DC session
  /// </summary>
  [pbr::OriginalName("Completion")] Completion = 1,
}
#endregion

}

#endregion Designer generated code
