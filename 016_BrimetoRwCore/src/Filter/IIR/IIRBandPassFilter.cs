/*
 * Configures the shared second-order filter as a band pass around centerFrequency, with quality
 * setting the bandwidth through alpha. The numerator sums to zero (b0 + b2 = 0), so a constant
 * input is driven to zero output. All coefficients are divided by a0 so that A[0] is 1.
 */
using System;

namespace Brimeto.Rw.Core.Filter.IIR
{
  public class IIRBandPassFilter : IIRFilterBase
  {
    public IIRBandPassFilter(double samplingFrequency, double centerFrequency, double quality) 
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
      double b0 = alpha;  
      double b1 = 0.0;
      double b2 = -alpha;

      A = new double[]{ 1.0, a1/a0, a2/a0};
      B = new double[]{ b0/a0, b1/a0, b2/a0};

      X = new double[2];
      Y = new double[2];
    }
  }
}
