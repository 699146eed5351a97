/*
 * Zooms the plot to the extent of the scan data by setting the first two axes to the X and Y
 * bounds of the first series.
 */
using OxyPlot.Series;
using Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class ZoomRelevantAreaCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public ZoomRelevantAreaCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
        }

        public override bool CanExecute(object parameter) => true;

        protected override void DoExecute(object parameter)
        {
            // Requires at least one series and two axes; the first series is cast to
            // ScanSectionSeries, so it must be of that type.
            if (_viewModel.Plot.Model.Series.Count <= 0 || _viewModel.Plot.Model.Axes.Count <= 1) return;
            var scanSectionSeries = (ScanSectionSeries) _viewModel.Plot.Model.Series[0];
            _viewModel.Plot.Model.Axes[0].Minimum =  scanSectionSeries.MinX;
            _viewModel.Plot.Model.Axes[0].Maximum = scanSectionSeries.MaxX;
            _viewModel.Plot.Model.Axes[1].Minimum = scanSectionSeries.MinY;
            _viewModel.Plot.Model.Axes[1].Maximum = scanSectionSeries.MaxY;
            // The axes are reset after the limits are set so that the view takes on the new
            // minimum and maximum.
            _viewModel.Plot.Model.PlotView.ActualModel.ResetAllAxes();
            _viewModel.Plot.RePlot();
        }
    }
}
