/*
 * Drives the 2D cross-section view. When the data tree selection changes, it clears the plot and
 * loads each selected section's scan points and clearance outline, rotated by the track
 * inclination. For export entries it also adds stored polylines and dimensionings, then draws
 * collision segments where polylines meet the clearance outline. User input arrives through the
 * plot controller's mouse and key handlers, which branch on ClickedToolbarButton to pick the
 * active mode. These handlers share state: SelectedPolyLineAnnotation, SelectedPoint,
 * DimensioningDataPoints, the undo and redo lists and ChangedAnnotations, and most edits end with
 * CleanUpPlot, which resets that state. When edits are stored, points go back through the negative
 * inclination that undoes the rotation applied while loading.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using log4net;
using OxyPlot;
using OxyPlot.Annotations;
using Brimeto.Rw.Core.ClearanceProfiles;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.Utils.Progress;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Logic;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging.Args;
using Brimeto.Rw.GedoScan2.Ui.Core.Settings;
using Brimeto.Rw.GedoScan2.Ui.Core.Utilities;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Commands;
using Brimeto.Rw.GedoScan2.Ui.Profiles2D.Helper;
using Brimeto.Rw.OxyPlotExtensions;
using Brimeto.Rw.OxyPlotExtensions.Annotations;
using Brimeto.Rw.OxyPlotExtensions.Manipulators;
using Brimeto.Rw.OxyPlotExtensions.WPF.PointCloud;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using DimensioningDirection = Brimeto.Rw.OxyPlotExtensions.DimensioningDirection;
using Point = System.Windows.Point;
using CursorType = OxyPlot.CursorType;

namespace Brimeto.Rw.GedoScan2.Ui.Profiles2D
{
    public sealed partial class Profile2DTool : AvalonToolBase
    {
        private const string Profiles2DContentId = "Profile2D";

        private static readonly ILog Logger = LogManager.GetLogger("Profile2DTool");

        #region Backing fields

        /// <summary>
        /// Backing fields for the command properties at the end of the class; each command is
        /// created on first access and the same instance is reused afterwards.
        /// </summary>
        private ICommand _deactivatePointsCommand;
        private ICommand _deactivatePointsInverseCommand;
        private ICommand _activateAllPointsCommand;
        private ICommand _zoomRelevantAreaCommand;
        private ICommand _addFreeDimensioningCommand;
        private ICommand _addTrackRelatedDimensioningCommand;
        private ICommand _removeDimensioningCommand;
        private ICommand _removeAllDimensioningCommand;
        private ICommand _addAutomaticDimensioningHorizontalCommand;
        private ICommand _addAutomaticDimensioningVerticalCommand;
        private ICommand _addAutomaticDimensioningPerpendicularCommand;
        private ICommand _addAutomaticDimensioningRadialCommand;
        private ICommand _addAutomaticDimensioningNearestPointCommand;
        private ICommand _addDimensioningNearestPointCommand;
        private ICommand _toggleScanPointsCommand;
        private MovePolyLinePointCommand _movePolyLinePointCommand;
        private AddPolyLinePointCommand _addPolyLinePointCommand;
        private RemovePolyLineCommand _removePolyLineCommand;
        private RemovePolyLinePointCommand _removePolyLinePointCommand;
        private UndoAddPolyLineCommand _undoAddPolyLineCommand;
        private UndoAddNearestPointCommand _undoAddNearestPointCommand;
        private UndoCommand _undoCommand;
        private RedoCommand _redoCommand;
        private AddPolyLineCommand _addPolyLineCommand;
        private RemovePolyLinePointsCommand _removePolyLinePointsCommand;

        #endregion

        #region Constructor

        /// <summary>
        /// The collections are created first because CleanUpPlot and the selection handler use them
        /// on every call. The data tree subscription is made before the licence check, so a
        /// selection still loads and displays when the check fails.
        /// </summary>
        public Profile2DTool()
            :base(Profiles2DContentId)
        {

            DimensioningDataPoints = [];

            // Every automatic dimensioning kind starts enabled; SetAutomaticDimensioningButtons
            // later disables each kind whose layer is already on the plot.
            _canAddAutomaticHorizontalDimensioning = true;
            _canAddAutomaticVerticalDimensioning = true;
            _canAddAutomaticPerpendicularDimensioning = true;
            _canAddAutomaticNearestPointDimensioning = true;
            _canAddAutomaticRadialDimensioning = true;

            ChangedAnnotations = [];
            // Empty polyline that collects clicks while a new polyline is drawn; CleanUpPlot
            // replaces it after each finished or cancelled edit.
            AddedPolyLine = new GedoScanOfficePolyLineAnnotation();
            UndoPoints = [];
            RedoPoints = [];
            DoubleReUndoIndexes = [];

            Plot = new ProfilePlot();
            PlotController = new BasePlotController();

            MessageBus.DataTreeSelectionChanged += MessageBusOnDataTreeSelectionChanged;

            //Validate the license state
            if (!AppArmor.Check(202))
            {
                // Returning here leaves the controller without the custom mouse and key handlers
                // below, so the plot can be viewed but not edited.
                return;
            }

            //Set up OxyPlot Mouse, Escape and Enter events
            (PlotController as BasePlotController)?.SetMouseDownHandler(HandleMouseDown);
            (PlotController as BasePlotController)?.SetMouseUpHandler(HandleMouseUp);
            (PlotController as BasePlotController)?.SetMouseMoveHandler(HandleMouseMove);

            //Set up OxyPlot Key Events
            PlotController.BindKeyDown(OxyKey.Escape, new DelegatePlotCommand<OxyKeyEventArgs>(HandleEscapeDown));
            PlotController.BindKeyDown(OxyKey.Enter, new DelegatePlotCommand<OxyKeyEventArgs>(HandleEnterDown));
            PlotController.BindKeyDown(OxyKey.Delete, new DelegatePlotCommand<OxyKeyEventArgs>(HandleDeleteDown));
            // Ctrl+Z undoes and Ctrl+W redoes, and each handler picks its action from
            // ClickedToolbarButton.
            PlotController.BindKeyDown(OxyKey.Z, OxyModifierKeys.Control, new DelegatePlotCommand<OxyKeyEventArgs>(HandleControlAndZKeyDown));
            PlotController.BindKeyDown(OxyKey.W, OxyModifierKeys.Control, new DelegatePlotCommand<OxyKeyEventArgs>(HandleControlAndWKeyDown));
        }

        #endregion

        #region Properties

        public ProfilePlot Plot
        {
            get;
        }
        public IPlotController PlotController
        {
            get;
        }
        public ScanSectionSeries PointCloudSeries { get; set; }
        /// <summary>
        /// When true, the selection handler skips loading stored polylines for export entries.
        /// </summary>
        public bool IsProfileEntry
        {
            get
            {
                return _isProfileEntry;
            }
            set
            {
                if (value == _isProfileEntry)
                {
                    return;
                }

                _isProfileEntry = value;

                OnPropertyChanged(nameof(IsProfileEntry));
            }
        }
        /// <summary>
        /// Set by the selection handler only for a single export entry whose export group has Type
        /// 1; the same condition gates loading of stored and automatic dimensionings.
        /// </summary>
        public bool ShowDimensioning
        {
            get
            {
                return _showDimensioning;
            }
            set
            {
                if (value == _showDimensioning)
                {
                    return;
                }

                _showDimensioning = value;

                OnPropertyChanged(nameof(ShowDimensioning));
            }
        }
        /// <summary>
        /// True only while dimensioning is shown and the plot uses the RotatedClockwise coordinate
        /// system.
        /// </summary>
        public bool ShowAutomaticDimensioning
        {
            get
            {
                return _showAutomaticDimensioning;
            }
            set
            {
                if (value == _showAutomaticDimensioning)
                {
                    return;
                }

                _showAutomaticDimensioning = value;

                OnPropertyChanged(nameof(ShowAutomaticDimensioning));
            }
        }
        public bool ShowMetaData
        {
            get
            {
                return _showMetaData;
            }
            set
            {
                if (value == _showMetaData)
                {
                    return;
                }

                _showMetaData = value;

                OnPropertyChanged(nameof(ShowMetaData));
            }
        }
        public SectionMetaDataObject SectionMetaData
        {
            get
            {
                return _sectionMetaData;
            }
            private set
            {
                if (Equals(value, _sectionMetaData))
                {
                    return;
                }

                _sectionMetaData = value;

                OnPropertyChanged(nameof(SectionMetaData));
            }
        }
        /// <summary>
        /// True while the selection handler loads data; its finally block clears it even when
        /// loading throws.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }
            set
            {
                if (_isBusy == value)
                {
                    return;
                }

                _isBusy = value;
                OnPropertyChanged(nameof(IsBusy));
            }
        }
        /// <summary>
        /// Receives the values reported by the MultiStageProgress built in LoadScanPointsAsync; the
        /// selection handler sets it to -1 before loading starts.
        /// </summary>
        public int Progress
        {
            get
            {
                return _progress;
            }
            set
            {
                if (_progress == value)
                {
                    return;
                }

                _progress = value;
                OnPropertyChanged(nameof(Progress));
            }
        }
        /// <summary>
        /// Unlike most setters here, this one raises PropertyChanged even when the value is
        /// unchanged.
        /// </summary>
        public bool ShowPreviewLine
        {
            get
            {
                return _showPreviewLine;
            }
            set
            {
                _showPreviewLine = value;
                OnPropertyChanged(nameof(ShowPreviewLine));
            }
        }
        /// <summary>
        /// Last clicked data point, set when a vertex is added to a drawn polyline or a handle is
        /// picked for moving.
        /// </summary>
        public DataPoint ClickedPoint
        {
            get;
            set;
        }
        /// <summary>
        /// Selects the input mode: every mouse and key handler branches on it, and CleanUpPlot sets
        /// it back to None.
        /// </summary>
        public ClickedToolbarButton ClickedToolbarButton
        {
            get
            {
                return _clickedToolbarButton;
            }
            set
            {
                if (value == _clickedToolbarButton)
                {
                    return;
                }

                _clickedToolbarButton = value;
                OnPropertyChanged(nameof(ClickedToolbarButton));
            }
        }
        /// <summary>
        /// Becomes true once a drawn polyline has two points, and false again when Ctrl+Z leaves
        /// fewer than two.
        /// </summary>
        public bool CanExecuteUndoAddPolyLine
        {
            get
            {
                return _canExecuteUndoAddPolyLine;
            }
            set
            {
                if (value == _canExecuteUndoAddPolyLine)
                {
                    return;
                }

                _canExecuteUndoAddPolyLine = value;
                OnPropertyChanged(nameof(CanExecuteUndoAddPolyLine));
            }
        }
        /// <summary>
        /// Becomes true after a nearest-point dimensioning is placed; CleanUpPlot clears it.
        /// </summary>
        public bool CanExecuteUndoAddNearestPoint
        {
            get
            {
                return _canExecuteUndoAddNearestPoint;
            }
            set
            {
                if (value == _canExecuteUndoAddNearestPoint)
                {
                    return;
                }

                _canExecuteUndoAddNearestPoint = value;
                OnPropertyChanged(nameof(CanExecuteUndoAddNearestPoint));
            }
        }
        /// <summary>
        /// True while a polyline is selected for editing; mouse move and Delete do nothing outside
        /// this state.
        /// </summary>
        public bool IsInEditMode
        {
            get
            {
                return _isInEditMode;
            }
            set
            {
                if (value == _isInEditMode)
                {
                    return;
                }

                _isInEditMode = value;
                OnPropertyChanged(nameof(IsInEditMode));
            }
        }
        /// <summary>
        /// This and the next four flags are false while a dimensioning of the matching automatic
        /// layer is on the plot, so ApplyAutomaticDimensioning does not run that kind again.
        /// </summary>
        public bool CanAddAutomaticHorizontalDimensioning
        {
            get
            {
                return _canAddAutomaticHorizontalDimensioning;
            }
            set
            {
                if (value == _canAddAutomaticHorizontalDimensioning)
                {
                    return;
                }

                _canAddAutomaticHorizontalDimensioning = value;
                OnPropertyChanged(nameof(CanAddAutomaticHorizontalDimensioning));
            }
        }
        public bool CanAddAutomaticVerticalDimensioning
        {
            get
            {
                return _canAddAutomaticVerticalDimensioning;
            }
            set
            {
                if (value == _canAddAutomaticVerticalDimensioning)
                {
                    return;
                }

                _canAddAutomaticVerticalDimensioning = value;
                OnPropertyChanged(nameof(CanAddAutomaticVerticalDimensioning));
            }
        }
        public bool CanAddAutomaticPerpendicularDimensioning
        {
            get
            {
                return _canAddAutomaticPerpendicularDimensioning;
            }
            set
            {
                if (value == _canAddAutomaticPerpendicularDimensioning)
                {
                    return;
                }

                _canAddAutomaticPerpendicularDimensioning = value;
                OnPropertyChanged(nameof(CanAddAutomaticPerpendicularDimensioning));
            }
        }
        public bool CanAddAutomaticNearestPointDimensioning
        {
            get
            {
                return _canAddAutomaticNearestPointDimensioning;
            }
            set
            {
                if (value == _canAddAutomaticNearestPointDimensioning)
                {
                    return;
                }

                _canAddAutomaticNearestPointDimensioning = value;
                OnPropertyChanged(nameof(CanAddAutomaticNearestPointDimensioning));
            }
        }
        public bool CanAddAutomaticRadialDimensioning
        {
            get
            {
                return _canAddAutomaticRadialDimensioning;
            }
            set
            {
                if (value == _canAddAutomaticRadialDimensioning)
                {
                    return;
                }

                _canAddAutomaticRadialDimensioning = value;
                OnPropertyChanged(nameof(CanAddAutomaticRadialDimensioning));
            }
        }
        /// <summary>
        /// Set by CheckLicense from the export type of the first active profile; HandleMouseDown
        /// ignores every press while it is false. The setter always raises PropertyChanged.
        /// </summary>
        public bool CanEditPlot
        {
            get
            {
                return _canEditPlot;
            }
            private set
            {
                _canEditPlot = value;
                OnPropertyChanged(nameof(CanEditPlot));
            }
        }
        /// <summary>
        /// DXF setting of the single selected export entry, assigned by SetDxfSettingsID.
        /// </summary>
        public DxfSetting DxfSetting
        {
            get
            {
                return _dxfSetting;
            }
            set
            {
                if (value == _dxfSetting)
                {
                    return;
                }

                _dxfSetting = value;
                OnPropertyChanged(nameof(DxfSetting));
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Ends whatever mode is active and returns the view to its resting state. Collision lines
        /// are redrawn first, so they reflect polylines that were just added, moved, joined or
        /// removed. Undo and redo history, the selection, vertex handles, pending dimensioning
        /// clicks and the in-progress polyline are all discarded, so callers must save
        /// ChangedAnnotations before calling it.
        /// </summary>
        public void CleanUpPlot()
        {
            Logger.Info("Clean up plot...");

            // PlotView stays null until the model is shown in a view, so the cursor and hint
            // resets are skipped until then.
            if (Plot.Model.PlotView != null)
            {
                Plot.Model.PlotView.SetCursorType(CursorType.Default);
                OxyPlotHelper.HidePlotHint(Plot.Model.PlotView);
            }

            DrawCollisionLines();

            IsInEditMode = false;
            ChangedAnnotations.Clear();
            ClickedToolbarButton = ClickedToolbarButton.None;
            CanExecuteUndoAddPolyLine = false;
            CanExecuteUndoAddNearestPoint = false;
            CountAddedNearestDimensionings = 0;

            UndoPoints.Clear();
            RedoPoints.Clear();
            DoubleReUndoIndexes.Clear();

            SelectedPolyLineAnnotation = null;
            ShowPreviewLine = false;
            SelectedPoint = null;

            // Removes the vertex and middle handles drawn by AddPolyLinePoints, together with any
            // temporary end marker.
            RemovePolyLinePoints();
            DimensioningDataPoints.Clear();
            // A new object keeps the next drawn polyline from starting with the points of the
            // previous one.
            AddedPolyLine = new GedoScanOfficePolyLineAnnotation();
            _tempPoint = null;

            Plot.RePlot(false);

        }

        /// <summary>
        /// Draws editing handles for SelectedPolyLineAnnotation, which must be set: one handle per
        /// vertex, and a middle handle between each consecutive pair, linked through the Previous
        /// and Next references. For vertices (0,0), (2,4), (4,4) the list becomes V0, M(1,2), V1,
        /// M(3,4), V2. Each vertex refers to its neighbouring middle handles, and each middle
        /// handle refers to its two vertices. The first and last vertices keep a null reference on
        /// their outer side, which the extension and joining logic uses to recognise line ends.
        /// </summary>
        public void AddPolyLinePoints()
        {
            Logger.Info("Add poly lines to plot...");

            ShowPreviewLine = false;

            // Old handles are removed first, so switching polylines leaves no handles of the
            // previous one; ToArray copies the matches so the collection can be changed during the
            // loop.
            foreach (var annotation in Plot.Model.Annotations.Where(a => a is GedoScanOfficePointAnnotation).ToArray())
            {
                Plot.Model.Annotations.Remove(annotation);
            }

            List<GedoScanOfficePointAnnotation> pointAnnotations = [];

            foreach (var dataPoint in SelectedPolyLineAnnotation.Points)
            {
                var point = new GedoScanOfficePointAnnotation
                {
                    X = dataPoint.X,
                    Y = dataPoint.Y,
                    Shape = PolyLineConstants.AdditionalPolyLinePointShape,
                    Fill = PolyLineConstants.AdditionalPolyLinePointColor,
                    GedoScanOfficePolyLineAnnotation = SelectedPolyLineAnnotation
                };

                // The middle handle sits at the average of the previous and current vertex;
                // HandleMouseUp treats a picked middle handle as a request to add a vertex rather
                // than to move one.
                if (pointAnnotations.Count > 0)
                {
                    var middlePoint = new GedoScanOfficePointAnnotation
                    {
                        X = (pointAnnotations[pointAnnotations.Count - 1].X + dataPoint.X) / 2,
                        Y = (pointAnnotations[pointAnnotations.Count - 1].Y + dataPoint.Y) / 2,
                        Shape = PolyLineConstants.AdditionalPolyLineMiddlePointShape,
                        Fill = PolyLineConstants.AdditionalPolyLineMiddlePointColor,
                        IsMiddlePoint = true,
                        PreviousPointAnnotation = pointAnnotations[pointAnnotations.Count - 1],
                        NextPointAnnotation = point,
                        GedoScanOfficePolyLineAnnotation = SelectedPolyLineAnnotation
                    };

                    point.PreviousPointAnnotation = middlePoint;
                    pointAnnotations[pointAnnotations.Count - 1].NextPointAnnotation = middlePoint;
                    pointAnnotations.Add(middlePoint);
                }

                pointAnnotations.Add(point);
            }

            foreach (var pointAnnotation in pointAnnotations)
            {
                Plot.Model.Annotations.Add(pointAnnotation);
            }

            Plot.RePlot(false);
        }

        /// <summary>
        /// Restores the normal line style and the configured colour of the selected polyline once
        /// editing ends; without a selection it does nothing.
        /// </summary>
        public void ResetEditPolyLines()
        {
            if (SelectedPolyLineAnnotation == null)
            {
                return;
            }

            SelectedPolyLineAnnotation.LineStyle = PolyLineConstants.AdditionalPolyLineLineStyle;
            SelectedPolyLineAnnotation.Color = OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor);
        }

        /// <summary>
        /// Writes every polyline in ChangedAnnotations to the database for each active export
        /// entry, then empties the list. For the first entry each write removes the row under the
        /// annotation's current PolyLineAnnotationID; every entry saves a freshly built one. The new
        /// id is then stored on the annotation, so the next save replaces that row instead of adding
        /// another.
        /// </summary>
        public void SavePolyLines()
        {
            if (ChangedAnnotations.Count == 0)
            {
                return;
            }

            Logger.Info("Save poly lines to database...");

            var removeOldRows = true;

            foreach (var profile in Plot.ActiveProfiles)
            {
                if (profile is not IExport2DEntry exportEntry)
                {
                    continue;
                }

                foreach (var annotation in ChangedAnnotations)
                {
                    exportEntry.TryGetLoadedSection(out var section);
                    var inclination = section.TrackInfo.Inclination;
                    // In the RotatedClockwise system the sign of the inclination is flipped before
                    // it goes to CreatePolyLineAnnotation; an inclination of 0.02 is passed as
                    // -0.02.
                    if (AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.RotatedClockwise)
                    {
                        inclination = -inclination;
                    }

                    // Factor of the current display length unit, passed with the points so
                    // CreatePolyLineAnnotation receives them together with their unit.
                    var conversionFactor = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Length).Unit.ConversionFactor();

                    var polyLineAnnotation = PolyLineHelper.CreatePolyLineAnnotation(
                        exportEntry.ExportEntryID,
                        annotation.Points.Select(p => new Point2D(p.X, p.Y)).ToList(),
                        AppSettings.Default.OxyPlotCoordinateSystem,
                        inclination,
                        annotation.EntityLayer,
                        conversionFactor);

                    if (removeOldRows)
                    {
                        ScanOfficeDatabase.RemovePolyLineAnnotation(annotation.PolyLineAnnotationID);
                    }
                    ScanOfficeDatabase.SavePolyLine(polyLineAnnotation);
                    annotation.PolyLineAnnotationID = polyLineAnnotation.PolyLineAnnotationID;
                }

                removeOldRows = false;
            }

            ChangedAnnotations.Clear();
        }

        /// <summary>
        /// Removes every dimensioning annotation from the plot and deletes all dimensioning rows of
        /// each active export entry. It then re-enables the automatic dimensioning buttons, since
        /// no automatic layer is left.
        /// </summary>
        public void RemoveAllDimensioning()
        {
            var indexes = new List<int>();

            foreach (var annotation in Plot.Model.Annotations.Where(a => a is GedoScanOfficeDimensioningAnnotation))
            {
                indexes.Add(Plot.Model.Annotations.IndexOf(annotation));
            }

            // Indexes are removed from the highest down, because removing a lower index first
            // shifts the later items. For dimensionings at 2 and 5, index 5 goes first, so index 2
            // still names the right annotation.
            indexes.Reverse();

            foreach (var index in indexes)
            {
                Plot.Model.Annotations.RemoveAt(index);
            }

            foreach (var profile in Plot.ActiveProfiles)
            {
                if (profile is IExport2DEntry exportEntry)
                {
                    ScanOfficeDatabase.RemoveAllDimensioningAnnotations(exportEntry.ExportEntryID);
                }
            }

            SetAutomaticDimensioningButtons();
            Plot.RePlot(false);
        }

        /// <summary>
        /// Stores and shows automatically generated dimensionings for every active export entry,
        /// skipping any whose two points coincide. In the RotatedClockwise system the points are
        /// rotated by the negative inclination before being converted and saved. The first, second
        /// and text points are then set back to the values they had on arrival. The database id is
        /// copied onto the annotation so a later removal can delete the matching row.
        /// </summary>
        public void AddAutomaticDimensioning(List<GedoScanOfficeDimensioningAnnotation> annotations)
        {
            foreach (var profile in Plot.ActiveProfiles)
            {
                if (profile is null || Plot is null)
                {
                    continue;
                }

                if (profile is not IExport2DEntry exportEntry)
                {
                    continue;
                }

                // The conversion factor here comes from the unit of the plot's point cloud series.
                var conversionFactor = Plot.PointCloudSeries.Unit.ConversionFactor();
                exportEntry.TryGetLoadedSection(out var section);

                foreach (var annotation in annotations)
                {
                    var firstPoint = annotation.FirstPoint;
                    var secondPoint = annotation.SecondPoint;
                    var textPoint = annotation.TextPoint;

                    if (firstPoint.Equals(secondPoint))
                    {
                        continue;
                    }

                    if (AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.RotatedClockwise)
                    {
                        var tempFirstPoint = GedoScanOfficeDimensioningAnnotation.RotatePoint(new Point2D(annotation.FirstPoint.X, annotation.FirstPoint.Y), -section.TrackInfo.Inclination);
                        var tempSecondPoint = GedoScanOfficeDimensioningAnnotation.RotatePoint(new Point2D(annotation.SecondPoint.X, annotation.SecondPoint.Y), -section.TrackInfo.Inclination);
                        var tempTextPoint = GedoScanOfficeDimensioningAnnotation.RotatePoint(new Point2D(annotation.TextPoint.X, annotation.TextPoint.Y), -section.TrackInfo.Inclination);

                        annotation.FirstPoint = new DataPoint(tempFirstPoint.X, tempFirstPoint.Y);
                        annotation.SecondPoint = new DataPoint(tempSecondPoint.X, tempSecondPoint.Y);
                        annotation.TextPoint = new DataPoint(tempTextPoint.X, tempTextPoint.Y);
                    }

                    // The converted model is what gets saved; its generated id is copied back to
                    // the annotation below.
                    var dimensioningAnnotation = OxyPlotHelper.GetDimensioningAnnotation(annotation, exportEntry.ExportEntryID, conversionFactor);
                    ScanOfficeDatabase.SaveDimensioningAnnotation(dimensioningAnnotation);

                    annotation.FirstPoint = new DataPoint(firstPoint.X, firstPoint.Y);
                    annotation.SecondPoint = new DataPoint(secondPoint.X, secondPoint.Y);
                    annotation.TextPoint = new DataPoint(textPoint.X, textPoint.Y);
                    annotation.DimensioningAnnotationID = dimensioningAnnotation.DimensioningAnnotationID;

                    Plot.Model.Annotations.Add(annotation);
                }
            }

            Plot.RePlot(false);
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Rebuilds the view for a new data tree selection. Being async void, it runs synchronously
        /// up to the first await, and an exception thrown after that is raised on the
        /// synchronisation context rather than returned to a caller. Old profiles, points and
        /// annotation layers are cleared before loading, and stored polylines are added after the
        /// points. Collision lines are drawn once polylines and clearance are in place, and the
        /// licence check runs last, against the newly active profiles. A newer selection cancels
        /// this load and waits for it to end before it clears the plot; this handler then stops.
        /// </summary>
        /// <summary>
        /// The items selected in the data tree, or null when the selection is empty.
        /// </summary>
        private static ITreeViewItemViewModel[] GetSelectedItems(DataTreeSelectionChangedEventArgs e)
        {
            var items = e?.Selection?.SelectedItems;
            return items == null || items.Length == 0 ? null : items;
        }

        private async void MessageBusOnDataTreeSelectionChanged(object sender, DataTreeSelectionChangedEventArgs e)
        {
            _selectionLoadCancellation.Cancel();
            var selectionLoadCancellation = _selectionLoadCancellation = new CancellationTokenSource();

            ShowMetaData = false;
            CleanUpPlot();
            var selectedItems = GetSelectedItems(e);

            // Hides the tool when no selection is returned or the first selected item is a group
            // node.
            if (selectedItems == null || e.Selection.SelectedItems[0] is IProfile2DGroup)
            {
                IsVisible = false;
                return;
            }

            // An empty selection also hides the tool and clears the busy state.
            if (selectedItems.Length < 1)
            {
                Progress = -1;
                IsBusy = false;
                IsVisible = false;
                return;
            }

            // All automatic dimensioning kinds are re-enabled and dimensioning hidden before
            // loading; the single-selection branch below may change them again for the new entry.
            Progress = -1;
            IsBusy = true;
            IsVisible = true;
            CanAddAutomaticHorizontalDimensioning = true;
            CanAddAutomaticVerticalDimensioning = true;
            CanAddAutomaticPerpendicularDimensioning = true;
            CanAddAutomaticNearestPointDimensioning = true;
            CanAddAutomaticRadialDimensioning = true;
            ShowDimensioning = false;

            var mainWindow = Application.Current.MainWindow;
            if (mainWindow is not null)
            {
                mainWindow.Cursor = Cursors.Wait;
            }

            try
            {
                await Task.WhenAny(_selectionLoad);
                if (selectionLoadCancellation.IsCancellationRequested)
                {
                    return;
                }

                Plot.ActiveProfiles.Clear();
                Plot.PointCloudSeries.Clear();
                Plot.RemoveAnnotationLayer("Additional Poly Lines");
                Plot.RemoveAnnotationLayer("Custom Poly Lines");
                Plot.RemoveAnnotationLayer("Clearance");
                Plot.RemoveDimensioning();

                await (_selectionLoad = LoadScanPointsAsync(selectedItems, selectionLoadCancellation.Token));
                if (selectionLoadCancellation.IsCancellationRequested)
                {
                    return;
                }

                // LoadAnnotationsForExport skips items that are not export entries, so profile
                // entries get no stored polylines either way.
                if (!IsProfileEntry)
                {
                    LoadAnnotationsForExport(selectedItems);
                }

                DrawCollisionLines();

                // Metadata and dimensioning are shown only when exactly one item is selected.
                if (e.Selection.SelectedItems.Length == 1)
                {
                    if (e.Selection.SelectedItems[0] is IProfile2DEntry profileEntry)
                    {
                        SectionMetaData = profileEntry.SectionMetaData;
                    }

                    // An export entry shows dimensioning only if a profile entry exists for it and
                    // its export group has Type 1. Stored dimensionings are added before
                    // SetAutomaticDimensioningButtons, so the buttons reflect them.
                    // ApplyAutomaticDimensioning runs last and therefore skips kinds that are
                    // already present.
                    if (e.Selection.SelectedItems[0] is IExport2DEntry exportInfo && ScanOfficeDatabase.GetProfileEntryByExportEntryID(exportInfo.ExportEntryID) is not null)
                    {
                        SectionMetaData = exportInfo.SectionMetaData;
                        ShowDimensioning = ScanOfficeDatabase.GetExportEntryByID(exportInfo.ExportEntryID).ExportGroup.Type == 1;
                        ShowAutomaticDimensioning = ShowDimensioning && AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.RotatedClockwise;

                        if (ShowDimensioning)
                        {
                            var helper = new OxyPlotHelper(Plot);
                            helper.AddDimensioning(selectedItems);
                            SetAutomaticDimensioningButtons();
                            SetDxfSettingsID(selectedItems[0]);
                            ApplyAutomaticDimensioning(selectedItems);
                        }
                    }

                    if (SectionMetaData is not null)
                    {
                        ShowMetaData = true;
                    }
                }


                CheckLicense();

                Plot.RePlot(true);
            }
            finally
            {
                IsBusy = false;
                if (mainWindow is not null)
                {
                    mainWindow.Cursor = null;
                }
            }
        }

        /// <summary>
        /// Decides CanEditPlot from the first active profile, so at least one profile must be
        /// active. Anything but an export entry can be edited, and an export entry needs the
        /// AppArmor check that matches its ExportType. Export types not listed keep the true value
        /// set at the start.
        /// </summary>
        private void CheckLicense()
        {
            CanEditPlot = true;

            if (Plot.ActiveProfiles[0] is not IExport2DEntry exportEntry)
            {
                return;
            }

            CanEditPlot = exportEntry.ExportType switch
            {
                ExportType.DataGridView => AppArmor.Check(203),
                ExportType.CSV => AppArmor.Check(206),
                ExportType.Txt => AppArmor.Check(204),
                _ => CanEditPlot
            };
        }

        /// <summary>
        /// Disables each automatic dimensioning kind whose layer name is already used by a
        /// dimensioning on the plot. For example, a plot holding one AutomaticRadialDimensioning
        /// annotation leaves only the radial button disabled.
        /// </summary>
        private void SetAutomaticDimensioningButtons()
        {
            CanAddAutomaticHorizontalDimensioning = !Plot.Model.Annotations.Any(a => a is GedoScanOfficeDimensioningAnnotation b && b.EntityLayer == "AutomaticHorizontalDimensioning");
            CanAddAutomaticVerticalDimensioning = !Plot.Model.Annotations.Any(a => a is GedoScanOfficeDimensioningAnnotation b && b.EntityLayer == "AutomaticVerticalDimensioning");
            CanAddAutomaticPerpendicularDimensioning = !Plot.Model.Annotations.Any(a => a is GedoScanOfficeDimensioningAnnotation b && b.EntityLayer == "AutomaticPerpendicularDimensioning");
            CanAddAutomaticNearestPointDimensioning = !Plot.Model.Annotations.Any(a => a is GedoScanOfficeDimensioningAnnotation b && b.EntityLayer == "AutomaticNearestPointDimensioning");
            CanAddAutomaticRadialDimensioning = !Plot.Model.Annotations.Any(a => a is GedoScanOfficeDimensioningAnnotation b && b.EntityLayer == "AutomaticRadialDimensioning");
        }

        /// <summary>
        /// A SettingsID below 1 selects the export group's DXF setting, otherwise the setting with
        /// that id is loaded: 0 reads the group setting, and 7 reads setting 7.
        /// </summary>
        private void SetDxfSettingsID(ITreeViewItemViewModel treeViewItemViewModel)
        {
            if (treeViewItemViewModel is not IExport2DEntry exportEntry)
            {
                return;
            }

            var exportGroup = ScanOfficeDatabase.GetExportEntryByID(exportEntry.ExportEntryID);
            DxfSetting = exportGroup.SettingsID < 1
                ? ScanOfficeDatabase.GetSettingFromGroup<DxfSetting>(exportGroup.ExportGroupID)
                : ScanOfficeDatabase.GetSettingByID<DxfSetting>(exportGroup.SettingsID);
        }

        /// <summary>
        /// For each selected export entry of a Type 1 group, runs the automatic dimensioning
        /// commands switched on in the group's DXF setting. Each command is also gated by its
        /// CanAdd flag, so kinds already on the plot are not run again. The order is vertical,
        /// horizontal, perpendicular, radial, then nearest point.
        /// </summary>
        private void ApplyAutomaticDimensioning(ITreeViewItemViewModel[] selectedItems)
        {
            Logger.Info("Add automatic dimensioning...");

            foreach (var profile in selectedItems)
            {
                if (profile is not IExport2DEntry exportEntry)
                {
                    continue;
                }

                var group = ScanOfficeDatabase.GetExportEntryByID(exportEntry.ExportEntryID).ExportGroup;
                if (group.Type != 1)
                {
                    continue;
                }

                Logger.Info("Get Settings for export group: " + group.Name);
                var dxfSetting = ScanOfficeDatabase.GetSettingFromGroup<DxfSetting>(group.ExportGroupID);

                if (dxfSetting.ApplyVerticalDimensioning && CanAddAutomaticVerticalDimensioning)
                {
                    AddAutomaticDimensioningVerticalCommand.Execute(null);
                }

                if (dxfSetting.ApplyHorizontalDimensioning && CanAddAutomaticHorizontalDimensioning)
                {
                    AddAutomaticDimensioningHorizontalCommand.Execute(null);
                }

                if (dxfSetting.ApplyPerpendicularDimensioning && CanAddAutomaticPerpendicularDimensioning)
                {
                    AddAutomaticDimensioningPerpendicularCommand.Execute(null);
                }

                if (dxfSetting.ApplyRadialDimensioning && CanAddAutomaticRadialDimensioning)
                {
                    AddAutomaticDimensioningRadialCommand.Execute(null);
                }

                if (dxfSetting.ApplyNextPointDimensioning && CanAddAutomaticNearestPointDimensioning)
                {
                    AddAutomaticDimensioningNearestPointCommand.Execute(null);
                }
            }
        }

        /// <summary>
        /// Handles a mouse press according to ClickedToolbarButton. The licence is checked on every
        /// press, because the active profiles change with each selection. In the None mode a left
        /// click leaves the switch and falls through to polyline selection below, while any other
        /// button opens the context menu for the hovered vertex. The other modes collect clicks for
        /// drawing, dimensioning or rectangle selection.
        /// </summary>
        private bool HandleMouseDown(IView view, OxyMouseDownEventArgs args)
        {
            CheckLicense();

            if (!CanEditPlot)
            {
                return false;
            }

            var dataPoint = OxyPlotHelper.TransformScreenPointToDataPoint(Plot.Model, args.Position);

            // Key names are rendered for the current UI culture so the hints show the keys as the
            // user knows them.
            var escapeKeyDisplayString = new KeyGesture(Key.Escape).GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var enterKeyDisplayString = new KeyGesture(Key.Enter).GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var undoKeyDisplayString = new KeyGesture(Key.Z, ModifierKeys.Control).GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var redoKeyDisplayString = new KeyGesture(Key.W, ModifierKeys.Control).GetDisplayStringForCulture(CultureInfo.CurrentUICulture);
            var shiftKeyDisplayString = ModifierKeys.Shift.ToString();

            switch (ClickedToolbarButton)
            {
                case ClickedToolbarButton.None:
                    if (args.ChangedButton == OxyMouseButton.Left)
                    {
                        break;
                    }

                    // The hovered handle is found through the StrokeThickness of 1 that
                    // HandleMouseMove gives it; with no handle hovered, or a middle handle
                    // hovered, no menu opens.
                    var polyLinePoint = (GedoScanOfficePointAnnotation)Plot.Model.Annotations.FirstOrDefault(a => a is GedoScanOfficePointAnnotation b && b.StrokeThickness == 1);
                    if (polyLinePoint == null || polyLinePoint.IsMiddlePoint)
                    {
                        return false;
                    }

                    var contextMenu = new ContextMenu();

                    var removePolyLinePointItem = new MenuItem {Header = Localizer.Get("Profile2D/RemovePolyLinePoint")};
                    // Each menu command captures the hovered handle and passes it to its remove
                    // command when chosen.
                    removePolyLinePointItem.Command = new DelegateCommand(_ => RemovePolyLinePointCommand.Execute(polyLinePoint), "HandleMouseDown");
                    contextMenu.Items.Add(removePolyLinePointItem);

                    var removePolyLineItem = new MenuItem {Header = Localizer.Get("Profile2D/RemovePolyLine")};
                    removePolyLineItem.Command = new DelegateCommand(_ => RemovePolyLineCommand.Execute(polyLinePoint), "HandleMouseDown");
                    contextMenu.Items.Add(removePolyLineItem);

                    contextMenu.IsOpen = true;

                    return true;
                case ClickedToolbarButton.DeactivatePoints:
                case ClickedToolbarButton.DeactivatePointsInverse:
                    // Both deactivation modes start a drag rectangle, and
                    // OnDeactivatePointsCompleted receives its bounds when the drag ends.
                    var manipulatorDeactivate = new MouseFromToManipulator(view as IPlotView, OnDeactivatePointsCompleted)
                    {
                        Cursor = CursorType.ZoomRectangle, ShowSelectionRectangle = true
                    };
                    PlotController.AddMouseManipulator(view, manipulatorDeactivate, args);
                    return false;
                case ClickedToolbarButton.AddPolyLine:
                    if (args.ChangedButton != OxyMouseButton.Left)
                    {
                        return false;
                    }

                    var tooltip = Localizer.Get("OxyPlotTooltip/SelectNextPoint");
                    var tooltipUndoLast = Localizer.Get("OxyPlotTooltip/UndoLast", undoKeyDisplayString);
                    var tooltipEndEditing = Localizer.Get("OxyPlotTooltip/FinishPolyLine", enterKeyDisplayString);
                    var tooltipCancelEditing = Localizer.Get("OxyPlotTooltip/CancelPolyLine", escapeKeyDisplayString);
                    OxyPlotHelper.ShowPlotHint(Plot.Model.PlotView, tooltip + "\n" + tooltipUndoLast + "\n" + tooltipEndEditing + "\n" + tooltipCancelEditing);
                    // Each left click appends a vertex to AddedPolyLine; the preview line appears
                    // with the first vertex, and undo becomes available from the second.
                    AddedPolyLine.Points.Add(dataPoint);

                    if (!ShowPreviewLine)
                    {
                        ShowPreviewLine = true;
                    }

                    if (AddedPolyLine.Points.Count > 1)
                    {
                        CanExecuteUndoAddPolyLine = true;
                    }

                    ClickedPoint = dataPoint;

                    Plot.RePlot(false);
                    return false;
                case ClickedToolbarButton.AddFreeDimensioning:
                    if (args.ChangedButton != OxyMouseButton.Left)
                    {
                        return false;
                    }

                    // Free dimensioning takes three clicks: start point, end point and text
                    // position. The hint changes after the first two. The third creates and saves
                    // the annotation, then CleanUpPlot ends the mode and empties the point list.
                    DimensioningDataPoints.Add(dataPoint);

                    switch (DimensioningDataPoints.Count)
                    {
                        case 1:
                            var endPointTooltip = Localizer.Get("OxyPlotTooltip/SelectDimensioningEndPoint");
                            var tooltipEndEditing3 = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", escapeKeyDisplayString, enterKeyDisplayString);
                            OxyPlotHelper.ShowPlotHint(Plot.Model.PlotView, endPointTooltip + "\n" + tooltipEndEditing3);
                            break;
                        case 2:
                            var textPositionTooltip = Localizer.Get("OxyPlotTooltip/SelectDimensioningTextPosition");
                            var tooltipEndEditing4 = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", escapeKeyDisplayString, enterKeyDisplayString);
                            OxyPlotHelper.ShowPlotHint(Plot.Model.PlotView, textPositionTooltip + "\n" + tooltipEndEditing4);
                            break;
                        default:
                            AddDimensioning(false);
                            CleanUpPlot();
                            break;
                    }

                    return false;
                case ClickedToolbarButton.AddTrackRelatedDimensioning:
                    if (args.ChangedButton != OxyMouseButton.Left)
                    {
                        return false;
                    }

                    // Track-related dimensioning measures from the origin, so (0,0) is stored as
                    // entry 0 on the first click. Each click is then stored after snapping, and
                    // the list reaches four entries after three clicks: origin, measured point and
                    // two text positions. The fourth entry triggers AddDimensioning with
                    // isOrthogonal true.
                    if (DimensioningDataPoints.Count == 0)
                    {
                        DimensioningDataPoints.Add(new DataPoint(0, 0));
                        var originTooltip = Localizer.Get("OxyPlotTooltip/SelectHorizontalDimensioningTextPosition");
                        var tooltipEndEditing6 = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", escapeKeyDisplayString, enterKeyDisplayString);
                        OxyPlotHelper.ShowPlotHint(Plot.Model.PlotView, originTooltip + "\n" + tooltipEndEditing6);
                    }

                    var dataPointsDictionary = GetDataPointsDictionary(dataPoint, out var clearanceAnnotation, out var searchNearClearanceProfile);

                    // When GetDataPointsDictionary returns a clearance outline, the click is
                    // replaced by the point DimensioningHelper.GetPointOnLine returns for it;
                    // otherwise the raw click is kept.
                    if (clearanceAnnotation != null)
                    {
                        var dimensioningHelper = new DimensioningHelper(clearanceAnnotation);
                        var point = dimensioningHelper.GetPointOnLine(dataPoint, dataPointsDictionary, searchNearClearanceProfile);
                        dataPoint = new DataPoint(point.X, point.Y);
                    }

                    DimensioningDataPoints.Add(dataPoint);

                    if (DimensioningDataPoints.Count == 3)
                    {
                        OxyPlotHelper.HidePlotHint(Plot.Model.PlotView);
                        var tooltip10 = Localizer.Get("OxyPlotTooltip/SelectVerticalDimensioningTextPosition");
                        var tooltipEndEditing10 = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", escapeKeyDisplayString, enterKeyDisplayString);
                        OxyPlotHelper.ShowPlotHint(Plot.Model.PlotView, tooltip10 + "\n" + tooltipEndEditing10);
                    }

                    if (DimensioningDataPoints.Count != 4)
                    {
                        return false;
                    }

                    AddDimensioning(true);
                    CleanUpPlot();


                    return false;
                case ClickedToolbarButton.AddNearestPointDimensioning:
                    if (args.ChangedButton != OxyMouseButton.Left)
                    {
                        return false;
                    }

                    // Nearest-point dimensioning completes in one click. The helper returns a pair
                    // of points, the text goes at the point Line2D.GetMiddlePoint gives for that
                    // pair, and the annotation is saved with correctAngle true. A null result
                    // ignores the click.
                    var dataPointsDictionary3 = GetDataPointsDictionary(dataPoint, out var clearanceAnnotation3, out var searchNearClearanceProfile3);
                    var dimensioningHelper3 = new DimensioningHelper(clearanceAnnotation3);
                    var result3 = dimensioningHelper3.GetNearestDimensioningPointFromPoint(dataPoint, dataPointsDictionary3, searchNearClearanceProfile3);

                    if (result3 is null)
                    {
                        return false;
                    }

                    DimensioningDataPoints.AddRange(result3);
                    var textPosition = Line2D.GetMiddlePoint(new Point2D(result3[0].X, result3[0].Y), new Point2D(result3[1].X, result3[1].Y));
                    DimensioningDataPoints.Add(new DataPoint(textPosition.X, textPosition.Y));

                    //Call Add Dimensioning
                    AddDimensioning(false, true);

                    CanExecuteUndoAddNearestPoint = true;
                    // The point list is cleared here instead of calling CleanUpPlot, so the mode
                    // stays active for more clicks; the counter records how many were placed since
                    // the last CleanUpPlot.
                    CountAddedNearestDimensionings++;

                    DimensioningDataPoints.Clear();
                    Plot.RePlot(false);

                    return false;
                case ClickedToolbarButton.RemoveDimensioning:

                    // Picks the nearest dimensioning whose layer name contains Dimensioning, which
                    // includes the automatic layers, and that lies within a quarter of the first
                    // axis' minor step. For a minor step of 0.2 a click must be closer than 0.05.
                    // The buttons are recomputed afterwards, so a removed automatic kind can be
                    // added again.
                    var dimensioningAnnotationToRemove = (GedoScanOfficeDimensioningAnnotation)Plot.Model.Annotations.Where(a => a is GedoScanOfficeDimensioningAnnotation hb && hb.EntityLayer.Contains("Dimensioning") && hb.GetDistance(dataPoint) < Plot.Model.Axes[0].ActualMinorStep / 4).MinBy(a => ((GedoScanOfficeDimensioningAnnotation)a).GetDistance(dataPoint));

                    if (dimensioningAnnotationToRemove != null)
                    {
                        Plot.Model.Annotations.Remove(dimensioningAnnotationToRemove);
                        ScanOfficeDatabase.RemoveDimensioningAnnotation(dimensioningAnnotationToRemove.DimensioningAnnotationID);
                    }

                    SetAutomaticDimensioningButtons();
                    Plot.RePlot(false);

                    return false;
                case ClickedToolbarButton.RemovePolyLinePoints:
                    // Drag rectangle for removing polyline vertices;
                    // OnRemovePolyLinePointsCompleted receives its bounds.
                    var manipulatorRemovePoints = new MouseFromToManipulator(view as IPlotView, OnRemovePolyLinePointsCompleted)
                    {
                        Cursor = CursorType.ZoomRectangle, ShowSelectionRectangle = true
                    };
                    PlotController.AddMouseManipulator(view, manipulatorRemovePoints, args);
                    return false;
                default:
                    return false;
            }

            // Reached only by a left click in the None mode. Selects the nearest editable polyline
            // within a quarter minor step, excluding the clearance outline.
            var minBy = Plot.Model.Annotations
                .Where(a => a is GedoScanOfficePolyLineAnnotation t && t.IsEditable && t.EntityLayer != "Clearance" &&
                            t.GetDistance(dataPoint) < Plot.Model.Axes[0].ActualMinorStep / 4).MinBy(a => ((GedoScanOfficePolyLineAnnotation)a).GetDistance(dataPoint));
            var selectedPolyLineAnnotation = (GedoScanOfficePolyLineAnnotation)minBy;

            if (selectedPolyLineAnnotation == null)
            {
                return false;
            }

            // Clicking the polyline that is already selected picks a handle to move or add from,
            // unless the preview line already shows a pick in progress.
            if (SelectedPolyLineAnnotation == selectedPolyLineAnnotation)
            {
                if (!ShowPreviewLine)
                {
                    SetClickedPointAnnotation(dataPoint);
                }

                return false;
            }

            // While a handle is picked, clicking near another polyline does not switch the
            // selection; the following mouse-up completes the pending edit instead.
            if (SelectedPoint != null)
            {
                return false;
            }

            SelectedPoint = null;

            _clickCount = 0;

            // The previously selected polyline gets its normal style back before the new one is
            // highlighted.
            if (SelectedPolyLineAnnotation != null)
            {
                SelectedPolyLineAnnotation.LineStyle = PolyLineConstants.AdditionalPolyLineLineStyle;
                SelectedPolyLineAnnotation.Color = OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor);
            }

            // When the latest undo entry is marked IsPolyLine, the changed annotations and the
            // undo history are dropped before the new selection starts.
            if (UndoPoints.Any() && UndoPoints[UndoPoints.Count - 1].IsPolyLine)
            {
                ChangedAnnotations.Clear();
                UndoPoints.Clear();
            }

            // The newly selected polyline is recorded as changed, so Enter, Escape or a join saves
            // it.
            if (!ChangedAnnotations.Contains(selectedPolyLineAnnotation))
            {
                ChangedAnnotations.Add(selectedPolyLineAnnotation);

            }

            SelectedPolyLineAnnotation = selectedPolyLineAnnotation;
            SelectedPolyLineAnnotation.LineStyle = PolyLineConstants.EditAdditionalPolyLineLineStyle;
            SelectedPolyLineAnnotation.Color = PolyLineConstants.EditAdditionalPolyLineColor;
            AddPolyLinePoints();

            var tooltip1 = Localizer.Get("OxyPlotTooltip/ChoosePointToMove");
            var tooltip2 = Localizer.Get("OxyPlotTooltip/ChoosePointToAdd");
            var tooltip3 = Localizer.Get("OxyPlotTooltip/ExtendLine", shiftKeyDisplayString);
            var tooltip4 = Localizer.Get("OxyPlotTooltip/UndoLast", undoKeyDisplayString);
            var tooltip5 = Localizer.Get("OxyPlotTooltip/RedoLast", redoKeyDisplayString);
            var tooltip6 = Localizer.Get("OxyPlotTooltip/EndEditingPolyLine", enterKeyDisplayString, escapeKeyDisplayString);
            OxyPlotHelper.ShowPlotHint(Plot.Model.PlotView, tooltip1 + "\n" + tooltip2 + "\n" + tooltip3 + "\n" + tooltip4 + "\n" + tooltip5 + "\n" + tooltip6);
            IsInEditMode = true;

            return true;

        }

        /// <summary>
        /// Completes an edit on the picked handle, only in the None mode. SetClickedPointAnnotation
        /// leaves _clickCount at 1, so the release of that same press raises it to 2 and returns
        /// with the handle still picked. The release of the next press reaches 3 and performs the
        /// edit at the release position. A vertex is joined to a nearby line end, extended with
        /// Shift, or moved; a middle handle adds a vertex.
        /// </summary>
        private bool HandleMouseUp(IView view, OxyMouseEventArgs args)
        {
            var dataPoint = OxyPlotHelper.TransformScreenPointToDataPoint(Plot.Model, args.Position);

            if (ClickedToolbarButton != ClickedToolbarButton.None)
            {
                return false;
            }

            if (SelectedPoint == null)
            {
                return false;
            }

            _clickCount++;

            if (_clickCount == 2)
            {
                return false;
            }

            if (SelectedPoint.IsMiddlePoint == false)
            {
                // A temporary end marker from HandleMouseMove means the picked line end is near
                // another polyline's end, so the two lines are joined.
                if (_tempPoint != null)
                {
                    ConnectPolyLines();
                }
                else if ((Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift && (SelectedPoint.PreviousPointAnnotation == null || SelectedPoint.NextPointAnnotation == null))
                {
                    // Shift on an end vertex extends the line in two steps. The end vertex is
                    // moved to the release position, the neighbouring middle handle is picked, and
                    // a vertex is added at the old end position. An end at (0,0) released at
                    // (-2,0) therefore ends up at (-2,0), with a vertex added at (0,0). The undo
                    // count after both steps is stored in DoubleReUndoIndexes.
                    var newPoint = new DataPoint(SelectedPoint.X, SelectedPoint.Y);

                    //Move point
                    MovePolyLinePointCommand.Execute(dataPoint);

                    var pointAnnotation = SelectedPoint.PreviousPointAnnotation ?? SelectedPoint.NextPointAnnotation;

                    SelectedPoint = pointAnnotation;

                    //Add new point
                    AddPolyLinePointCommand.Execute(newPoint);
                    DoubleReUndoIndexes.Add(UndoPoints.Count);
                }

                else
                {
                    MovePolyLinePointCommand.Execute(dataPoint);
                }
            }

            else
            {
                AddPolyLinePointCommand.Execute(dataPoint);
            }

            // The pick is cleared and the counter reset, so the next press starts a new selection.
            SelectedPoint = null;

            _clickCount = 0;

            Plot.RePlot(false);
            ShowPreviewLine = false;

            return true;
        }

        /// <summary>
        /// Updates hover feedback while a polyline is being edited in the None mode. If the picked
        /// handle is a line end and another polyline's end is within one minor step, a temporary
        /// marker is added there. All handles then get their normal stroke back, and the nearest
        /// one within a quarter minor step gets a pink stroke of thickness 1. HandleMouseDown uses
        /// that thickness to find the hovered vertex.
        /// </summary>
        private bool HandleMouseMove(IView view, OxyMouseEventArgs args)
        {
            if (ClickedToolbarButton != ClickedToolbarButton.None || !IsInEditMode)
            {
                return false;
            }

            if (_tempPoint != null)
            {
                // The marker from the previous move is removed first, so it stays only while the
                // mouse remains near a line end.
                Plot.Model.Annotations.Remove(_tempPoint);
                _tempPoint = null;
            }

            var mousePoint = OxyPlotHelper.TransformScreenPointToDataPoint(Plot.Model, args.Position);

            if (SelectedPoint is { IsMiddlePoint: false } && (SelectedPoint.PreviousPointAnnotation == null ||
                                                              SelectedPoint.NextPointAnnotation == null))
            {
                AddNearbyPolyLineTempPoint(mousePoint);
            }

            // Strokes of all handles are reset before highlighting, so only one handle is
            // highlighted at a time.
            foreach (var shapeAnnotation in Plot.Model.Annotations.Where(a => a is GedoScanOfficePointAnnotation)
                .ToArray().OfType<GedoScanOfficePointAnnotation>())
            {
                shapeAnnotation.Stroke = PolyLineConstants.AdditionalPolyLinePointColor;
                shapeAnnotation.StrokeThickness = 0;

                if (shapeAnnotation.IsMiddlePoint)
                {
                    shapeAnnotation.Stroke = PolyLineConstants.AdditionalPolyLineMiddlePointColor;
                }
            }

            var shapeAnnotationsInEditMode = Plot.Model.Annotations.Where(a => a is GedoScanOfficePointAnnotation t && t.GetDistance(mousePoint) < Plot.Model.Axes[0].ActualMinorStep / 4);
            var shapeAnnotation1 = (GedoScanOfficePointAnnotation)shapeAnnotationsInEditMode.MinBy(a => ((GedoScanOfficePointAnnotation)a).GetDistance(mousePoint));

            if (shapeAnnotation1 == null)
            {
                Plot.RePlot(false);
                return false;
            }
            shapeAnnotation1.StrokeThickness = 1;
            shapeAnnotation1.Stroke = OxyColors.HotPink;
            Plot.RePlot(false);
            return false;
        }

        /// <summary>
        /// Cancels the active mode. A polyline being drawn is taken off the plot without saving.
        /// When a polyline is selected for editing, its edits are saved first if undo or redo
        /// history exists. CleanUpPlot runs in every case.
        /// </summary>
        private void HandleEscapeDown(IPlotView view, IController controller, OxyKeyEventArgs args)
        {
            switch (ClickedToolbarButton)
            {
                case ClickedToolbarButton.RemoveDimensioning:
                    RemoveDimensioningCommand.Execute(null);
                    break;
                case ClickedToolbarButton.AddPolyLine:
                    Plot.Model.Annotations.Remove(AddedPolyLine);
                    break;
                case ClickedToolbarButton.None:
                {
                    if (SelectedPolyLineAnnotation != null)
                    {
                        ResetEditPolyLines();
                        if (RedoPoints.Count > 0 || UndoPoints.Count > 0)
                        {
                            SavePolyLines();
                        }
                    }

                    break;
                }
            }

            CleanUpPlot();
        }

        /// <summary>
        /// Finishes the current mode. A drawn polyline is kept only with at least two vertices; it
        /// is then made editable, put on the Custom Poly Lines layer and saved. In other modes,
        /// pending polyline edits are saved when undo or redo history exists.
        /// </summary>
        private void HandleEnterDown(IPlotView view, IController controller, OxyKeyEventArgs args)
        {
            if (AddedPolyLine.Points.Count > 1)
            {
                AddedPolyLine.Color = OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DPolyLineColor);
                AddedPolyLine.LineStyle = PolyLineConstants.AdditionalPolyLineLineStyle;
                AddedPolyLine.EntityLayer = "Additional Poly Lines";
            }

            if (ClickedToolbarButton == ClickedToolbarButton.AddPolyLine)
            {
                if (AddedPolyLine.Points.Count > 1)
                {
                    AddedPolyLine.IsEditable = true;
                    AddedPolyLine.EntityLayer = "Custom Poly Lines";
                    ChangedAnnotations.Add(AddedPolyLine);
                    SavePolyLines();
                }
            }
            else if (RedoPoints.Count > 0 || UndoPoints.Count > 0)
            {
                SavePolyLines();
            }

            ResetEditPolyLines();
            CleanUpPlot();
        }

        /// <summary>
        /// Deletes the selected polyline only while it is being edited in the None mode.
        /// </summary>
        private void HandleDeleteDown(IPlotView view, IController controller, OxyKeyEventArgs args)
        {
            if (ClickedToolbarButton != ClickedToolbarButton.None || !IsInEditMode)
            {
                return;
            }

            RemovePolyLineCommand.Execute(SelectedPolyLineAnnotation);
            ShowPreviewLine = false;
        }

        /// <summary>
        /// While drawing, undo runs only with two or more vertices, so the first vertex always
        /// remains, and the undo button is disabled once fewer than two are left. The nearest-point
        /// mode undoes its last dimensioning. The deactivation and other dimensioning modes ignore
        /// the key.
        /// </summary>
        private void HandleControlAndZKeyDown(IPlotView view, IController controller, OxyKeyEventArgs args)
        {
            switch (ClickedToolbarButton)
            {
                case ClickedToolbarButton.AddPolyLine:
                    if (AddedPolyLine.Points.Count > 1)
                    {
                        UndoAddPolyLineCommand.Execute(null);
                        if (AddedPolyLine.Points.Count < 2)
                        {
                            CanExecuteUndoAddPolyLine = false;
                        }
                    }
                    break;
                case ClickedToolbarButton.AddNearestPointDimensioning:
                    UndoAddNearestPointCommand.Execute(null);
                    break;
                case ClickedToolbarButton.DeactivatePoints:
                case ClickedToolbarButton.DeactivatePointsInverse:
                case ClickedToolbarButton.AddFreeDimensioning:
                case ClickedToolbarButton.AddTrackRelatedDimensioning:
                case ClickedToolbarButton.RemoveDimensioning:
                    break;
                case ClickedToolbarButton.None:
                default:
                    UndoCommand.Execute(null);
                    break;
            }
        }

        /// <summary>
        /// Redo applies only to polyline editing in the None mode.
        /// </summary>
        private void HandleControlAndWKeyDown(IPlotView view, IController controller, OxyKeyEventArgs args)
        {
            if (ClickedToolbarButton != ClickedToolbarButton.None)
            {
                return;
            }

            RedoCommand.Execute(null);
        }

        /// <summary>
        /// Applies the dragged rectangle to the scan points of every active profile. In inverse
        /// mode, all existing deactivations of profile entries are first reset in the plot and
        /// deleted from the database, and the points in the rectangle are marked Activated instead
        /// of Deactivated. The corners are rotated by the negative inclination and divided by the
        /// unit factor: with factor 1000, a rotated corner at (1500, 300) becomes (1.5, 0.3).
        /// Inverse mode ends with CleanUpPlot; normal mode stays active for further drags.
        /// </summary>
        private void OnDeactivatePointsCompleted(DataPoint tls, DataPoint tle, Bounds2D bounds)
        {
            var deactivationType = DeactivationType.Deactivated;
            var helper = new OxyPlotHelper(Plot);

            if (ClickedToolbarButton == ClickedToolbarButton.DeactivatePointsInverse)
            {
                deactivationType = DeactivationType.Activated;
                foreach (var profile in Plot.ActiveProfiles)
                {
                    if (profile is null || Plot is null)
                        continue;

                    if (profile is not IProfile2DEntry loadedEntry)
                        continue;

                    helper.ResetDeactivatedPoints(loadedEntry);
                    ScanOfficeDatabase.DeleteDeactivatedPoints(1, loadedEntry.ProfileEntryID);
                }
            }


            foreach (var profile in Plot.ActiveProfiles)
            {
                profile.TryGetLoadedSection(out var scanSection);
                var minPoint = DataManipulationHelper.RotateData(new Point2D(bounds.MinX, bounds.MinY), AppSettings.Default.OxyPlotCoordinateSystem,
                    -scanSection.TrackInfo.Inclination);
                var maxPoint = DataManipulationHelper.RotateData(new Point2D(bounds.MaxX, bounds.MaxY), AppSettings.Default.OxyPlotCoordinateSystem,
                    -scanSection.TrackInfo.Inclination);

                var conversionFactor = Plot.PointCloudSeries.Unit.ConversionFactor();
                var profileBounds = new Bounds2D(minPoint.X / conversionFactor, minPoint.Y / conversionFactor, maxPoint.X / conversionFactor, maxPoint.Y / conversionFactor);

                helper.AddDeactivatedPoints(profile, profileBounds, deactivationType, true);
            }

            //clean plot up after inverse
            if (ClickedToolbarButton == ClickedToolbarButton.DeactivatePointsInverse)
            {
                CleanUpPlot();
            }
        }

        /// <summary>
        /// Deletes from the database every vertex of the Additional Poly Lines layer that lies
        /// inside the dragged rectangle, after converting the rectangle the same way as
        /// OnDeactivatePointsCompleted. All polylines are then removed from the plot and reloaded
        /// from the database.
        /// </summary>
        private void OnRemovePolyLinePointsCompleted(DataPoint tls, DataPoint tle, Bounds2D bounds)
        {
            var polyLinesRemoved = false;
            var helper = new OxyPlotHelper(Plot);

            foreach (var profile in Plot.ActiveProfiles)
            {
                if (profile is null || Plot is null)
                    continue;

                if (profile is not IExport2DEntry export2DEntry)
                    continue;

                export2DEntry.TryGetLoadedSection(out var scanSection);
                var minPoint = DataManipulationHelper.RotateData(new Point2D(bounds.MinX, bounds.MinY), AppSettings.Default.OxyPlotCoordinateSystem,
                    -scanSection.TrackInfo.Inclination);
                var maxPoint = DataManipulationHelper.RotateData(new Point2D(bounds.MaxX, bounds.MaxY), AppSettings.Default.OxyPlotCoordinateSystem,
                    -scanSection.TrackInfo.Inclination);

                var conversionFactor = Plot.PointCloudSeries.Unit.ConversionFactor();
                var entryBounds = new Bounds2D(minPoint.X / conversionFactor, minPoint.Y / conversionFactor, maxPoint.X / conversionFactor, maxPoint.Y / conversionFactor);

                // Only the Additional Poly Lines layer is searched, so clearance and custom
                // polylines keep all their points.
                var removePolyLinePoints = new List<PolyLineAnnotationPoint>();
                foreach (var polyLineAnnotation in ScanOfficeDatabase.GetPolyLineAnnotations(export2DEntry.ExportEntryID).Where(p => p.Layer.Equals("Additional Poly Lines")))
                {
                    foreach (var annotationPoint in polyLineAnnotation.PolyLineAnnotationPointPoints)
                    {
                        if (entryBounds.Contains(new Point2D(annotationPoint.Coordinate.X, annotationPoint.Coordinate.Y)))
                        {
                            removePolyLinePoints.Add(annotationPoint);
                        }
                    }
                }

                foreach (var removePolyLinePoint in removePolyLinePoints)
                {
                    ScanOfficeDatabase.RemovePolyLineAnnotationPoint(removePolyLinePoint.PolyLineAnnotationPointID);
                }

                // The plot is rebuilt from the database instead of being edited in place, so it
                // shows exactly the points that remain stored.
                if (!polyLinesRemoved)
                {
                    RemoveAllPolyLines();
                    polyLinesRemoved = true;
                }
                helper.AddPolyLinesToPlot(export2DEntry);
            }

            CleanUpPlot();
        }

        /// <summary>
        /// Joins the selected polyline to the polyline that owns _tempPoint. The selected line is
        /// reversed if the picked end is its first vertex, and the other line is reversed if the
        /// marker is its last vertex, so the picked end meets the marked end. For A-B-C picked at A
        /// and D-E-F marked at F, the result is C-B-A-F-E-D. The absorbed polyline is removed from
        /// the plot and the database, and the joined one is saved.
        /// </summary>
        private void ConnectPolyLines()
        {
            var pointAnnotationDataPoint = SelectedPolyLineAnnotation.Points.First();
            // Reversing makes the picked end the last vertex, so the appended points continue from
            // it.
            if (pointAnnotationDataPoint.Equals(new DataPoint(SelectedPoint.X, SelectedPoint.Y)))
            {
                SelectedPolyLineAnnotation.Points.Reverse(0, SelectedPolyLineAnnotation.Points.Count);
            }

            var lastPolyLinePoint = _tempPoint.GedoScanOfficePolyLineAnnotation.Points.Last();
            // Reversing makes the marked end the first vertex of the line being absorbed.
            if (lastPolyLinePoint.Equals(new DataPoint(_tempPoint.X, _tempPoint.Y)))
            {
                _tempPoint.GedoScanOfficePolyLineAnnotation.Points.Reverse(0, _tempPoint.GedoScanOfficePolyLineAnnotation.Points.Count);
            }

            SelectedPolyLineAnnotation.Points.AddRange(_tempPoint.GedoScanOfficePolyLineAnnotation.Points);
            Plot.Model.Annotations.Remove(_tempPoint.GedoScanOfficePolyLineAnnotation);
            ScanOfficeDatabase.RemovePolyLineAnnotation(_tempPoint.GedoScanOfficePolyLineAnnotation.PolyLineAnnotationID);

            ResetEditPolyLines();
            SavePolyLines();
            CleanUpPlot();
        }

        /// <summary>
        /// Collects the polylines DimensioningHelper should search. If a clearance outline is
        /// within one minor step, every Additional Poly Lines polyline is returned under keys 0, 1,
        /// 2 and onward, and the flag is true. Otherwise only the nearest additional polyline is
        /// returned under key 0, together with the first clearance outline on the plot, and the
        /// flag is false. With neither nearby, the dictionary is empty and clearanceAnnotation is
        /// null.
        /// </summary>
        private Dictionary<int, DataPoint[]> GetDataPointsDictionary(DataPoint dataPoint, out GedoScanOfficePolyLineAnnotation clearanceAnnotation, out bool searchNearClearanceProfile)
        {
            clearanceAnnotation = GetNearbyPolyLineAnnotation(dataPoint, "Clearance");
            var dataPointsDictionary = new Dictionary<int, DataPoint[]>();
            searchNearClearanceProfile = false;

            if (clearanceAnnotation != null)
            {
                searchNearClearanceProfile = true;

                var polyLineAnnotations = Plot.Model.Annotations
                    .Where(a => a is GedoScanOfficePolyLineAnnotation { EntityLayer: "Additional Poly Lines" })
                    .ToArray();
                List<GedoScanOfficePolyLineAnnotation> polyLineAnnotationList = [];
                foreach (var polyLineAnnotation in polyLineAnnotations)
                {
                    polyLineAnnotationList.Add((GedoScanOfficePolyLineAnnotation)polyLineAnnotation);
                }

                var i = 0;
                foreach (var polyLineAnnotation in polyLineAnnotationList)
                {
                    dataPointsDictionary.Add(i, polyLineAnnotation.Points.ToArray());
                    i++;
                }
            }

            else
            {
                var polyLineAnnotation = GetNearbyPolyLineAnnotation(dataPoint, "Additional Poly Lines");

                if (polyLineAnnotation != null)
                {
                    clearanceAnnotation = (GedoScanOfficePolyLineAnnotation)Plot.Model.Annotations.FirstOrDefault(a =>
                        a is GedoScanOfficePolyLineAnnotation { EntityLayer: "Clearance" });
                    dataPointsDictionary.Add(0, polyLineAnnotation.Points.ToArray());
                }
            }

            return dataPointsDictionary;
        }

        /// <summary>
        /// Returns the nearest polyline whose layer name contains the given text and whose distance
        /// is below one minor step of the first axis, or null. The layer is matched as a substring,
        /// so any layer name containing the text qualifies.
        /// </summary>
        private GedoScanOfficePolyLineAnnotation GetNearbyPolyLineAnnotation(DataPoint dataPoint, string layer)
        {
            var tolerance = Plot.Model.Axes[0].ActualMinorStep;
            var nearPolyLines = Plot.Model.Annotations.Where(a =>
                a is GedoScanOfficePolyLineAnnotation b && b.EntityLayer.Contains(layer) &&
                b.GetDistance(dataPoint) < tolerance);

            return (GedoScanOfficePolyLineAnnotation)nearPolyLines.MinBy(a => ((GedoScanOfficePolyLineAnnotation)a).GetDistance(dataPoint));
        }

        /// <summary>
        /// Places a temporary marker on the first or last vertex of the nearest additional polyline
        /// when that vertex lies within one minor step of the mouse. When both ends qualify, the
        /// last vertex wins. A candidate at the picked handle's own position is rejected, so a line
        /// end is not offered as its own join target.
        /// </summary>
        private void AddNearbyPolyLineTempPoint(DataPoint dataPoint)
        {
            var tolerance = Plot.Model.Axes[0].ActualMinorStep;
            var selectedAnnotation = GetNearbyPolyLineAnnotation(dataPoint, "Additional Poly Lines");

            if (selectedAnnotation == null || selectedAnnotation == SelectedPolyLineAnnotation)
            {
                return;
            }

            var firstPoint = selectedAnnotation.Points.First();
            var lastPoint = selectedAnnotation.Points.Last();
            var firstNextPoint = new Point2D(firstPoint.X, firstPoint.Y);
            var lastNextPoint = new Point2D(lastPoint.X, lastPoint.Y);
            var mousePoint = new Point2D(dataPoint.X, dataPoint.Y);

            var nextPoint = Point2D.Undefined;

            if (firstNextPoint.Distance(mousePoint) < tolerance)
            {
                nextPoint = firstNextPoint;
            }

            if (lastNextPoint.Distance(mousePoint) < tolerance)
            {
                nextPoint = lastNextPoint;
            }

            if (nextPoint == Point2D.Undefined || nextPoint.Equals(new Point2D(SelectedPoint.X, SelectedPoint.Y)))
            {
                return;
            }

            // Tagged TempPoint and kept in _tempPoint; HandleMouseMove removes it on the next
            // move, and HandleMouseUp joins the lines if it is still present on release.
            _tempPoint = new GedoScanOfficePointAnnotation
            {
                X = nextPoint.X,
                Y = nextPoint.Y,
                Shape = PolyLineConstants.AdditionalPolyLinePointShape,
                Fill = PolyLineConstants.AdditionalPolyLinePointColor,
                Stroke = OxyColors.HotPink,
                StrokeThickness = 1,
                IsMiddlePoint = false,
                GedoScanOfficePolyLineAnnotation = selectedAnnotation,
                Tag = "TempPoint"
            };

            Plot.Model.Annotations.Add(_tempPoint);
        }

        /// <summary>
        /// Builds and saves dimensionings from DimensioningDataPoints for every active export
        /// entry. Entries 0 and 1 are the measured points and entry 2 is the text point of a
        /// vertically drawn annotation. With four entries, a second, horizontally drawn annotation
        /// uses entry 3 as its text point. Coincident points are skipped. In the RotatedClockwise
        /// system the second point is rotated by the negative inclination, and the first point too
        /// unless isOrthogonal.
        /// </summary>
        private void AddDimensioning(bool isOrthogonal, bool correctAngle = false)
        {
            foreach (var profile in Plot.ActiveProfiles)
            {
                if (profile is null || Plot is null)
                {
                    continue;
                }

                if (profile is not IExport2DEntry exportEntry)
                {
                    continue;
                }

                profile.TryGetLoadedSection(out var scanSection);


                var firstPoint = new DataPoint(DimensioningDataPoints[0].X, DimensioningDataPoints[0].Y);
                var secondPoint = new DataPoint(DimensioningDataPoints[1].X, DimensioningDataPoints[1].Y);

                if (firstPoint.Equals(secondPoint))
                {
                    continue;
                }

                if (AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.RotatedClockwise)
                {
                    var rotatedSecond = GedoScanOfficeDimensioningAnnotation.RotatePoint(
                        new Point2D(DimensioningDataPoints[1].X, DimensioningDataPoints[1].Y), -scanSection.TrackInfo.Inclination);
                    secondPoint = new DataPoint(rotatedSecond.X, rotatedSecond.Y);
                    if (!isOrthogonal)
                    {
                        var rotatedFirst = GedoScanOfficeDimensioningAnnotation.RotatePoint(
                            new Point2D(DimensioningDataPoints[0].X, DimensioningDataPoints[0].Y),
                            -scanSection.TrackInfo.Inclination);
                        firstPoint = new DataPoint(rotatedFirst.X, rotatedFirst.Y);
                    }
                }


                var dimensioningAnnotation = new GedoScanOfficeDimensioningAnnotation
                {
                    CorrectAngle = correctAngle,
                    IsOrthogonal = isOrthogonal,
                    FirstPoint = firstPoint,
                    SecondPoint = secondPoint,
                    DimensioningDirection = Brimeto.Rw.OxyPlotExtensions.DimensioningDirection.DrawVertical,
                    TextPoint = DimensioningDataPoints[2],
                    EntityLayer = "Dimensioning",
                    Unit = Plot.GetUnitForDimensioning(),
                    RotatePoints = AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.RotatedClockwise,
                    Inclination = scanSection.TrackInfo.Inclination,
                    DimensioningTextColor = OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningTextColor),
                    LineColor = OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor)
                };

                var conversionFactor = Plot.PointCloudSeries.Unit.ConversionFactor();

                // The model is saved first so its generated id can be stored on the plot
                // annotation; the remove handler uses that id to delete the row.
                var dimensioningAnnotationModel = OxyPlotHelper.GetDimensioningAnnotation(dimensioningAnnotation, exportEntry.ExportEntryID, conversionFactor);

                ScanOfficeDatabase.SaveDimensioningAnnotation(dimensioningAnnotationModel);

                dimensioningAnnotation.DimensioningAnnotationID = dimensioningAnnotationModel.DimensioningAnnotationID;

                Plot.Model.Annotations.Add(dimensioningAnnotation);

                // Free and nearest-point input stops after one annotation; only track-related
                // input reaches four entries.
                if (DimensioningDataPoints.Count != 4)
                {
                    continue;
                }

                var dimensioningAnnotation1 = new GedoScanOfficeDimensioningAnnotation
                {
                    CorrectAngle = correctAngle,
                    IsOrthogonal = isOrthogonal,
                    FirstPoint = firstPoint,
                    SecondPoint = secondPoint,
                    DimensioningDirection = Brimeto.Rw.OxyPlotExtensions.DimensioningDirection.DrawHorizontal,
                    TextPoint = DimensioningDataPoints[3],
                    EntityLayer = "Dimensioning",
                    Unit = Plot.GetUnitForDimensioning(),
                    RotatePoints = AppSettings.Default.OxyPlotCoordinateSystem == OxyPlotCoordinateSystem.RotatedClockwise,
                    Inclination = scanSection.TrackInfo.Inclination,
                    DimensioningTextColor = OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningTextColor),
                    LineColor = OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DDimensioningColor)
                };

                var dimensioningAnnotationModel1 = OxyPlotHelper.GetDimensioningAnnotation(dimensioningAnnotation1, exportEntry.ExportEntryID, conversionFactor);

                ScanOfficeDatabase.SaveDimensioningAnnotation(dimensioningAnnotationModel1);

                dimensioningAnnotation1.DimensioningAnnotationID = dimensioningAnnotationModel1.DimensioningAnnotationID;

                Plot.Model.Annotations.Add(dimensioningAnnotation1);

            }

        }

        /// <summary>
        /// Removes every point annotation, which covers the vertex handles and any temporary end
        /// marker.
        /// </summary>
        private void RemovePolyLinePoints()
        {
            var shapeAnnotations = Plot.Model.Annotations.Where(a => a is GedoScanOfficePointAnnotation).ToArray();
            var length = shapeAnnotations.Length;
            for (var i = 0; i < length; i++)
            {
                Plot.Model.Annotations.Remove(shapeAnnotations[i]);
            }
        }

        /// <summary>
        /// Removes every polyline annotation from the plot, whatever its layer.
        /// </summary>
        private void RemoveAllPolyLines()
        {
            var polyLineAnnotations = Plot.Model.Annotations.Where(a => a is GedoScanOfficePolyLineAnnotation).ToArray();
            var length = polyLineAnnotations.Length;
            for (var i = 0; i < length; i++)
            {
                Plot.Model.Annotations.Remove(polyLineAnnotations[i]);
            }
        }

        /// <summary>
        /// Picks the nearest handle within a quarter minor step, shows the preview line from the
        /// click and sets _clickCount to 1, so HandleMouseUp keeps the pick on the release of this
        /// same press.
        /// </summary>
        private void SetClickedPointAnnotation(DataPoint mousePoint)
        {
            var selectedPointAnnotation = (GedoScanOfficePointAnnotation)Plot.Model.Annotations.Where(a =>
                    a is GedoScanOfficePointAnnotation t && t.GetDistance(mousePoint) < Plot.Model.Axes[0].ActualMinorStep / 4)
                .MinBy(a => ((GedoScanOfficePointAnnotation)a).GetDistance(mousePoint));

            if (selectedPointAnnotation == null)
            {
                return;
            }

            ClickedPoint = mousePoint;
            SelectedPoint = selectedPointAnnotation;
            ShowPreviewLine = true;
            _clickCount = 1;
        }

        /// <summary>
        /// Each item reports two progress stages, fetching and appending, so the total is twice the
        /// item count: 3 items give 6 stages. The deactivation filter is applied once, after all
        /// sections are on the plot. A cancelled load appends nothing more and stops before the next
        /// item.
        /// </summary>
        private async Task LoadScanPointsAsync(ITreeViewItemViewModel[] selectedItems, CancellationToken ct)
        {
            Logger.Info("Load scan points...");

            var progress = new MultiStageProgress(i => { Progress = i; }, 2 * selectedItems.Length);
            foreach (var item in selectedItems)
            {
                if (ct.IsCancellationRequested)
                {
                    return;
                }

                var node = (IOxyPlotModel)item;
                await PlotScanSectionAsync(node, progress, ct);
            }

            ApplyFilter();
        }

        /// <summary>
        /// Looks up a clearance profile by exact name and returns its points with the first point
        /// appended again to close the outline: corners A, B, C give A, B, C, A. An unknown name
        /// logs an error and returns an empty list.
        /// </summary>
        private static List<DataPoint> GetClearanceProfilePoints(string file)
        {
            var profile = ProfileService
                .EnumerateProfiles()
                .FirstOrDefault(p => p.Name.Equals(file));

            var list = new List<DataPoint>();

            if (profile is null)
            {
                Logger.Error("No clearance profile found...");
                return list;
            }

            foreach (var point in profile.Points)
            {
                list.Add(new DataPoint(point[0], point[1]));
            }

            list.Add(new DataPoint(list[0].X, list[0].Y));

            return list;
        }

        /// <summary>
        /// Adds the stored polylines of every selected export entry; other items are skipped.
        /// </summary>
        private void LoadAnnotationsForExport(ITreeViewItemViewModel[] selectedItems)
        {
            var plotHelper = new OxyPlotHelper(Plot);

            foreach (var treeViewItemViewModel in selectedItems)
            {
                if (treeViewItemViewModel is not IExport2DEntry exportEntry)
                {
                    continue;
                }

                plotHelper.AddPolyLinesToPlot(exportEntry);
            }

        }

        /// <summary>
        /// Replaces the Collision layer with segments where additional polylines meet the first
        /// clearance outline. The old layer is removed first, so repeated calls do not stack lines.
        /// GetCollisionPoints returns points in pairs, and each pair is drawn as one segment after
        /// dividing by the display unit factor: points p0 to p3 give segments p0-p1 and p2-p3.
        /// </summary>
        private void DrawCollisionLines()
        {
            Plot.RemoveAnnotationLayer("Collision");

            var clearanceProfile = (GedoScanOfficePolyLineAnnotation)Plot.Model.Annotations.FirstOrDefault(a =>
                a is GedoScanOfficePolyLineAnnotation { EntityLayer: "Clearance" });
            if (clearanceProfile == null)
            {
                return;
            }

            var additionalPolyLines = Plot.Model.Annotations.Where(a =>
                a is GedoScanOfficePolyLineAnnotation { EntityLayer: "Additional Poly Lines" }).ToArray();

            var annotations = new Point2D[additionalPolyLines.Length][];

            for (var i = 0; i < additionalPolyLines.Length; i++)
            {
                var polyLine = (GedoScanOfficePolyLineAnnotation)additionalPolyLines[i];
                annotations[i] = polyLine.Points.ConvertAll(DataPointConverter).ToArray();
            }
            
            var collisions = PolyLineHelper.GetCollisionPoints(clearanceProfile.Points.ConvertAll(DataPointConverter).ToArray(), annotations);

            var conversionFactor = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Length).Unit.ConversionFactor();

            for (var i = 0; i < collisions.Count; i += 2)
            {
                List<DataPoint> points = [new DataPoint(collisions[i].X / conversionFactor, collisions[i].Y / conversionFactor),
                new DataPoint(collisions[i + 1].X / conversionFactor, collisions[i + 1].Y / conversionFactor)];

                Plot.AddPolyLineToPlot(points, PolyLineConstants.CollisionLineColor, "Collision", 0, 0, false);
            }

        }

        private Point2D DataPointConverter(DataPoint input)
        {
            return new Point2D(input.X, input.Y);
        }

        /// <summary>
        /// Adds one section to the plot. A node that is already active is skipped, and a node
        /// without metadata hides the tool. The points are rotated by the inclination for the
        /// chosen coordinate system, and the clearance outline likewise. The section is then
        /// appended inside Task.Run, which keeps that work off the UI thread. The progress advances
        /// one stage after fetching and one after appending.
        /// </summary>
        private async Task PlotScanSectionAsync(IOxyPlotModel node, MultiStageProgress progress, CancellationToken ct)
        {
            Logger.Info("Plot scan section...");

            node.PlotModel = Plot.Model;

            if (Plot.ActiveProfiles.Contains(node))
            {
                return;
            }

            Plot.ActiveProfiles.Add(node);

            if (node.Metadata is null)
            {
                IsVisible = false;
                return;
            }

            var section = await node.GetFullSectionAsync(progress, CancellationToken.None);
            progress.BeginNextStage();


            var rotatedPoints = DataManipulationHelper.RotateData(section.Points,
                AppSettings.Default.OxyPlotCoordinateSystem, section.TrackInfo.Inclination);

            var rotatedClearanceProfile = GetRotatedClearanceProfile(node.ClearanceProfile, section.TrackInfo.Inclination);

            await Task.Run(() => Plot.PointCloudSeries.AppendScanSection(section, rotatedPoints, rotatedClearanceProfile, progress, ct));

            progress.BeginNextStage();
        }

        /// <summary>
        /// Builds the rotated clearance outline based on the first active profile. For a profile
        /// entry it comes from the named profile file, which is also drawn on the Clearance layer
        /// together with the rotation. For an export entry it comes from the stored Clearance
        /// polyline. Returns null when neither yields points.
        /// </summary>
        private IClearanceProfile GetRotatedClearanceProfile(string fileName, double rotation)
        {
            var treeViewItemViewModel = Plot.ActiveProfiles.FirstOrDefault();
            Point2D[] points = null;

            switch (treeViewItemViewModel)
            {
                case IProfile2DEntry:
                {
                    var profilePoints = GetClearanceProfilePoints(fileName);

                    points = new Point2D[profilePoints.Count];
                    for (var i = 0; i < profilePoints.Count; i++)
                    {
                        // The rotated copies feed the returned clearance profile, while the
                        // unrotated points go to AddPolyLineToPlot along with the rotation value.
                        points[i] = DataManipulationHelper.RotateData(new Point2D(profilePoints[i].X, profilePoints[i].Y), AppSettings.Default.OxyPlotCoordinateSystem, rotation);
                    }

                    Plot.AddPolyLineToPlot(profilePoints, OxyPlotHelper.ColorToOxyColor(BaseSettings<ColorSettings>.Instance.Profile2DClearanceColor), "Clearance", 0, rotation, true);
                    break;
                }
                case IExport2DEntry exportEntry:
                {
                    var export = ScanOfficeDatabase.GetPolyLineAnnotations(exportEntry.ExportEntryID)
                        .FirstOrDefault(p => p.Layer.Equals("Clearance"));

                    if (export != null)
                    {
                        points = new Point2D[export.PolyLineAnnotationPointPoints.Count];
                        for (var i = 0; i < export.PolyLineAnnotationPointPoints.Count; i++)
                        {
                            var point = new Point2D(export.PolyLineAnnotationPointPoints.ElementAt(i).Coordinate.X, export.PolyLineAnnotationPointPoints.ElementAt(i).Coordinate.Y);
                            points[i] = DataManipulationHelper.RotateData(point, AppSettings.Default.OxyPlotCoordinateSystem, rotation);
                        }
                    }

                    break;
                }
            }

            if (points is null)
            {
                return null;
            }

            // PolyLineClearanceProfile.Create takes each point as an array of its coordinates.
            var doubles = points.Select(s => s.ToArray()).ToArray();

            return PolyLineClearanceProfile.Create(fileName, doubles);
        }

        /// <summary>
        /// Runs two passes: all profiles are reset before any are reapplied, so the stored
        /// deactivations are applied to a clean state.
        /// </summary>
        private void ApplyFilter()
        {
            Logger.Info("Apply filter...");

            var helper = new OxyPlotHelper(Plot);

            foreach (var profile in Plot.ActiveProfiles)
            {
                helper.ResetDeactivatedPoints(profile);
            }

            foreach (var profile in Plot.ActiveProfiles)
            {
                helper.ApplyDeactivatedPoints(profile);
            }
        }

        #endregion

        #region Commands

        /// <summary>
        /// Each command is created on first access and then reused, so bindings and internal calls
        /// such as ApplyAutomaticDimensioning share one instance.
        /// </summary>
        public ICommand DeactivatePointsCommand => _deactivatePointsCommand ??= new DeactivateScanPointsCommand(this);

        public ICommand DeactivatePointsInverseCommand => _deactivatePointsInverseCommand ??= new DeactivateScanPointsInverseCommand(this);

        public ICommand ActivateAllPointsCommand => _activateAllPointsCommand ??= new ActivateAllScanPointsCommand(this);

        public ICommand ZoomRelevantAreaCommand => _zoomRelevantAreaCommand ??= new ZoomRelevantAreaCommand(this);

        public ICommand AddFreeDimensioningCommand => _addFreeDimensioningCommand ??= new AddFreeDimensioningCommand(this);

        public ICommand AddTrackRelatedDimensioningCommand => _addTrackRelatedDimensioningCommand ??= new AddTrackRelatedDimensioningCommand(this);

        public ICommand RemoveDimensioningCommand => _removeDimensioningCommand ??= new RemoveDimensioningCommand(this);

        public ICommand RemoveAllDimensioningCommand => _removeAllDimensioningCommand ??= new RemoveAllDimensioningCommand(this);

        public ICommand AddAutomaticDimensioningHorizontalCommand => _addAutomaticDimensioningHorizontalCommand ??= new AddAutomaticDimensioningCommand(this, DimensioningDirection.DrawHorizontal);

        public ICommand AddAutomaticDimensioningVerticalCommand => _addAutomaticDimensioningVerticalCommand ??= new AddAutomaticDimensioningCommand(this, DimensioningDirection.DrawVertical);

        public ICommand AddAutomaticDimensioningPerpendicularCommand => _addAutomaticDimensioningPerpendicularCommand ??= new AddAutomaticDimensioningCommand(this, DimensioningDirection.DrawPerpendicular);

        public ICommand AddAutomaticDimensioningRadialCommand => _addAutomaticDimensioningRadialCommand ??= new AddAutomaticDimensioningCommand(this, DimensioningDirection.DrawRadial);

        public ICommand AddAutomaticDimensioningNearestPointCommand => _addAutomaticDimensioningNearestPointCommand ??= new AddAutomaticDimensioningCommand(this, DimensioningDirection.DrawNearestPoint);

        public ICommand AddDimensioningNearestPointCommand => _addDimensioningNearestPointCommand ??= new AddDimensioningNearestPointCommand(this);

        public ICommand ToggleScanPointsCommand => _toggleScanPointsCommand ??= new ToggleScanPointsCommand(this);

        public ICommand AddPolyLineCommand => _addPolyLineCommand ??= new AddPolyLineCommand(this);

        public ICommand RemovePolyLinePointsCommand => _removePolyLinePointsCommand ??= new RemovePolyLinePointsCommand(this);

        public ICommand MovePolyLinePointCommand => _movePolyLinePointCommand ??= new MovePolyLinePointCommand(this);

        public ICommand AddPolyLinePointCommand => _addPolyLinePointCommand ??= new AddPolyLinePointCommand(this);

        public ICommand RemovePolyLineCommand => _removePolyLineCommand ??= new RemovePolyLineCommand(this);

        public ICommand RemovePolyLinePointCommand => _removePolyLinePointCommand ??= new RemovePolyLinePointCommand(this);

        public ICommand RedoCommand => _redoCommand ??= new RedoCommand(this);

        public ICommand UndoCommand => _undoCommand ??= new UndoCommand(this);

        public ICommand UndoAddPolyLineCommand => _undoAddPolyLineCommand ??= new UndoAddPolyLineCommand(this);

        public ICommand UndoAddNearestPointCommand => _undoAddNearestPointCommand ??= new UndoAddNearestPointCommand(this);

        #endregion

        #region Private backing fields

        private bool _isBusy;
        private int _progress;
        private bool _isProfileEntry;
        private bool _showPreviewLine;
        /// <summary>
        /// Counts presses and releases on a picked handle, as traced in HandleMouseUp.
        /// </summary>
        private int _clickCount;
        private bool _canExecuteUndoAddPolyLine;
        private bool _canExecuteUndoAddNearestPoint;
        private bool _showDimensioning;
        private bool _showAutomaticDimensioning;
        private bool _showMetaData;
        private bool _isInEditMode;
        private bool _canEditPlot;
        private ClickedToolbarButton _clickedToolbarButton;
        private SectionMetaDataObject _sectionMetaData;
        private bool _canAddAutomaticHorizontalDimensioning;
        private bool _canAddAutomaticVerticalDimensioning;
        private bool _canAddAutomaticPerpendicularDimensioning;
        private bool _canAddAutomaticNearestPointDimensioning;
        private bool _canAddAutomaticRadialDimensioning;
        /// <summary>
        /// Temporary end marker added by AddNearbyPolyLineTempPoint; while it is set, the next
        /// release on a line end joins two polylines.
        /// </summary>
        private GedoScanOfficePointAnnotation _tempPoint;
        private DxfSetting _dxfSetting;
        /// <summary>
        /// The scan point load of the last selection change, and its cancellation, which the next
        /// selection change triggers.
        /// </summary>
        private Task _selectionLoad = Task.CompletedTask;
        private CancellationTokenSource _selectionLoadCancellation = new CancellationTokenSource();

        /// <summary>
        /// Polylines edited since the last save; SavePolyLines writes them and clears the list.
        /// </summary>
        internal readonly List<GedoScanOfficePolyLineAnnotation> ChangedAnnotations;
        public GedoScanOfficePolyLineAnnotation SelectedPolyLineAnnotation;
        /// <summary>
        /// Handle picked for moving or adding; while it is set, clicking another polyline does not
        /// change the selection.
        /// </summary>
        public GedoScanOfficePointAnnotation SelectedPoint;
        public GedoScanOfficePolyLineAnnotation AddedPolyLine;
        /// <summary>
        /// Undo and redo entries for polyline editing; CleanUpPlot clears both, and any entry makes
        /// Enter and Escape save the selected polyline.
        /// </summary>
        public readonly ObservableCollection<UndoRedoPoint> UndoPoints;
        public readonly ObservableCollection<UndoRedoPoint> RedoPoints;
        /// <summary>
        /// Undo counts reached at the end of each Shift extension, which consists of a move
        /// followed by an add.
        /// </summary>
        public List<int> DoubleReUndoIndexes;
        /// <summary>
        /// Nearest-point dimensionings placed since the last CleanUpPlot.
        /// </summary>
        public int CountAddedNearestDimensionings;
        /// <summary>
        /// Clicked points of the dimensioning in progress; the meaning of each index depends on the
        /// mode, as laid out in AddDimensioning.
        /// </summary>
        private List<DataPoint> DimensioningDataPoints { get; }

        #endregion
    }
}
