/*
 * Deletes a user export template after the user confirms a warning, then reloads the template list
 * of the administration view model. The command parameter is cast to int and passed with the user
 * export directory to TemplateHelper.GetTemplateFile to find the file. When the template's export
 * type is GeoTiff, a bus message announces that the GeoTiff collection changed. The command is
 * enabled only while AppArmor.Check passes for 202.
 */
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;


namespace Brimeto.Rw.GedoScan2.App.Commands
{
    public class DeleteExportTemplateCommand : CommandBase
    {
        private readonly TemplateAdministrationViewModel _templateAdministrationViewModel;

        public DeleteExportTemplateCommand(TemplateAdministrationViewModel templateAdministrationViewModel)
        {
            _templateAdministrationViewModel = templateAdministrationViewModel;
        }

        public override bool CanExecute(object parameter)
        {
            return Ui.Core.License.AppArmor.Check(202u);
        }

        protected override void DoExecute(object parameter)
        {
            if (MessageBox.Show(Localizer.Get("Profile2D/DeleteTemplateCommand/Message"),
                Localizer.Get("Profile2D/DeleteTemplateCommand/Header"), MessageBoxButton.OKCancel,
                MessageBoxImage.Warning) != MessageBoxResult.OK)
            {
                // Any answer but OK, including closing the box, cancels before any file is
                // touched.
                return;
            }

            // A parameter that isn't an int throws here, after the user has already confirmed.
            string file = TemplateHelper.GetTemplateFile(ProfileService.UserExportDirectory, (int)parameter);

            var templateHelper = new TemplateHelper(file, 0);

            if (!string.IsNullOrEmpty(file))
            {
                File.Delete(file);
                _templateAdministrationViewModel.LoadTemplates();
            }
            if (templateHelper.ExportType == ExportType.GeoTiff)
            {
                MessageBus.RaiseGeoTiffCollectionChanged(this);
            }
        }
    }
}
