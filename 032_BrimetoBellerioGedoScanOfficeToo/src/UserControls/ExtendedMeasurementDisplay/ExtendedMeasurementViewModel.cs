/*
 * Holds a picked point and a ground measurement, and rebuilds the measurement whenever the user
 * switches between the offered measurement modes. Update is the single entry point: it stores the
 * picking result, shrinks its HalfLength, and creates a new MeasurementViewModel from the given
 * one using the selected mode. Changing SelectedMeasurementMode re-runs Update with the current
 * values, so the stored measurement always carries the current mode. Draw renders both objects in
 * OpenGL. The copy command turns the point and measurement into a RegisteredPoint and puts its
 * text on the clipboard.
 */
using System;
using System.Linq.Expressions;
using SharpGL;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay;

public class ExtendedMeasurementViewModel : ViewModelBase, IOpenGlObject
{
    #region Fields

    MeasurementMode _selectedMeasurementMode;
    PickingResultViewModel _pickingResult;
    MeasurementViewModel _measurement;

    #endregion

    #region Constructor

    public ExtendedMeasurementViewModel()
    {
        // Only these two modes are offered, although GetReferencePoint accepts more.
        MeasurementModes = new[]{ MeasurementMode.TrackToGround, MeasurementMode.DistanceToGround };
        _selectedMeasurementMode = MeasurementMode.TrackToGround;
    }

    #endregion

    #region Events

    public event EventHandler MeasurementModeChanged;

    #endregion

    #region Properties

    public MeasurementMode[] MeasurementModes { get; }

    public MeasurementMode SelectedMeasurementMode
    {
        get => _selectedMeasurementMode;
        set
        {
            if (_selectedMeasurementMode != value)
            {
                _selectedMeasurementMode = value;
                OnPropertyChanged(nameof(SelectedMeasurementMode));
                // Passing the current Measurement as simpleMeasurement copies its track name,
                // projection and gradient into a new measurement with the new mode. The event is
                // raised last, so listeners already see the rebuilt measurement.
                Update(PickingResult, Measurement);
                MeasurementModeChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }

    public PickingResultViewModel PickingResult
    {
        get => _pickingResult;
        set
        {
            // Compares references: assigning the same instance raises nothing, but an equal yet
            // different instance does.
            if (!ReferenceEquals(_pickingResult, value))
            {
                _pickingResult = value;
                OnPropertyChanged(nameof(PickingResult));
            }
        }
    }

    public MeasurementViewModel Measurement
    {
        get => _measurement;
        set
        {
            if (!ReferenceEquals(_measurement, value))
            {
                _measurement = value;
                OnPropertyChanged(nameof(Measurement));
            }
        }
    }

    #endregion

    #region Methods

    public void Update(
        PickingResultViewModel pickingResult,
        MeasurementViewModel simpleMeasurement)
    {
        PickingResult = pickingResult;
        if (PickingResult != null)
        {
            // Changes the instance the caller passed in, not a copy.
            PickingResult.HalfLength = 0.05;
        }
        // A null measurement clears Measurement but keeps the picking result just set.
        if (simpleMeasurement == null)
        {
            Measurement = null;
            return;
        }
        var mode = SelectedMeasurementMode;
        // The fourth constructor argument is always null here.
        Measurement = new MeasurementViewModel(
            simpleMeasurement.TrackName,
            simpleMeasurement.TrackProjectionResult,
            simpleMeasurement.PerpendicularToGradient,
            null,
            mode);
    }

    public void Reset()
    {
        Update(null, null);
    }

    public RegisteredMeasurement GetRegisteredMeasurement()
    {
        var measurement = Measurement;
        if (measurement == null)
            return null;
        // The reference point follows the stored measurement's mode, which Update keeps equal to
        // SelectedMeasurementMode.
        var referencePoint = GetReferencePoint(measurement.MeasurementMode);
        return new RegisteredMeasurement(
            measurement.TrackName,
            referencePoint,
            measurement.TrackProjectionResult,
            true);
    }

    public static MeasurementReferencePoint GetReferencePoint(MeasurementMode mode)
    {
        // The ground modes measure from the intersection, while PointToGround measures from the
        // picked point. Any other mode value throws.
        switch (mode)
        {
            case MeasurementMode.TrackToGround:
            case MeasurementMode.DistanceToGround:
            case MeasurementMode.RailheadDistanceToGround:
            case MeasurementMode.HeightToGround:
                return MeasurementReferencePoint.Intersection;
            case MeasurementMode.PointToGround:
                return MeasurementReferencePoint.PickingResult;
            default:
                throw new ArgumentOutOfRangeException(nameof(mode), mode.ToString());
        }
    }

    public void Draw(OpenGL gl, Point3D cameraOffset)
    {
        PickingResult?.Draw(gl, cameraOffset);
        Measurement?.Draw(gl, cameraOffset);
    }

    #endregion

    #region CopyToClipboardCommand

    CommandBase _copyToClipboardCommand;

    /// <summary>
    /// Created on first access. ListenOn ties its can-execute state to changes of PickingResult.
    /// </summary>
    public CommandBase CopyToClipboardCommand =>
        _copyToClipboardCommand ??= new DelegateCommand(
                CopyToClipboardExecute,
                CopyToClipboardCanExecute)
            .ListenOn(this, vm => vm.PickingResult);

    bool CopyToClipboardCanExecute(object parameter)
    {
        return PickingResult != null;
    }

    void CopyToClipboardExecute(object parameter)
    {
        // The name is empty and the time is local. The measurement part is null when no
        // measurement is set.
        var point = new RegisteredPoint("",
            PickingResult.Point,
            GetRegisteredMeasurement(),
            DateTime.Now);
        // The clipboard is cleared before the new text is written.
        System.Windows.Clipboard.Clear();
        System.Windows.Clipboard.SetText(point.ToClipboardString());
    }

    #endregion
}
