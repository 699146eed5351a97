using System;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Bellerio.GedoScanOfficeTool.GedoScan2Core;
using Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay;
using Brimeto.Rw.Core.Utils;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.PointDisplay
{
  public class PointDisplayViewModel : ViewModelBase
  {
    private GroundCoilDetectorIssue _status;
    private double _confidence;
    private Point3D _resultingPoint;

    public PointDisplayViewModel()
    {

    }

    public PointDisplayViewModel(ExtendedMeasurementViewModel extendedMeasurement)
    {
      Display = extendedMeasurement;
    }

    #region Properties
    public string ConfidenceString { get { return $"{Confidence * 100:G3}%"; } }
    public bool Succsess { get { return Status == GroundCoilDetectorIssue.None || Status == GroundCoilDetectorIssue.ConfidenceTooLow ? !ResultingPoint.IsUndefined : false; } }
    public bool ShowMessage { get { return ResultingPoint.IsUndefined && Status == GroundCoilDetectorIssue.None; } }
    public bool Error { get { return Status != GroundCoilDetectorIssue.None; } }

    public ExtendedMeasurementViewModel Display { get; }

    public GroundCoilDetectorIssue Status
    {
      get { return _status; }
      set
      {
        if (_status != value)
        {
          _status = value;
          OnPropertyChanged("Status");
          OnPropertyChanged("Succsess");
          OnPropertyChanged("Error");
          OnPropertyChanged("ShowMessage");
        }
      }
    }

    public double Confidence
    {
      get { return _confidence; }
      set
      {
        if (Math.Abs(_confidence - value) > 1e-10)
        {
          _confidence = value;
          OnPropertyChanged("Confidence");
          OnPropertyChanged("ConfidenceString");
          OnPropertyChanged("Succsess");
        }
      }
    }

    public Point3D ResultingPoint
    {
      get { return _resultingPoint; }
      set
      {
        if (_resultingPoint != value)
        {
          _resultingPoint = value;
          OnPropertyChanged(nameof(ResultingPoint));
          OnPropertyChanged("Succsess");
          OnPropertyChanged("Error");
          OnPropertyChanged("ShowMessage");
        }
      }
    }
    #endregion
    public void Clear()
    {
      ResultingPoint = Point3D.Undefined;
      Confidence = 0;
      Status = GroundCoilDetectorIssue.None;
      Display.Reset();
    }
  }
}
