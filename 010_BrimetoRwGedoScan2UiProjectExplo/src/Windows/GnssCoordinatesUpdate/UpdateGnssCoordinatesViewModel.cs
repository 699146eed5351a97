/*
 * Builds the list for the fix-point update dialog, with one entry per stored fix point of the
 * parent measurement, each matched by name against the new points. When the command runs, it
 * writes the matched positions back into the metadata and saves them to the metadata file. The
 * command is enabled only when at least one stored point found a match. It expects the dialog
 * window as its parameter so it can close it with a positive result.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.IO.Project.FileBasedContent.GNSS;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GnssCoordinatesUpdate;

public sealed class UpdateGnssCoordinatesViewModel : ViewModelBase
{
    private readonly ParentMeasurementNodeViewModel _parentNode;

    public ObservableCollection<UpdateGnssCoordinatesEntry> UpdatedPoints { get; } = [];

    public UpdateGnssCoordinatesViewModel(ParentMeasurementNodeViewModel parentNode, IReadOnlyDictionary<string, Point3D> newPoints)
    {
        _parentNode = parentNode ?? throw new ArgumentNullException(nameof(parentNode));
        NewPoints = newPoints ?? throw new ArgumentNullException(nameof(newPoints));

        bool anyValid = false;
        foreach (GNSSStationaryPoint gnss in GnssMetaData.GnssFixPoints)
        {
            UpdateGnssCoordinatesEntry entry = UpdateGnssCoordinatesEntry.Create(gnss, newPoints);
            UpdatedPoints.Add(entry);
            anyValid |= entry.IsValid;   // true for at least one valid match
        }

        // Computed once here, so the command's enabled state never changes for this instance.
        IsValid = anyValid;
    }

    public GnssMetaData GnssMetaData => _parentNode.RawData.GnssData;

    public IReadOnlyDictionary<string, Point3D> NewPoints { get; }

    public bool IsValid { get; }

    private CommandBase _updateGnssCoordinatesCommand;

    public ICommand UpdateGnssCoordinatesCommand => _updateGnssCoordinatesCommand ??= new DelegateCommand(UpdateGnssCoordinatesExecute,
                                                                                                          _ => IsValid,
                                                                                                          nameof(UpdateGnssCoordinatesCommand));

    private void UpdateGnssCoordinatesExecute(object parameter)
    {
        // Guards direct calls made without any match or without a window parameter; the binding
        // must pass the dialog window.
        if (!IsValid || parameter is not Window window)
        {
            throw new InvalidOperationException();
        }

        foreach (UpdateGnssCoordinatesEntry p in UpdatedPoints.Where(w => w.IsValid))
        {
            p.StoreUpdatedPositionInMetaData(GnssMetaData);
        }
        // Saving happens once, after all matched points are stored; unmatched points are not
        // touched and keep their old coordinates.
        GnssMetaData.WriteMetaData(_parentNode.RawData.GnssMetaDataFilename);

        // Setting DialogResult closes the modal dialog and reports success to its caller.
        window.DialogResult = true;
    }
}
