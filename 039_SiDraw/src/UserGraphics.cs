using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using ZalvaVia;
using SiGraphic;
using SiReferences;

namespace SiDraw
{
    /// <summary>
    /// Image und CAD-ZeichenOberflaeche, inclusive Befehlszeile
    /// </summary>
	public partial class UserGraphics : System.Windows.Forms.UserControl
	{
        SiGrafics graf;                                     // Grafik-Objekt der Zeichnung
        string saveFileName = "";                           // Pfad und Dateiname der Datei, unter der das aktuelle Zeichnungsfile liegt
        string drawingExtension = "wdf";                    // Dateiextension des Zeichnungsfiles
        SiGeoObjectList geoDatabase = new SiGeoObjectList();// Liste fuer Datenbank-Objekte wie PointXYZ, Linien, Kreise, usw.
        SiGeoObjectList panelDatabase = new SiGeoObjectList(); // Liste für Panelzeichnung
        SiLayerList layerList = new SiLayerList();          // Liste aller Layer der Zeichnung
        SiLayer layerPointsXYZC = new SiLayer("", Color.Empty); // Layer, in den PointsXYZC geladen webrden
        SiRegistry registry = new SiRegistry("Brimeto", "UserGraphics"); // Registry-Zugriffsklasse
        bool commandLineEnabled = true;                     // kann das Textboxfeld fuer die Befehlszeile
        int randLinks = 40;                                 // Rand der ZeichenflaechenOberflaeche zum Userform
        int randRechts = 10;                                // Rand der ZeichenflaechenOberflaeche zum Userform
        int randOben = 10;                                  // Rand der ZeichenflaechenOberflaeche zum Userform
        int randUnten = 20;                                 // Rand der ZeichenflaechenOberflaeche zum Userform
        bool xToYConst = true;                              // x/Y-Verhaeltnis ist konstant
        bool coordinatesEnabled = true;                     // Koordinatenanzeige ein/aus
        bool view3DEnabled = false;                         // 3D-Eigenschaft einlesen
        Color backColorPanel = Color.Black;                     // Hintergrundfarbe des graph. Panels fuer "drawings"
        SiGrafics.GraficAxes.Settings AxSettings = new SiGrafics.GraficAxes.Settings(); // Settings of Axis
        string toolTipInfoStr = "";                         // Information im Tooltip
        bool toolTipEnabled = false;                        // Control of visibility of ToolTip
        Color vertexColor = Color.Cyan;                     // Color later additional use
        Cursor cursorSelect = Cursors.Cross;                // Cursor for Selection
        Cursor cursorGetPoint = Cursors.UpArrow;            // Cursor for GetPoint
        bool mouseWheelDirection = false;                   // zoom direction of mousewheel
        bool eventsDisabled = false;                        // true: no actions available, calculations possible
        double pointSize = -1.5;                            // Grafic size of points in pixel
        int dimensionDigits = 3;						    // dimension-values with 3 digits
        SiBlockList DimensionArrowList;                     // arrow-list for real dimension with choice of arrow parameters
        SiBlock currentDimensionArrow;                      // current arrow for all arrows if real dimension
        int pointStyle = 0;									// default point style for objects
        int PickBoxSize = 8;                                // Size of zone for selection
        ClassSnapControl SnapCtrl;                          // Klasse fuer SnapPoints-Abfrage
        
        Point PtReversibleLast = new Point(-1, -1);         // Point of reversible line end
        Point PtReversibleOriginal = new Point(); 			// Startpoint of reversible line or Centerpoint of reversible circle
        Point PtReversibleCurrent = new Point(-1, -1);      // Current Point of mouse
        bool ReversibleLineActive = false; 					// True: reversible line is activated; catch mouse-move event and draw line
        bool ReversibleRectangleActive = false;             // True: reversible ractangle is activated; catch mouse-move event and draw
        bool ReversiblePolygonActive = false;               // True: reversible pilygon is activated; catch mouse-move event and draw
        bool ReversibleStart = false;                       // False: Start of reversible line

        public int snapActive;                              // graphic has to be updated if mousemoves event
        Thread drawingThread;                               // Thread for drawing
        bool abortDrawingFlag = false;                      // Drawing must be aborted
        PaintEventArgs epanel;                              // PaintEvenArgs of graphic panel
        ClassSnapControl.SnapMode lastSnap;                 // last snapmodes; control if if changed
        double lastZoom;                                    // last Zoom; control if is changed

        Color[] carr=new Color[] { Color.White, Color.Red, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.Magenta, Color.White, Color.Gray, Color.LightGray};

        private System.ComponentModel.IContainer components;
        private GraphicsPanel panelGraf;
        private System.Windows.Forms.ToolTip toolTipGraphics;
        private System.Windows.Forms.Label labelCmd;
        private System.Windows.Forms.TextBox textBoxCommand;
        private System.Windows.Forms.ToolTip toolTipInfo;
        private System.Windows.Forms.CheckBox checkBoxOrtho;
        private System.Windows.Forms.TextBox textBoxCoordinates;

        [DllImport("user32.dll")] // Datei für mouse2dl
        public static extern int SetCursorPos(int x, int y); // Datei für mouse2dl

