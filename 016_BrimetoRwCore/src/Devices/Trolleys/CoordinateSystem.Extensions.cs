/*
 * Classifies a trolley coordinate-system value on two separate axes: by frame (trolley, movement
 * or chainage) and by orientation (canted or perpendicular). Each extension predicate compares the
 * value against fixed enum members.
 */
namespace Brimeto.Rw.Core.Devices.Trolleys
{
    public static class CoordinateSystemExtensions
    {
        public static bool IsTrolley(this CoordinateSystem cs)
        {
            return cs == CoordinateSystem.CantedTrolley || cs == CoordinateSystem.PerpendicularTrolley;
        }

        public static bool IsMovement(this CoordinateSystem cs)
        {
            return cs == CoordinateSystem.CantedMovement || cs == CoordinateSystem.PerpendicularMovement;
        }

        public static bool IsChainage(this CoordinateSystem cs)
        {
            return cs == CoordinateSystem.CantedChainage || cs == CoordinateSystem.PerpendicularChainage;
        }

        /// <summary>
        /// A value not named in these checks returns false from every predicate, and no single
        /// value passes both IsCanted and IsPerpendicular.
        /// </summary>
        public static bool IsCanted(this CoordinateSystem cs)
        {
            return cs == CoordinateSystem.CantedTrolley || cs == CoordinateSystem.CantedMovement || cs == CoordinateSystem.CantedChainage;
        }

        public static bool IsPerpendicular(this CoordinateSystem cs)
        {
            return cs == CoordinateSystem.PerpendicularTrolley || cs == CoordinateSystem.PerpendicularMovement || cs == CoordinateSystem.PerpendicularChainage;
        }
    }
}
