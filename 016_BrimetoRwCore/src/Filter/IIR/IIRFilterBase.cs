/*
 * Filters one sample per call with a second-order recursive equation whose last two inputs and
 * outputs persist in X and Y. Derived constructors must set all four arrays.
 */
namespace Brimeto.Rw.Core.Filter.IIR
{
  public abstract class IIRFilterBase
  {
    protected double[] A;
    protected double[] B;
    protected double[] X;
    protected double[] Y;

    public double Filter(double x) 
    {

      double y = (B[0] * x) + (B[1] * X[0]) + (B[2] * X[1])
                 - (A[1] * Y[0]) - (A[2] * Y[1]);

      X[1] = X[0];
      X[0] = x;

      Y[1] = Y[0];
      Y[0] = y;

      return y;
    }
  }
}
