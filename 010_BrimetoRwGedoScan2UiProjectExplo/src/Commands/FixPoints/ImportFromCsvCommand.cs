/*
 * Imports reference points from a CSV file the user picks into the current project's fix point
 * directory. The target file keeps the source file's name. The user maps the file's columns in a
 * modal selector dialog. The points that come back are converted with the project's length unit
 * and written one by one. The import stops before anything is written if the target already
 * exists, the dialog is cancelled, or no points are returned.
 */
using System.IO;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.RegisteredPointColumnSelector;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.FixPoints;

public class ImportFromCsvCommand : CommandBase
{
    public override bool CanExecute(object parameter)
    {
        // Enabled when either the 3D model editing or the 3D model generation license flag is set.
        return AppArmor.Check((uint)AppArmorFlags.EDIT_MODEL_3D) ||
               AppArmor.Check((uint)AppArmorFlags.GENERATE_MODEL_3D);
    }

    protected override void DoExecute(object parameter)
    {
        if (!Dialogs.OpenFile("csv Files | *.csv", out var fileName)) return;

        var fileInfo = new FileInfo(fileName);

        var destinationFullname = Path.Combine(GedoScan2Project.Current.FixPointDirectory, fileInfo.Name);

        // An existing file is never overwritten; the user is told and the import ends.
        if (File.Exists(destinationFullname))
        {
            Dialogs.Show(Localizer.Get("FixPointImport/FileAlreadyExistsDialog/Message"),
                Localizer.Get("FixPointImport/FileAlreadyExistsDialog/Header"), MessageBoxImage.Information);
            return;
        }

        var columnSelectorDialog = new RegisteredPointColumnSelectorDialog(fileName)
            { Owner = Application.Current.MainWindow };

        var dialogResult = columnSelectorDialog.ShowDialog();

        // A null result (window closed without a choice) and false (cancelled) both end the
        // import.
        if (dialogResult.HasValue is false || dialogResult == false) return;

        // The length unit of the ASCII export style for the current distance unit system decides
        // how ReorderPoints scales the point coordinates.
        var unit = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem,
            Brimeto.Rw.Core.Units.UnitType.LENGTH).Unit;

        var regPoints = columnSelectorDialog.ViewModel.ReorderPoints(unit);

        // Returning here happens before the writer is created, so no destination file appears.
        if (regPoints is null) return;

        using var writer = new ReferencePointWriter(destinationFullname);
        foreach (var registeredPoint in regPoints)
            writer.WriteCsvItem(new ReferencePoint(registeredPoint.PointNumber, registeredPoint.Point,
                registeredPoint.Code));
    }
}
