/*
 * Opens the settings dialog for an existing user export template chosen by its numeric id, and
 * passes that id on so the dialog edits that template. The export type is read from the template
 * file itself, not from the parameter, and it picks which view and setting type are used. A
 * missing file is reported to the user and nothing opens. After a dialog closes, the template
 * administration view model reloads its templates.
 */
using System;
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.App.Windows;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.Export2D;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.App.Commands;

public class ShowEditExportTemplateCommand : CommandBase
{
    private readonly TemplateAdministrationViewModel _templateAdministrationViewModel;

    public ShowEditExportTemplateCommand(TemplateAdministrationViewModel templateAdministrationViewModel)
    {
        _templateAdministrationViewModel = templateAdministrationViewModel;
    }

    public override bool CanExecute(object parameter)
    {
        return AppArmor.Check(202u);
    }

    protected override void DoExecute(object parameter)
    {
        // The parameter must be a boxed int; any other type throws InvalidCastException here and
        // in each constructor call below.
        string file = IO.TemplateHelper.GetTemplateFile(ProfileService.UserExportDirectory, (int)parameter);

        if (!File.Exists(file))
        {
            MessageBox.Show(Localizer.Get("Profile2D/NoTemplateFileFoundDialog/Message"), Localizer.Get("Profile2D/NoTemplateFileFoundDialog/Header"), MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        IO.TemplateHelper templateHelper = new IO.TemplateHelper(file);
        // The casts below rely on GetSetting returning the setting subclass that matches this
        // export type.
        ExportType exportType = templateHelper.ExportType;
        Window dialog;
        Setting setting = templateHelper.GetSetting("", "");
        switch (exportType)
        {
            case ExportType.DXF:
                
                dialog = new DxfSettingsView((DxfSetting)setting, (int)parameter)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                dialog.Closed += Dialog_Closed;
                break;
            case ExportType.WinLUE:
                dialog = new WinLueSettingsView((WinLueSetting)setting, (int)parameter)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            case ExportType.NorvaFen:
                dialog = new ElroNorSettingsView((ElroNorSetting)setting, (int)parameter)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            case ExportType.ClearRouteXml:
                dialog = new ClearRouteSettingsView((ClearRouteSetting)setting, (int)parameter)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            case ExportType.GeoTiff:
                // GeoTiff templates carry tags rather than a Setting, so the view gets those tags
                // and the id, with a null file path.
                var geotiffTags = templateHelper.GeoTiffTemplate();
                dialog = new Brimeto.Rw.GedoScan2.App.Windows.GeoTiff.GeoTiffTemplateView(null, geotiffTags, (int)parameter)
                {
                    Owner = System.Windows.Application.Current.MainWindow
                };
                break;
            default:
                return;
        }
        // Attached before the blocking ShowDialog so the reload runs once the user closes the
        // dialog.
        dialog.Closed += Dialog_Closed;
        dialog.ShowDialog();
    }

    private void Dialog_Closed(object sender, EventArgs e)
    {
        _templateAdministrationViewModel.LoadTemplates();
    }

}
