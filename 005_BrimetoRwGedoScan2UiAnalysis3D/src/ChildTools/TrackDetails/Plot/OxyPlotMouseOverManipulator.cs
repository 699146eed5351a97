/*
 * Shows the plot tracker while the mouse moves over the image marker series. Started looks up the
 * series tagged "ImageIconsRow" once per gesture and keeps it in _currentSeries until Completed
 * clears it. Delta hides the tracker when there is no such series. It ignores positions outside
 * the plot area. Otherwise it shows the nearest marker within FiresDistance screen units, or hides
 * the tracker when none is that close. Each show or hide is mirrored by RaiseTrackerChanged, so
 * model listeners follow the tracker state.
 */
using OxyPlot;
using OxyPlot.Series;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails.Plot
{
    /// <summary>
    /// A copy of OxyPlots PlotView internal type, since this used to be called even when no Series are on the plot.
    /// Now the FirstOrDefault method used to return null and the check for default is gone
    /// https://github.com/oxyplot/oxyplot/blob/main/Source/OxyPlot/Controls/PlotView.cs#L493
    /// </summary>
    class OxyPlotMouseOverManipulator : MouseManipulator
    {
        private OxyPlot.Series.Series _currentSeries;

        public double FiresDistance { get; set; }

        public OxyPlotMouseOverManipulator(
            IPlotView plotView) : base(plotView)
        {


            // Hit radius in screen units, used by GetNearestHit.
            this.FiresDistance = 20;
        }



        public override void Started(OxyMouseEventArgs e)
        {
            base.Started(e);

            this._currentSeries = this.PlotView.ActualModel?.Series?.FirstOrDefault(f => f.Tag as string == "ImageIconsRow");
            this.Delta(e);
        }

        public override void Delta(OxyMouseEventArgs e)
        {
            base.Delta(e);

            e.Handled = true;

            if (this._currentSeries == null)
            {
                this.PlotView.HideTracker();

                return;
            }

            // Outside the plot area the tracker keeps its last state instead of being hidden.
            if (this.PlotView.ActualModel?.PlotArea.Contains(e.Position.X, e.Position.Y) != true)
            {
                return;
            }

            var trackerHitResult = GetNearestHit(this._currentSeries, e.Position, this.FiresDistance);

            if (trackerHitResult == null)
            {
                this.PlotView.HideTracker();
                this.PlotView.ActualModel?.RaiseTrackerChanged(null);

                return;
            }

            trackerHitResult.PlotModel = this.PlotView.ActualModel;

            this.PlotView.ShowTracker(trackerHitResult);

            this.PlotView.ActualModel?.RaiseTrackerChanged(trackerHitResult);
        }

        private static TrackerHitResult GetNearestHit(OxyPlot.Series.Series series, ScreenPoint point, double firesDistance)
        {
            // With interpolate set to false, only actual markers are hit, never positions between
            // them.
            var hitResult = series?.GetNearestPoint(point, false);

            // Squared distances are compared, so no square root is needed. With a radius of 20, a
            // marker 15 units away (225 ≤ 400) is shown and one 25 units away (625) is not.
            if (hitResult == null || hitResult.Position.DistanceToSquared(point) > firesDistance * firesDistance)
            {
                return null;
            }

            hitResult.LineExtents = default;

            return hitResult;
        }

        public override void Completed(OxyMouseEventArgs e)
        {
            base.Completed(e);

            e.Handled = true;
            this._currentSeries = null;

            this.PlotView.HideTracker();

            this.PlotView.ActualModel?.RaiseTrackerChanged(null);
        }
    }
}
