/*
 * A command that can always run; executing it calls CenterLayout on the MapViewTool passed to its
 * constructor.
 */
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.MapViewTool
{
    public class CenterLayoutCommand : CommandBase
    {
        private readonly MapViewTool _viewModel;

        public CenterLayoutCommand(MapViewTool mapViewTool)
        {
            _viewModel = mapViewTool;
        }

        public override bool CanExecute(object parameter)
        {
            return true;
        }

        protected override void DoExecute(object parameter)
        {
            _viewModel.CenterLayout();
        }
    }
}
