/*
 * Reads and writes XML export template files (.otpl) kept in one folder. Each file holds a
 * root-level TemplateID and ExportType plus a Values element of named settings. Static members
 * scan the folder to find a template by number, list templates of one export type, detect a
 * description already in use, build the default-template entry and supply built-in fallback
 * settings. An instance loads one file, and its ExportType decides which typed reader GetSetting
 * uses and which writer SaveSettingToTemplateFile uses, while the GeoTiff pair treats every Values
 * child as a free name/value tag. Every writer edits the loaded XDocument in place, numbers it
 * from the constructor's template ID or from the folder's highest ID, and saves it as
 * Template_{ID}.otpl.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using System.Xml.Linq;
using log4net;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using IODirectory = System.IO.Directory;
using IOFile = System.IO.File;
using IOPath = System.IO.Path;
using IOSearchOption = System.IO.SearchOption;

namespace Brimeto.Rw.GedoScan2.IO;

/// <summary>
/// One instance wraps one loaded template document. The typed savers only overwrite or add the
/// Values children they know, so any other elements of the loaded file are carried over into the
/// saved copy.
/// </summary>
public class TemplateHelper
{
    /// <summary>
    /// Used both as the search pattern when scanning the template folder and as the suffix of every
    /// saved file name.
    /// </summary>
    private const string FileExtension = ".otpl";
    /// <summary>
    /// Appended to the export type name to form the default template's file name, so Dxf plus this
    /// gives Dxf_StandardTemplate.otpl.
    /// </summary>
    private const string DefaultTemplateFile = "_StandardTemplate.otpl";
    /// <summary>
    /// File name joined to the caller's folder. It replaces the drawing template path when a DXF
    /// file's own TemplateID element reads -1.
    /// </summary>
    private const string DefaultDxfTemplateFile = "Template_Process.dxf";

    private static readonly ILog Logger = LogManager.GetLogger("TemplateHelper");

    /// <summary>
    /// Loaded once in the constructor. Readers only query it, while every save method edits this
    /// same instance before writing it out.
    /// </summary>
    private readonly XDocument _xDocument;
    /// <summary>
    /// Zero makes a save pick the next free number from the target folder. Any other value is
    /// written back as the TemplateID and used in the file name, so that template file is
    /// overwritten.
    /// </summary>
    private readonly int _templateID;

    public ExportType ExportType { get; }

    /// <summary>
    /// Loading throws if the file is missing or is not well-formed XML.
    /// </summary>
    public TemplateHelper(string templateFile, int templateID = 0)
    {
        _templateID = templateID;
        _xDocument = XDocument.Load(templateFile);
        // A missing ExportType element, or a name that does not match an enum member exactly (this
        // parse is case-sensitive), leaves default(ExportType). That value then decides which
        // branch GetSetting and SaveSettingToTemplateFile take.
        Enum.TryParse(_xDocument.Root?.Element("ExportType")?.Value, out ExportType exportType);
        ExportType = exportType;
    }

    /// <summary>
    /// Scans only the top level of the folder. Returns the path of the first file, in enumeration
    /// order, whose root TemplateID equals the requested number, or an empty string when none
    /// matches.
    /// </summary>
    public static string GetTemplateFile(string templatePath, int templateID)
    {
        var templateFile = string.Empty;
        // The Exists filter drops paths that disappeared between listing and filtering.
        var templateFilePaths = IODirectory.GetFiles(templatePath, $"*{FileExtension}").Where(IOFile.Exists);
        foreach (var templateFilePath in templateFilePaths)
        {
            var xDocument = XDocument.Load(templateFilePath);
            if (xDocument.Root == null) continue;
            // Convert.ToInt32 turns a missing TemplateID into 0, so asking for 0 matches the first
            // file without one. A non-numeric ID throws FormatException and stops the scan.
            if (!Convert.ToInt32(GetTemplateInfo(xDocument, "TemplateID")).Equals(templateID)) continue;
            templateFile = templateFilePath;
            break;
        }

        return templateFile;
    }

    /// <summary>
    /// Builds the list of templates in the folder's top level, each carrying the two commands
    /// passed in. With ExportType.None every type is returned; otherwise only templates of that
    /// type are returned.
    /// </summary>
    public static List<Template> GetTemplates(string templatePath, ICommand showEditExportTemplateCommand,
        ICommand deleteExportTemplateCommand, ExportType exportType = ExportType.None)
    {
        Logger.Info($"Get all {exportType} templates");

        var templates = new List<Template>();
        var templateFilePaths = IODirectory.GetFiles(templatePath, $"*{FileExtension}").Where(IOFile.Exists);
        foreach (var template in templateFilePaths)
        {
            var xDocument = XDocument.Load(template);
            var templateId = Convert.ToInt32(GetTemplateInfo(xDocument, "TemplateID"));
            // A missing or zero TemplateID hides the file, so only numbered templates are listed.
            // A file whose ID is -1 still passes this check.
            if (templateId == 0) continue;
            var strExportType = GetTemplateInfo(xDocument, "ExportType");
            // Files without a root ExportType element are skipped rather than parsed.
            if (strExportType == null) continue;
            // Enum.Parse throws on a name that matches no member, which aborts the whole listing.
            var loadedExportType = Enum.Parse<ExportType>(strExportType);
            var description = GetTemplateValue(xDocument, "Description");
            // Asking for Dxf keeps a Dxf file and drops a WinLue one; asking for None keeps both.
            if (loadedExportType != exportType && exportType != ExportType.None) continue;
            templates.Add(GetTemplate(templateId, template, loadedExportType, description, showEditExportTemplateCommand,
                deleteExportTemplateCommand));
        }

        return templates;
    }

    /// <summary>
    /// Walks the folder and all its subfolders, unlike the other scans. Reports true as soon as one
    /// file's Values/Description equals the new description under an exact, case-sensitive ordinal
    /// comparison, so "Route A" and "route a" count as different.
    /// </summary>
    public static bool CheckIfTemplateExists(string newDescription, string filePath)
    {
        var templateExists = false;
        var templates = IODirectory.GetFiles(filePath, $"*{FileExtension}", IOSearchOption.AllDirectories);
        foreach (var template in templates)
        {
            var xDocument = XDocument.Load(template);
            // A file without a Description value yields null here, which never equals a non-null
            // description.
            if (!string.Equals(GetTemplateValue(xDocument, "Description"), newDescription)) continue;
            templateExists = true;
            break;
        }

        return templateExists;
    }

    /// <summary>
    /// Returns an entry for the per-type default template file, or null when that file is absent.
    /// TemplateID -1 marks the entry as the default, and its description is fixed.
    /// </summary>
    public static Template GetDefaultTemplate(ExportType exportType, string filePath)
    {
        // Joined as a path, so filePath Templates and type Dxf give
        // Templates\Dxf_StandardTemplate.otpl.
        var defaultTemplate = IOPath.Combine(filePath, exportType + DefaultTemplateFile);
        Logger.Info("Get default template: " + exportType + DefaultTemplateFile);

        if (!IOFile.Exists(defaultTemplate))
        {
            return null;
        }

        var template = new Template
        {
            TemplateID = -1,
            File = defaultTemplate,
            ExportType = exportType,
            Description = "Default"
        };

        return template;
    }

    /// <summary>
    /// Gives built-in settings that need no file, each with SettingID -1. Types without a fallback
    /// give null.
    /// </summary>
    public static Setting FallbackSettings(ExportType exportType)
    {
        return exportType switch
        {
            ExportType.Dxf => FallbackDxfSettings(),
            ExportType.WinLue => FallbackWinLueSettings(),
            ExportType.BaneDanmark => FallbackBaneDanmarkSettings(),
            ExportType.ClearRoute => FallbackClearRouteSettings(),
            _ => null
        };
    }

    /// <summary>
    /// Reads the typed setting for this file's export type; other types give null. templateFilePath
    /// is used only by DXF, and clearanceFile only by DXF and WinLue, and only when the file's own
    /// TemplateID element reads -1.
    /// </summary>
    public Setting GetSetting(string templateFilePath = "", string clearanceFile = "")
    {
        return ExportType switch
        {
            ExportType.Dxf => GetDxfSetting(templateFilePath, clearanceFile),
            ExportType.WinLue => GetWinLueSetting(clearanceFile),
            ExportType.BaneDanmark => GetBaneDanmarkSetting(),
            ExportType.ClearRoute => GetClearRouteSetting(),
            _ => null
        };
    }

    /// <summary>
    /// Hands the setting to the writer for this file's export type. The cast throws
    /// InvalidCastException if the setting's class does not match ExportType, and any other type
    /// saves nothing.
    /// </summary>
    public void SaveSettingToTemplateFile(Setting setting, string filePath)
    {
        switch (ExportType)
        {
            case ExportType.Dxf:
                SaveDxfSettingToTemplateFile((DxfSetting)setting, filePath);
                break;
            case ExportType.WinLue:
                SaveWinLueSettingToTemplateFile((WinLueSetting)setting, filePath);
                break;
            case ExportType.BaneDanmark:
                SaveBaneDanmarkSettingToTemplateFile((ElroNorSetting)setting, filePath);
                break;
            case ExportType.ClearRoute:
                SaveClearRouteSettingToTemplateFile((ClearRouteSetting)setting, filePath);
                break;
        }
    }

    /// <summary>
    /// Returns every Values child of the loaded file as a name/value tag, whatever the export type.
    /// </summary>
    public GeoTiffTag[] GeoTiffTemplate()
    {
        return GetGeoTiffTags();
    }

    /// <summary>
    /// Replaces all Values children with the description and the given tags, then numbers and saves
    /// the file the same way as the typed writers.
    /// </summary>
    public void SaveGeoTiffTemplate(GeoTiffTag[] tags, string description, string filePath)
    {
        SaveGeoTiffTags(tags, description, filePath);
    }

    /// <summary>
    /// Reads a direct child of the root, such as TemplateID or ExportType. Gives null when the root
    /// or the element is missing.
    /// </summary>
    private static string GetTemplateInfo(XDocument xDocument, string node)
    {
        return xDocument.Root?.Element(node)?.Value;
    }

    /// <summary>
    /// Reads a child of the root's Values element. Gives null when Values or the child is missing,
    /// which callers turn into their defaults.
    /// </summary>
    private static string GetTemplateValue(XDocument xDocument, string node)
    {
        return xDocument.Root?.Element("Values")?.Element(node)?.Value;
    }

    /// <summary>
    /// Only updates an existing root child and never creates one. The written ID therefore appears
    /// in the file only if the loaded document already had that element.
    /// </summary>
    private static void SetTemplateInfo(XDocument xDocument, string node, string newValue)
    {
        var element = xDocument.Root?.Element(node);
        if (element != null)
            element.Value = newValue;
    }

    /// <summary>
    /// Updates the named Values child or appends a new one, so a template missing a setting gains
    /// it on save. Nothing happens if the document has no Values element.
    /// </summary>
    private static void SetTemplateValue(XDocument xDocument, string node, string newValue)
    {
        var element = xDocument.Root?.Element("Values")?.Element(node);
        if (element != null)
        {
            element.Value = newValue;
        }
        else
        {
            xDocument.Root?.Element("Values")?.Add(new XElement(node, newValue));
        }
    }

    /// <summary>
    /// Clears every child node and attribute of Values, so the appends that follow do not sit next
    /// to old tags.
    /// </summary>
    private static void RemoveTemplateValues(XDocument xDocument)
    {
        xDocument.Root?.Element("Values")?.RemoveAll();
    }

    /// <summary>
    /// Writes a date in the dotted day.month.year form the readers parse; null gives an empty string.
    /// </summary>
    private static string FormatTemplateDate(DateTime? date)
    {
        return date?.ToString("dd.MM.yyyy", new CultureInfo("de-DE")) ?? string.Empty;
    }

    /// <summary>
    /// Always appends, even if a child of that name exists. The name is trimmed and each run of
    /// whitespace becomes one underscore, so " Model  Type " is stored as Model_Type. Other
    /// characters not allowed in XML names make the XElement constructor throw.
    /// </summary>
    private static void AddTemplateValue(XDocument xDocument, string nodeName, string nodeValue)
    {
        Regex regEx = new Regex(@"\s+");
        xDocument.Root?.Element("Values")?.Add(new XElement(regEx.Replace(nodeName.Trim(), "_"), nodeValue));
    }

    /// <summary>
    /// Loads every template in the folder's top level and returns the largest TemplateID.
    /// Prepend(0) stops Max from throwing on an empty sequence and sets a floor: IDs 3 and 7 give
    /// 7, while no templates or only negative IDs give 0. A file without an ID counts as 0, and a
    /// non-numeric ID throws.
    /// </summary>
    private static int GetHighestTemplateID(string templateFilePath)
    {
        return IODirectory.GetFiles(templateFilePath, $"*{FileExtension}").Where(IOFile.Exists)
            .Select(XDocument.Load)
            .Select(xDocument => Convert.ToInt32(GetTemplateInfo(xDocument, "TemplateID"))).Prepend(0).Max();
    }

    /// <summary>
    /// Copies its arguments into a list entry, including the two commands passed through from
    /// GetTemplates.
    /// </summary>
    private static Template GetTemplate(int templateID, string file, ExportType exportType, string description,
        ICommand showEditExportTemplateCommand, ICommand deleteExportTemplateCommand)
    {
        return new Template
        {
            TemplateID = templateID,
            File = file,
            ExportType = exportType,
            Description = description,
            ShowEditExportTemplateCommand = showEditExportTemplateCommand,
            DeleteExportTemplateCommand = deleteExportTemplateCommand
        };
    }

    /// <summary>
    /// Builds a DXF setting from the Values children. Every number that is missing or fails to
    /// parse gets a default, and every missing flag becomes false.
    /// </summary>
    private DxfSetting GetDxfSetting(string templateFilePath = "", string clearanceFile = "")
    {
        if (_xDocument == null)
        {
            return null;
        }

        // Parsed with the current culture; any failure gives coordinate system 1.
        if (!int.TryParse(GetTemplateValue(_xDocument, "CoordinateSystem"), out var coordinateSystem))
            coordinateSystem = 1;

        // Only a two-digit day, two-digit month and four-digit year separated by dots parses;
        // single-digit parts or an appended time do not. A failed parse leaves DateTime.MinValue,
        // which is mapped to null below.
        DateTime.TryParseExact(GetTemplateValue(_xDocument, "MeasurementDate"), "dd.MM.yyyy",
            new CultureInfo("de-DE"),
            DateTimeStyles.None, out var measurementDate);

        var setting = new DxfSetting
        {
            Description = GetTemplateValue(_xDocument, "Description"),
            TemplateFile = GetTemplateValue(_xDocument, "TemplateFile"),
            ClearanceFile = GetTemplateValue(_xDocument, "ClearanceFile"),
            DynamicClearanceFile = GetTemplateValue(_xDocument, "DynamicClearanceFile"),
            MeasurementDate = measurementDate == DateTime.MinValue ? null : measurementDate,
            Customer = GetTemplateValue(_xDocument, "Customer"),
            Project = GetTemplateValue(_xDocument, "Project"),
            CoordinateSystem = coordinateSystem,
            VerticalDistance = double.TryParse(GetTemplateValue(_xDocument, "VerticalDistance"),
                new CultureInfo("de-DE"), out var vD)
                ? vD
                : 0.4,
            HorizontalDistance = double.TryParse(GetTemplateValue(_xDocument, "HorizontalDistance"),
                new CultureInfo("de-DE"), out var hD)
                ? hD
                : 0.4,
            PerpendicularDistance = double.TryParse(GetTemplateValue(_xDocument, "PerpendicularDistance"),
                new CultureInfo("de-DE"), out var pD)
                ? pD
                : 0.4,
            ReferenceLevel = double.TryParse(GetTemplateValue(_xDocument, "ReferenceLevel"),
                new CultureInfo("de-DE"), out var rL)
                ? rL
                : 2.50,
            AngularDistance = double.TryParse(GetTemplateValue(_xDocument, "AngularDistance"),
                new CultureInfo("de-DE"), out var aD)
                ? aD
                : 0.17453292519943295,
            ApplyVerticalDimensioning = Convert.ToBoolean(GetTemplateValue(_xDocument, "ApplyVerticalDimensioning")),
            ApplyHorizontalDimensioning =
                Convert.ToBoolean(GetTemplateValue(_xDocument, "ApplyHorizontalDimensioning")),
            ApplyPerpendicularDimensioning =
                Convert.ToBoolean(GetTemplateValue(_xDocument, "ApplyPerpendicularDimensioning")),
            ApplyRadialDimensioning = Convert.ToBoolean(GetTemplateValue(_xDocument, "ApplyRadialDimensioning")),
            ApplyNextPointDimensioning =
                Convert.ToBoolean(GetTemplateValue(_xDocument, "ApplyNextPointDimensioning")),
            DimensioningTextSize = int.TryParse(GetTemplateValue(_xDocument, "DimensioningTextSize"),
                new CultureInfo("de-DE"), out var tZ)
                ? tZ
                : 100,
            DimensioningArrowSize = int.TryParse(GetTemplateValue(_xDocument, "DimensioningArrowSize"),
                new CultureInfo("de-DE"), out var aZ)
                ? aZ
                : 100
        };

        // A TemplateID element of -1 replaces the stored TemplateFile with Template_Process.dxf in
        // the caller's folder, and the stored ClearanceFile with the caller's clearance file. A
        // missing ID reads as 0 and keeps the stored paths.
        if (Convert.ToInt32(GetTemplateInfo(_xDocument, "TemplateID")).Equals(-1))
        {
            setting.TemplateFile = IOPath.Combine(templateFilePath, DefaultDxfTemplateFile);
            setting.ClearanceFile = clearanceFile;
        }

        return setting;
    }

    /// <summary>
    /// Writes the DXF setting into the loaded document and saves it as Template_{ID}.otpl in
    /// filePath. A null setting changes nothing.
    /// </summary>
    private void SaveDxfSettingToTemplateFile(DxfSetting dxfSetting, string filePath)
    {
        if (dxfSetting == null)
        {
            return;
        }

        var fileName = "Template_";
        // With no template ID, the folder's highest TemplateID plus one is used, so existing IDs 2
        // and 5 lead to Template_6.otpl with TemplateID 6. An existing ID is kept, and its file is
        // rewritten.
        if (_templateID == 0)
        {
            // Counts every file in the folder, not only templates. A folder holding only other
            // files still reaches GetHighestTemplateID, which returns 0 and so also yields ID 1.
            var numOfFiles = IODirectory.GetFiles(filePath).Length;
            if (numOfFiles != 0)
            {
                var highestTemplateID = GetHighestTemplateID(filePath);
                // The pre-increment updates the local first, so the document and the file name get
                // the same new number.
                SetTemplateInfo(_xDocument, "TemplateID", (++highestTemplateID).ToString());
                fileName += highestTemplateID.ToString();
            }
            else
            {
                fileName += "1";
                SetTemplateInfo(_xDocument, "TemplateID", "1");
            }
        }
        else
        {
            SetTemplateInfo(_xDocument, "TemplateID", _templateID.ToString());
            fileName += _templateID.ToString();
        }

        SetTemplateValue(_xDocument, "Description", dxfSetting.Description);
        SetTemplateValue(_xDocument, "TemplateFile", dxfSetting.TemplateFile);
        SetTemplateValue(_xDocument, "ClearanceFile", dxfSetting.ClearanceFile);
        SetTemplateValue(_xDocument, "DynamicClearanceFile", dxfSetting.DynamicClearanceFile);
        SetTemplateValue(_xDocument, "Customer", dxfSetting.Customer);
        SetTemplateValue(_xDocument, "Project", dxfSetting.Project);
        SetTemplateValue(_xDocument, "CoordinateSystem", dxfSetting.CoordinateSystem.ToString());
        // A null date is written as an empty string, which the reader turns back into null.
        SetTemplateValue(_xDocument, "MeasurementDate", FormatTemplateDate(dxfSetting.MeasurementDate));
        SetTemplateValue(_xDocument, "VerticalDistance", dxfSetting.VerticalDistance.ToString());
        SetTemplateValue(_xDocument, "PerpendicularDistance", dxfSetting.PerpendicularDistance.ToString());
        SetTemplateValue(_xDocument, "HorizontalDistance", dxfSetting.HorizontalDistance.ToString());
        SetTemplateValue(_xDocument, "ReferenceLevel", dxfSetting.ReferenceLevel.ToString());
        SetTemplateValue(_xDocument, "AngularDistance", dxfSetting.AngularDistance.ToString());
        SetTemplateValue(_xDocument, "ApplyVerticalDimensioning", dxfSetting.ApplyVerticalDimensioning.ToString());
        SetTemplateValue(_xDocument, "ApplyHorizontalDimensioning",
            dxfSetting.ApplyHorizontalDimensioning.ToString());
        SetTemplateValue(_xDocument, "ApplyPerpendicularDimensioning",
            dxfSetting.ApplyPerpendicularDimensioning.ToString());
        SetTemplateValue(_xDocument, "ApplyRadialDimensioning", dxfSetting.ApplyRadialDimensioning.ToString());
        SetTemplateValue(_xDocument, "ApplyNextPointDimensioning",
            dxfSetting.ApplyNextPointDimensioning.ToString());
        SetTemplateValue(_xDocument, "DimensioningTextSize", dxfSetting.DimensioningTextSize.ToString());
        SetTemplateValue(_xDocument, "DimensioningArrowSize", dxfSetting.DimensioningArrowSize.ToString());


        // With an empty path no file is written, and the in-memory document keeps the new values.
        if (!string.IsNullOrEmpty(filePath))
        {
            fileName = IOPath.Combine(filePath, fileName + FileExtension);
            _xDocument.Save(fileName);
        }
    }

    /// <summary>
    /// Neutral DXF values for use without a template file: zero spacing, no dimensioning,
    /// coordinate system 1 and size 100. These differ from the nonzero defaults the reader applies
    /// to missing entries.
    /// </summary>
    private static DxfSetting FallbackDxfSettings()
    {
        var setting = new DxfSetting
        {
            SettingID = -1,
            Description = "Default_Dxf",
            TemplateFile = "",
            ClearanceFile = "",
            DynamicClearanceFile = "",
            MeasurementDate = null,
            Customer = "",
            Project = "",
            CoordinateSystem = 1,
            VerticalDistance = 0,
            HorizontalDistance = 0,
            PerpendicularDistance = 0,
            ReferenceLevel = 0,
            AngularDistance = 0,
            ApplyVerticalDimensioning = false,
            ApplyHorizontalDimensioning = false,
            ApplyPerpendicularDimensioning = false,
            ApplyRadialDimensioning = false,
            ApplyNextPointDimensioning = false,
            DimensioningTextSize = 100,
            DimensioningArrowSize = 100
        };

        return setting;
    }

    /// <summary>
    /// Builds a WinLue setting. Text fields stay null when missing, numbers fall back to 0, and
    /// dates fall back to the current time.
    /// </summary>
    private WinLueSetting GetWinLueSetting(string clearanceFile = "")
    {
        if (_xDocument == null)
        {
            return null;
        }

        // Uses the same exact dotted format as the DXF reader. A failed parse leaves MinValue,
        // which becomes DateTime.Now below, so a template without dates shows the time it was
        // read.
        DateTime.TryParseExact(GetTemplateValue(_xDocument, "CaptureDate"), "dd.MM.yyyy",
            new CultureInfo("de-DE"),
            DateTimeStyles.None, out var captureDate);

        DateTime.TryParseExact(GetTemplateValue(_xDocument, "MeasurementDate"), "dd.MM.yyyy",
            new CultureInfo("de-DE"),
            DateTimeStyles.None, out var measurementDate);

        // These integers and the distance below are parsed with the current culture, unlike the
        // German-formatted DXF numbers.
        if (!int.TryParse(GetTemplateValue(_xDocument, "Database"), out var database)) database = 0;

        if (!int.TryParse(GetTemplateValue(_xDocument, "DirectionSign"), out var directionSign)) directionSign = 0;

        if (!int.TryParse(GetTemplateValue(_xDocument, "Bottleneck"), out var bottleneck)) bottleneck = 0;

        if (
            !double.TryParse(GetTemplateValue(_xDocument, "DistanceToStartNode"), out var distanceToStartNode))
            distanceToStartNode = 0.0;

        var setting = new WinLueSetting
        {
            Description = GetTemplateValue(_xDocument, "Description"),
            ClearanceFile = GetTemplateValue(_xDocument, "ClearanceFile"),
            Track = GetTemplateValue(_xDocument, "Track"),
            Database = database,
            DirectionSign = directionSign,
            Bottleneck = bottleneck,
            StartNodeShort = GetTemplateValue(_xDocument, "StartNodeShort"),
            StartNodeDescription = GetTemplateValue(_xDocument, "StartNodeDescription"),
            DistanceToStartNode = distanceToStartNode,
            EndNodeShort = GetTemplateValue(_xDocument, "EndNodeShort"),
            EndNodeDescription = GetTemplateValue(_xDocument, "EndNodeDescription"),
            Area = GetTemplateValue(_xDocument, "Area"),
            Object = GetTemplateValue(_xDocument, "Object"),
            ESTPL = GetTemplateValue(_xDocument, "ESTPL"),
            ProfileNumber = GetTemplateValue(_xDocument, "ProfileNumber"),
            Editor = GetTemplateValue(_xDocument, "Editor"),
            RBPD = GetTemplateValue(_xDocument, "RBPD"),
            DBRouteName = GetTemplateValue(_xDocument, "DBRouteName"),
            TrackNumber = GetTemplateValue(_xDocument, "TrackNumber"),
            TrackNumberCargo = GetTemplateValue(_xDocument, "TrackNumberCargo"),
            Order = GetTemplateValue(_xDocument, "Order"),
            CaptureDate = captureDate == DateTime.MinValue ? DateTime.Now : captureDate,
            MeasurementDate = measurementDate == DateTime.MinValue ? DateTime.Now : measurementDate
        };

        // For a file whose TemplateID reads -1, the caller's clearance file replaces the stored
        // one; all other fields are kept.
        if (Convert.ToInt32(GetTemplateInfo(_xDocument, "TemplateID")).Equals(-1))
        {
            setting.ClearanceFile = clearanceFile;
        }

        return setting;
    }

    /// <summary>
    /// Follows the same numbering and saving steps as the DXF writer. The two dates are written
    /// in the dotted date form the reader parses.
    /// </summary>
    private void SaveWinLueSettingToTemplateFile(WinLueSetting winLueSetting, string filePath)
    {
        if (winLueSetting == null)
        {
            return;
        }

        var fileName = "Template_";
        if (_templateID == 0)
        {
            var numOfFiles = IODirectory.GetFiles(filePath).Length;
            if (numOfFiles != 0)
            {
                var highestTemplateID = GetHighestTemplateID(filePath);
                SetTemplateInfo(_xDocument, "TemplateID", (++highestTemplateID).ToString());
                fileName += highestTemplateID.ToString();
            }
            else
            {
                fileName += "1";
                SetTemplateInfo(_xDocument, "TemplateID", "1");
            }
        }
        else
        {
            SetTemplateInfo(_xDocument, "TemplateID", _templateID.ToString());
            fileName += _templateID.ToString();
        }

        SetTemplateValue(_xDocument, "Description", winLueSetting.Description);
        SetTemplateValue(_xDocument, "ClearanceFile", winLueSetting.ClearanceFile);
        SetTemplateValue(_xDocument, "Track", winLueSetting.Track);
        SetTemplateValue(_xDocument, "Database", winLueSetting.Database.ToString());
        SetTemplateValue(_xDocument, "DirectionSign", winLueSetting.DirectionSign.ToString());
        SetTemplateValue(_xDocument, "Bottleneck", winLueSetting.Bottleneck.ToString());
        SetTemplateValue(_xDocument, "StartNodeShort", winLueSetting.StartNodeShort);
        SetTemplateValue(_xDocument, "StartNodeDescription", winLueSetting.StartNodeDescription);
        SetTemplateValue(_xDocument, "DistanceToStartNode", winLueSetting.DistanceToStartNode.ToString());
        SetTemplateValue(_xDocument, "EndNodeShort", winLueSetting.EndNodeShort);
        SetTemplateValue(_xDocument, "EndNodeDescription", winLueSetting.EndNodeDescription);
        SetTemplateValue(_xDocument, "Area", winLueSetting.Area);
        SetTemplateValue(_xDocument, "Object", winLueSetting.Object);
        SetTemplateValue(_xDocument, "ESTPL", winLueSetting.ESTPL);
        SetTemplateValue(_xDocument, "ProfileNumber", winLueSetting.ProfileNumber);
        SetTemplateValue(_xDocument, "Editor", winLueSetting.Editor);
        SetTemplateValue(_xDocument, "RBPD", winLueSetting.RBPD);
        SetTemplateValue(_xDocument, "DBRouteName", winLueSetting.DBRouteName);
        SetTemplateValue(_xDocument, "TrackNumber", winLueSetting.TrackNumber);
        SetTemplateValue(_xDocument, "TrackNumberCargo", winLueSetting.TrackNumberCargo);
        SetTemplateValue(_xDocument, "Order", winLueSetting.Order);
        SetTemplateValue(_xDocument, "CaptureDate", FormatTemplateDate(winLueSetting.CaptureDate));
        SetTemplateValue(_xDocument, "MeasurementDate", FormatTemplateDate(winLueSetting.MeasurementDate));

        if (!string.IsNullOrEmpty(filePath))
        {
            fileName = IOPath.Combine(filePath, fileName + FileExtension);
            _xDocument.Save(fileName);
        }
    }

    /// <summary>
    /// Fallback with only a description, an empty clearance file and the current time as
    /// measurement date. Every other property keeps its class default.
    /// </summary>
    private static WinLueSetting FallbackWinLueSettings()
    {
        var setting = new WinLueSetting
        {
            SettingID = -1,
            Description = "Default_WinLue",
            ClearanceFile = "",
            MeasurementDate = DateTime.Now
        };

        return setting;
    }

    /// <summary>
    /// Builds a BaneDanmark setting: missing integers give 0, missing text stays null, and a
    /// missing or unparsable Date gives the current time. No TemplateID -1 handling applies to this
    /// type.
    /// </summary>
    private ElroNorSetting GetBaneDanmarkSetting()
    {
        if (_xDocument == null)
        {
            return null;
        }

        // In this format the element is named Date, not MeasurementDate as in the others.
        DateTime.TryParseExact(GetTemplateValue(_xDocument, "Date"), "dd.MM.yyyy", new CultureInfo("de-DE"),
            DateTimeStyles.None, out var date);

        if (!int.TryParse(GetTemplateValue(_xDocument, "RouteID"), out var routeId)) routeId = 0;

        if (!int.TryParse(GetTemplateValue(_xDocument, "Section"), out var section)) section = 0;

        if (!int.TryParse(GetTemplateValue(_xDocument, "TrackNumber"), out var trackNumber)) trackNumber = 0;

        var setting = new ElroNorSetting
        {
            Description = GetTemplateValue(_xDocument, "Description"),
            RouteID = routeId,
            Section = section,
            TrackNumber = trackNumber,
            Issuer = GetTemplateValue(_xDocument, "Issuer"),
            Code = GetTemplateValue(_xDocument, "Code"),
            Comment = GetTemplateValue(_xDocument, "Comment"),
            Date = date == DateTime.MinValue ? DateTime.Now : date
        };

        return setting;
    }

    /// <summary>
    /// Follows the same numbering and saving steps as the DXF writer, limited to the eight
    /// BaneDanmark values.
    /// </summary>
    private void SaveBaneDanmarkSettingToTemplateFile(ElroNorSetting baneDanmarkSetting, string filePath)
    {
        if (baneDanmarkSetting == null)
        {
            return;
        }

        var fileName = "Template_";
        if (_templateID == 0)
        {
            var numOfFiles = IODirectory.GetFiles(filePath).Length;
            if (numOfFiles != 0)
            {
                var highestTemplateID = GetHighestTemplateID(filePath);
                SetTemplateInfo(_xDocument, "TemplateID", (++highestTemplateID).ToString());
                fileName += highestTemplateID.ToString();
            }
            else
            {
                fileName += "1";
                SetTemplateInfo(_xDocument, "TemplateID", "1");
            }
        }
        else
        {
            SetTemplateInfo(_xDocument, "TemplateID", _templateID.ToString());
            fileName += _templateID.ToString();
        }

        SetTemplateValue(_xDocument, "Description", baneDanmarkSetting.Description);
        SetTemplateValue(_xDocument, "RouteID", baneDanmarkSetting.RouteID.ToString());
        SetTemplateValue(_xDocument, "Section", baneDanmarkSetting.Section.ToString());
        SetTemplateValue(_xDocument, "TrackNumber", baneDanmarkSetting.TrackNumber.ToString());
        SetTemplateValue(_xDocument, "Issuer", baneDanmarkSetting.Issuer);
        SetTemplateValue(_xDocument, "Code", baneDanmarkSetting.Code);
        SetTemplateValue(_xDocument, "Comment", baneDanmarkSetting.Comment);
        SetTemplateValue(_xDocument, "Date", FormatTemplateDate(baneDanmarkSetting.Date));

        if (!string.IsNullOrEmpty(filePath))
        {
            fileName = IOPath.Combine(filePath, fileName + FileExtension);
            _xDocument.Save(fileName);
        }
    }

    /// <summary>
    /// Fallback with a fixed description and the current time; all other properties keep their
    /// class defaults.
    /// </summary>
    private static ElroNorSetting FallbackBaneDanmarkSettings()
    {
        var setting = new ElroNorSetting
        {
            SettingID = -1,
            Description = "Default_BaneDanmark",
            Date = DateTime.Now
        };

        return setting;
    }

    /// <summary>
    /// Builds a ClearRoute setting. All fields except the measurement date are kept as raw strings
    /// and are null when missing.
    /// </summary>
    private ClearRouteSetting GetClearRouteSetting()
    {
        if (_xDocument == null)
        {
            return null;
        }

        DateTime.TryParseExact(GetTemplateValue(_xDocument, "MeasurementDate"), "dd.MM.yyyy",
            new CultureInfo("de-DE"),
            DateTimeStyles.None, out var measurementDate);

        var setting = new ClearRouteSetting
        {
            Description = GetTemplateValue(_xDocument, "Description"),
            SystemKeyID = GetTemplateValue(_xDocument, "SystemKeyID"),
            CustomerID = GetTemplateValue(_xDocument, "CustomerID"),
            UniqueSystemID = GetTemplateValue(_xDocument, "UniqueSystemID"),
            CaptureMethod = GetTemplateValue(_xDocument, "CaptureMethod"),
            TrackStructureID = GetTemplateValue(_xDocument, "TrackStructureID"),
            StructureCategory = GetTemplateValue(_xDocument, "StructureCategory"),
            StructureSubCategory = GetTemplateValue(_xDocument, "StructureSubCategory"),
            EngineersLineReference = GetTemplateValue(_xDocument, "EngineersLineReference"),
            Keywords = GetTemplateValue(_xDocument, "Keywords"),
            FileExtension = GetTemplateValue(_xDocument, "FileExtension"),
            MeasurementDate = measurementDate == DateTime.MinValue ? DateTime.Now : measurementDate
        };
        return setting;
    }

    /// <summary>
    /// Follows the same numbering and saving steps as the DXF writer. Every ClearRoute field,
    /// including the three structure fields, is written back by name.
    /// </summary>
    private void SaveClearRouteSettingToTemplateFile(ClearRouteSetting clearRouteSetting, string filePath)
    {
        if (clearRouteSetting == null)
        {
            return;
        }

        var fileName = "Template_";
        if (_templateID == 0)
        {
            var numOfFiles = IODirectory.GetFiles(filePath).Length;
            if (numOfFiles != 0)
            {
                var highestTemplateID = GetHighestTemplateID(filePath);
                SetTemplateInfo(_xDocument, "TemplateID", (++highestTemplateID).ToString());
                fileName += highestTemplateID.ToString();
            }
            else
            {
                fileName += "1";
                SetTemplateInfo(_xDocument, "TemplateID", "1");
            }
        }
        else
        {
            SetTemplateInfo(_xDocument, "TemplateID", _templateID.ToString());
            fileName += _templateID.ToString();
        }

        SetTemplateValue(_xDocument, "Description", clearRouteSetting.Description);
        SetTemplateValue(_xDocument, "SystemKeyID", clearRouteSetting.SystemKeyID);
        SetTemplateValue(_xDocument, "CustomerID", clearRouteSetting.CustomerID);
        SetTemplateValue(_xDocument, "UniqueSystemID", clearRouteSetting.UniqueSystemID);
        SetTemplateValue(_xDocument, "CaptureMethod", clearRouteSetting.CaptureMethod);
        SetTemplateValue(_xDocument, "EngineersLineReference", clearRouteSetting.EngineersLineReference);
        SetTemplateValue(_xDocument, "Keywords", clearRouteSetting.Keywords);
        SetTemplateValue(_xDocument, "FileExtension", clearRouteSetting.FileExtension);
        SetTemplateValue(_xDocument, "MeasurementDate", FormatTemplateDate(clearRouteSetting.MeasurementDate));
        SetTemplateValue(_xDocument, "TrackStructureID", clearRouteSetting.TrackStructureID);
        SetTemplateValue(_xDocument, "StructureCategory", clearRouteSetting.StructureCategory);
        SetTemplateValue(_xDocument, "StructureSubCategory", clearRouteSetting.StructureSubCategory);

        if (!string.IsNullOrEmpty(filePath))
        {
            fileName = IOPath.Combine(filePath, fileName + FileExtension);
            _xDocument.Save(fileName);
        }
    }

    /// <summary>
    /// Fallback whose only preset besides the description is the FileExtension string, stored
    /// exactly as given.
    /// </summary>
    private static ClearRouteSetting FallbackClearRouteSettings()
    {
        var setting = new ClearRouteSetting
        {
            SettingID = -1,
            Description = "Default_ClearRoute",
            FileExtension = "Standard|*.SC0"
        };

        return setting;
    }

    /// <summary>
    /// Placeholder track with zero ID and tolerance, both rails at the origin and the given order
    /// number. IgnoreTrack is true unless the caller passes false.
    /// </summary>
    public static ClearRouteTrack FallbackClearRouteTrack(int orderNumber, bool ignore = true)
    {
        return new ClearRouteTrack
        {
            ClearRouteTrackID = 0,
            Tolerance = 0,
            IgnoreTrack = ignore,
            LeftRail = new DBCoordinate2D(0, 0),
            RightRail = new DBCoordinate2D(0, 0),
            OrderNumber = orderNumber,
        };
    }

    /// <summary>
    /// Turns each child of Values into a tag named by its local name, in document order. This
    /// includes the Description child that the GeoTiff writer stores first. Returns an empty array
    /// when Values is missing.
    /// </summary>
    private GeoTiffTag[] GetGeoTiffTags()
    {
        if (_xDocument == null)
        {
            return null;
        }

        var geoTiffTags = new List<GeoTiffTag>();
        var templateValues = _xDocument.Root?.Element("Values")?.Elements();
        if (templateValues == null)
        {
            return geoTiffTags.ToArray();
        }

        foreach (var value in templateValues)
        {
            var geoTiffTag = new GeoTiffTag
            {
                TagName = value.Name.LocalName,
                TagValue = value.Value
            };
            geoTiffTags.Add(geoTiffTag);
        }

        return geoTiffTags.ToArray();
    }

    /// <summary>
    /// Numbers the document the same way as the typed writers, then rebuilds Values from scratch:
    /// Description first, then each tag that has a non-empty name.
    /// </summary>
    private void SaveGeoTiffTags(GeoTiffTag[] geoTiffTags, string description, string filePath)
    {
        if (geoTiffTags == null)
        {
            return;
        }

        var fileName = "Template_";
        if (_templateID == 0)
        {
            var numOfFiles = IODirectory.GetFiles(filePath).Length;
            if (numOfFiles != 0)
            {
                var highestTemplateID = GetHighestTemplateID(filePath);
                SetTemplateInfo(_xDocument, "TemplateID", (++highestTemplateID).ToString());
                fileName += highestTemplateID.ToString();
            }
            else
            {
                fileName += "1";
                SetTemplateInfo(_xDocument, "TemplateID", "1");
            }
        }
        else
        {
            SetTemplateInfo(_xDocument, "TemplateID", _templateID.ToString());
            fileName += _templateID.ToString();
        }

        // Clearing first is needed because AddTemplateValue only appends. Without it, a second
        // save would repeat every tag.
        RemoveTemplateValues(_xDocument);

        AddTemplateValue(_xDocument, "Description", description);
        foreach (var geoTiffTag in geoTiffTags)
        {
            // Tags without a name are skipped because they cannot become element names. A null tag
            // value gives an empty element.
            if (string.IsNullOrEmpty(geoTiffTag.TagName)) continue;
            AddTemplateValue(_xDocument, geoTiffTag.TagName, geoTiffTag.TagValue);
        }

        // Whitespace in tag names is stored as underscores, so reading back gives Model_Type where
        // Model Type was saved. As with the typed writers, an empty path writes no file.
        if (!string.IsNullOrEmpty(filePath))
        {
            fileName = IOPath.Combine(filePath, fileName + FileExtension);
            _xDocument.Save(fileName);
        }
    }
}
