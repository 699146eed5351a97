/*
 * Draws a polyline whose segments are coloured through a linear colour axis, and builds tracker
 * text for the point nearest the mouse. Render and UpdateMaxMin read the scatter items in
 * ItemsSource directly. GetNearestPoint instead uses parallel lists copied from those items on
 * first use. The colour axis is looked up in the plot model by ColorAxisKey.
 */
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Core.Interpolation.Functions;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GNSSStatistics
{
    public class ColoredLineSeries : XYAxisSeries
    {
        /// <summary>
        /// These lists follow ItemsSource order, so the same index refers to the same item in all
        /// three.
        /// </summary>
        private List<DataPoint> _pointList;
        private List<double> _tags;
        private List<double> _values;

        public double Thickness
        {
            get;
            set;
        }

        public string ColorAxisKey
        {
            get;
            set;
        }

        public LinearColorAxis ColorAxis => PlotModel?.Axes.OfType<LinearColorAxis>().FirstOrDefault((a) => a.Key == ColorAxisKey);

        public override void Render(IRenderContext rc)
        {
            // An unset thickness of zero becomes 2 before drawing.
            if (Thickness < 1e-5)
            {
                Thickness = 2;
            }

            ScatterPoint lastPoint = null;

            UpdateMaxMin();
            var clippingRect = GetClippingRect();
            foreach (ScatterPoint p in ItemsSource)
            {
                if (lastPoint != null)
                {
                    // Each segment takes the colour of its starting item, so the last item's Value
                    // never colours anything.
                    var color = ColorAxis.GetColor(lastPoint.Value);

                    var p0 = Transform(new DataPoint(lastPoint.X, lastPoint.Y));
                    var p1 = Transform(new DataPoint(p.X, p.Y));
                    // A segment with either end outside the clipping rectangle is skipped whole
                    // rather than cut.
                    if (clippingRect.Contains(p0) && clippingRect.Contains(p1))
                    {
                        rc.DrawLine(p0.X, p0.Y, p1.X, p1.Y, OxyPen.Create(color, Thickness), EdgeRenderingMode);
                    }
                }

                lastPoint = p;
            }
        }

        protected override void UpdateMaxMin()
        {
            double minX = double.MaxValue;
            double maxX = double.MinValue;
            double minY = double.MaxValue;
            double maxY = double.MinValue;

            foreach (ScatterPoint p in ItemsSource)
            {
                maxX = p.X > maxX ? p.X : maxX;
                minX = p.X < minX ? p.X : minX;

                maxY = p.Y > maxY ? p.Y : maxY;
                minY = p.Y < minY ? p.Y : minY;
            }

            // X values from 100 to 300 give padding 10 and a range of 90 to 310.
            double xPadding = 0.05 * (maxX - minX);
            double yPadding = 0.05 * (maxY - minY);

            MinX = minX - xPadding;
            MinY = minY - yPadding;
            MaxX = maxX + xPadding;
            MaxY = maxY + yPadding;
        }

        public override TrackerHitResult GetNearestPoint(ScreenPoint point, bool interpolate)
        {
            // The lists are built once and kept while they are non-empty, so later ItemsSource
            // changes are not seen here.
            if (_pointList == null || !_pointList.Any())
            {
                BuildPointsList();
            }

            var result = base.GetNearestInterpolatedPointInternal(_pointList, 0, point);
            if (result == null)
            {
                return null;
            }

            var segmentStartIndex = (int)Math.Floor(result.Index);

            double trolleyTimeStamp;
            double value;
            if (!(segmentStartIndex >= (_tags.Count - 1)))
            {
                trolleyTimeStamp = LinearInterpolation.Interpolate(result.Index, segmentStartIndex, segmentStartIndex + 1, _tags[segmentStartIndex], _tags[segmentStartIndex + 1]);
                // For a fractional Index of 3.25 this gives 0.75 of value 3 plus 0.25 of value 4.
                // The timestamp above is interpolated between the same two tags.
                value = (_values[segmentStartIndex] * (1 - result.Index + segmentStartIndex)) + (_values[segmentStartIndex + 1] * (result.Index - segmentStartIndex));
            }
            else
            {
                // A hit on the final item has no next segment, so its own tag and value are used.
                trolleyTimeStamp = _tags[segmentStartIndex];
                value = _values[segmentStartIndex];
            }

            result.Text = string.Format(TrackerFormatString, result.DataPoint.X, result.DataPoint.Y, value, trolleyTimeStamp);
            return result;
        }

        private void BuildPointsList()
        {
            _pointList = new List<DataPoint>();
            _tags = new List<double>();
            _values = new List<double>();
            foreach (ScatterPoint scatterPoint in this.ItemsSource)
            {
                _pointList.Add(new DataPoint(scatterPoint.X, scatterPoint.Y));
                if (scatterPoint.Tag is double tag)
                {
                    _tags.Add(tag);
                    _values.Add(scatterPoint.Value);
                }
                else
                {
                    // Items without a double Tag still get entries, which keeps the indices
                    // aligned, but both their tag and their value become NaN.
                    _tags.Add(double.NaN);
                    _values.Add(double.NaN);
                }
            }
        }
    }
}
