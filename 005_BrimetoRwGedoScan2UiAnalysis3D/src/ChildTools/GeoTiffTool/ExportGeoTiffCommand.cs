/*
 * Exports the loaded point clouds as a GeoTIFF to a folder the user picks, limited to the
 * GeoTiffTool's area bounds and station range and following the view model's TrackToFollow. The
 * tag template is saved first on the calling thread, and the export then runs on a worker task
 * while GeoTiffTool.IsBusy is true. A dialog reports success or failure afterwards, and CanExecute
 * makes the command depend on a licence check.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Windows;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Sde;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.GeoTiffTool
{
    public class ExportGeoTiffCommand : AsyncCommandBase
    {
        private const uint GeoTiffLicenseFeature = 207;

        private readonly PointCloud3DViewModel _viewModel;
        private readonly GeoTiffTool _geoTiffTool;

        public ExportGeoTiffCommand(PointCloud3DViewModel pointCloud3D, GeoTiffTool geoTiffTool)
        {
            _viewModel = pointCloud3D;
            _geoTiffTool = geoTiffTool;
        }

        /// <inheritdoc />
        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            // Returns before IsBusy is set if no folder is chosen, so no dialog is shown.
            if (!ExportDialog.SetExportFolder(out var directory)) return;

            _geoTiffTool.IsBusy = true;
            // Stays false unless ExportFile returns true, so an exception or a cancellation leads
            // to the error dialog.
            var fileExported = false;

            try
            {
                var templateFilename =
                    TemplateHelper.GetTemplateFile(ProfileService.UserExportDirectory,
                        _geoTiffTool.SelectedTemplate.TemplateID);
                // The template is saved only when GetTemplateFile returns a non-empty path;
                // otherwise the export goes ahead without saving it.
                if (!string.IsNullOrEmpty(templateFilename))
                {
                    var tempMngr = new TemplateHelper(templateFilename, _geoTiffTool.SelectedTemplate.TemplateID);
                    tempMngr.SaveGeoTiffTemplate(_geoTiffTool.GeoTiffTags.ToArray(),
                        _geoTiffTool.SelectedTemplate.Description,
                        ProfileService.UserExportDirectory);
                }

                // The token only stops the task if it is cancelled before the task starts;
                // ExportFile itself does not receive it.
                await Task.Run(() =>
                {
                    var sdePointSets = _viewModel.PointCloudModels.Select(s => s.SdePointSet).ToArray();
                    var bounds = new Bounds2D(_geoTiffTool.BoundsLeft, _geoTiffTool.BoundsBottom,
                        _geoTiffTool.BoundsRight, _geoTiffTool.BoundsTop);
                    var geoTiffHelper = new GeoTiffExportHelper(directory, _viewModel.TrackToFollow,
                        _geoTiffTool.GeoTiffTags.ToArray());
                    fileExported =
                        geoTiffHelper.ExportFile(sdePointSets, _geoTiffTool.StationRange, bounds);
                }, ct);
            }
            finally
            {
                // Runs on every path out of the try, so IsBusy is always cleared and exactly one
                // dialog is shown; any exception still propagates afterwards.
                _geoTiffTool.IsBusy = false;

                if (fileExported)
                {
                    Dialogs.Show(Localizer.Get("GeoTiffTool/ExportSuccess/Message", directory),
                        Localizer.Get("GeoTiffTool/ExportSuccess/Header"),
                        icon: MessageBoxImage.Information);
                }
                else
                {
                    Dialogs.Show(Localizer.Get("GeoTiffTool/ExportError/Message", directory),
                        Localizer.Get("GeoTiffTool/ExportError/Header"),
                        icon: MessageBoxImage.Error);
                }
            }
        }

        /// <inheritdoc />
        public override bool CanExecute(object parameter)
        {
            return AppArmor.Check(GeoTiffLicenseFeature);
        }
    }
}
