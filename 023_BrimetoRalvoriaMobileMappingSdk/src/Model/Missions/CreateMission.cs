namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;

/// <summary>
/// Configuration for creating a mission.
/// </summary>
public class CreateMission
{
	/// <summary>
	/// The name of the mission (must be unique within a project).
	/// </summary>
	public string Name { get; set; } = null!;
	
	/// <summary>
	/// The contents of a .csib file, encoded in base64 format.
	/// </summary>
	public string? CsibBase64 { get; set; }	
}
