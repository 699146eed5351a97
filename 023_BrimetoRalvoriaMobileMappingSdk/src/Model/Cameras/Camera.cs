namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

/// <summary>
/// Configuration for using a camera.
/// </summary>
public class Camera : CameraBase
{
    /// <summary>
    /// The camera's ID.
    /// </summary>
    public string? Id { get; set; }

	/// <summary>
	/// The camera's datasetTRN.
	/// </summary>
	public string? DatasetTrn { get; set; }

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
