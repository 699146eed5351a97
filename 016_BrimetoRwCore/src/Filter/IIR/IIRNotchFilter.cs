/*
 * Configures the shared second-order filter to cancel centerFrequency, since its numerator 1 −
 * 2cos ω z⁻¹ + z⁻² is zero at that frequency. With a 100 Hz sampling rate and a 25 Hz center, ω is
 * π/2, cos ω is 0 and b1 vanishes.
 */
using System;

namespace Brimeto.Rw.Core.Filter.IIR
{
  public class IIRNotchFilter : IIRFilterBase
  {
    public IIRNotchFilter(double samplingFrequency, double centerFrequency, double quality) 
    {
      if (centerFrequency > samplingFrequency / 2.0)
        throw new ArgumentException("Nyquist theorem violated.");

      if (quality <= 0.0)
        throw new ArgumentException("Quality mut be > 0.");

      double omega = 2.0 * Math.PI * centerFrequency / samplingFrequency;      
      double cosw = Math.Cos(omega);
      double sinw = Math.Sin(omega);
      double alpha = sinw / (2.0 * quality);
    
      double a0 = 1.0 + alpha; 
      double a1 = -2.0 * cosw; 
      double a2 = 1.0 - alpha;
      double b0 = 1; 
      double b1 = -2.0 * cosw;
      double b2 = 1.0;

      A = new double[]{ 1.0, a1/a0, a2/a0};
      B = new double[]{ b0/a0, b1/a0, b2/a0};

      X = new double[2];
      Y = new double[2];
    }
  }
}
