/*
 * Mission details as returned by the service, with creation and modification stamps. It refers to
 * the alignment by TRN, whereas MissionTree and MissionWithUpload carry an upload URL instead.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;

/// <summary>
/// Details of a mission.
/// </summary>
public class Mission
{
    /// <summary>
    /// The mission's ID.
    /// </summary>
    public string? Id { get; set; }
    
    /// <summary>
    /// The TRN alongside the plain Id; both are nullable and stay null when a reply omits them.
    /// </summary>
    public string? MissionTrn { get; set; }
	
	/// <summary>
	/// The name of the mission (must be unique within a project).
	/// </summary>
	public string Name { get; set; } = null!;
	
	/// <summary>
	/// The TRN of the mission's alignment.
	/// </summary>
	public string? AlignmentTrn { get; set; }
	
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