        List<Point[]> pointFormTemplate = new List<Point[]>();   // Masterforms for all pointForms, derive by translation, rotation ans zoom
        SiPoint operationPoint1 = new SiPoint();            // First Point of new object
        SiPoint operationPoint2 = new SiPoint();            // Second Point of new object
        SiPoint operationPoint3 = new SiPoint();            // Third Point of new object
        SiPoint getPointPoint = new SiPoint();              // Value of (last) point get by user input (mouse, keyboard)
        SiPoint lastGetPointPoint = new SiPoint();          // Starting point of last rubberband control
        SiPoint selectOneObjectPoint = new SiPoint();       // Value of selected point if one object should be selected
        SiPoint reversibleStartPoint = new SiPoint();       // Start-point of rubberbanded object

        bool holdFocus = false;                             // Maus has no special focus function if grafik is activated
        string getTextString = "";                          // value for get text command
        SiGeoObjectList selectedObjects = new SiGeoObjectList();// list of selected objects
        SiGeoPolyline polySelect = new SiGeoPolyline();     // polygon for select window
        SiGeoObjectList objectsAdded = new SiGeoObjectList();// added objekts for history
        SiGeoObjectList objectsRemoved = new SiGeoObjectList();// removed objekts for history
        SiGeoObjectList trimObjects = new SiGeoObjectList();// Objects for trim operation
        SiPoint lastLinePoint = new SiPoint();              // Last point of grafic-Linie objects
        double getRealValue;                                // value for get real command
        double getDistanceValue;                            // value for get distance command
        int getIntValue;                                    // value for get int command
        double getAngleValue;                               // value for angle command
        SiGeoObject operationObject;                        // Object manipulated by operation
        SiGeoPolyline polyTemp;                             // Temporary polyline
        SiGeoText textTemp;                                 // Temporary text object
        bool orthoMode=false;                               // Valid for lines and polylines
        object globalObject;                                // An object in for all cases

        System.Xml.XmlNode languageNode;												// Current Node with all texts

        string txtCommand="Command:";							// This texts will be taken from xml file
        string txtLine="Line";									// Command name "line", Text at rightclick
        string txtPolyline="Polyline";							// Command name "polyline", Text on rightclick
        string txtArc="Arc";									// Command name "arc", Text at rightclick
        string txtCircle="Circle";								// Command name "circle", Text at rightclick
        string txtRectangle="Rectangle";						// Command name "rectangle", Text at rightclick
        string txtText="Text";									// Command name "text", Text at rightclick
        string txtDimension="Dimension";						// Command name "dimension", Text at rightclick
        string txtErase="Erase";								// Command name "erase", Text at rightclick
        string txtMove="Move";									// Command name "move", Text at rightclick
        string txtMoveDimText="Move dimension text";			// Command name "movedimtext", Text at rightclick
        string txtRotate="Rotate";								// Command name "rotate", Text at rightclick
        string txtAlign="Align";								// Command name "align", Text at rightclick
        string txtTrim="Trim";									// Command name "trim", Text at rightclick
        string txtStretch="Stretch";							// Command name "stretch", Text at rightclick
        string txtSmooth="Smooth";								// Command name "smooth", Text at rightclick
        string txtDx="Dx";										// History Text, if rightclick on it
        string txtDy="Dy";										// History Text, if rightclick on it
        string txtDistance="Distance";							// History Text, if rightclick on it
        string txtAngle="Angle";								// History Text, if rightclick on it
        string txtLayer="Layer";								// History Text, if rightclick on it
        string txtLayers="Layers"; 								// History Text, if rightclick on it
        string txtName="Name";									// History Text, if rightclick on it
        string txtColor="Color";								// History Text, if rightclick on it
        string txtVertex="Vertex";								// History Text, if rightclick on it
        string txtVerteces="Verteces";							// History Text, if rightclick on it
        string txtLength="Length";								// History Text, if rightclick on it
        string txtSegment="Segment";							// History Text, if rightclick on it
        string txtValue="Value";								// History Text, if rightclick on it
        string txtStartAngle="Start angle";						// History Text, if rightclick on it
        string txtEndAngle="End angle";							// History Text, if rightclick on it
        string txtOrtho="Ortho";							    // History Text if rightclick on it

        string txtOpen="open";									// Text at rightclick
        string txtClosed="closed";								// Text at rightclick

