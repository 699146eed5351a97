/*
 * Turns one measured track cross-section into CAD drawing entities, either saved alone or laid out
 * with others in a shared grid. Export is the core path: it resolves the drawing settings, builds
 * a placeholder-to-value dictionary, then loads and fills a template and copies its entities into
 * the output drawing. It then adds polyline annotations, dimension lines and, if enabled, scan
 * points. Every drawn coordinate is shifted by the shared _xOffset/_yOffset pair. ExportSingleFile
 * clears the drawing before each section, while BatchExport keeps adding to one drawing and moves
 * the offsets one grid cell per call.
 */
using log4net;
using netDxf;
using netDxf.Blocks;
using netDxf.Entities;
using netDxf.IO;
using netDxf.Header;
using netDxf.Tables;
using System.Drawing;
using System.Globalization;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Geometry;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Core.Utils;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Logic;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.Wpf.Core.Localization;
using AciColor = netDxf.AciColor;
using DrawingUnits = netDxf.Units.DrawingUnits;
using Image = netDxf.Entities.Image;

namespace Brimeto.Rw.GedoScan2.Profile.Export.Dxf;

public class DxfExportHelper : BaseExportHelper, IExportHelper
{
    #region Constants

    /// <summary>
    /// Each constant is compared against an entity's CodeName in ScaleTemplate and
    /// CreateEntityList. Only these entity kinds are copied from a template; any other kind is
    /// dropped.
    /// </summary>
    private const string PolyLineCodeName = "LWPOLYLINE";
    private const string LineCodeName = "LINE";
    private const string TextCodeName = "TEXT";
    private const string MultiLineTextCodeName = "MTEXT";
    private const string ImageCodeName = "IMAGE";
    private const string InsertCodeName = "INSERT";
    private const string DimensionCodeName = "DIMENSION";

    /// <summary>
    /// Radius values greater than this threshold are treated as straight alignment.
    /// </summary>
    private const double MaxRadius = 50000d;

    #endregion

    #region Fields

    /// <summary>
    /// Shared by all instances; it only records progress messages for each export stage.
    /// </summary>
    private static readonly ILog Logger = LogManager.GetLogger("DxfExportHelper");

    /// <summary>
    /// The four colors are stored as "A,R,G,B" strings from ColorToByteString and are turned into
    /// CAD color indexes by GetDxfColor each time they are used.
    /// </summary>
    private readonly string _clearanceLineColor;
    private readonly string _collisionLineColor;
    private readonly string _additionalPolyLineColor;
    private readonly string _dimensioningColor;
    private readonly string _folderPath;
    /// <summary>
    /// The single output drawing. Single exports clear it on each call, while batch exports add
    /// every section to it until it is saved.
    /// </summary>
    private readonly DxfDocument _dxfDocument;
    private readonly string _commonExportDirectory;
    /// <summary>
    /// Origin of the current grid cell. Every template entity, annotation, dimension and scan point
    /// is shifted by it; Z coordinates never are.
    /// </summary>
    private int _xOffset;
    private int _yOffset;
    /// <summary>
    /// Keys are placeholder strings such as "_name_". A template TEXT entity is replaced only when
    /// its whole value equals one of these keys.
    /// </summary>
    private Dictionary<string, string> _templateValues = new();
    /// <summary>
    /// Grid spacing and column count for batch layout. These defaults are replaced when the
    /// constructor receives an export group.
    /// </summary>
    private readonly int _horizontalOffset = 15;
    private readonly int _verticalOffset = 15;
    private readonly int _maxColumns = 5;

    #endregion

    #region Constructors

    /// <summary>
    /// A group ID of zero or less keeps the default 15/15/5 grid. A positive one loads the group's
    /// DXF setting and takes its batch spacing and column count. The drawing's units are set only
    /// once here, so they carry over between single exports.
    /// </summary>
    public DxfExportHelper(string folderPath, string commonExportDirectory, Color clearanceLineColor, Color collisionLineColor, Color additionalPolyLineColor, Color dimensioningColor, long exportGroupID = 0)
    {
        _folderPath = folderPath;
        _commonExportDirectory = commonExportDirectory;
        _clearanceLineColor = ColorToByteString(clearanceLineColor);
        _collisionLineColor = ColorToByteString(collisionLineColor);
        _additionalPolyLineColor = ColorToByteString(additionalPolyLineColor);
        _dimensioningColor = ColorToByteString(dimensioningColor);
        _dxfDocument = new DxfDocument();
        if (exportGroupID > 0)
        {
            var groupsetting = (DxfSetting)SettingsHelper.GetSettingFromGroup(Core.ExportType.DXF, exportGroupID);
            _horizontalOffset = groupsetting.BatchExportHorizontalOffset;
            _verticalOffset = groupsetting.BatchExportVerticalOffset;
            _maxColumns = groupsetting.BatchExportMaxColumns;
        }
        InitDxfDocument(_dxfDocument);
    }

