using System.ComponentModel.DataAnnotations;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

/// <summary>
/// Created run response.
/// </summary>
public class RunCreated : RunBase
{
    /// <summary>
    /// The run's ID.
    /// </summary>
    public string? Id { get; set; }

	/// <summary>
	/// The run's mission's TRN.
	/// </summary>
	public string? MissionTrn { get; set; }

	/// <summary>
	/// The run's PointCloud TRN.
	/// </summary>
	public string? PointCloudTrn { get; set; }

	/// <summary>
	/// The run's status.
	/// </summary>
	public RunStatus? Status { get; set; }
}