        string txtCmdPoint="point";								// Command "point" for history
        string txtCmdLine="line";								// Command "line" for history
        string txtCmdPolyline="polyline";						// Command "polyline" for history
        string txtCmdCircle="circle";							// Command "circle" for history
        string txtCmdArc3P="arc3p";								// Command "arc3p for history
        string txtCmdText="text";								// Command "text" for history
        string txtCmdRectangle="rectangle";						// Command "rectangle" for history
        string txtCmdDimAligned="dimaligned";					// Command "dimaligned" for history
        string txtCmdDimOrtho="dimortho";						// Command "dimortho" for history
        string txtCmdMove="move";								// Command "move" for history
        string txtCmdMoveDimText="movedimtext";					// Command "movedimtext" for history
        string txtCmdErase="erase";								// Command "erase" for history
        string txtCmdCopy="copy";								// Command "copy" for history
        string txtCmdRotate="rotate";							// Command "rotate" for history
        string txtCmdMirror="miror";							// Command "mirror" for history
        string txtCmdAlign="align";        						// Command "align" for history
        string txtCmdTrim="trim";								// Command "trim" for history
        string txtCmdStretch="stretch";							// Command "stretch" for history
        string txtCmdMerge="merge";								// Command "merge" for history
        string txtCmdProperties="properties";					// Command "properties" for history
        string txtCmdDistance="distance";						// Command "distance" for history
        string txtCmdSmooth="smooth";							// Command "smooth" for history
        string txtCmdImage="image";								// Command "image" for history
        string txtCmdExplode="explode";							// Command "explode" for history
        string txtCmdScale="scale";								// Command "scale" for history
        string txtCmdSave="save";								// Command "save" for history
        string txtCmdSaveAs="saveas";							// Command "save" for history
        string txtCmdOpen="open";								// Command "open" for history
        string txtFirstPoint="First point:";					// History text for user input for first point the -- point object --
        string txtSecondPoint="Second point:";					// History text for user input for second point -- of an object --
        string txtThirdPoint="Third point:";					// History text for user input for third point -- of an object --
        string txtNextPoint="Next point:";						// History text for user input for next point -- of an object --
        string txtToPoint="To point:";							// History text for user input for to point -- of an object, f.e. move, rotate --
        string txtFromPoint="From point:";						// History text for user input for from point -- of an object --
        string txtBasePoint="Base point:";						// History text for user input for --BasePoint-- of an operation
        string txtCenterPoint="Center point:";					// History text for user input for -- Center point of circle --
        string txtRadius="Radius:";								// History text for user input for -- radius of circle --
        string txtSetPoint="Set point:";						// History text for user input for -- Set a point -- use with rightclick
        string txtInsertionPoint="Insertion point:";			// History text for user input for -- insert a symbol or text -- use with rightclick
        string txtSelectFirstPointOfDimension="Select first point of dimension:";	// History text for user input for -- First point of dimension --
        string txtSelectSecondPointOfDimension="Select second point of dimension:";// History text for user input for -- second point of dimension --
        string txtSelectPositionOfDimension="Select position of dimension:";		// History text for user input for -- mouse position of dimension line --
        string txtSelectObjectsToErase="Select objects to erase:";					// History text to ask user input for objects to erase
        string txtSelectObject="Select object:";									// History text to ask user input for -- select one object --
        string txtSelectObjects="Select objects:";									// History text to ask user input for -- select more than one object
        string txtSelectTrimObjects="Select trim objects:";							// History text to ask user input for -- objects used for trim --
        string txtSelectDimension="Select dimension:";								// History text to ask user input for -- select one dimension --
        string txtPickObjectToTrim="Pick object to trim:";							// History text to ask user input for -- pick to objcet to trim --
        string txtSelectObjectsToMerge="Select objects to merge:";					// History text to ask user input for -- objects to merge --
        string txtSelectPolyline="Select polyline:";								// History text to ask user input for -- Select a polyline
        string txtDistanceFromPoint="Distance from point:";							// History text to ask user input for -- distance from point to xy mouse
        string txtFirstCorner="First corner:";										// History text to ask user input for -- first corner point of rectangle or macro input for p1 p2
        string txtOtherCorner="Other corner:";										// History text to ask user input for -- second corner point of rectangle
        string txtFirstReferencePoint="First reference point:";						// History text to ask user input for -- first reference point for align
        string txtFirstTargetPoint="First target point:";							// History text to ask user input for -- first target point for align
        string txtSecondReferencePoint="Second reference point:";					// History text to ask user input for -- second reference point for align
        string txtSecondTargetPoint="Second target point:";							// History text to ask user input for -- second target point for align
        string txtScaleFactor="Scale factor:";										// History text to ask user input for -- scale factor for scale
        string txtFirstPointOfMirrorAxis="First point of mirror axis";				// History text to ask user input for -- first point of mirror axis
        string txtSecondPointOfMirrorAxis="Second point of mirror axis";			// History text to ask user input for -- second point of mirror axis
        string txtInsertText="Insert text:";										// History text to ask user input for inserted text
        string txtTextsize="Textsize:";												// History text to ask user input for textsize
        string txtRotateByAngle="Rotate by angle or reference point:";				// History text to ask user input for -- angle for rotation or reference point for angle
        string txtPointToDefineAngle="Point to define angle:";						// History text to ask user input for -- point for angle
        string txtPickPointToMove="Pick point to move:";							// History text to ask user input for -- point to move to new position
        string txtPickPositionToInsertVertex="Pick position to insert vertex:";		// History text to ask user input for -- insert a vertex to a polyline --
        string txtPickVertexToRemove="Pick vertex to remove:";						// History text to ask user input for -- remove a vertex from polyline --
        string txtSelectPolyToSmooth="Select polyline to smooth:";					// History text to ask user input for -- smooth selected polyline --
        string txtSelectPoint="Select point:";
        string txtSaveDrawingAs="Save drawing as";
        string txtDrawing="Drawing";
        string txtOpenDrawing="Open drawing";
        string txtChangeLayer="Change layer";
        string txtOk="Ok";
        string txtCancel="Cancel";
        string txtSelectedLayerIsLocked="Selected layer is locked!";
        public string txtTitleFormSnap="Snap Points";					// Titel for Userform
        public string txtCheckBoxEndPoint="Endpoint";					// Text for Checkbox endpoint
        public string txtCheckBoxIntersection="Intersection";			// Text for Checkbox intersection
        public string txtCheckBoxMidPoint="Midpoint";					// Text for Checkbox midpoint
        public string txtCheckBoxNearest="Nearest";						// Text for Checkbox nearest
        public string txtcheckBoxCenter="Center";						// Text for Checkbox center
        public string txtCheckBoxPerpend="Perpend";						// Text for Checkbox perpend
        public string txtCheckBoxTangent="Tangent";						// Text for Checkbox tangent
        public string txtCheckBoxPoint="Point";							// Text for Checkbox point
        public string txtCheckBoxScanPoint="Scanpoint";					// Text for Checkbox scanpoint
        public string txtButtonAllOff="All off";						// Text for Button for switch off all
        public string txtButtonAllOn="All on";							// Text for Button for switch off all
        public string txtButtonClose="Close";							// Text for Button close

