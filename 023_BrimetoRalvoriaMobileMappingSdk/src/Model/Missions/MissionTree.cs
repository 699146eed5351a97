/*
 * Response shapes for missions returned with nested content: MissionTree holds its runs and each
 * MtRunNode holds its cameras. MissionWithUpload carries the same mission identity and upload URL
 * without any runs. The node classes repeat the fields of Run and Camera flatly instead of
 * deriving from RunBase or CameraBase, so a change to those bases does not reach them. They mirror
 * the CreateMissionTree input, adding server-assigned IDs, TRNs, status and coordinate system.
 */
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Cameras;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Constants;
using Brimeto.Ralvoria.MobileMapping.Sdk.Model.Runs;

namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Missions;

public class MissionTree
{
    /// <summary>
    /// The mission's ID.
    /// </summary>
    public string Id { get; set; } = null!;

    /// <summary>
    /// Carried beside Id; unlike Id it is nullable and may be absent from a reply.
    /// </summary>
    public string? MissionTrn { get; set; }
	
    /// <summary>
    /// The name of the mission (must be unique within a project).
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// The optional SAS upload URL ifor the mission's alignment. The alignment is
    /// an OpenDRIVE file. The link uses HTTP PUT.
    /// </summary>
    public string? AlignmentUploadUrl { get; set; }

    /// <summary>
    /// The list of runs for the mission.
    /// </summary>
    public List<MtRunNode> Runs { get; set; } = [];
}

/// <summary>
/// Unlike Run, Status is not nullable here, so a reply without a status reads as the enum's default
/// value.
/// </summary>
public class MtRunNode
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
    /// The name of the run (must be unique within its mission).
    /// </summary>
    public string Name { get; set; } = null!;

    /// <summary>
    /// The length of the run.
    /// </summary>
    public int Length { get; set; }

    /// <summary>
    /// The start time of the run.
    /// </summary>
    public DateTime StartAt { get; set; }

    /// <summary>
    /// The end time of the run.
    /// </summary>
    public DateTime EndAt { get; set; }

    /// <summary>
    /// The start station of the run.
    /// </summary>
    public double StartStation { get; set; }

    /// <summary>
    /// The end station of the run.
    /// </summary>
    public double EndStation { get; set; }

    /// <summary>
    /// The run's status.
    /// </summary>
    public RunStatus Status { get; set; }

    /// <summary>
    /// The run's coordinate reference system
    /// </summary>
    public Crs? Crs { get; set; }

    /// <summary>
    /// The list of cameras for the run.
    /// </summary>
    public List<MtCameraNode> Cameras { get; set; } = [];
}

/// <summary>
/// Camera entry inside a run: the CameraBase fields plus the server's Id and DatasetTrn, with the
/// coordinate and orientation systems of CreateCamera.
/// </summary>
public class MtCameraNode
{
    public string? Id { get; set; }
    public string? DatasetTrn { get; set; }
    public string Name { get; set; } = null!;
    public bool IsPanorama { get; set; }
    public double OffsetFromGround { get; set; }
    public CoordinateSystem? CoordinateSystem { get; set; }
    /// <summary>
    /// Declared non-nullable but starts as null, so it stays null when the reply omits it.
    /// </summary>
    public OrientationSystem OrientationSystem { get; set; } = null!;
}

public class MissionWithUpload
{
    /// <summary>
    /// The mission's ID.
    /// </summary>
    public string? Id { get; set; }
    /// <summary>
    /// Nullable like Id; both are filled only when the reply includes them.
    /// </summary>
    public string? MissionTrn { get; set; }

    /// <summary>
    /// The name of the mission (must be unique within a project).
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// The SAS upload URL ifor the mission's alignment. The alignment is
    /// an OpenDRIVE file. The link uses HTTP PUT.
    /// </summary>
    public string? AlignmentUploadUrl { get; set; }
}
