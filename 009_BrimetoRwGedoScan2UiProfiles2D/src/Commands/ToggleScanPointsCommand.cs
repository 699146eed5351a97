/*
 * Shows or hides the scan points by taking the point cloud series out of the plot model and
 * putting it back, with the tool's PointCloudSeries marking the hidden state.
 */
using OxyPlot.Annotations;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands
{
    public class ToggleScanPointsCommand : CommandBase
    {
        private readonly Profile2DTool _viewModel;

        public ToggleScanPointsCommand(Profile2DTool profile2DTool)
        {
            _viewModel = profile2DTool;
        }

        public override bool CanExecute(object parameter) => true;

        protected override void DoExecute(object parameter)
        {
            // A non-null PointCloudSeries means the points are hidden, so the series is added back
            // and the marker is cleared.
            if (_viewModel.PointCloudSeries != null)
            {
                _viewModel.Plot.Model.Series.Add(_viewModel.Plot.PointCloudSeries);
                _viewModel.PointCloudSeries = null;
            }
            else
            {
                _viewModel.PointCloudSeries = _viewModel.Plot.PointCloudSeries;
                // Hiding clears every series in the model, not only the point cloud.
                _viewModel.Plot.Model.Series.Clear();
            }
            _viewModel.Plot.RePlot();
        }
    }
}