        #region public fields
        public OperationMode OperationModeCmd = OperationMode.None;        // Die aktuelle Bearbeitungsart (wird vom Befehlstext abgelegt)
        public OperationState OperationStateCmd= OperationState.None;      // Der aktuelle Bearbeitungsstatus (wird vom Befehlstext abgelegt)
        public OperationMode OperationModeBase= OperationMode.None;        // Die aktuelle Bearbeitungsart
        public OperationMode OperationMode1= OperationMode.None;           // Die aktuelle Bearbeitungsart, wenn ein Menu geoeffnet wird
        public OperationState OperationState1= OperationState.None;        // Der aktuelle Bearbeitungsstatus, wenn ein Menu geoeffnet wird
        public OperationMode OperationModeLast = OperationMode.None;       // Die augenblickliche Zeichenart, empfangen von der Kreuzcursor-Freimachroutine
        #endregion
	    #region public delegates
        /// <summary>
        /// is used to announce the mouse coordinates in real coordinates
        /// </summary>
        public delegate void UserGraphicsMouseCoordinateEvent(SiPoint pmouse);
        /// <summary>
        /// Is used to announce the last scanpoint under mouse
        /// </summary>
        /// <param name="scanPoint"></param>
        public delegate void UserGraphicsGetScanPointEvent(PointXYZC scanPoint);
        /// <summary>
        /// IS used to announce if view2D or View3D
        /// </summary>
        /// <param name="viewNormal">True: Draw presentation is used</param>
        public delegate void UserGraphicsView2D3DChangedEvent(bool viewNormal);
        #endregion
        #region drawing files
        /// <summary>
        /// Asks for a file name and saves the drawing under this name
        /// </summary>
        private void SaveDrawingAs()
        {
            string fileName = SelectSaveFile();
            if (fileName.Length == 0)
                return;
            SaveDrawing(fileName);
            GraphicsDrawingNameChanged(saveFileName);
        }
        /// <summary>
        /// Lets the user select the file to save the drawing in
        /// </summary>
        /// <returns>Path of the file, empty if cancelled</returns>
        private string SelectSaveFile()
        {
            string initialPath = "";
            if (registry != null)
                initialPath = registry.ReadKeyString("UserGraphics", "DrawingFileName", "");
            // Verzeichnis der zuletzt gespeicherten Zeichnung vorschlagen
            if (File.Exists(initialPath))
                initialPath = Path.GetDirectoryName(initialPath) + "\\*." + drawingExtension;
            else
                initialPath = "C:\\*." + drawingExtension;
            return SiFile.SelectFileToSave(txtSaveDrawingAs, txtDrawing, drawingExtension, initialPath, true);
        }
        /// <summary>
        /// Saves the drawing to the given file; an existing file is kept as backup (*.bak)
        /// </summary>
        /// <param name="fileName">Path and name of the drawing file</param>
        public void SaveDrawing(string fileName)
        {
            if (fileName.Length == 0)
                return;
            MemoryStream drawingStream;
            try
            {
                drawingStream = CreateMemoryStream();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            // vorhandene Datei als Sicherung umbenennen
            try
            {
                if (File.Exists(fileName))
                {
                    string backupName = fileName.Substring(0, fileName.Length - 3) + "bak";
                    if (File.Exists(backupName))
                        File.Delete(backupName);
                    File.Move(fileName, backupName);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            try
            {
                using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
                {
                    drawingStream.WriteTo(fileStream);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }
            if (saveFileName != fileName)
            {
                saveFileName = fileName;
                if (registry != null)
                    registry.WriteKeyString("UserGraphics", "DrawingFileName", saveFileName);
            }
            geoDatabase.Modified = false;
        }
        /// <summary>
        /// Serializes the drawing into a memory stream
        /// </summary>
        private MemoryStream CreateMemoryStream()
        {
            MemoryStream stream = new MemoryStream();
            SaveClassDrawing drawing = new SaveClassDrawing(this);
            BinaryFormatter formatter = new BinaryFormatter();
            stream.SetLength(0);
            formatter.Serialize(stream, drawing);
            return stream;
        }
        /// <summary>
        /// Lets the user select the drawing file to open
        /// </summary>
        /// <returns>Path of the file, empty if cancelled</returns>
        private string SelectOpenFile()
        {
            string initialPath = "";
            if (registry != null)
                initialPath = registry.ReadKeyString("UserGraphics", "DrawingFileName", "");
            return SiFile.SelectFileToOpen(txtOpenDrawing, txtDrawing, drawingExtension, initialPath);
        }
        /// <summary>
        /// Opens a drawing file; asks for saving the current drawing if it is modified
        /// </summary>
        /// <param name="fileName">Path of the drawing file; if empty the user selects the file</param>
        public void OpenDrawing(string fileName)
        {
            if (geoDatabase.Modified)
            {
                DialogResult answer = MessageBox.Show("Current drawing is not saved, do you want to save it?", "Warning", MessageBoxButtons.YesNoCancel);
                if (answer == DialogResult.Cancel)
                    return;
                if (answer == DialogResult.Yes)
                {
                    CmdSave();
                    if (geoDatabase.Modified)   // Speichern wurde nicht ausgefuehrt
                        return;
                }
            }
            if (fileName.Length == 0)
            {
                fileName = SelectOpenFile();
                if (fileName.Length == 0)
                    return;
            }
            else if (!File.Exists(fileName))
                return;
            try
            {
                SaveClassDrawing drawing;
                using (FileStream fileStream = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    BinaryFormatter formatter = new BinaryFormatter();
                    formatter.Binder = new DrawingBinder();
                    drawing = (SaveClassDrawing)formatter.Deserialize(fileStream);
                }
                drawing.Deserialize(this);
                saveFileName = fileName;
                graf.OrgPliste = new PointXYZCList();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Unvalid Database " + ex.Message);
                RegenerateGraphic();
                return;
            }
            RegenerateGraphic();
            geoDatabase.Modified = false;
            GraphicsDrawingNameChanged(saveFileName);
        }
        /// <summary>
        /// Admits only the types a drawing file holds: those of SiDraw, ZalvaVia and SiGraphic and
        /// the framework's lists, enums, colours, points and bitmaps they use; a file that names
        /// any other type is refused.
        /// </summary>
        private sealed class DrawingBinder : SerializationBinder
        {
            public override Type BindToType(string assemblyName, string typeName)
            {
                Type type = Type.GetType(typeName + ", " + assemblyName, true);
                if (!IsDrawingType(type))
                    throw new SerializationException("A drawing holds no type " + type.FullName);
                return type;
            }

            private static bool IsDrawingType(Type type)
            {
                if (type.HasElementType)
                    return IsDrawingType(type.GetElementType());
                if (type.IsGenericType && !Array.TrueForAll(type.GetGenericArguments(), IsDrawingType))
                    return false;
                string assembly = type.Assembly.GetName().Name;
                return assembly == "SiDraw" || assembly == "ZalvaVia" || assembly == "SiGraphic" || type.IsPrimitive || type.IsEnum
                    || (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                    || type == typeof(string) || type == typeof(object) || type == typeof(Color) || type == typeof(PointF) || type == typeof(Bitmap);
            }
        }
        #endregion
        #region register & enable events
        /// <summary>
        /// is used to register view2D3DChanged(Event)
        /// </summary>
        public event UserGraphicsView2D3DChangedEvent GraphicsView2D3DChangedEvent;
        /// <summary>
        /// Is used to register getScanPointEvent(Event)
        /// </summary>
        public event UserGraphicsGetScanPointEvent GraphicsGetScanPointEvent;
        /// <summary>
        /// Is used to register getMouseCoordinateEvent(Event)
        /// </summary>
        public event UserGraphicsMouseCoordinateEvent GraphicsMouseCoordinateEvent;
        #endregion
        #region public properties
        /// <summary>
        /// gets/sets the SiGraphic SiGrafics objects contained in the project
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiGrafics Graf
        {
            get { return graf; }
            set { graf = value; }
        }
        /// <summary>
        /// gets/sets the ZalvaVia SiGeoObjectsList objects contained in the project
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiGeoObjectList GeoDatabase
        {
            get { return geoDatabase; }
            set { geoDatabase = value; }
        }
        /// <summary>
        /// gets/sets the ZalvaVia SiGeoObjectList object for display the 3D-Panel of the project
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiGeoObjectList PanelDatabase
        {
            get { return panelDatabase; }
            set { panelDatabase = value; }
        }
        /// <summary>
        /// gets/sets the SiReferences SiRegistry objects contained in the project
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiRegistry Registry
        {
            get { return registry; }
            set { registry = value; }
        }
        /// <summary>
        /// gets/sets the ZalvaVia SiLayerList objects contained in the project
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiLayerList LayerList
        {
            get { return layerList; }   
            set { layerList = value; }
        }
        /// <summary>
        /// gets/sets the ZalvaVia SiLayer objects contained in the project
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiLayer LayerPointList
        {
            get { return layerPointsXYZC; }
            set { layerPointsXYZC = value; }
        }

        /// <summary>
        /// gets/sets whether the View3D is show
        /// </summary>
        public bool View3DEnabled
        {
            get { return view3DEnabled; }
            set { view3DEnabled = value; }
        }

        /// <summary>
        /// gets/sets whether the commandline is show (textBox with command-entries)
        /// </summary>
        public bool CommandLineEnabled
        {
            get { return commandLineEnabled; }
            set { commandLineEnabled = value; }
        }
        /// <summary>
        /// gets/sets the background color of the panel of the drawing
        /// </summary>
        public Color BackColorPanel
        {
            get { return panelGraf.BackColor; }
            set
            {
                backColorPanel = value;
                panelGraf.BackColor = value;
                if (graf != null)
                    graf.PanelColor = value;
            }
        }

        /// <summary>
        /// gets/sets the size of the left margin
        /// </summary>
        public int RandLinks
        {
            get { return randLinks; }
            set { randLinks = value; }
        }
        /// <summary>
        /// gets/sets the size of the right margin
        /// </summary>
        public int RandRechts
        {
            get { return randRechts; }
            set { randRechts = value; }
        }
        /// <summary>
        /// gets/sets the size of the upper margin
        /// </summary>
        public int RandOben
        {
            get { return randOben; }
            set { randOben = value; }
        }
        /// <summary>
        /// gets/sets the size of the lower margin
        /// </summary>
        public int RandUnten
        {
            get { return randUnten; }
            set { randUnten = value; }
        }
        /// <summary>
        /// gets/sets whether the ratio xValues/yValues should be kept constant
        /// </summary>
        public bool XToYConst
        {
            get { return xToYConst; }
            set { xToYConst = value; }
        }

        /// <summary>
        /// gets/sets whether the settings of the axis (axisSettings object)
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiGrafics.GraficAxes.Settings AxisSettings
        {
            get { return AxSettings; }
            set { AxSettings = value; }
        }
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public Color VertexColor 
        { 
            get { return vertexColor; }
            set { vertexColor = value; }
        }
        /// <summary>
        /// Gets, sets flag whether mouse events are available
        /// </summary>
        public bool EventsDisabled
        {
            get { return eventsDisabled; }
            set { eventsDisabled = value; }
        }
        /// <summary>
        /// gets/sets whether the ToolTip is to be shown
        /// </summary>
        public bool ToolTipEnabled
        {
            get { return toolTipEnabled; }
            set { toolTipEnabled = value; }
        }
        /// <summary>
        /// gets/sets whether the current mouse coordinates are to be shown
        /// </summary>
        public bool CoordinatesEnabled
        {
            get { return coordinatesEnabled; }
            set { coordinatesEnabled = value; }
        }
        /// <summary>
        /// gets/sets mouse-wheel-direction for zoom operation
        /// </summary>
        public bool MouseWheelDirection
        {
            get { return mouseWheelDirection; }
            set { mouseWheelDirection = value; }
        }

        /// <summary>
        /// gets/sets point for point appearance
        /// </summary>
        public int PointStyle
        {
            get { return pointStyle; }
            set { pointStyle = value; }
        }
        /// <summary>
        /// gets/sets pointsize for point appearance
        /// </summary>
        public double PointSize
        {
            get { return pointSize; }
            set { pointSize = value;}
        }
        /// <summary>
        /// gets/sets digits after comma when displa by real dimensions
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int DimensionDigits
        {
            get { return dimensionDigits; }
            set { dimensionDigits = value; }
        }
        /// <summary>
        /// gets/sets the shape of the dimension arrows
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public SiBlock CurrentDimensionArrow 
        { 
            get { return currentDimensionArrow; }
            set { currentDimensionArrow = value; }
        }
        #endregion
        //--------------------------------------------------------------------------------
        /// <summary>
        ///     Receives the mouse coordinates
        /// </summary>
        /// <param name="pmouse"></param>
        private void OnGetMouseCoordinate(SiPoint pmouse)
        {

        }

        //--------------------------------------------------------------------------------
        /// <summary>
        ///     Receives the scan point under the mouse
        /// </summary>
        /// <param name="scanPoint"></param>
        private void OnGetScanPoint(PointXYZC scanPoint)
        {

        }
        /// <summary>
        /// One open Panel convert from LayoutPanel to ViewPanel or Vice Versa
        /// </summary>
        private void OnView2D3DChanged(bool viewNormal)
        {
            if (!viewNormal)
                SetText(textBoxCoordinates, "");
        }
        #region constructors
        /// <summary>
        /// The constructor of UserGraphics
        /// </summary>
        public UserGraphics()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
            DimensionArrowList = SiGeoDimension.InitDimensionArrows();
            currentDimensionArrow = DimensionArrowList[0];
            //
            // Initialisierungsereignisbehandlungsroutinen
            //
            GraphicsGetPointEvent += new UserGraphicsGetPointEvent(OnGetPoint);
            GraphicsGetAngleEvent += new UserGraphicsGetAngleEvent(OnGetAngle);
            GraphicsGetRealEvent += new UserGraphicsGetRealEvent(OnGetReal);
            GraphicsGetDistanceEvent += new UserGraphicsGetDistanceEvent(OnGetDistance);
            GraphicsGetIntEvent += new UserGraphicsGetIntEvent(OnGetInt);
            GraphicsGetTextEvent += new UserGraphicsGetTextEvent(OnGetText);
            GraphicsSelectOneObjectEvent += new UserGraphicsSelectOneObjectEvent(OnSelectOneObject);
            GraphicSelectWindowEvent += new UserGraphicsSelectWindowEvent (OnSelectWindow);
            GraphicsObjectsSelectedEvent += new UserGraphicsObjectsSelectedEvent (OnObjectsSelected);
            GraphicsEndOfOperationEvent += new UserGraphicsEndOfOperationEvent(OnEndOfOperation);
            GraphicsEscapeOperationEvent += new UserGraphicsEscapeOperationEvent(OnEscape);
            GraphicsInfoPanelSwitchedOffEvent += new UserGraphicsInfoPanelSwitchedOffEvent(OnInfoSwitchedOff);
            GraphicsLayerAddedEvent += new UserGraphicsLayerAddedEvent(OnLayerAdded);
            GraphicsDrawingNameChanged += new UserGraphicsDrawingNameChanged(OnNameChanged);
            GraphicsGetScanPointEvent += new UserGraphicsGetScanPointEvent(OnGetScanPoint);
            GraphicsMouseCoordinateEvent += new UserGraphicsMouseCoordinateEvent(OnGetMouseCoordinate);
            GraphicsView2D3DChangedEvent += new UserGraphicsView2D3DChangedEvent(OnView2D3DChanged);
            snapActive = 0xffff;
		}
        #endregion
        /// <summary>
        /// Hides the panel of the drawing and its control-objects
        /// </summary>
        public void Hide()
        {
            toolTipGraphics.Hide(panelGraf);
            base.Hide();
        }
        /// <summary>
        /// Hides the Tooltip of the panel of the drawing
        /// </summary>
        public void HideTooltip()
        {
            toolTipGraphics.Hide(panelGraf);
        }



        /// <summary>
        /// Initializes the Graph with a list of PointXYZCs
        /// </summary>
        /// <param name="plist">PointXYZCList for display panel</param>
		public void Init(PointXYZCList plist)
		{
            if (!commandLineEnabled)
            {
                labelCmd.Visible = false;
                textBoxCommand.Visible = false;
                textBoxCoordinates.Visible = false;
                checkBoxOrtho.Visible = false;
                panelGraf.Size = this.Size;
            }
            checkBoxOrtho.Text = txtOrtho;
            SetLabelCommand(txtCommand, true);
            // Panel mit der angegebenen Hintergrundfarbe versehen
			panelGraf.BackColor = backColorPanel; 

            if (layerPointsXYZC == null)
            {
                layerPointsXYZC = new SiLayer("Points", Color.FromArgb(255 - backColorPanel.R, 255 - backColorPanel.G, 255 - backColorPanel.B));
            }
            // Die Liste der zu zeichnenden PointsXYZC erzeugen
            if (plist == null)
                plist = new PointXYZCList();
            // Liste fuer die Grafik-Objekte (die Grafikpunkte)
            if (geoDatabase == null)
                geoDatabase = new SiGeoObjectList();
            if (panelDatabase == null)
                panelDatabase = new SiGeoObjectList();
            if (CurrentDimensionArrow == null)
            {
                CurrentDimensionArrow = SiGeoDimension.InitDimensionArrows()[0];
            }
            // Variablen werden bei re-init gesichert (anstelle des Wertes 0)
            double pixelSizeX = 0, pixelSizeY = 0, frameCenX = 0, frameCenY = 0;
            // alte Groessenwerte sichern
            if (graf!= null)
            {
                pixelSizeX = graf.PixelSizeX;
                pixelSizeY = graf.PixelSizeY;
                frameCenX = graf.FrameCenX;
                frameCenY = graf.FrameCenY;
            }
            // Default sizes (Minimum)
            float xSize = 8.0f, ySize = 5.0f, x0 = -xSize / 2.0f, y0 = -ySize / 2.0f + 2.0f;
            float z0 = 0;
            // Abmassung der Zeichnung ermitteln
            if (plist.Count> 0)
            {
                plist.CalcMinMax();
                if (plist.Pmin != null && !Single.IsNaN(plist.Pmin.X) && plist.Pmax != null && !Single.IsNaN(plist.Pmax.X))
                {
                    xSize = plist.Pmax.X - plist.Pmin.X; 
                    ySize = plist.Pmax.Y - plist.Pmin.Y;
                    xSize = (float)Math.Max(xSize, 1.0);           // ggf. auf mindestens 1 Einheit einstellen
                    ySize = (float)Math.Max(ySize, 1.0);
                    x0 = plist.Pmin.X; y0 = plist.Pmin.Y; z0= plist.Pmin.Z;
                }
            }
            ToolTip tooltip = null;
            if (toolTipEnabled)
                tooltip = toolTipGraphics;
            graf = new SiGrafics(
                // Panel, Innenraender in Pixels, Referenzgroesse in Einheiten
                // x0, y0 = linker unterer Punkt (= minValues von p-Liste), xSize, ySize Groesse der Zeichnung,
                // xToYConst // ist x<->y - Bezug konstant?
                panelGraf, randLinks, randRechts, randOben, randUnten, false,
                x0, y0, xSize, ySize, xToYConst, plist, tooltip);
            // 3D mit X-Y-Ebene als Ebene mit dem Wert = zmin ev. auch mit etwas zom  orgZMin-10;//0
            graf.Init3dVariables(new PointF(0.0f, 0.0f), (float)(z0 - 12f), 12f, 0f, 0.0f);   
            graf.ToolTipPoint = new Point(50, 20); // Pixelabstand des ToolTip-Textes vom Mauscursor
            graf.SetAxis(AxSettings);

            // Anzeigen
            graf.ZoomPreviousReset();               // Alle Zoomfunktion zuruecksetzen
            graf.Scale(new Point(panelGraf.Width / 2, panelGraf.Height / 2), 0.8);

            if (toolTipEnabled)
                toolTipGraphics.Active = true; // Tool Tipps wieder zulassen
            SnapCtrl = new ClassSnapControl(this, panelGraf, graf);     // Klasse fuer SnapPoints-Abfrage
            // Wenn alte Werte der grafikgroesse und Lage bekannt, wieder einstellen		
            if (pixelSizeX != 0)
            {
                graf.PixelSizeX = pixelSizeX;
                graf.PixelSizeY = pixelSizeY;
                graf.FrameCenX = frameCenX;
                graf.FrameCenY = frameCenY;
            }
            if (255 - backColorPanel.R > 128 && 255 - backColorPanel.G > 128 && 255 - backColorPanel.B > 128)
            {
                using (MemoryStream mem = new MemoryStream(Properties.Resources.CursorSelectWhite))
                    cursorSelect = new Cursor(mem);
                using (MemoryStream mem = new MemoryStream(Properties.Resources.CursorGetPointWhite))
                    cursorGetPoint = new Cursor(mem);
            }
            else
            {
                using (MemoryStream mem = new MemoryStream(Properties.Resources.CursorSelectBlack))
                    cursorSelect = new Cursor(mem);
                using (MemoryStream mem = new MemoryStream(Properties.Resources.CursorGetPointBlack))
                    cursorGetPoint = new Cursor(mem);
            }

            OperationMode1 = OperationMode.None;
            OperationState1 = OperationState.None;
            if (registry != null)
            {
                checkBoxOrtho.Checked = Convert.ToBoolean(registry.ReadKeyDWord("UserGraphics", "OrthoMode", 0));
                orthoMode =checkBoxOrtho.Checked;
            }
            RegenerateGraphic();
		}

        /// <summary>
        /// abort a running thread
        /// </summary>
        public void AbortThread()
        {
            abortDrawingFlag = true;

            if (drawingThread != null)
            {
                try
                {
                    drawingThread.Join();
                }
                catch (Exception) { }
            }
            abortDrawingFlag = false;
        }
        /// <summary>
        /// Redrawing of the graphic in a thread
        /// </summary>
        public void RegenerateGraphic()
        {
            // Die Grafik neu erzeugen und zeichnen
            try
            {
                AbortThread();
                drawingThread = new Thread(new ThreadStart(RegenerateGraphicExecute));
                drawingThread.IsBackground = true;
                drawingThread.Start();
            }
            catch (Exception) { }
        }
        /// <summary>
        /// called by thread of "RegenerateGraphic"
        /// </summary>
        [System.Diagnostics.DebuggerStepThrough]
        private void RegenerateGraphicExecute()
        {
            if (graf == null)
                return;
            try
            {
                graf.BitmapReset();
                CreatePointFormTemplate(pointStyle, pointSize);
                // Nun die Groesse der Zeichnung ermitteln
                DrawObjects(false, geoDatabase);
                bool eq = false;
                int skip = 1;
                if (graf.OrgPliste != null)
                {
                    skip = graf.OrgPliste.Count / 100000;   // Die Zeichnungsgroesse wird jedem Kundenwunsch angepasst;fuer den Test 1
                }
                if (layerPointsXYZC != null && layerPointsXYZC.IsOn) // only if points on
                    graf.PointGraphics(skip, true, ref eq);    // Zuerst an ein Buffer mit der Groesse der Grafik, dann auf bitmap
                graf.PointGraphics(1, false, ref abortDrawingFlag);
                panelGraf.Invalidate();     // Fehlermeldung bei controls, die durch ein anderes thread erzeugt wurden?
            }
            catch (Exception) { }
        }
        #region paintevents
        /// <summary>
        /// paint of the panel of the drawing
        /// </summary>
        private void panelGraf_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            if (graf == null)
                return;
            try
            {
                drawingThread.Join();
                graf.BitmapToPanel(e);
                epanel = e;     // PaintevenArgs fuer x-Y-to-CursorCoordinates
                DrawObjects(true, panelDatabase); // Use a temp.pen
                if (ReversibleLineActive)        // Richtige Ausgangspunkte bei Rueckkehr von anderem Bereich
                    DrawReversibleLine(PtReversibleOriginal, PtReversibleCurrent);   // Hintergrund ist eventuell neu gezeichnet worden
                if (!graf.ViewNormal)      // Im 3-D-Modus Tooltip ausschalten
                    toolTipGraphics.Hide(panelGraf);
            }
            catch (Exception)
            {
            }
        }
        #endregion      
        #region touch events
        private void panelGraf_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
            if (eventsDisabled)
                return;
			if (graf == null)
				return;
            holdFocus = true;               // Focus der Maus beim aktivierten Grafik nicht besonders halten
            panelGraf.Focus();              // Beim Anclicken als erstes den Focus auf das Zeichenfeld setzen f Key-Down
			try
			{
				graf.MouseDown(new Point(e.X, e.Y));
			}
            catch (Exception) { }
		}

        private void panelGraf_MouseHover(object sender, System.EventArgs e)
        {
            if (eventsDisabled)
                return;
            if (!holdFocus)
                return;
            if (panelGraf.Visible)
                panelGraf.Focus();
        }
#endregion
    }
}
