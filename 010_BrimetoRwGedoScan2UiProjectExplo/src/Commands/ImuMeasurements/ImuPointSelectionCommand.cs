/*
 * Lets the user pick reference points that tie an IMU series to imported fix points and, once the
 * user confirms, starts a track synchronization. The command is built either for the parent IMU
 * series or for one of its measurement nodes. Both routes use the parent's local IMU child, whose
 * track must load before the selection dialog opens. A confirmed dialog produces a validated
 * track, a new numbered child measurement, stored checkerboard graphics and a queued
 * SynchronizationJob. A cancelled dialog on the parent route keeps the partial selection on the
 * local node, and _fixPointInfo carries the current selection between runs of the same instance.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Core.Synchronization;
using Brimeto.Rw.GedoScan2.IO.CheckerBoard;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.IO.Project.Measurement;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.LongRunningJobs;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Services;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.ImuPointSelection;
using Brimeto.Rw.IO.BinaryStreams.Scans;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels.ObservableFiles;
using Brimeto.Rw.Wpf.Core.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.ImuMeasurements;
public class ImuPointSelectionCommand : CommandBase
{
    private readonly ParentMeasurementNodeViewModel _imuMeasurementNode;
    private readonly MeasurementNodeViewModel? _measurementNode;
    /// <summary>
    /// Starts as the measurement node's selection, or null on the parent route. DoExecute falls
    /// back to the local node's selection and CancelAndStorePointSelection replaces it, so
    /// IsApplicable can change between runs.
    /// </summary>
    private LinkedFixPointSelection? _fixPointInfo;

    /// <summary>
    /// Parent route: there is no measurement node, so IsApplicable holds whenever a local IMU child
    /// exists. Both constructors subscribe to license changes and to HasBusyChildren, the inputs
    /// that CanExecute reads.
    /// </summary>
    public ImuPointSelectionCommand(ParentMeasurementNodeViewModel imuMeasurementNode)
    {
        ArgumentNullException.ThrowIfNull(imuMeasurementNode);
        _imuMeasurementNode = imuMeasurementNode;

        ListenToAppArmorChanges();
        if (_imuMeasurementNode != null)
            ListenOn<ParentMeasurementNodeViewModel, bool>(_imuMeasurementNode, vm => vm.HasBusyChildren);
    }

    /// <summary>
    /// Measurement route: the parent comes from MotherNode, and the node's current fix-point
    /// selection is captured once, here.
    /// </summary>
    public ImuPointSelectionCommand(MeasurementNodeViewModel measurementNode)
    {
        ArgumentNullException.ThrowIfNull(measurementNode);
        _imuMeasurementNode = measurementNode.MotherNode;
        _measurementNode = measurementNode;
        _fixPointInfo = measurementNode.FixPointSelection;

        ListenToAppArmorChanges();
        if (_imuMeasurementNode != null)
            ListenOn<ParentMeasurementNodeViewModel, bool>(_imuMeasurementNode, vm => vm.HasBusyChildren);
    }

    public override bool IsApplicable
    {
        get
        {
            // The local IMU node itself never offers this command.
            if (_measurementNode != null && _measurementNode!.IsLocalImuNode)
            {
                return false;
            }
            if (_imuMeasurementNode == null || GetLocalNode() == null)
            {
                return false;
            }
            // On the measurement route the command shows only while that node has a selection
            // object with no entries. A selection holding 3 points hides it, and so does a null
            // selection.
            return _measurementNode == null || _fixPointInfo != null && !_fixPointInfo.Any();
        }
    }

    private MeasurementNodeViewModel? GetLocalNode() =>
        _imuMeasurementNode.Nodes.FirstOrDefault(a => a.IsLocalImuNode);

    /// <summary>
    /// Either of the two license checks is enough, and the command is disabled while any child of
    /// the parent is busy.
    /// </summary>
    public override bool CanExecute(object? parameter) =>
        (AppArmor.Check(202) || AppArmor.Check(201)) &&
        _imuMeasurementNode != null && GetLocalNode() != null && !_imuMeasurementNode.HasBusyChildren;

    protected override void DoExecute(object? parameter)
    {
        MeasurementNodeViewModel? localNode = GetLocalNode();
        // A missing local node and a track that fails to load both abort with an exception before
        // any dialog or log entry.
        if (localNode == null || !TryLoadTrack(localNode))
            throw new InvalidDataException("Local IMU data is incomplete or missing");
        // Fills the selection only when the constructor left it null, so the measurement route
        // keeps its own node's selection.
        _fixPointInfo ??= localNode.FixPointSelection;

        Logger.InfoFormat("Starting point selection for Measurement:{0}", localNode.UniqueName);
        // check if data is ready to use
        if (!ProjectExplorerTool.Instance.FixPointsRootNode.Nodes.Any())
        {
            Logger.Info("Didn't find any imported fix point files");
            Dialogs.Show(
                Localizer.Get("NoImportedFixPointsErrorMessage/Message"),
                Localizer.Get("NoImportedFixPointsErrorMessage/Title"),
                MessageBoxImage.Error);
            return;
        }

        // fire event to prepare 3D view for the dialog
        var eventArgument = new CancelEventArgs();
        // Listeners may veto opening the 3D view by setting Cancel, and the command then stops
        // without showing the dialog.
        MessageBus.RaiseSde3DViewOpening(this, eventArgument);
        if (eventArgument.Cancel)
        {
            Logger.Warn("Abort, because Sde3DViewOpening event was cancelled!");
            return;
        }

        var vm = new ImuPointSelectionDialogViewModel(_imuMeasurementNode, _fixPointInfo);
        var dlg = new ImuPointSelectionDialogView { DataContext = vm };

        // show dialog and react
        Logger.Info("Starting point selection");
        bool? result = dlg.ShowDialog();
        // A null dialog result counts as a cancel, the same as false.
        if (result.HasValue && result.Value)
        {
            ProceedAfterDialog(vm);
        }
        else
        {
            Logger.Info("Point selection was aborted");
            // if the user cancels the dialog, and we don't have a measurement node we want to keep the selection in the imu series
            if (_measurementNode == null)
            {
                // On the measurement route a cancel discards the dialog's picks.
                CancelAndStorePointSelection(localNode, vm);
            }
        }
    }

    /// <summary>
    /// Replaces the LinkedFixPointSelection child of the given node with the dialog's picks so a
    /// later run can resume from them. Only the first such child found is removed.
    /// </summary>
    private void CancelAndStorePointSelection(MeasurementNodeViewModel measurement, ImuPointSelectionDialogViewModel vm)
    {
        // if anything is selected by the user, create a new fix point selection node
        LinkedFixPointSelection fixPointInfo;
        // Stores the picks only if the user chose at least one point and the current selection is
        // unowned or already belongs to this measurement. Otherwise it falls back to the local
        // node's existing selection.
        if (vm.ImuService.ReferencePoints.Count != 0 &&
            (_fixPointInfo?.MeasurementNodeName == null || _fixPointInfo?.MeasurementNodeName == measurement.UniqueName))
        {
            // remove old selection if there was one
            var oldSelection = measurement.Nodes.OfType<LinkedFixPointSelection>().FirstOrDefault();
            if (oldSelection != null)
            {
                measurement.Nodes.Remove(oldSelection);
            }

            fixPointInfo = new LinkedFixPointSelection(vm.ImuService.InputReferencePointList.Header, vm.ImuService.GetRelativeCoordinates(), vm.ImuService.InputReferencePointList.Header, measurement.UniqueName);

            measurement.Add(fixPointInfo);

            // Mirrors the selection into the measurement's metadata as two dictionaries keyed by
            // point name, one of coordinates and one of target offsets, plus the header.
            measurement.Metadata.PointSelection = new PointSelectionMetaData(measurement.FixPointSelection.LocalCoordinates.ToDictionary(p => p.Key, p => p.Value.Coordinate), measurement.FixPointSelection.LocalCoordinates.ToDictionary(p => p.Key, p => p.Value.TargetOffset), measurement.FixPointSelection.Header);
            _fixPointInfo = fixPointInfo;
            // Checkerboard graphics go to the preprocessed folder named after the parent's header.
            // ProceedAfterDialog later clears that folder after storing them under the new node's
            // name.
            CheckerBoardLoader.StoreCheckerBoards(Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, measurement.MotherNode.Header), vm.GetStorableGraphics());
        }
        else
        {
            var imuInfo = GetLocalNode()!.FixPointSelection;
            _fixPointInfo = imuInfo;
        }
        // The dialog's service state is cleared on both branches, after its points have been
        // copied.
        vm.ImuService.Clear();
    }

    private void ProceedAfterDialog(ImuPointSelectionDialogViewModel vm)
    {
        // A null or invalid result aborts before any node is created: each sync-point error is
        // logged first, then an exception is thrown.
        var result = vm.TryCreateTrackWithSyncPoints();
        if (result == null || !result.IsValid)
        {
            Logger.Error("Track with sync points is not valid. Abording before synchronization.");
            if (result != null)
            {
                foreach (var error in result.Errors)
                {
                    Logger.ErrorFormat("Error at sync point {0} for reason: {1}", error.SynchronizationPoint.Identifier, error.Reason);
                }
            }
            throw new InvalidDataException("The resulting synchronization points don't fit to the IMU track");
        }

        var preprocessedData = _imuMeasurementNode.PreprocessedData;

        // Picks the next numbered name among the parent's children, such as Synchronized_2.
        var name = GenerateNextNodeName("Synchronized");
        var newTlsMeasurementNode = new MeasurementNodeViewModel(GedoScan2Project.Current.Database, name);
        // The new node is added to the parent first and then linked back through MotherNode, which
        // the checkerboard paths below read.
        _imuMeasurementNode.Add(newTlsMeasurementNode);
        newTlsMeasurementNode.MotherNode = _imuMeasurementNode;
        TrackService.SaveTrackWithMeasurement(result.Track, newTlsMeasurementNode);

        // The selection is owned by the new node's name, so a later cancel on another measurement
        // does not overwrite it.
        var fixPointInfo = new LinkedFixPointSelection(vm.ImuService.InputReferencePointList.Header, vm.ImuService.GetRelativeCoordinates(), vm.ImuService.InputReferencePointList.Header, newTlsMeasurementNode.UniqueName);
        newTlsMeasurementNode.Nodes.Add(fixPointInfo);

        // update root node to show changes
        ProjectExplorerTool.Instance.MeasurementsRootNode.Synchronize();

        // Save project in case application crashes before the synchronization has finished
        GedoScan2Project.Current.Save();

        // Stores the graphics under the new node's folder, then clears the parent-header folder
        // that a cancelled run wrote, so the graphics end up in one place.
        CheckerBoardLoader.StoreCheckerBoards(Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, newTlsMeasurementNode.UniqueName), vm.GetStorableGraphics());
        CheckerBoardLoader.ClearCheckerBoards(Path.Combine(GedoScan2Project.Current.PreprocessedDirectory, newTlsMeasurementNode.MotherNode.Header));

        var synchronizationJob = new SynchronizationJob(newTlsMeasurementNode, preprocessedData, SynchronizationMode.SynchronizationLogic, result);
        newTlsMeasurementNode.BackgroundJob = synchronizationJob;
        // Synchronization runs from the job queue, and DoExecute returns as soon as the job is
        // enqueued.
        JobQueues.Enqueue(synchronizationJob);
    }

    /// <summary>
    /// Scans sibling headers that contain the prefix and parses the text after the last underscore
    /// with the invariant culture. It returns one more than the largest number found, or 0 if none
    /// parses. For example, Synchronized_0 then Synchronized_2 move maxSuffix to 1 and then to 3,
    /// so the result is Synchronized_3.
    /// </summary>
    private string GenerateNextNodeName(string header)
    {
        var siblings = _imuMeasurementNode.Nodes
            .Where(n => n.Header.Contains(header))
            .ToList();

        int maxSuffix = 0;
        foreach (var sibbling in siblings.Where(w => w.Header.Contains('_')))
        {
            int lastSeparator = sibbling.Header.LastIndexOf('_');

            // NumberStyles.Any also accepts signs, spaces and separators in the suffix, and a
            // suffix that doesn't parse is ignored.
            if (int.TryParse(sibbling.Header[(lastSeparator + 1)..], System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out int tempSuffix))
            {
                if (tempSuffix >= maxSuffix)
                {
                    maxSuffix = tempSuffix + 1;
                }
            }
        }
        return header + "_" + maxSuffix;
    }

    /// <summary>
    /// Returns at once if a track is already loaded. Otherwise it asks the node to find its
    /// matching track and polls the load status up to ten times, 50 ms apart, blocking the calling
    /// thread for about half a second at most.
    /// </summary>
    private static bool TryLoadTrack(MeasurementNodeViewModel measurement)
    {
        if (measurement.TrackNode?.Track != null)
            return true;
        measurement.FindMatchingTrack();
        if (measurement.TrackNode == null)
            return false;
        const int tries = 10;
        int i = 0;
        for (; measurement.TrackNode.FileContentStatus != FileContentStatus.Loaded && i < tries; i++)
        {
            System.Threading.Thread.Sleep(50);
        }
        // i stays below tries only when the loop ended because the status reached Loaded.
        return i < tries;
    }
}
