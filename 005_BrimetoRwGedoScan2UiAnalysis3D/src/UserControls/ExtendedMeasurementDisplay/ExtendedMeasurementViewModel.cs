/*
 * Holds the picked scan point and its track measurement for the extended measurement display, and
 * rebuilds the measurement whenever the selected mode changes so that it always carries that mode.
 * Update is the single entry point: it stores the pick, sets its half length and copies the
 * incoming simple measurement's track name, projection and gradient flag into a new
 * MeasurementViewModel tagged with the current mode. The stored pick and measurement are drawn
 * into the OpenGL scene. They can also be turned into a RegisteredMeasurement, whose reference
 * point depends on the mode, or copied to the clipboard as a registered point.
 */
using System;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.ExtendedMeasurementDisplay
{
  public class ExtendedMeasurementViewModel : ViewModelBase, IOpenGlObject
  {
    /// <summary>
    /// Raised only after the setter has rebuilt Measurement, so handlers already see the
    /// measurement in the new mode.
    /// </summary>
    public event EventHandler MeasurementModeChanged;

    public MeasurementMode[] MeasurementModes { get; } = Enum.GetValues<MeasurementMode>();

    public MeasurementMode SelectedMeasurementMode
    {
      get { return _selectedMeasurementMode; }
      set
      {
        // Setting the mode it already has raises neither the property change nor
        // MeasurementModeChanged, and nothing is rebuilt.
        if (_selectedMeasurementMode != value)
        {
          _selectedMeasurementMode = value;
          OnPropertyChanged(nameof(SelectedMeasurementMode));
          // The current pick and measurement are passed back in, so the new MeasurementViewModel
          // copies the old one's track name, projection and gradient flag; a null Measurement
          // stays null.
          Update(PickingResult, Measurement); // Update track projection to account for updated offset
          MeasurementModeChanged?.Invoke(this, EventArgs.Empty);
        }
      }
    }

    public double FitPickedPointToPlaneRadius { get; } = 0.3;

    public PickingResultViewModel PickingResult
    {
      get { return _pickingResult; }
      set
      {
        // Reference comparison: assigning a different but equal object still raises
        // PropertyChanged, which the clipboard command listens to.
        if (!ReferenceEquals(_pickingResult, value))
        {
          _pickingResult = value;
          OnPropertyChanged(nameof(PickingResult));
        }
      }
    }

    public MeasurementViewModel Measurement
    {
      get { return _measurement; }
      set
      {
        if (!ReferenceEquals(_measurement, value))
        {
          _measurement = value;
          OnPropertyChanged(nameof(Measurement));
        }
      }
    }

    /// <summary>
    /// Replaces both values. The simple measurement is never stored itself; only its track name,
    /// projection and gradient flag are copied, together with the selected mode and null as the
    /// fourth argument.
    /// </summary>
    public void Update(PickingResultViewModel pickingResult, MeasurementViewModel simpleMeasurement)
    {
      PickingResult = pickingResult;

      if (PickingResult != null)
      {
        // Needed by Rail Faces Analysis, 5cm = 10cm railFaceLength / 2
        PickingResult.HalfLength = 0.05;
      }

      if (simpleMeasurement == null)
      {
        Measurement = null;
      }
      else
      {
        var mode = SelectedMeasurementMode;
        Measurement = new MeasurementViewModel(simpleMeasurement.TrackName, simpleMeasurement.TrackProjectionResult, simpleMeasurement.PerpendicularToGradient, null, mode);
      }
    }

    public void Reset()
    {
      Update(null, null);
    }

    /// <summary>
    /// Returns null without a measurement; otherwise it uses the measurement's own mode, which
    /// Update sets from SelectedMeasurementMode, to choose the reference point.
    /// </summary>
    public RegisteredMeasurement GetRegisteredMeasurement()
    {
      var measurement = Measurement;
      if (measurement == null)
      {
        return null;
      }

      var referencePoint = GetReferencePoint(measurement.MeasurementMode);

      return new RegisteredMeasurement(measurement.TrackName, referencePoint, measurement.TrackProjectionResult, attachAnalysis: true);
    }

    /// <summary>
    /// Track, SuperElevation, CrossFall and Distance all measure from the track alignment reference
    /// point; only RailHead measures from the rail top. Any other value throws
    /// ArgumentOutOfRangeException, with the mode's name as message.
    /// </summary>
    public static MeasurementReferencePoint GetReferencePoint(MeasurementMode mode)
    {
      return mode switch
      {
        var m when m == MeasurementMode.Track => MeasurementReferencePoint.TrackAlignmentReferencePoint,
        var m when m == MeasurementMode.SuperElevation => MeasurementReferencePoint.TrackAlignmentReferencePoint,
        var m when m == MeasurementMode.CrossFall => MeasurementReferencePoint.TrackAlignmentReferencePoint,
        var m when m == MeasurementMode.Distance => MeasurementReferencePoint.TrackAlignmentReferencePoint,
        var m when m == MeasurementMode.RailHead => MeasurementReferencePoint.RailTop,
        _ => throw new ArgumentOutOfRangeException(nameof(mode), mode.ToString()),
      };
    }

    /// <summary>
    /// Draws the pick before the measurement, and skips each one that is null.
    /// </summary>
    public void Draw(SharpGL.OpenGL gl, Point3D cameraOffset)
    {
      PickingResult?.Draw(gl, cameraOffset);
      Measurement?.Draw(gl, cameraOffset);
    }

    #region Command

    public CommandBase CopyToClipboardCommand
    {
      get
      {
        // Created lazily once; it is tied to PickingResult, which is the only value CanExecute
        // reads.
        return _copyToClipboardCommand ??= new DelegateCommand(CopyToClipboardExecute, CopyToClipboardCanExecute, nameof(CopyToClipboardCommand))
          .ListenOn(this, vm => vm.PickingResult);
      }
    }

    private bool CopyToClipboardCanExecute(object parameter)
    {
      return PickingResult != null;
    }

    /// <summary>
    /// Only a pick is required: with no measurement the registered point carries none, has an empty
    /// point number and is stamped with local time.
    /// </summary>
    private void CopyToClipboardExecute(object parameter)
    {
      var measurement = GetRegisteredMeasurement();
      var scanPoint = new RegisteredPoint("", PickingResult.Point, measurement, DateTime.Now);
      System.Windows.Clipboard.Clear();
      System.Windows.Clipboard.SetText(scanPoint.ToClipboardString());
    }

    #endregion Command

    #region Fields

    private MeasurementMode _selectedMeasurementMode;
    private PickingResultViewModel _pickingResult;
    private MeasurementViewModel _measurement;

    private CommandBase _copyToClipboardCommand;

    #endregion Fields
  }
}
