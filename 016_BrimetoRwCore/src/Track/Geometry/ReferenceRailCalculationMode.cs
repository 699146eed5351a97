/*
 * How the height and position reference rails are derived. Custom, FixedHeightPosition and IMPORT
 * (tracks built from given reference rails) are aliases of StepFunctionStayAtValue, the mode the
 * reference rail interpolator gives them.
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
        Custom = StepFunctionStayAtValue,
        FixedHeightPosition = StepFunctionStayAtValue,
        IMPORT = StepFunctionStayAtValue,
    }
}
