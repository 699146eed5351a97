namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

/// <summary>
/// Payload for use in updating a run.
/// </summary>
public class RunPatch
{
	/// <summary>
	/// The name of the run (must be unique within its mission).
	/// </summary>
	public string? Name { get; set; }
}
