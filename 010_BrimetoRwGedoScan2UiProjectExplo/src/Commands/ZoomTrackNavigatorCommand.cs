/*
 * Zooms the track navigator in or out in steps of 0.5 between 0.5 and 20, or resets it to the
 * default factor 4. The command parameter is '+', '-' or 'default'. Besides deciding
 * executability, CanExecute keeps the view model's CanZoomIn and CanZoomOut flags in step with the
 * limits. The constructor registers the command to listen on the view model's ZoomFactor.
 */
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection.TrackNavigator;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands
{
    public class ZoomTrackNavigatorCommand : CommandBase
    {
        private readonly TrackNavigatorViewModel _viewModel;
        public static double DefaultZoomFactor => 4;

        private readonly double _minZoomFactor = .5;
        private readonly double _maxZoomFactor = 20;
        private readonly double _zoomStep = .5;

        public ZoomTrackNavigatorCommand(TrackNavigatorViewModel viewModel)
        {
            _viewModel = viewModel;
            ListenOn(_viewModel, vm => vm.ZoomFactor);
        }

        public override bool CanExecute(object parameter)
        {

            // At a limit only the matching flag is cleared and false is returned; every other
            // case, including 'default', sets each flag from the factor and its limit. At factor 0.5, for example, '-' is
            // disabled while '+' is still allowed.
            switch (parameter.ToString())
            {
                case "-":
                    if (_viewModel.ZoomFactor <= _minZoomFactor)
                    {
                        _viewModel.CanZoomOut = false;
                        return false;
                    }
                    break;
                case "+":
                    if (_viewModel.ZoomFactor >= _maxZoomFactor)
                    {
                        _viewModel.CanZoomIn = false;
                        return false;
                    }
                    break;
            }

            _viewModel.CanZoomIn = _viewModel.ZoomFactor < _maxZoomFactor;
            _viewModel.CanZoomOut = _viewModel.ZoomFactor > _minZoomFactor;
            return true;
        }

        protected override void DoExecute(object parameter)
        {
            switch (parameter.ToString())
            {
                case "-":
                    _viewModel.ZoomFactor -= _zoomStep;
                    break;
                case "+":
                    _viewModel.ZoomFactor += _zoomStep;
                    break;
                case "default":
                    _viewModel.ZoomFactor = DefaultZoomFactor;
                    break;
                default:
                    return;
            }

            // The flags are cleared right after the step: 19.5 plus one step gives 20, which
            // disables zoom in, and 1.0 minus one step gives 0.5, which disables zoom out.
            if (_viewModel.ZoomFactor <= _minZoomFactor)
            {
                _viewModel.CanZoomOut = false;
            }
            if (_viewModel.ZoomFactor >= _maxZoomFactor)
            {
                _viewModel.CanZoomIn = false;
            }
            // Reference points are recomputed after every zoom change; an unknown parameter
            // returns earlier and skips this.
            _viewModel.UpdateReferencePoints();
        }
    }
}
