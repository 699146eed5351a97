/*
 * Request shape for creating a mission together with its runs and each run's cameras in one
 * payload. The run and camera nodes copy the RunBase and CameraBase fields without deriving from
 * them.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;

public class CreateMissionTree
{
    public string Name { get; set; } = null!;
    public string? CsibBase64 { get; set; }
    public List<CreateMtRunNode> Runs { get; set; } = [];
}

public class CreateMtRunNode
{
    public string Name { get; set; } = null!;
    public int Length { get; set; }
    public DateTime StartAt { get; set; }
    public DateTime EndAt { get; set; }
    public double StartStation { get; set; }
    public double EndStation { get; set; }
    public List<CreateMtCameraNode> Cameras { get; set; } = [];
}

/// <summary>
/// Takes an orientation system but no coordinate system.
/// </summary>
public class CreateMtCameraNode
{
    public string Name { get; set; } = null!;
    public bool IsPanorama { get; set; }
    public double OffsetFromGround { get; set; }
    public Cameras.OrientationSystem OrientationSystem { get; set; } = null!;
}
