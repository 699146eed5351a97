/*
 * Column types of the user-defined track CSV export. Templates store each member by its name, and
 * the column selection lists every member, so each member is one column the export can write.
 */
namespace Brimeto.Rw.Core.Track
{
    /// <summary>
    /// Column types of the user-defined track CSV export
    /// </summary>
    public enum ExportHeaderType
    {
        LeftEasting,
        LeftNorthing,
        LeftElevation,
        RightEasting,
        RightNorthing,
        RightElevation,
        CenterEasting,
        CenterNorthing,
        CenterElevation,
        ElevationGradient,
        Cant,
        SignedCant,
        Gauge,
        Chainage,
        HeightReferenceRail,
        PositionReferenceRail,
    }
}
