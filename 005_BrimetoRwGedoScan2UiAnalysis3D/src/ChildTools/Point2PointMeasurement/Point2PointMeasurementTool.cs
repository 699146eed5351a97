/*
 * Measures between two points A and B in a 3D scan view. Each point is set by a Ctrl-click on a
 * scan point, by typing its coordinates, or by entering a registered point number in its search
 * box. Every change recomputes the straight, horizontal and height distances. The distance
 * perpendicular to the track is computed only when both points still hold the track projection
 * from a click. Typing or searching a point, and changing the primary track, drop that projection.
 * Draw renders a triangle with labelled sides for the current pair, and the copy command puts all
 * the values on the clipboard as one tab-separated line.
 */
using SharpGL;
using SharpGL.Enumerations;
using SharpGL.SceneGraph;
using SharpGL.SceneGraph.Core;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Input;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.SdeViewer;
using Brimeto.Rw.Wpf.SdeViewer.Objects;
using Matrix = SharpGL.SceneGraph.Matrix;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Point2PointMeasurement
{
    public class Point2PointMeasurementTool : AvalonToolBase, IAnalysisAvalonTool, IOpenGlObject
    {
        private const string AvalonContentId = "Point2PointMeasurementTool";

        public Point2PointMeasurementTool() : base(AvalonContentId)
        {
            PointSearchA = new DynamicPointSearchViewModel();
            PointSearchB = new DynamicPointSearchViewModel();

            // Both search boxes share one handler, which tells them apart by the sender.
            PointSearchA.PropertyChanged += OnPointSearchPropertyChanged;
            PointSearchB.PropertyChanged += OnPointSearchPropertyChanged;
        }

        #region Variables

        private CommandBase _copyToClipboardCommand;
        private double _pointAEasting;
        private double _pointANorthing;
        private double _pointAElevation;
        /// <summary>
        /// Track projections of the clicked scan points; null after a point is typed or searched,
        /// or after the primary track changes. The perpendicular distance needs both.
        /// </summary>
        private ITrackProjectionResult _projectionA;
        private double _pointBEasting;
        private double _pointBNorthing;
        private double _pointBElevation;
        private ITrackProjectionResult _projectionB;
        private double _distance3D;
        private double _distanceHorizontal;
        private double _distanceHeight;
        private double _distanceHorizontalPerpendicularToTrack;
        private IAnalysis3D _activeAnalysis;

        #endregion Variables

        #region Public Methods

        public IAnalysis3D ActiveAnalysis
        {
            get { return _activeAnalysis; }
            // Passes the analysis on to both search models, so their fix point lists and the
            // search handler read the same registered points.
            set
            {
                if(ReferenceEquals(_activeAnalysis, value))
                    return;

                _activeAnalysis = value;

                PointSearchA.Analysis = value;
                PointSearchB.Analysis = value;
            }
        }

        public ValueTask OnToolActivatedAsync(IAnalysis3D activeAnalysis, ITrackInfo trackInfo,
            CameraChangedEventArgs cameraOrientation)
        {
            // force refresh fix points
            PointSearchA.RefreshFixPoints();
            PointSearchB.RefreshFixPoints();

            // Activating the tool drops any old projections, like a track change does.
            return OnPrimaryTrackChangedAsync(activeAnalysis.PrimaryTrack);
        }

        public ValueTask OnToolDeactivatedAsync()
        {
            PointSearchA.SearchText = "";
            PointSearchA.ShowResults = false;

            PointSearchB.SearchText = "";
            PointSearchB.ShowResults = false;

            return ValueTask.CompletedTask;
        }

        public ValueTask OnPrimaryTrackChangedAsync(ILinkedTrack primaryLink)
        {
            // The projections belong to the previous track, so they are dropped while the
            // coordinates are kept; UpdateDistances then sets the perpendicular distance to NaN.
            _projectionA = null;
            _projectionB = null;
            UpdateDistances();
            return ValueTask.CompletedTask;
        }

        public ValueTask<bool> OnScanPointClickAsync(PickingResultViewModel pickingResult,
            MeasurementViewModel measurement)
        {
            // Only Ctrl-clicks set a point. Any other click just reports whether the current pair
            // can be drawn.
            if(pickingResult == null || !pickingResult.ModifierKeys.HasFlag(ModifierKeys.Control))
                return ValueTask.FromResult(IsValidDistanceForRendering);

            // A left click sets A and any other button sets B. The backing fields are written
            // directly because the setters would clear the projection taken from the click, and
            // this way UpdateDistances runs once instead of three times.
            if(pickingResult.MouseButton == MouseButton.Left){
                _pointAEasting = pickingResult.X;
                _pointANorthing = pickingResult.Y;
                _pointAElevation = pickingResult.Z;
                _projectionA = measurement?.TrackProjectionResult;
                OnPropertyChanged(nameof(PointAEasting));
                OnPropertyChanged(nameof(PointANorthing));
                OnPropertyChanged(nameof(PointAElevation));

                // The clicked point replaces whatever point number was shown in the search box.
                PointSearchA.SearchText = "";
                PointSearchA.ShowResults = false;
            }
            else{
                _pointBEasting = pickingResult.X;
                _pointBNorthing = pickingResult.Y;
                _pointBElevation = pickingResult.Z;
                _projectionB = measurement?.TrackProjectionResult;
                OnPropertyChanged(nameof(PointBEasting));
                OnPropertyChanged(nameof(PointBNorthing));
                OnPropertyChanged(nameof(PointBElevation));

                PointSearchB.SearchText = "";
                PointSearchB.ShowResults = false;
            }

            UpdateDistances();
            return ValueTask.FromResult(IsValidDistanceForRendering);
        }

        private void OnPointSearchPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The handler reacts only to SearchText changes, and only when the text matches a
            // registered point number exactly (case-sensitive comparison).
            if(sender is not DynamicPointSearchViewModel pointSearch || e.PropertyName != nameof(DynamicPointSearchViewModel.SearchText))
                return;

            var point = _activeAnalysis?.RegisteredPointList?.RegisteredPoints.FirstOrDefault(p => p.PointNumber == pointSearch.SearchText);
            if(point == null)
                return;

            if(sender == PointSearchA){
                // The coordinates go through the public setters, so the projection is cleared and
                // the distances are recomputed after each coordinate, three times per point.
                PointAEasting = point.PointXCoordinate;
                PointANorthing = point.PointYCoordinate;
                PointAElevation = point.PointZCoordinate;
            }
            else{
                PointBEasting = point.PointXCoordinate;
                PointBNorthing = point.PointYCoordinate;
                PointBElevation = point.PointZCoordinate;
            }
        }

        /// <summary>
        /// Each coordinate setter clears its point's projection, because a typed value no longer
        /// belongs to the clicked scan point.
        /// </summary>
        public double PointAEasting
        {
            get { return _pointAEasting; }
            set
            {
                _pointAEasting = value;
                _projectionA = null;
                OnPropertyChanged(nameof(PointAEasting));
                UpdateDistances();
            }
        }

        public double PointANorthing
        {
            get { return _pointANorthing; }
            set
            {
                _pointANorthing = value;
                _projectionA = null;
                OnPropertyChanged(nameof(PointANorthing));
                UpdateDistances();
            }
        }

        public double PointAElevation
        {
            get { return _pointAElevation; }
            set
            {
                _pointAElevation = value;
                _projectionA = null;
                OnPropertyChanged(nameof(PointAElevation));
                UpdateDistances();
            }
        }

        public DynamicPointSearchViewModel PointSearchA { get; }

        public double PointBEasting
        {
            get { return _pointBEasting; }
            set
            {
                _pointBEasting = value;
                _projectionB = null;
                OnPropertyChanged(nameof(PointBEasting));
                UpdateDistances();
            }
        }

        public double PointBNorthing
        {
            get { return _pointBNorthing; }
            set
            {
                _pointBNorthing = value;
                _projectionB = null;
                OnPropertyChanged(nameof(PointBNorthing));
                UpdateDistances();
            }
        }

        public double PointBElevation
        {
            get { return _pointBElevation; }
            set
            {
                _pointBElevation = value;
                _projectionB = null;
                OnPropertyChanged(nameof(PointBElevation));
                UpdateDistances();
            }
        }

        public DynamicPointSearchViewModel PointSearchB { get; }

        public double Distance3D
        {
            get { return _distance3D; }
            private set
            {
                _distance3D = value;
                OnPropertyChanged(nameof(Distance3D));
            }
        }

        public double DistanceHorizontal
        {
            get { return _distanceHorizontal; }
            private set
            {
                _distanceHorizontal = value;
                OnPropertyChanged(nameof(DistanceHorizontal));
            }
        }

        public double DistanceHeight
        {
            get { return _distanceHeight; }
            private set
            {
                _distanceHeight = value;
                OnPropertyChanged(nameof(DistanceHeight));
            }
        }

        /// <summary>
        /// NaN marks the distance as unavailable, so the validity flag is raised together with the
        /// value.
        /// </summary>
        public double DistanceHorizontalPerpendicularToTrack
        {
            get { return _distanceHorizontalPerpendicularToTrack; }
            set
            {
                _distanceHorizontalPerpendicularToTrack = value;
                OnPropertyChanged(nameof(DistanceHorizontalPerpendicularToTrack));
                OnPropertyChanged(nameof(HasValidDistanceHorizontalPerpendicularToTrack));
            }
        }
        
        public bool HasValidDistanceHorizontalPerpendicularToTrack
        {
            get { return !double.IsNaN(DistanceHorizontalPerpendicularToTrack); }
        }

        /// <summary>
        /// The bounds are exclusive and in coordinate units. Example: coincident points (0) or
        /// points 600 apart are not drawn, while 2.5 apart is drawn.
        /// </summary>
        public bool IsValidDistanceForRendering
        {
            get { return Distance3D is > 0.001 and < 500; }
        }

        public CommandBase CopyToClipboardCommand
        {
            get
            {
                // The command is created on the first read and reused after that.
                return _copyToClipboardCommand ??
                       (_copyToClipboardCommand = new DelegateCommand(CopyToClipboardExecute,
                           "CopyToClipboardCommand"));
            }
        }

        /// <summary>
        /// Writes one tab-separated line: A easting, northing and elevation; B easting, northing
        /// and elevation; then the 3D distance, the horizontal distance, the perpendicular distance
        /// and the height. The perpendicular value is left out entirely when it is NaN, so the line
        /// holds 10 or 9 values.
        /// </summary>
        private void CopyToClipboardExecute(object parameter)
        {
            var displayStyle = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
            // Number formatting, such as the decimal separator, follows the current UI culture.
            var format       = CultureInfo.CurrentUICulture;
            
            var s = new StringBuilder();
            
            s.Append(displayStyle.Format(PointAEasting, format));
            s.Append('\t');
            s.Append(displayStyle.Format(PointANorthing, format));
            s.Append('\t');
            s.Append(displayStyle.Format(PointAElevation, format));
            s.Append('\t');
            
            s.Append(displayStyle.Format(PointBEasting, format));
            s.Append('\t');
            s.Append(displayStyle.Format(PointBNorthing, format));
            s.Append('\t');
            s.Append(displayStyle.Format(PointBElevation, format));
            s.Append('\t');
            
            s.Append(displayStyle.Format(Distance3D, format));
            s.Append('\t');
            s.Append(displayStyle.Format(DistanceHorizontal, format));
            s.Append('\t');
            if(HasValidDistanceHorizontalPerpendicularToTrack){
                s.Append(displayStyle.Format(DistanceHorizontalPerpendicularToTrack, format));
                s.Append('\t');
            }
            s.Append(displayStyle.Format(DistanceHeight, format));
            
            Clipboard.SetText(s.ToString());
        }

        public void Draw(OpenGL gl, Point3D cameraOffset)
        {
            if(gl == null)
                return;
            // Draws only while the tool is both visible and selected and the distance lies in the
            // drawable range.
            if(!IsVisible || !IsSelected)
                return;

            if(!IsValidDistanceForRendering)
                return;
            
            var a = PointA() - cameraOffset;
            var b = PointB() - cameraOffset;
            // c lies at A's easting and northing but at B's elevation. So AB is the direct line,
            // BC is horizontal and CA is vertical, with the right angle at c.
            var c = new Point3D(a.X, a.Y, b.Z);
            // When A is higher, the green channel is 255 and the triangle shows yellow; otherwise
            // it is 127 and shows orange. The faces use alpha 127 and the edges alpha 255.
            var z = a.Z > b.Z ? (byte)255 : (byte)127;

            // Faces
            gl.Color((byte)255, z, (byte)0, (byte)127);
            gl.PolygonMode(FaceMode.FrontAndBack, PolygonMode.Filled);

            gl.Begin(BeginMode.Triangles);
            gl.Vertex(a);
            gl.Vertex(b);
            gl.Vertex(c);
            gl.End();

            // Edges
            gl.LineWidth(1);
            gl.Color((byte)255, z, (byte)0, (byte)255);
            gl.Begin(BeginMode.LineLoop);
            gl.Vertex(a);
            gl.Vertex(b);
            gl.Vertex(c);
            gl.End();

            var vecBC = new Vector3D(b, c);
            var vecAB = new Vector3D(a, b);
            // vecCA always points upward, from the lower of a and c to the higher.
            var vecCA = a.Z < c.Z ? new Vector3D(a, c) : new Vector3D(c, a);

            // A product of zero means at least one side has zero length, for example A directly
            // above B, which makes BC zero. Labels are then skipped because the angles would be
            // undefined.
            if(vecAB.SquaredLength() * vecCA.SquaredLength() * vecBC.SquaredLength() <= 0)
                return;

            // The horizontal normal of the triangle's vertical plane, perpendicular to BC.
            var sightUp = Vector3D.CrossProduct(-vecBC, Vector3D.ZAxis);

            Matrix viewMatrix = gl.GetModelViewMatrix();
            // The viewing direction, read from the model-view matrix.
            var sight = new Vector3D(-viewMatrix[0, 2], -viewMatrix[1, 2], -viewMatrix[2, 2]);

            // A |cos| below 0.5 means the plane is seen more than 60° away from its normal, close
            // to edge-on, and the labels are skipped. Example: cos 0.3 draws no labels, while -0.7
            // draws them from the back side.
            var cos  = Vector3D.DotProductNormalized(sight, sightUp);
            if(-0.5 < cos && cos < 0.5)
                return;

            // Seen from the back, the side vectors are reversed so the text still reads left to
            // right.
            if(cos < 0){
                vecBC = new Vector3D(c, b);
                vecAB = new Vector3D(b, a);
            }

            // The start points match the reversed vectors: the horizontal label starts from b, or
            // from c, and the 3D label from a, or from b.
            Point3D vertex = cos > 0 ? b : c;
            Point3D origin = cos > 0 ? a : b;
                
            // Both angles are converted to degrees for gl.Rotate.
            var horizontalAngle = vecBC.HorizontalAngle()*180/Math.PI;
            var verticalAngle = vecAB.VerticalAngle()*180/Math.PI;
            
            var displayStyle = UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Distance);
            
            // Horizontal distance
            gl.PushMatrix();
            var text = displayStyle.FormatWithUnit(DistanceHorizontal);

            var fontHeight     = GetFontHeight(vecBC);
            // A character of the monospace font is taken as 0.55 of the font height, and that
            // estimate is used to centre the text on the side. Example: 10 characters at height
            // 0.6 give a width of 3.3, so the label starts 1.65 before the midpoint of BC.
            var charWidth      = fontHeight * 0.55;
            var textWidth      = text.Length * charWidth;
            var vecToTextStart = 0.5 * vecBC - vecBC.ScaleToLength(textWidth / 2);
            
            var textStart = vertex + vecToTextStart;
            gl.Translate(textStart.X, textStart.Y, textStart.Z);
            // Turns the baseline onto BC's horizontal direction, then stands the text up into the
            // vertical plane; after that, local y points up in world Z.
            gl.Rotate(90 - horizontalAngle, 0, 0, 1);
            gl.Rotate(90, 1, 0, 0);
            // When A is higher, the triangle lies above BC, so the label moves down by about one
            // text height to sit below the line. Otherwise it sits 0.25 above the line.
            if(a.Z > b.Z)
                gl.Translate(0, -0.8 * fontHeight, 0);
            else
                gl.Translate(0, .25 * fontHeight, 0);
            gl.Scale(fontHeight, fontHeight, fontHeight);
            gl.DrawText3D("Courier New", 1f, 0.5f, .01f, text);
            gl.PopMatrix();
            
            // Direct distance
            gl.PushMatrix();
            text = displayStyle.FormatWithUnit(Distance3D);

            fontHeight     = GetFontHeight(vecAB);
            charWidth      = fontHeight * 0.55;
            textWidth      = text.Length * charWidth;
            vecToTextStart = 0.5 * vecAB + vecAB.ScaleToLength(textWidth / 2);
            
            textStart = origin + vecToTextStart;
            gl.Translate(textStart.X, textStart.Y, textStart.Z);
            gl.Rotate(90 - horizontalAngle, 0, 0, 1);
            gl.Rotate(90, 1, 0, 0);
            // Tilts the baseline by AB's vertical angle so the text follows the sloping side.
            gl.Rotate(-verticalAngle, 0, 0, 1);
            // The offsets are the mirror of the horizontal label's, so this text sits on the other
            // side of AB.
            if(a.Z > b.Z)
                gl.Translate(0, .25 * fontHeight, 0);
            else
                gl.Translate(0, -0.8 * fontHeight, 0);
            gl.Scale(fontHeight, fontHeight, fontHeight);
            gl.DrawText3D("Courier New", 1f, 0f, .01f, text);
            gl.PopMatrix();
            
            // Height
            gl.PushMatrix();
            text = displayStyle.FormatWithUnit(DistanceHeight);

            fontHeight     = GetFontHeight(vecCA);
            charWidth      = fontHeight * 0.55;
            textWidth      = text.Length * charWidth;
            // Math.Sign(cos) flips which way the text runs along the vertical side, matching the
            // ±90° turn below for the side being viewed.
            vecToTextStart = 0.5 * vecCA + Math.Sign(cos) * vecCA.ScaleToLength(textWidth / 2);
            
            // The text starts from the lower end of the vertical side.
            textStart = (a.Z < c.Z ? a : c) + vecToTextStart;
            gl.Translate(textStart.X, textStart.Y, textStart.Z);
            gl.Rotate(90 - horizontalAngle, 0, 0, 1);
            gl.Rotate(90, 1, 0, 0);
            if(cos < 0)
                gl.Rotate(90, 0, 0, 1);
            else
                gl.Rotate(-90, 0, 0, 1);
            gl.Translate(0, .25 * fontHeight, 0);
            gl.Scale(fontHeight, fontHeight, fontHeight);
            gl.DrawText3D("Courier New", 1f, 0.5f, .01f, text);
            gl.PopMatrix();

        }
        
        /// <summary>
        /// The font height is one fifth of the side's length, kept between 0.25 and 1. Example: 3
        /// gives 0.6, 0.5 gives 0.25 and 10 gives 1.
        /// </summary>
        private static double GetFontHeight(Vector3D line)
        {
            var height = line.Length() / 5;
            if(height < 0.25){
                return 0.25;
            }
            if(height > 1){
                return 1;
            }

            return height;
        }

        #endregion Public Methods

        #region Private Methods

        private void UpdateDistances()
        {
            var point = PointA();
            var other = PointB();

            Distance3D = point.Distance(other);
            DistanceHorizontal = point.Distance2D(other);
            // The height is signed, A minus B. Example: A at 102.5 and B at 100 give 2.5, and a
            // lower A gives a negative value.
            DistanceHeight = point.Z - other.Z;
            // Computed only when both points have projections less than 1 apart in local station.
            // Each projection measures the lateral offset of the other point, and the two
            // magnitudes are averaged. Example: 1.20 and -1.24 give 1.22.
            if(_projectionA != null && _projectionB != null &&  Math.Abs(_projectionA.LocalStation - _projectionB.LocalStation) < 1){
                var offsetA = _projectionA.MeasureOffset(other, true, false);
                var offsetB = _projectionB.MeasureOffset(point, true, false);
                DistanceHorizontalPerpendicularToTrack = 0.5 * (Math.Abs(offsetA.Lateral) + Math.Abs(offsetB.Lateral));
            }
            else
                DistanceHorizontalPerpendicularToTrack = double.NaN;
        }

        /// <summary>
        /// Built from the current property values, so it always reflects the latest clicked, typed
        /// or searched coordinates.
        /// </summary>
        private Point3D PointA()
        {
            return new Point3D(PointAEasting, PointANorthing, PointAElevation);
        }

        private Point3D PointB()
        {
            return new Point3D(PointBEasting, PointBNorthing, PointBElevation);
        }

        #endregion Private Methods
    }
}
