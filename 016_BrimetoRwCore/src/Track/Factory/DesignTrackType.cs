/*
 * Rule set of a design track (the first values match the alignment library's TrackType).
 */
namespace Brimeto.Rw.Core.Track.Factory
{
    /// <summary>
    /// Rule set of a design track (the first values match the alignment library's TrackType)
    /// </summary>
    public enum DesignTrackType
    {
        Unknown = 0,
        DBNorm = 1,
        Singapore = 2,
        Switzerland = 3,
        Manually = 4,
        DB2020 = 5,
        Dim2,
        Dim2VariableGauge,
        Dim360,
        Dim360VariableGauge,
        SingleTangent,
        UpdatedReferenceRails,
        DbNorm1997 = DBNorm,
        Db85 = DBNorm,
        Db2020 = DB2020,
    }
}
