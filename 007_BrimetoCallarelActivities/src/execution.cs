/*
 * Exposes the fields of a run record and of an event sent to a continuous run as typed properties,
 * each paired with a constant holding its wire field number. String properties reject null through
 * ProtoPreconditions.CheckNotNull, so an empty string is how one is cleared, while timestamp
 * properties accept null, which leaves that field unset. The repeated parameter lists have only
 * getters, so callers change their contents in place instead of replacing them.
 * ExecutionReflection registers both classes with their parsers and these property names, which is
 * how protobuf reflection finds them.
 */
#pragma warning disable 1591, 0612, 3021, 8981
#region Designer generated code

using pb = global::Google.Protobuf;
using pbc = global::Google.Protobuf.Collections;
using pbr = global::Google.Protobuf.Reflection;
using scg = global::System.Collections.Generic;
namespace Brimeto.Callarel.Activities {
#region Messages
/// <summary>
/// Execution is a service.activity.v1.ActivityExecution
///
/// service is an extensible package that references the product that implements the API.
/// This allows multiple CALLAREL instances to run on the same infrastructure, each with an API implemented to the users needs.
/// 
/// activity defines that this API is for the activity service  
/// v1 defines the current version of the API.
/// 
/// ActivityExecution is the record of the appliation of a defined ActivityType
/// </summary>
public sealed partial class Execution : pb::IMessage<Execution>
    , pb::IBufferMessage
{
  /// <summary>
  /// The unique identifier for this activity type
  /// Service host will generate their own identifiers, so keep it under 128 characters.
  /// If letters and hypens are used, it should read like this
  /// host.activity.activityID.executionID
  /// </summary>
  public string Id {
    get { return id_; }
    set {
      // Only null is rejected, with ArgumentNullException. Length and format are not checked by
      // this setter, so the 128-character guidance above is not enforced here.
      id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "activity_id" field.</summary>
  public const int ActivityIdFieldNumber = 2;

  /// <summary>
  /// The version of the activity type that this execution is tied to.
  /// </summary>
  public int ActivityVersion {
    get { return activityVersion_; }
    set {
      // Any int, negatives included, is stored as given.
      activityVersion_ = value;
    }
  }

  /// <summary>Field number for the "status" field.</summary>
  public const int StatusFieldNumber = 4;

  public ExecutionStatus Status {
    get { return status_; }
    // There is no range check, so a number cast to ExecutionStatus outside 0 to 6, such as
    // (ExecutionStatus)9, is stored unchanged.
    set {
      status_ = value;
    }
  }

  /// <summary>Field number for the "progress" field.</summary>
  public const int ProgressFieldNumber = 5;

  /// <summary>
  /// ETA to completion.
  /// Value is from 0 to 100.
  /// Values greater than 100 will be 100.
  /// Values less than 0 will be 0.
  /// </summary>
  public int Progress {
    get { return progress_; }
    set {
      progress_ = value;
    }
  }

  /// <summary>Field number for the "progress_message" field.</summary>
  public const int ProgressMessageFieldNumber = 6;

  /// <summary>
  /// A message to describe the current status/progress
  /// </summary>
  public string ProgressMessage {
    get { return progressMessage_; }
    set {
      // CheckNotNull throws before the field is assigned, so a failed assignment leaves the
      // previous message in place.
      progressMessage_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "creation_time" field.</summary>
  public const int CreationTimeFieldNumber = 7;

  /// <summary>
  /// Output only. The creation time.
  /// </summary>
  public global::Google.Protobuf.WellKnownTypes.Timestamp CreationTime {
    get { return creationTime_; }
    set {
      // Stores the caller's Timestamp instance itself, so later changes to that instance show
      // through this message. Null is accepted and leaves the field unset.
      creationTime_ = value;
    }
  }

  /// <summary>Field number for the "status_updated_on" field.</summary>
  public const int StatusUpdatedOnFieldNumber = 8;

  /// <summary>
  /// Output only. The last udpdate time.
  /// </summary>
  public global::Google.Protobuf.WellKnownTypes.Timestamp StatusUpdatedOn {
    get { return statusUpdatedOn_; }
    set {
      // Unlike the string setters, this one does not reject null.
      statusUpdatedOn_ = value;
    }
  }

  /// <summary>Field number for the "start_time" field.</summary>
  public const int StartTimeFieldNumber = 9;

  /// <summary>
  /// The start time of the execution.
  /// </summary>
  public global::Google.Protobuf.WellKnownTypes.Timestamp StartTime {
    get { return startTime_; }
    set {
      // Shares the instance passed in, as CreationTime does, rather than copying it.
      startTime_ = value;
    }
  }

  /// <summary>Field number for the "finish_time" field.</summary>
  public const int FinishTimeFieldNumber = 10;

  /// <summary>
  /// Finish time of the execution
  /// </summary>
  public global::Google.Protobuf.WellKnownTypes.Timestamp FinishTime {
    get { return finishTime_; }
    set {
      // Null is allowed here as well and clears the finish time.
      finishTime_ = value;
    }
  }

  /// <summary>Field number for the "status_update_reason" field.</summary>
  public const int StatusUpdateReasonFieldNumber = 11;

  /// <summary>
  /// A message to define why the status is as it is.
  /// Usually a failure reason, etc.
  /// </summary>
  public string StatusUpdateReason {
    get { return statusUpdateReason_; }
    set {
      // Rejects null, so assign an empty string when there is no reason to give.
      statusUpdateReason_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "is_continuous" field.</summary>
  public const int IsContinuousFieldNumber = 12;

  /// <summary>
  /// Tells if the executor supports being stopped and reset mid execution
  /// </summary>
  public bool IsContinuous {
    get { return isContinuous_; }
    set {
      // Halted is the status that ExecutionStatus reserves for runs that have this flag set.
      isContinuous_ = value;
    }
  }

  /// <summary>Field number for the "input_parameters" field.</summary>
  public const int InputParametersFieldNumber = 13;

  /// <summary>
  /// This is the set of parameters adapted to the execution
  /// </summary>
  public pbc::RepeatedField<global::Brimeto.Callarel.Activities.Parameter> InputParameters {
    // Getter only, because the collection belongs to this message. Callers add, remove or clear
    // Parameter items on it, and RepeatedField rejects null items.
    get { return inputParameters_; }
  }

  /// <summary>Field number for the "output_parameters" field.</summary>
  public const int OutputParametersFieldNumber = 14;

  /// <summary>
  /// This is a list of parameters this executor generates as output.
  /// </summary>
  public pbc::RepeatedField<global::Brimeto.Callarel.Activities.Parameter> OutputParameters {
    // Follows the same in-place rule as InputParameters and is kept separate from it.
    get { return outputParameters_; }
  }

  /// <summary>Field number for the "state_parameters" field.</summary>
  public const int StateParametersFieldNumber = 15;

  public pbc::RepeatedField<global::Brimeto.Callarel.Activities.Parameter> StateParameters {
    // A third list, separate from both the input and output lists, with the same ownership rule.
    get { return stateParameters_; }
  }

  /// <summary>Field number for the "execute_on_behalf_of" field.</summary>
  public const int ExecuteOnBehalfOfFieldNumber = 16;

  public string ExecuteOnBehalfOf {
    get { return executeOnBehalfOf_; }
    set {
      // Rejects null, and the value is not checked against any known user.
      executeOnBehalfOf_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "name" field.</summary>
  public const int NameFieldNumber = 17;

  /// <summary>
  /// The name may not be unique, and can be changed by the user
  /// </summary>
  public string Name {
    get { return name_; }
    set {
      // Rejects null, and since names may repeat, Id rather than Name identifies a run.
      name_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "execute_on_behalf_of_windows_user_key" field.</summary>
  public const int ExecuteOnBehalfOfWindowsUserKeyFieldNumber = 18;

  public string ExecuteOnBehalfOfWindowsUserKey {
    get { return executeOnBehalfOfWindowsUserKey_; }
    set {
      // Null throws ArgumentNullException, and any other string, including an empty one, is stored
      // as is.
      executeOnBehalfOfWindowsUserKey_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

}

/// <summary>
/// This message is sent to an execution when an event occurs.
/// For example, if it is a continuous execution, it receives events that occur for its requirements.
/// </summary>
public sealed partial class ContinuousExecutionEvent : pb::IMessage<ContinuousExecutionEvent>
    , pb::IBufferMessage
    {
  /// <summary>
  /// The unique identifier for this activity type
  /// Service hosts will generate their own identifiers, so keep it under 128 characters.
  /// If letters and hypens are used, it should read like this
  /// host.activity.continuousexecution.executionID.eventID
  /// </summary>
  public string Id {
    get { return id_; }
    set {
      // Rejects null in the same way as Execution.Id, and the suggested format is not checked
      // here.
      id_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "execution_id" field.</summary>
  public const int ExecutionIdFieldNumber = 2;

  /// <summary>
  /// The execution that this event is for
  /// </summary>
  public string ExecutionId {
    get { return executionId_; }
    set {
      // Only null is rejected, and nothing here confirms that the string matches the Id of an
      // existing Execution.
      executionId_ = pb::ProtoPreconditions.CheckNotNull(value, "value");
    }
  }

  /// <summary>Field number for the "created_at" field.</summary>
  public const int CreatedAtFieldNumber = 3;

  /// <summary>
  /// The time the event was requested
  /// </summary>
  public global::Google.Protobuf.WellKnownTypes.Timestamp CreatedAt {
    get { return createdAt_; }
    set {
      // Keeps the reference passed in, and null leaves the field unset.
      createdAt_ = value;
    }
  }

  /// <summary>Field number for the "event_parameters" field.</summary>
  public const int EventParametersFieldNumber = 4;

  /// <summary>
  /// The service host will provide parameters to the execution regarding the event
  /// </summary>
  public pbc::RepeatedField<global::Brimeto.Callarel.Activities.Parameter> EventParameters {
    // Read-only property, so event parameters are added to this collection rather than assigned as
    // a new list.
    get { return eventParameters_; }
  }

  /// <summary>Field number for the "is_processed" field.</summary>
  public const int IsProcessedFieldNumber = 5;

  /// <summary>
  /// This is an internal parameter used to mark whether the ActivityTypeExecutor should process this event
  /// </summary>
  public bool IsProcessed {
    get { return isProcessed_; }
    set {
      // A plain flag that this class never changes on its own.
      isProcessed_ = value;
    }
  }

  /// <summary>Field number for the "type" field.</summary>
  public const int TypeFieldNumber = 6;

  /// <summary>
  /// Provides a means to know why the event is fired
  /// </summary>
  public global::Brimeto.Callarel.Activities.ContinuousExecutionEventType Type {
    get { return type_; }
    set {
      // As with Status, any cast number is accepted, while the defined values are Update (0) and
      // Completion (1).
      type_ = value;
    }
  }

}

#endregion

}

#endregion Designer generated code
