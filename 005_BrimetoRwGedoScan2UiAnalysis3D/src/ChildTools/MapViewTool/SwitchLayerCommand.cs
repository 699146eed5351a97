/*
 * Command that toggles the MapViewTool's tile layer between the street map and satellite imagery,
 * and is enabled only while the view model reports CanUseMapTiles.
 */
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.MapViewTool
{
    public class SwitchLayerCommand : CommandBase
    {
        private readonly MapViewTool _viewModel;

        public SwitchLayerCommand(MapViewTool mapViewTool)
        {
            _viewModel = mapViewTool;

            // CanExecute reads only CanUseMapTiles, so that is the property handed to ListenOn.
            ListenOn(_viewModel, m => m.CanUseMapTiles);
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            return _viewModel.CanUseMapTiles;
        }
        
        /// <inheritdoc />
        protected override void DoExecute(object parameter)
        {
            // Any MapTileType other than Map or Satellite matches no case and is left unchanged.
            switch (_viewModel.MapTileType)
            {
                case MapTileType.Map:
                    _viewModel.MapTileType = MapTileType.Satellite;
                    break;
                case MapTileType.Satellite:
                    _viewModel.MapTileType = MapTileType.Map;
                    break;
            }
        }
    }
}
