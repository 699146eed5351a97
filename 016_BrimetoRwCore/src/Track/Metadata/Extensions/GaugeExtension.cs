/*
 * Decorates local track info with two gauge extension values taken from an interpolation over the
 * parametric spline location. It then hands the result to the next extension in the chain, if
 * there is one.
 */
using Brimeto.Rw.Core.Interpolation.Functions;
using Brimeto.Rw.Core.Track.TrackInfo;
using Brimeto.Rw.Core.VectorMath;

namespace Brimeto.Rw.Core.Track.Metadata.Extensions
{
  internal sealed class GaugeExtension : ILocalTrackEvaluatorExtension
  {
    private readonly IInterpolation _gaugeExtensionInterpolator;
    private readonly ILocalTrackEvaluatorExtension _nextExtension;

    internal GaugeExtension(
      IInterpolation gaugeExtensionInterpolator,
      ILocalTrackEvaluatorExtension next)
    {
      this._gaugeExtensionInterpolator = gaugeExtensionInterpolator;
      this._nextExtension = next;
    }

    public ILocalTrackInfo Create(ILocalTrackInfo ti)
    {
      IInterpolation extensionInterpolator = this._gaugeExtensionInterpolator;
      double parametricSplineLocation = ti.ParametricSplineLocation;
      // Inclusive range check; outside the interpolator's MinX to MaxX range the info passes on
      // unchanged.
      if (parametricSplineLocation >= extensionInterpolator.MinX && parametricSplineLocation <= extensionInterpolator.MaxX)
      {
        // The first two evaluated values become the two extensions; every other property is copied
        // from the incoming info.
        double[] values = extensionInterpolator.Evaluate(parametricSplineLocation);
        double firstExtension = values[0];
        double secondExtension = values[1];
        ti = new LocalTrackInfoCenterWithGaugeExtension(parametricSplineLocation, ti.LocalStation, ti.TrackCenter, ti.DirectionForward, ti.Inclination, ti.Gauge, ti.GetCantOffset(), firstExtension, secondExtension, ti.HeightReferenceRail, ti.PositionReferenceRail, ti.ReferenceGauge, ti.CantBase);
      }
      // Runs even when no extension was applied, so every chained extension sees each point.
      if (this._nextExtension != null)
        return this._nextExtension.Create(ti);
      return ti;
    }
  }
}
