/*
 * How the height and position reference rails are derived.
 */
namespace Brimeto.Rw.Core.Track.Geometry
{
    /// <summary>
    /// How the height and position reference rails are derived
    /// </summary>
    public enum ReferenceRailCalculationMode
    {
        StepFunctionStayAtValue = 0,
        StepFunctionSnapToNext,
        Custom,
        FixedHeightPosition,
        IMPORT,
    }
}
