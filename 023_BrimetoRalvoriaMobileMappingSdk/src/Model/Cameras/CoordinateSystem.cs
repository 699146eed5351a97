using System.Text.Json.Serialization;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;

/// <summary>
/// Configuration for specifying a coordinate System of a camera system.
/// </summary>
public class CoordinateSystem
{
	/// <summary>
	/// Format of the coordinate systems.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public CRSType? CrsType { get; set; }

	/// <summary>
	/// If set to <see cref="Ralvoria.MobileMapping.Sdk.Model.Constants.CRSType.BrimetoLocalCoordinates"/> then the TglCRSID is a valid <see cref="CRSID"/>
	/// </summary>
	public string? TglCRSID { get; set; }

	/// <summary>
	/// If set to <see cref="Ralvoria.MobileMapping.Sdk.Model.Constants.DistanceUnit.NoUnit" /> then the default per CrsType is used.
	/// </summary>
	[JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
	public DistanceUnit? DistanceUnit { get; set; }
}
