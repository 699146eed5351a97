/*
 * Lists the track identifiers that the ClearRoute header writes as ID lines, each with a
 * descriptive text attribute.
 */
using System.ComponentModel;

namespace Brimeto.Rw.GedoScan2.Profile.Export.ClearRoute
{
    /// <summary>
    /// The header casts the track's numeric TrackID to this enum, so stored values map by position,
    /// 0 to A through 19 to T. The member name, not the Description, is written.
    /// </summary>
    public enum ClearRouteTrackID
    {
        [Description("1*** Up")]
        A,

        [Description("11** Up Main")]
        B,

        [Description("11** Up Fast")]
        C,

        [Description("12** Up Relief")]
        D,

        [Description("12** Up Slow")]
        E,

        [Description("13** Up Goods")]
        F,

        [Description("2*** Down")]
        G,

        [Description("21** Down Main")]
        H,

        [Description("21** Down Fast")]
        I,

        [Description("22** Down Relief")]
        J,

        [Description("22** Down Slow")]
        K,

        [Description("23** Down Goods")]
        L,

        [Description("3*** BI Directional")]
        M,

        [Description("6*** Up Bay")]
        N,

        [Description("7*** Down Bay")]
        O,

        [Description("4*** Platform")]
        P,

        [Description("15** Up Loop")]
        Q,

        [Description("25** Down Loop")]
        R,

        [Description("5*** Loop")]
        S,

        [Description("8*** Other")]
        T
    }
}
