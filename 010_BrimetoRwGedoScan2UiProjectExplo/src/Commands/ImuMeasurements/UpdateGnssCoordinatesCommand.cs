/*
 * Reads name-keyed reference coordinates from a CSV file the user chooses and passes them to a
 * confirmation dialog for the parent measurement series. Once the user confirms, it runs the
 * parent's GNSS synchronization command. The command is enabled only when the series' raw data
 * carries GNSS metadata with at least one fix point.
 */
using System.Collections.Generic;
using System.Windows;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.CheckerBoard;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GnssCoordinatesUpdate;
using Brimeto.Rw.IO.CsvFiles.ReferencePoints;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;

public sealed class UpdateGnssCoordinatesCommand : CommandBase
{
    private readonly ParentMeasurementNodeViewModel _parentNode;

    public UpdateGnssCoordinatesCommand(ParentMeasurementNodeViewModel parentNode)
    {
        _parentNode = parentNode;
        ListenOn<ParentMeasurementNodeViewModel, bool>(parentNode, vm => vm.HasBusyChildren);
        ListenToAppArmorChanges();
    }

    #region properties

    /// <summary>
    /// Null when RawData is null or carries no GNSS data. A non-null RawData of a type other than
    /// ScanDataBase makes the explicit cast throw.
    /// </summary>
    public GnssMetaData? GnssMetaData => ((ScanDataBase?)_parentNode.RawData)?.GnssData;

    #endregion

    #region methods

    public override bool CanExecute(object? parameter)
    {
        // Only the 201 license check enables this command.
        if (!AppArmor.Check(201) || GnssMetaData == null)
        {
            return false;
        }

        return GnssMetaData.GnssFixPoints.Count > 0 && !_parentNode.HasBusyChildren;
    }

    protected override void DoExecute(object? parameter)
    {
        string defaultPath = GedoScan2Project.Current.BaseDirectory;
        if (!Dialogs.OpenFile("CSV file|*.csv", out string? filepath, defaultPath))
        {
            return;
        }

        // Points come back as a dictionary from point name to Point3D and are handed unchanged to
        // the dialog's view model.
        Dictionary<string, Point3D> coordinates = ReferencePointsReader.ReadReferencePoints(filepath);

        var viewModel = new UpdateGnssCoordinatesViewModel(_parentNode, coordinates);
        var view = new UpdateGnssCoordinatesDialog
        {
            DataContext = viewModel,
            Owner = System.Windows.Application.Current.MainWindow
        };
        // A dialog closed without a true result counts as a cancel, so synchronization starts only
        // after the user confirms.
        if (!view.ShowDialog().GetValueOrDefault())
        {
            return;
        }

        _parentNode.GnssAddSynchronizationCommand.Execute(null);
    }

    #endregion methods
}