    #endregion

    #region Methods

    public bool ExportSingleFile(string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID)
    {
        // Removes every entity so the file holds just this section. ToList takes a copy first, so
        // the loop does not walk the collection it is changing. The offsets are left alone, so a
        // single export draws at the current grid origin, which is (0,0) unless BatchExport ran
        // before.
        foreach (var entityObject in _dxfDocument.Entities.All.ToList())
        {
            //Handle Entity Dimension seperate to load the dxf files
            if (entityObject is Dimension dimension && dimension.Block == null)
            {
                // Works with the comment above: a dimension without a block gets a throwaway block
                // named "ToDelete" before it is removed.
                dimension.Block = new Block("ToDelete");
            }
            _dxfDocument.Entities.Remove(entityObject);
        }
        Export(_dxfDocument, exportEntryName, scanSection, exportEntryID, settingsID);

        // A yyyyMMddHHmmss timestamp is added to the entry name, so files are only distinct when
        // they are saved in different seconds.
        var exportedFileName = Path.Combine(_folderPath, exportEntryName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".dxf");

        return _dxfDocument.Save(exportedFileName);
    }

    /// <summary>
    /// Nothing is cleared, so every call adds to the same drawing. Callers pass save=true only on
    /// the last entry to write the combined "_ALL" file. With the defaults, five calls move
    /// _xOffset to 15, 30, 45, 60 and then 75. Since 75 equals 15*5, the sixth section starts at
    /// x=0, y=-15.
    /// </summary>
    public bool BatchExport(string groupName, string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID, bool save = false)
    {
        Export(_dxfDocument, exportEntryName, scanSection, exportEntryID, settingsID);
        _xOffset += _horizontalOffset;
        // Tested only after incrementing, so the first section uses the starting cell and a row
        // wraps after exactly _maxColumns sections.
        if (_xOffset == _horizontalOffset * _maxColumns)
        {
            _yOffset -= _verticalOffset;
            _xOffset = 0;
        }
        if (!save)
        {
            return true;
        }
        var exportedFileName = Path.Combine(_folderPath, groupName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + "_ALL.dxf");

        return _dxfDocument.Save(exportedFileName);
    }

    private void Export(DxfDocument dxfDocument, string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID)
    {
        // The section's inclination is the default rotation for annotations and dimensions. It is
        // set to zero further down when the setting asks for the original coordinate system.
        double rotation = scanSection.TrackInfo.Inclination;

        // load dxf setting group and setting
        var groupsetting = (DxfSetting)SettingsHelper.GetFallBackSettingFromGroup(Core.ExportType.DXF, exportEntryID);
        DxfSetting fallbackSetting;
        string dxfTemplateFile;
        // An explicit settings ID wins, but the group fallback fills in a missing setting or an
        // empty template name. The TemplateFile assignment changes the loaded setting object
        // itself, not a copy made here.
        if (settingsID > 0)
        {
            fallbackSetting = (DxfSetting)SettingsHelper.GetSettingByID(Core.ExportType.DXF, settingsID);
            //fallback to global dxf settings if addiditional setting is not defined
            if (fallbackSetting == null)
            {
                fallbackSetting = groupsetting;
            }
            if (string.IsNullOrEmpty(fallbackSetting.TemplateFile))
            {
                fallbackSetting.TemplateFile = groupsetting.TemplateFile;
            }
            dxfTemplateFile = fallbackSetting.TemplateFile;
        }
        else
        {
            fallbackSetting = groupsetting;
            dxfTemplateFile = fallbackSetting.TemplateFile;
        }
        if (fallbackSetting.CoordinateSystem == (int)OxyPlotCoordinateSystem.Original)
        {
            rotation = 0;
        }

        // Must come before the template is loaded, because LoadTemplateFile replaces placeholder
        // texts with the values collected here.
        FillTemplateDictionary(scanSection, exportEntryName, fallbackSetting);

        if (!string.IsNullOrEmpty(dxfTemplateFile))
        {
            string dxfTemplateFilePath = Path.Combine(_commonExportDirectory, dxfTemplateFile);
            var templateDocument = LoadTemplateFile(dxfTemplateFilePath);
            // The template is placed at scale 1 and at the current grid offset. If the template's
            // DXF version is too old, LoadTemplateFile returns null and ScaleTemplate adds
            // nothing.
            ScaleTemplate(dxfDocument, 1, templateDocument);
        }
        
        // A conversion factor for the chosen length display unit, applied to annotation, dimension
        // and scan point coordinates but not to the template.
        var scale = (float)UnitsManager.GetDisplayStyle(UnitsManager.DistanceUnitSystem, UnitType.Length).Unit.ConversionFactor();

        ExportAnnotations(dxfDocument, exportEntryID, rotation, scale);
        ExportDimensioningAnnotations(dxfDocument, exportEntryID, rotation, scale, fallbackSetting);

        if (fallbackSetting.ExportScanPoints)
        {
            // Scan points use the setting's coordinate system and the raw inclination directly,
            // not the rotation worked out above.
            ExportScanPoints(dxfDocument, (OxyPlotCoordinateSystem)fallbackSetting.CoordinateSystem, scanSection, scale);
        }
    }

