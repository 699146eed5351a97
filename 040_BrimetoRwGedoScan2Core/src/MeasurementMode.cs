/*
 * Selects the measurement reference; CenterLine is zero and is therefore the default mode.
 * SingleCenterLine, SingleRail and TrackCenter are other spellings used by callers; each stands
 * right after its member so that ToString prints the member's own name.
 */
namespace Brimeto.Rw.GedoScan2.Core
{
    public enum MeasurementMode
    {
        CenterLine = 0,
        SingleCenterLine = CenterLine,
        CantedCenterLine = 1,
        Rail = 2,
        SingleRail = Rail,
        CantedRail = 3,
        Track = 4,
        TrackCenter = Track,
        SuperElevation = 5,
        SuperElevationVertical = 6,
        SuperElevationPerpendicular = 7,
        Std = 8,
        Orientation = 9,
        CrossFall = 10,
        Distance = 11,
        RailHead = 12,
        Line = 13,
        TrackToGround = 14,
        DistanceToGround = 15,
        RailheadDistanceToGround = 16,
        HeightToGround = 17,
        PointToGround = 18,
        Centered = 19,
        NoseMidpoint = 20,
    }
}
