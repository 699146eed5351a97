/*
 * Kind of a displayed value, which picks its display style: small distances (mm), large distances (m, stations) or angles.
 */
namespace Brimeto.Rw.Core.Units
{
    /// <summary>
    /// Kind of a displayed value, which picks its display style: small distances (mm), large distances (m, stations) or angles
    /// </summary>
    public enum UnitType
    {
        None = 0,
        SmallDistance,
        LargeDistance,
        Angle,
        Small = SmallDistance,
        ShortDistance = SmallDistance,
        DistanceSmall = SmallDistance,
        Height = SmallDistance,
        DeltaX = SmallDistance,
        Large = LargeDistance,
        LongDistance = LargeDistance,
        DistanceLarge = LargeDistance,
        Distance = LargeDistance,
        Length = LargeDistance,
        LENGTH = LargeDistance,
        LinearDistance = LargeDistance,
        LengthDistance = LargeDistance,
        Meter = LargeDistance,
        Metric = LargeDistance,
        Base = LargeDistance,
        Position = LargeDistance,
        PositionLength = LargeDistance,
        GlobalStation = LargeDistance,
        Station = LargeDistance,
        Chainage = LargeDistance,
        Angular = Angle,
    }
}
