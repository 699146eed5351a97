/*
 * Command that is always enabled and passes execution straight to ResetView on the MapViewTool
 * given at construction.
 */
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.MapViewTool
{
    public class ResetLayoutCommand : CommandBase
    {
        private readonly MapViewTool _viewModel;

        public ResetLayoutCommand(MapViewTool mapViewTool)
        {
            _viewModel = mapViewTool;
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            // Returns true unconditionally, so the layout can be reset even when map tiles are
            // unavailable.
            return true;
        }

        /// <inheritdoc />
        protected override void DoExecute(object parameter)
        {
            _viewModel.ResetView();
        }
    }
}
