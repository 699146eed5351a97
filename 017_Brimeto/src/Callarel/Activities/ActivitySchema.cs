// The schema of an activity: the input and output parameters that an execution of the activity
// takes and gives. Written from its callers (ICallarelActivitiesService,
// BrimetoSeuratUploadRequest.ValidateSchema), which read Id, InputParameters and OutputParameters,
// and Name, Required and Type of each parameter.
namespace Brimeto.Callarel.Activities;

public sealed class ActivitySchema
{
    public string Id { get; set; } = "";

    public List<ParameterSchema> InputParameters { get; } = new();

    public List<ParameterSchema> OutputParameters { get; } = new();
}

public sealed record ParameterSchema(string Name, bool Required, ParameterType Type);