    private void FillTemplateDictionary(ScanSection scanSection, string exportEntryName, DxfSetting? dxfSetting)
    {
        Logger.Info("Fill template dictionary...");
        // A new dictionary on each call keeps values from an earlier section out of this one. It
        // also lets the Add calls below and in SetProjectValues run without duplicate-key
        // exceptions.
        _templateValues = new Dictionary<string, string>();

        string measurementDate = string.Empty;
        string customer = string.Empty;
        string project = string.Empty;

        var templateFilePath = Path.Combine(_commonExportDirectory, dxfSetting?.TemplateFile ?? string.Empty);
        // If there is no usable template, the dictionary stays empty and no project values are
        // collected, because nothing would consume them. The ".dxf" check is case-sensitive, so a
        // file ending in ".DXF" is skipped.
        if (!File.Exists(templateFilePath) || !templateFilePath.EndsWith(".dxf"))
        {
            return;
        }

        if (dxfSetting != null)
        {
            customer = dxfSetting.Customer;
            project = dxfSetting.Project;
            // A null MeasurementDate fails the comparison and yields an empty string, as does
            // DateTime.MinValue.
            measurementDate = dxfSetting.MeasurementDate > DateTime.MinValue ? dxfSetting.MeasurementDate?.ToShortDateString() : string.Empty;
        }
        _templateValues.Add("_name_", exportEntryName);
        _templateValues.Add("_measdate_", measurementDate);
        _templateValues.Add("_client_", customer);
        _templateValues.Add("_project_", project);
        _templateValues.Add("_date_", DateTime.Now.ToShortDateString());
        SetProjectValues(scanSection);
    }

    /// <summary>
    /// Adds nine more placeholders. Each one stays an empty string when its data is missing, so
    /// every key is always present for template replacement.
    /// </summary>
    private void SetProjectValues(ScanSection scanSection)
    {
        string chainage = string.Empty;
        string east = string.Empty;
        string north = string.Empty;
        string elev = string.Empty;
        string estimatedRadius = string.Empty;
        string gauge = string.Empty;
        string cant = string.Empty;
        string ohlHeight = string.Empty;
        string ohlStagger = string.Empty;

        var trackInfo = scanSection?.TrackInfo;
        var track = scanSection?.Track;
        var distanceDisplay = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Length);
        var angularDisplay = UnitsManager.GetAsciiExportStyle(UnitsManager.DistanceUnitSystem, UnitType.Angle);
        if (trackInfo != null && track != null)
        {
            var trackAxis = trackInfo.GetTrackAxis3D();
            // Stored radius metadata is used first. Otherwise the radius is estimated from
            // curvature over a 10-unit window: infinite curvature gives 0. A curvature of 0.0001
            // gives 10000, which is kept, while 0.00001 gives 100000, which is above MaxRadius and
            // becomes 0, meaning straight.
            if (!track.Metadata.TryInterpolateHorizontalRadius(trackInfo.LocalStation, out var radius))
            {
                var curvature = scanSection.Track.LocalTrack.EstimateCurvatureAtLocalChainage(trackInfo.LocalStation, 10d);
                radius = double.IsInfinity(curvature) ? 0d : 1 / curvature;
                // Radii above the threshold are treated as tangents
                radius = Math.Abs(radius) > MaxRadius ? 0 : radius;
            }

            // The numbers use the current culture's "N3" format, for example 1234.5 becomes
            // "1,234.500" with group separators. They are followed by the distance unit symbol.
            chainage = trackInfo.InternalStation.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
            east = trackAxis.X.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
            north = trackAxis.Y.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
            elev = trackAxis.Z.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
            estimatedRadius = radius.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
            gauge = trackInfo.Gauge.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
            // Cant is formatted by the angle export style, so it carries that style's own unit.
            cant = angularDisplay.FormatWithUnit(trackInfo.GetCant());
        }

