/*
 * Maps knot values affinely so that the first knot lands on NewOffset and the last on NewOffset
 * plus the given scale.
 */
using System;

namespace Brimeto.Rw.Core.Interpolation.Parametric.Internal
{
  public readonly struct BSplineKnotTransform
  {
    public readonly double OldOffset;
    public readonly double Scale;
    public readonly double NewOffset;

    public BSplineKnotTransform(double[] knots, double scale, double newOffset = 0)
    {
      if (knots == null)
        throw new ArgumentNullException(nameof(knots));
      this.OldOffset = knots[0];
      var lastKnot = knots[knots.Length - 1];
      // Knots 2..6 with scale 1 give Scale 0.25, so t = 4 maps to 0.5; the first and last knot
      // must differ.
      this.Scale = scale / (lastKnot - this.OldOffset);
      this.NewOffset = newOffset;
    }

    public double Transform(double t) => this.Scale * (t - this.OldOffset) + this.NewOffset;
  }
}
