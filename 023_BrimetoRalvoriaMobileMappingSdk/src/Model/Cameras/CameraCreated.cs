namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

/// <summary>
/// Created camera response.
/// </summary>
public class CameraCreated : CameraBase
{
    /// <summary>
    /// The camera's ID.
    /// </summary>
    public string? Id { get; set; }

	/// <summary>
	/// The camera's dataset TRN.
	/// </summary>
	public string? DatasetTrn { get; set; }
}
