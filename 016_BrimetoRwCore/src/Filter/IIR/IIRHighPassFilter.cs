/*
 * Configures the shared second-order filter as a high pass at cornerFrequency, rejecting a corner
 * above half the sampling rate and a quality of zero or less. The numerator sums to zero (b0 + b1
 * + b2 = 0), so a constant input decays to zero. Coefficients are normalized by a0 so A[0] is 1.
 */
using System;

namespace Brimeto.Rw.Core.Filter.IIR
{
  public class IIRHighPassFilter : IIRFilterBase
  {
    public IIRHighPassFilter(double samplingFrequency, double cornerFrequency, double quality) 
    {
      if (cornerFrequency > samplingFrequency / 2.0)
        throw new ArgumentException("Nyquist theorem violated.");

      if (quality <= 0.0)
        throw new ArgumentException("Quality mut be > 0.");

      double omega = 2.0 * Math.PI * cornerFrequency / samplingFrequency;
      double cosw = Math.Cos(omega);
      double sinw = Math.Sin(omega);
      double alpha = sinw / (2.0 * quality);
    
      double a0 = 1.0 + alpha; 
      double a1 = -2.0 * cosw; 
      double a2 = 1.0 - alpha;
      double b0 = (1.0 + cosw) / 2.0;  
      double b1 = -(1.0 + cosw);
      double b2 = (1.0 + cosw)/2.0;

      A = new double[]{ 1.0, a1/a0, a2/a0};
      B = new double[]{ b0/a0, b1/a0, b2/a0};

      X = new double[2];
      Y = new double[2];
    }
  }
}
