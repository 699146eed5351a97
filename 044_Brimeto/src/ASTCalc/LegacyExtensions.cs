/*
 * Adds a Clone extension for AIPoint that copies name, east, north, elevation and TH into a new
 * point, and passes null through unchanged.
 */
namespace ASTCalc
{
    public static class LegacyExtensions
    {
        public static AIPoint Clone(this AIPoint a)
        {
            if (a != null)
                return new AIPoint(a.Name, a.East, a.North, a.Elevation, a.TH);
            else
                return null;
        }

    }
}
