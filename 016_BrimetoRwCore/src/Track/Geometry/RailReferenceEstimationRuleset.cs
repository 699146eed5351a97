/*
 * Rule set for estimating the reference rails.
 */
namespace Brimeto.Rw.Core.Track.Geometry
{
    /// <summary>
    /// Rule set for estimating the reference rails
    /// </summary>
    public enum RailReferenceEstimationRuleset
    {
        DbStandard = 0,
        Db2020Left,
        Db2020Right,
    }
}
