/*
 * Keeps one named set of collision results on a plot as two series: a depth line and a
 * half-transparent area fill. Both are added to the given plot in the constructor and removed from
 * it by Dispose. Update replaces all points, and each result item adds one depth point and one
 * area point at the same primary internal station. After an Update the two series therefore hold
 * the same number of points.
 */
using Brimeto.Rw.GedoScan2.Core.TrainCollisionTest;
using OxyPlot;
using OxyPlot.Series;
using System;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetails
{
    class TrainCollisionDataSeries : IDisposable
    {

        public string Name { get; }
        public AreaSeries TrainCollisionAreaSeries { get; }
        public LineSeries TrainCollisionDepthSeries { get; }

        /// <summary>
        /// IsEmpty and HasData are not opposites: if only one of the two lists has points, both
        /// return false.
        /// </summary>
        public bool IsEmpty => TrainCollisionArea.Count == 0 && TrainCollisionDepth.Count == 0;

        public bool HasData => TrainCollisionArea.Count > 0 && TrainCollisionDepth.Count > 0;

        /// <summary>
        /// These are the series' own point lists, so changing them changes what the plot draws
        /// directly.
        /// </summary>
        private System.Collections.Generic.List<DataPoint> TrainCollisionArea => TrainCollisionAreaSeries.Points;
        private System.Collections.Generic.List<DataPoint> TrainCollisionDepth => TrainCollisionDepthSeries.Points;

        public TrainCollisionDataSeries(string name, OxyColor color, PlotModel plot)
        {
            Name = name ?? string.Empty;

            TrainCollisionDepthSeries = TrackDetailsPlotHelper.CreateTrainCollisionDepthSeries();
            TrainCollisionAreaSeries = TrackDetailsPlotHelper.CreateTrainCollisionAreaSeries();
            SetColor(color);

            plot.Series.Add(TrainCollisionDepthSeries);
            plot.Series.Add(TrainCollisionAreaSeries);
        }

        public void Clear()
        {
            TrainCollisionArea.Clear();
            TrainCollisionDepth.Clear();
        }

        public void Update(System.Collections.Generic.IEnumerable<TrainCollisionTestResultItem> results, OxyColor col)
        {
            Clear();

            // With null results both series stay cleared and the previous fill colour is kept.
            if (results == null) return;

            SetColor(col);

            foreach (var data in PlottableCollisionResults(results))
            {
                TrainCollisionDepth.Add(data[0]);
                TrainCollisionArea.Add(data[1]);
            }

        }

        public void Dispose()
        {
            // The plot model is taken from the area series, which the constructor added to the
            // same plot as the depth series.
            var gcc = TrainCollisionAreaSeries.PlotModel;
            gcc.Series.Remove(TrainCollisionDepthSeries);
            gcc.Series.Remove(TrainCollisionAreaSeries);


            Clear();
        }

        private void SetColor(OxyColor col)
        {
            // An alpha of 127 makes the fill about half transparent. Only the area fill is
            // recoloured here.
            TrainCollisionAreaSeries.Fill = OxyColor.FromAColor(127, col);
        }

        private static System.Collections.Generic.IEnumerable<DataPoint[]> PlottableCollisionResults(
            System.Collections.Generic.IEnumerable<TrainCollisionTestResultItem> results)
        {
            // An array input is iterated as it is, and any other sequence is materialised once.
            foreach (var result in results as TrainCollisionTestResultItem[] ?? results.ToArray())
            {
                yield return new[]
                {
                    new DataPoint(result.PrimaryInternalStation, result.CollisionDepth),
                    new DataPoint(result.PrimaryInternalStation, result.CollisionArea)
                };
            }
        }
    }
}
