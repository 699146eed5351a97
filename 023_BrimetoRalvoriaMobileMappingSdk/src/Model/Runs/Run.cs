using System.ComponentModel.DataAnnotations;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

/// <summary>
/// Configuration for using a run.
/// </summary>
public class Run : RunBase
{
    /// <summary>
    /// The run's mission's TRN.
    /// </summary>
    public string? MissionTrn { get; set; }

    /// <summary>
    /// The run's ID.
    /// </summary>
    public string? Id { get; set; }

	/// <summary>
	/// The run's point cloud TRN.
	/// </summary>
	public string? PointCloudTrn { get; set; }

	/// <summary>
	/// The run's status.
	/// </summary>
	public RunStatus? Status { get; set; }

	/// <summary>
	/// Gets the creation time.
	/// </summary>
	public DateTime CreatedAt { get; set; }

	/// <summary>
	/// Gets the created by user.
	/// </summary>
	public string CreatedBy { get; set; } = null!;

	/// <summary>
	/// Gets the modified time of this resource.
	/// </summary>
	public DateTime ModifiedOn { get; set; }

	/// <summary>
	/// Gets the modified by user.
	/// </summary>
	public string ModifiedBy { get; set; } = null!;
}
