namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

/// <summary>
/// Response payload for use in updating run status.
/// </summary>
public class RunStatusPatch
{
	/// <summary>
	/// The updated run's status.
	/// </summary>
	public Constants.RunStatus Status { get; set; }
}
