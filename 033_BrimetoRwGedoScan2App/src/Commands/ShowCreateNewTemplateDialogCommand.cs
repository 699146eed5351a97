/*
 * Opens a modal dialog for a new export template of the export type named by the command
 * parameter. The dialog is prefilled from the common default template when its file exists, and
 * from fallback settings otherwise. The collision shape chosen in the app settings picks the
 * profile whose file name is passed when reading those settings. When the dialog closes, the
 * shared template administration view model reloads its list, so a saved template appears there.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.App.Commands;

public class ShowCreateNewTemplateDialogCommand : CommandBase
{
    private readonly TemplateAdministrationViewModel _templateAdministrationViewModel;

    public ShowCreateNewTemplateDialogCommand(TemplateAdministrationViewModel templateAdministrationViewModel)
    {
        _templateAdministrationViewModel = templateAdministrationViewModel;
    }

    public override bool CanExecute(object parameter)
    {
        return AppArmor.Check(202u);
    }

    protected override void DoExecute(object parameter)
    {
        // A null parameter does nothing; any other value must be the text of an ExportType member,
        // or Enum.Parse throws.
        if (parameter == null)
        {
            return;
        }

        ExportType exportType = Enum.Parse<ExportType>(parameter.ToString() ?? string.Empty);

        Template template = IO.TemplateHelper.GetDefaultTemplate(exportType, ProfileService.CommonExportDirectory);
        var profile = ProfileService.EnumerateProfiles().FirstOrDefault(p => 
            p.Name.Equals(AppSettings.Default.CollisionShape));
        
        IO.TemplateHelper templateHelper = null;
        
        // File.Exists returns false for a null path, so a missing default template, or one without
        // a file, leaves the helper null and the fallback settings stand.
        if (File.Exists(template?.File))
        {
            templateHelper = new IO.TemplateHelper(template.File);
        }

        DB.Models.Setting setting = IO.TemplateHelper.FallbackSettings(exportType);
        
        if (templateHelper != null )
        {
           // profile is null when no profile name equals AppSettings.Default.CollisionShape, and
           // that null is passed on as the profile file name.
           setting = templateHelper.GetSetting(ProfileService.CommonExportDirectory, profile?.Filename);
        }

        Window dialog;

        // Each cast relies on the setting having been produced for this same export type; GeoTiff
        // is given the template file path instead of a setting.
        switch (exportType)
        {
            case ExportType.DXF:
                dialog = new DxfSettingsView((DB.Models.DxfSetting)setting)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            case ExportType.WinLUE:
                dialog = new WinLueSettingsView((DB.Models.WinLueSetting)setting)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            case ExportType.NorvaFen:
                dialog = new ElroNorSettingsView((DB.Models.ElroNorSetting)setting)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            case ExportType.ClearRouteXml:
                dialog = new ClearRouteSettingsView((DB.Models.ClearRouteSetting)setting)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            case ExportType.GeoTiff:
                dialog = new Brimeto.Rw.GedoScan2.App.Windows.GeoTiff.GeoTiffTemplateView(template?.File)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            default:
                return;
        }

        // Subscribed before ShowDialog, which blocks until the window closes; attaching it
        // afterwards would miss the close, and the list would not reload.
        dialog.Closed += Dialog_Closed;
        dialog.ShowDialog();
    }

    private void Dialog_Closed(object sender, EventArgs e)
    {
        _templateAdministrationViewModel.LoadTemplates();
    }
}
