/*
 * Crops an overhead wire at a picked 3D point. The pick is projected onto a B-spline projection of
 * the primary line. The resulting spline parameter and the chosen direction give a preview piece,
 * NewLine, on that side of the point. Cropping deletes the original line, saves the other side
 * under the original header, optionally saves the preview under a name the user supplies, and
 * raises LineEdited. Changing the direction after a pick rebuilds the preview from the same point.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track.Lines;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineEdit;

public class OverheadLineEditViewModel : ViewModelBase
{
    public IAnalysis3D AnalysisNode { get; set; }

    public ILinkedTrack Track { get; set; }

    public event EventHandler LineEdited = (_,_) => { };

    private IOverheadLine _primaryLine;
    private OverheadLine _newLine;
    private string _newLineName;
    private Direction _croppingDirection;
    private OverheadLineCroppingMetaData _corppingParameter;
    private Point3D _selectedPoint = Point3D.Undefined;
    private bool _isVisible;
    private BSplineProjection _projection;

    public IOverheadLine PrimaryLine
    {
        get => _primaryLine;
        set
        {
            if (value != _primaryLine)
            {
                _primaryLine = value;
                if (value != null)
                {
                    // The projection is rebuilt only for a new non-null line; setting null keeps
                    // the previous projection.
                    _projection = BSplineProjection.CreateProjection(value.OverheadLine.Line, true);
                }
            }
        }
    }

    public bool IsVisible
    {
        get => _isVisible;
        set
        {
            if (_isVisible != value)
            {
                _isVisible = value;
                OnPropertyChanged();
            }
        }
    }

    public OverheadLine NewLine
    {
        get => _newLine;
        set
        {
            if (_newLine != value)
            {
                _newLine = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsLineCropped));
            }
        }
    }

    /// <summary>
    /// Drives the crop buttons and is true only while a preview piece exists.
    /// </summary>
    public bool IsLineCropped => NewLine != null;

    public string NewLineName
    {
        get => _newLineName;
        set
        {
            if (_newLineName != value)
            {
                _newLineName = value;
                OnPropertyChanged();
            }
        }
    }

    public Direction CroppingDirection
    {
        get => _croppingDirection;
        set
        {
            if (_croppingDirection != value)
            {
                _croppingDirection = value;
                // Before any pick, only the direction is stored.
                if (!_selectedPoint.IsUndefined)
                {
                    UpdateSelection(_selectedPoint);
                }
                OnPropertyChanged();
            }
        }
    }

    public ObservableCollection<Direction> Directions { get; }

    #region construction
    public OverheadLineEditViewModel()
    {
        Directions = [Direction.North, Direction.South];
        CroppingDirection = Directions.FirstOrDefault();
    }

    #endregion

    #region methods
    public void UpdatePoint(PickingResultViewModel pickingResult)
    {
        UpdateSelection(pickingResult.Point);
    }

    private void UpdateSelection(Point3D point)
    {
        _selectedPoint = point;
        var projectionResult = _projection.Project(point);
        // A pick that does not project onto the line leaves the previous preview and crop data
        // unchanged, though the point is still remembered.
        if (!projectionResult.IsValid())
        {
            return;
        }
        
        // The header is captured so that CropLine refuses to apply this parameter to a different
        // line.
        _corppingParameter = new OverheadLineCroppingMetaData(projectionResult.ParametricSplineLocation, CroppingDirection, PrimaryLine.Header);
        NewLine = CreateOverheadLine(_corppingParameter.Direction, _corppingParameter.Parameter);
    }

    private OverheadLine CreateOverheadLine(Direction direction, double parameter)
    {
        // North takes the section from the parameter to the end, and South takes it from the start
        // to the parameter. For example, a parameter of 0.4 gives 0.4 to 1 or 0 to 0.4.
        var newLine = direction == Direction.North
            ? PrimaryLine.OverheadLine.Line.GetSection(parameter, 1)
            : PrimaryLine.OverheadLine.Line.GetSection(0.0, parameter);
        var newLineProjection = BSplineProjection.CreateProjection(newLine, true);
        // Only wire points that project validly onto the new section are carried over.
        var points = PrimaryLine.OverheadLine.Points.Where(p => newLineProjection.Project(p.Coordinate).IsValid()).ToList();
        return new OverheadLine(newLine,points,PrimaryLine.TrackHeader);
    }

    private void CropLine(bool save)
    {
        // Stops if the pick belongs to another line. It also stops when nothing was picked,
        // because the default metadata has a null header, unless the primary header is null too.
        if (PrimaryLine.Header != _corppingParameter.LineHeader)
        {
            return;
        }
        var flipDirection = _corppingParameter.Direction == Direction.North
            ? Direction.South
            : Direction.North;
        var oppositeLine = new OverheadLineDetection.OverheadLineResultContainer(CreateOverheadLine(flipDirection, _corppingParameter.Parameter),
            PrimaryLine.Header, AnalysisNode);
        // The original line is removed before the remaining piece is saved under the same header.
        LinesService.RemoveOverheadLine(PrimaryLine.Header, AnalysisNode.Header);
        oppositeLine.Save();
        if (save)
        {
            var newLine = new OverheadLineDetection.OverheadLineResultContainer(NewLine, NewLineName, AnalysisNode);
            newLine.Save();
        }
        // Reassigning rebuilds the projection for the shorter line, so later picks apply to it.
        PrimaryLine = oppositeLine;
        NewLine = null;
        LineEdited(this, null);
    }
    #endregion

    #region Commands
    private CommandBase _saveCommand;
    public CommandBase SaveCommand => _saveCommand ?? (_saveCommand = new DelegateCommand(SaveExecute));

    private void SaveExecute(object parameter)
    {
        // Pre-fills a name from the existing lines. The dialog edits NewLineName through this
        // DataContext, and cancelling leaves the line untouched.
        NewLineName = OverheadLineTool.GenerateLineNumber(AnalysisNode.OverheadLines.ToList());
        var view = new LineNumberDialogView()
        {
            DataContext = this
        };
        
        if (view.ShowDialog() != true)
        {
            return;
        }
        CropLine(true);      
    }

    private CommandBase _cropCommand;
    public CommandBase CropCommand => _cropCommand ?? (_cropCommand = new DelegateCommand(CropExecute));

    private void CropExecute(object parameter)
    {
        CropLine(false);
    }
    #endregion
}
