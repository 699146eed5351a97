/*
 * A function of one input parameter x defined on [MinX, MaxX] that returns Dim output values;
 * EvaluateSingle returns only the first of them.
 */
namespace Brimeto.Rw.Core.Interpolation.Functions
{
    public interface IInterpolation
    {
        double MinX { get; }

        double MaxX { get; }

        int Dim { get; }

        double[] Evaluate(double x);

        double EvaluateSingle(double x);
    }
}
