/*
 * Flips Ascending and Descending; every other value, Unknown included, maps to Unknown.
 */
namespace Brimeto.Rw.Core
{
    public static class DirectionExtensions
    {
        public static Direction Reverse(this Direction direction)
        {
            switch(direction)
            {
                case Direction.Ascending:
                    return Direction.Descending;
                case Direction.Descending:
                    return Direction.Ascending;
                default:
                    return Direction.Unknown;
            }
        }
    }
}