        // Height and stagger are filled only when the section can provide them; otherwise both
        // stay empty.
        if (scanSection.TryGetHeightAndStagger(out var coordinateOffset, out _))
        {
            ohlHeight = coordinateOffset.Height.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
            ohlStagger = coordinateOffset.Lateral.ToString("N3") + " " + distanceDisplay.Unit.Symbol();
        }

        Logger.Info("Set project values");
        _templateValues.Add("_chainage_", chainage);
        _templateValues.Add("_east_", east);
        _templateValues.Add("_north_", north);
        _templateValues.Add("_elev_", elev);
        _templateValues.Add("_estimatedRadius_", estimatedRadius);
        _templateValues.Add("_gauge_", gauge);
        _templateValues.Add("_cant_", cant);
        _templateValues.Add("_ohlHeight_", ohlHeight);
        _templateValues.Add("_ohlStagger_", ohlStagger);
    }

    private DxfDocument LoadTemplateFile(string dxfTemplateFilePath)
    {
        // Templates older than the AutoCad2004 format are rejected with null instead of being
        // loaded.
        if (DxfDocument.CheckDxfFileVersion(dxfTemplateFilePath) < DxfVersion.AutoCad2004)
        {
            Logger.Info("AutoCad Version hast to bee 2000 or higher");
            return null;
        }

        var templateFile = DxfDocument.Load(dxfTemplateFilePath);

        // Only single-line TEXT entities are matched; MTEXT placeholders are not replaced.
        foreach (var text in templateFile.Entities.Texts.Cast<Text>().Where(text => _templateValues.ContainsKey(text.Value)))
        {
            text.Value = _templateValues[text.Value];
        }

        // The "Defpoints" layer is removed from the template before its entities are copied.
        templateFile.Layers.Remove("Defpoints");

        return templateFile;
    }

    /// <summary>
    /// Copies the template's supported entities into the output drawing, scaled about the origin
    /// and then moved to the current grid cell.
    /// </summary>
    private void ScaleTemplate(DxfDocument dxfDocument, double scale, DxfDocument? templateFile = null)
    {
        Logger.Info($"Scale template with scale '{scale}' and offset '{_xOffset}'");

        var exportEntities = new List<EntityObject>();
        if (templateFile != null)
        {
            exportEntities = CreateEntityList(templateFile, scale);
        }

        foreach (var exportEntity in exportEntities)
        {
            // The font family name is read before the entity is added to the output document and
            // written back right after, as the comment below notes.
            var fontname = exportEntity.CodeName switch
            {
                TextCodeName => ((Text)exportEntity).Style.FontFamilyName,
                MultiLineTextCodeName => ((MText)exportEntity).Style.FontFamilyName,
                _ => ""
            };
            dxfDocument.Entities.Add(exportEntity);
            // fix netDxf font export bug
            switch (exportEntity.CodeName)
            {
                case TextCodeName:
                    ((Text)exportEntity).Style.FontFamilyName = fontname;
                    break;
                case MultiLineTextCodeName:
                    ((MText)exportEntity).Style.FontFamilyName = fontname;
                    break;
            }
        }
    }

    /// <summary>
    /// Clones and transforms each entity: X and Y become value*scale plus the offset, and Z is
    /// scaled but never offset. For example, a line endpoint at (2,3) with scale 1 and offsets
    /// (30,-15) ends up at (32,-12).
    /// </summary>
    private List<EntityObject> CreateEntityList(DxfDocument templateFile, double scale)
    {
        Logger.Info("Create entities for dxf file...");
        var entities = new List<EntityObject>();
        foreach (var entity in templateFile.Entities.All)
        {
            var codeName = entity.CodeName;
            switch (codeName)
            {
                case PolyLineCodeName:
                    var polylineOld = (Polyline2D)(entity as Polyline2D).Clone();
                    foreach (var vertex in polylineOld.Vertexes)
                    {
                        vertex.Position = new Vector2(vertex.Position.X * scale + _xOffset, vertex.Position.Y * scale + _yOffset);
                        // Polyline widths are multiplied by scale, but the offset is not added to
                        // them.
                        vertex.StartWidth *= scale;
                        vertex.EndWidth *= scale;
                    }
                    entities.Add(polylineOld);
                    break;

                case LineCodeName:
                    var line = entity as Line;
                    var newLine = (Line)line.Clone();
                    newLine.StartPoint = new Vector3(line.StartPoint.X * scale + _xOffset, line.StartPoint.Y * scale + _yOffset, line.StartPoint.Z * scale);
                    newLine.EndPoint = new Vector3(line.EndPoint.X * scale + _xOffset, line.EndPoint.Y * scale + _yOffset, line.EndPoint.Z * scale);
                    entities.Add(newLine);
                    break;

                case TextCodeName:
                    var text = entity as Text;
                    var newText = (Text)text.Clone();
                    newText.Position = new Vector3(text.Position.X * scale + _xOffset, text.Position.Y * scale + _yOffset, text.Position.Z * scale);
                    newText.Height = text.Height * scale;
                    entities.Add(newText);
                    break;
                case MultiLineTextCodeName:
                    var multiLineText = entity as MText;
                    var newMultiLineText = (MText)multiLineText.Clone();
                    newMultiLineText.Position = new Vector3(multiLineText.Position.X * scale + _xOffset, multiLineText.Position.Y * scale + _yOffset, multiLineText.Position.Z * scale);
                    newMultiLineText.Height = multiLineText.Height * scale;
                    newMultiLineText.RectangleWidth = multiLineText.RectangleWidth * scale;
                    entities.Add(newMultiLineText);
                    break;

                case ImageCodeName:
                    var image = entity as Image;
                    // Images are rebuilt from their shared definition instead of cloned, so only
                    // position, width and height carry over.
                    var newImage = new Image(image.Definition,
                                             new Vector3(image.Position.X * scale + _xOffset, image.Position.Y * scale + _yOffset, image.Position.Z * scale),
                                             image.Width * scale,
                                             image.Height * scale);
                    entities.Add(newImage);
                    break;

                case InsertCodeName:

                    var insert = entity as Insert;
                    var newInsert = (Insert)insert.Clone();
                    newInsert.Position = new Vector3(insert.Position.X * scale + _xOffset, insert.Position.Y * scale + _yOffset, insert.Position.Z * scale);
                    // The insert's scale is first corrected for the template's insertion units in
                    // ScaleVectorByUnit and then multiplied by the template scale.
                    var tempScale = ScaleVectorByUnit(templateFile.DrawingVariables.InsUnits, insert.Scale);
                    newInsert.Scale = new Vector3(tempScale.X * scale, tempScale.Y * scale, tempScale.Z * scale);
                    entities.Add(newInsert);
                    break;

                case DimensionCodeName:
                    if (entity is not LinearDimension dimension)
                    {
                        break;
                    }
                    var newDimension = (LinearDimension)dimension.Clone();
                    newDimension.FirstReferencePoint = new Vector2(dimension.FirstReferencePoint.X * scale + _xOffset, dimension.FirstReferencePoint.Y * scale + _yOffset);
                    newDimension.SecondReferencePoint = new Vector2(dimension.SecondReferencePoint.X * scale + _xOffset, dimension.SecondReferencePoint.Y * scale + _yOffset);
                    newDimension.TextReferencePoint = new Vector2(dimension.TextReferencePoint.X * scale + _xOffset, dimension.TextReferencePoint.Y * scale + _yOffset);

                    // The cloned dimension gets a new style named "Default" that copies only the
                    // listed properties from the template's style.
                    var style = new DimensionStyle("Default")
                    {
                        ArrowSize = dimension.Style.ArrowSize,
                        ExtLineExtend = dimension.Style.ExtLineExtend,
                        ExtLineOffset = dimension.Style.ExtLineOffset,
                        TextHeight = dimension.Style.TextHeight,
                        TextOffset = dimension.Style.TextOffset,
                        TextVerticalPlacement = dimension.Style.TextVerticalPlacement,
                        FitDimLineForce = dimension.Style.FitDimLineForce,
                        DimScaleOverall = dimension.Style.DimScaleOverall,
                        SuppressLinearTrailingZeros = dimension.Style.SuppressLinearTrailingZeros,
                    };
                    newDimension.Style = style;
                    entities.Add(newDimension);
                    break;
            }
        }
        return entities;
    }

    /// <summary>
    /// Each point is rotated according to the coordinate system and inclination, scaled to the
    /// display unit, shifted by the grid offset and placed on the "ScanPoints" layer with Z=0.
    /// </summary>
    private void ExportScanPoints(DxfDocument dxfDocument, OxyPlotCoordinateSystem coordinateSystem, ScanSection scanSection, float scale)
    {
        Logger.Info("Export scan points...");
        foreach (var scanSectionPoint in scanSection.Points)
        {
            var rotated = DataManipulationHelper.RotateData(new Point2D(scanSectionPoint.Lateral, scanSectionPoint.Height), coordinateSystem, scanSection.TrackInfo.Inclination);
            // Rebuilding a ScanSectionPoint keeps DeltaChainage and Reflection16 for the Scale
            // call, but only Lateral and Height are drawn.
            var result = DataManipulationHelper.Scale(new ScanSectionPoint((float)rotated.X, (float)rotated.Y, scanSectionPoint.DeltaChainage, scanSectionPoint.Reflection16), scale);
            var point = new netDxf.Entities.Point(result.Lateral + _xOffset, result.Height + _yOffset, 0)
            {
                Layer = new Layer("ScanPoints")
            };
            dxfDocument.Entities.Add(point);
        }
    }

    /// <summary>
    /// Draws the stored polyline annotations together with the clearance/collision outlines built
    /// for this entry. When CreateCollision returns null, only the stored annotations are drawn.
    /// </summary>
    private void ExportAnnotations(DxfDocument dxfDocument, long exportEntryID, double rotation, float scale)
    {
        Logger.Info("Export annotations...");
        var clearances = PolyLineHelper.CreateCollision(exportEntryID, rotation, 1f);
        var polyLineAnnotations = ScanOfficeDatabase.GetPolyLineAnnotations(exportEntryID);
        IEnumerable<PolyLineAnnotation> collection = polyLineAnnotations;
        if (clearances is not null)
        {
            collection = polyLineAnnotations.Concat(clearances);
        }
        foreach (var annotation in collection)
        {
            var polylines = new List<Polyline2DVertex>();
            foreach (var polyLineAnnotationPoint in annotation.PolyLineAnnotationPointPoints)
            {
                // Every vertex is rotated in the SectionForward system by the same rotation, then
                // scaled, then offset. The order matters: the offset must be added last so the
                // grid shift is not rotated or scaled.
                var rotatedPoint = DataManipulationHelper.RotateData(new Point2D(polyLineAnnotationPoint.Coordinate.X, polyLineAnnotationPoint.Coordinate.Y), OxyPlotCoordinateSystem.SectionForward, rotation);
                rotatedPoint = DataManipulationHelper.Scale(rotatedPoint, scale);
                polylines.Add(new Polyline2DVertex(rotatedPoint.X + _xOffset, rotatedPoint.Y + _yOffset, 0));
            }

            // The color is picked from the layer name. Any layer other than "Clearance" or
            // "Collision" uses the additional polyline color.
            var color = annotation.Layer switch
            {
                "Clearance" => _clearanceLineColor,
                "Collision" => _collisionLineColor,
                _ => _additionalPolyLineColor
            };

            // netdxf only works with indexes...
            var polyline = new Polyline2D(polylines)
            {
                Color = GetDxfColor(color)
            };

            // Each annotation creates a new layer object carrying its name and color, with default
            // line weight and a continuous line type.
            polyline.Layer = new Layer(annotation.Layer)
            {
                Color = GetDxfColor(color),
                Lineweight = Lineweight.Default,
                Linetype = Linetype.Continuous
            };
            dxfDocument.Entities.Add(polyline);
        }
    }

    /// <summary>
    /// Every stored annotation becomes an aligned dimension. Points are rotated first, the label
    /// distance is measured, and only then are points scaled and offset.
    /// </summary>
    private void ExportDimensioningAnnotations(DxfDocument dxfDocument, long exportEntryID, double rotation, double scale, DxfSetting dxfSetting)
    {
        Logger.Info("Export dimensioning annotations...");
        List<DimensioningAnnotation> annotations = ScanOfficeDatabase.GetDimensioningAnnotations(exportEntryID);
        // Switches with each orthogonal annotation in list order, so orthogonal annotations are
        // read in pairs. The first of a pair draws the horizontal leg and the second draws the
        // vertical leg. Non-orthogonal annotations do not reset it.
        var setTextPointToX = false;
        foreach (var annotation in annotations)
        {
            Point2D ann1;
            Point2D ann2;
            Point2D annref;
            if (annotation.IsOrthogonal)
            {
                // The corner point takes X from the first point and Y from the second. For first
                // (0,0) and second (3,4), the corner is (0,4).
                var orthTargetPoint = DataManipulationHelper.RotateData(new Point2D(annotation.FirstPointCoordinate.X, annotation.SecondPointCoordinate.Y), OxyPlotCoordinateSystem.SectionForward, rotation);
                if (setTextPointToX)
                {
                    // Vertical leg: from the first point to the corner, for example (0,0) to
                    // (0,4), which gives 4. The text is placed at the text X, halfway between the
                    // two Y values.
                    ann1 = DataManipulationHelper.RotateData(new Point2D(annotation.FirstPointCoordinate.X, annotation.FirstPointCoordinate.Y), OxyPlotCoordinateSystem.SectionForward, rotation);
                    ann2 = orthTargetPoint;
                    annref = DataManipulationHelper.RotateData(
                        Line2D.GetMiddlePoint(new Point2D(annotation.TextCoordinate.X, annotation.FirstPointCoordinate.Y), new Point2D(annotation.TextCoordinate.X, annotation.SecondPointCoordinate.Y)),
                        OxyPlotCoordinateSystem.SectionForward, 
                        rotation);
                    setTextPointToX = false;
                }
                else
                {
                    // Horizontal leg: from the corner to the second point, for example (0,4) to
                    // (3,4), which gives 3. The text is placed at the text Y, halfway between the
                    // two X values.
                    ann1 = orthTargetPoint;
                    ann2 = DataManipulationHelper.RotateData(new Point2D(annotation.SecondPointCoordinate.X, annotation.SecondPointCoordinate.Y), OxyPlotCoordinateSystem.SectionForward, rotation);
                    annref = DataManipulationHelper.RotateData(
                        Line2D.GetMiddlePoint(new Point2D(annotation.FirstPointCoordinate.X, annotation.TextCoordinate.Y), new Point2D(annotation.SecondPointCoordinate.X, annotation.TextCoordinate.Y)),
                        OxyPlotCoordinateSystem.SectionForward, 
                        rotation);
                    setTextPointToX = true;
                }
            }
            else
            {
                ann1 = DataManipulationHelper.RotateData(new Point2D(annotation.FirstPointCoordinate.X, annotation.FirstPointCoordinate.Y), OxyPlotCoordinateSystem.SectionForward, rotation);
                ann2 = DataManipulationHelper.RotateData(new Point2D(annotation.SecondPointCoordinate.X, annotation.SecondPointCoordinate.Y), OxyPlotCoordinateSystem.SectionForward, rotation);
                annref = DataManipulationHelper.RotateData(new Point2D(annotation.TextCoordinate.X, annotation.TextCoordinate.Y), OxyPlotCoordinateSystem.SectionForward, rotation);

                if (annotation.Layer == "Dimensioning")
                {
                    // On the "Dimensioning" layer, the text point is moved to the segment's
                    // midpoint plus the perpendicular vector worked out from the stored text
                    // point.
                    var middlePoint = Line2D.GetMiddlePoint(ann1, ann2);
                    var perpendicularVector = Line2D.GetPerpendicularVector(ann1, ann2, annref);
                    annref = new Point2D(middlePoint.X + perpendicularVector.X, middlePoint.Y + perpendicularVector.Y);
                }
            }
            // Measured before scaling, so the label stays in the rotated source units and not the
            // display unit. For example, (0,0) to (3,4) is labelled "5m".
            var distance = Math.Round(Point2D.Distance(ann1, ann2), 3);

            // Text height and arrow size are percentages of 0.05. For example, a setting of 200
            // gives 0.05*(200/100) = 0.1.
            var customDimStyle = new DimensionStyle("DimensioningStyle")
            {
                ExtLineOffset = 0,
                ExtLineExtend = 0.05,
                TextHeight = 0.05 * (dxfSetting.DimensioningTextSize / 100.0),
                ArrowSize = 0.05 * (dxfSetting.DimensioningArrowSize / 100.0),
                TextOffset = 0.03,
                TextColor = AciColor.Default,
                TextVerticalPlacement = DimensionStyleTextVerticalPlacement.Above
            };

            ann1 = DataManipulationHelper.Scale(ann1, scale);
            ann2 = DataManipulationHelper.Scale(ann2, scale);
            annref = DataManipulationHelper.Scale(annref, scale);

            // The zero passed in is the dimension line offset. The real text position comes from
            // TextReferencePoint, and UserText replaces the measured value that would otherwise be
            // shown.
            var dimension = new netDxf.Entities.AlignedDimension(new Vector2(ann1.X + _xOffset, ann1.Y + _yOffset),
                                                              new Vector2(ann2.X + _xOffset, ann2.Y + _yOffset),
                                                              0,
                                                              customDimStyle)
            {
                Layer = new Layer("Dimensioning")
                {
                    Color = GetDxfColor(_dimensioningColor)
                },
                TextReferencePoint = new Vector2(annref.X + _xOffset, annref.Y + _yOffset),
                UserText = distance.ToString() + "m"
            };

            dxfDocument.Entities.Add(dimension);
        }
    }

    /// <summary>
    /// Reads the "A,R,G,B" string from ColorToByteString and ignores alpha. For example,
    /// "255,12,34,56" uses R=12, G=34, B=56 and returns the closest CAD index color.
    /// </summary>
    private static AciColor GetDxfColor(string databaseColor)
    {
        var splittedColor = databaseColor.Split(",");
        var color = System.Drawing.Color.FromArgb(int.Parse(splittedColor[1]), int.Parse(splittedColor[2]), int.Parse(splittedColor[3]));
        return AciColor.FromCadIndex(AciColor.RgbToAci(color.R, color.G, color.B));
    }

    /// <summary>
    /// The drawing's insertion and image units are set to meters, with decimal lengths and radian
    /// angles.
    /// </summary>
    private static void InitDxfDocument(DxfDocument dxfDocument)
    {
        dxfDocument.RasterVariables.Units = netDxf.Units.ImageUnits.Meters;
        dxfDocument.DrawingVariables.InsUnits = netDxf.Units.DrawingUnits.Meters;
        dxfDocument.DrawingVariables.LUnits = netDxf.Units.LinearUnitType.Decimal;
        dxfDocument.DrawingVariables.AUnits = netDxf.Units.AngleUnitType.Radians;          
    }

    private static string ColorToByteString(Color color)
    {
        return string.Format(CultureInfo.InvariantCulture, "{0},{1},{2},{3}", color.A, color.R, color.G, color.B);
    }

    /// <summary>
    /// Divides each scale component by the millimetres in one unit of the template's insertion
    /// units; for unknown units the factor stays 1. A component within 0.01 of 1 is kept as it is.
    /// For example, with Meters, (2000, 1, 500) becomes (2, 1, 0.5).
    /// </summary>
    private Vector3 ScaleVectorByUnit(DrawingUnits drawingUnits, Vector3 vector)
    {
        double scale = 1;

        switch (drawingUnits)
        {
            case DrawingUnits.Inches:
            case DrawingUnits.USSurveyInch:
                scale = 25.4;
                break;

            case DrawingUnits.Feet:
            case DrawingUnits.USSurveyFeet:
                scale = 304.8;
                break;

            case DrawingUnits.Miles:
            case DrawingUnits.USSurveyMile:
                scale = 1609344;
                break;

            case DrawingUnits.Centimeters:
                scale = 10;
                break;

            case DrawingUnits.Meters:
                scale = 1000;
                break;

            case DrawingUnits.Kilometers:
                scale = 1000000;
                break;

            case DrawingUnits.Yards:
            case DrawingUnits.USSurveyYard:
                scale = 914.4;
                break;

            default:
                break;
        }

        double x = vector.X;
        double y = vector.Y;
        double z = vector.Z;

        if (Math.Abs(vector.X - 1.0) > 0.01)
        {
            x = vector.X / scale;
        }

        if (Math.Abs(vector.Y - 1.0) > 0.01)
        {
            y = vector.Y / scale;
        }

        if (Math.Abs(vector.Z - 1.0) > 0.01)
        {
            z = vector.Z / scale;
        }

        return new Vector3(x, y, z);
    }

    #endregion
}
