/*
 * Stores CSV export templates as XML files with a fixed extension in a shared folder and a
 * personal folder, and builds export column objects from them. Loading turns a file's Options
 * element into reference settings and its Values element into an ordered list of columns, each
 * with a unit display style and a localized header. Saving either writes a new file with default
 * options or rewrites only the Values or only the Options of an existing file. Templates are found
 * by file name without extension. When the same name is in both folders, the shared-folder file is
 * always the one loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml.Linq;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Windows.TrackCoordinateExportOptions;

namespace Brimeto.Rw.Wpf.Core.Windows.ExportGenericCsv
{
    /// <summary>
    /// Only the listing, loading and deleting methods use the two folder paths. The save methods
    /// are static and write to the full path held in the template's FileName.
    /// </summary>
    public class CsvTemplateHelper
    {
        /// <summary>
        /// Personal template folder. RemoveCsvTemplate looks here first.
        /// </summary>
        private readonly string _userTemplatePath;
        /// <summary>
        /// Shared template folder. It is scanned before the personal one, so its files win name
        /// lookups.
        /// </summary>
        private readonly string _commonTemplatePath;
        /// <summary>
        /// Used as the search pattern when listing and appended on save when it is absent.
        /// </summary>
        private const string FileExtension = ".csvtpl";

        public CsvTemplateHelper(string userTemplatePath, string commonTemplatePath)
        {
            _userTemplatePath = userTemplatePath;
            _commonTemplatePath = commonTemplatePath;
        }

        /// <summary>
        /// Both folders must exist, because Directory.GetFiles throws for a missing directory. Each
        /// file is loaded again by name through GetTemplate, which rescans both folders for every
        /// file.
        /// </summary>
        public List<GenericCsvExportTemplate> GetTemplates()
        {
            var templates = new List<GenericCsvExportTemplate>();

            string[] commonFiles = Directory.GetFiles(_commonTemplatePath, "*" + FileExtension);
            string[] userFiles = Directory.GetFiles(_userTemplatePath, "*" + FileExtension);

            // A file with the same name in both folders gives two entries, and both are loaded
            // from the shared copy.
            foreach (var file in commonFiles.Concat(userFiles).ToArray().Where(File.Exists))
            {
                templates.Add(GetTemplate(Path.GetFileNameWithoutExtension(file)));
            }

            return templates;
        }

        /// <summary>
        /// Returns null when no file name matches. Malformed content throws instead of returning
        /// null.
        /// </summary>
        public GenericCsvExportTemplate GetTemplate(string template)
        {
            var commonFiles = Directory.GetFiles(_commonTemplatePath, "*" + FileExtension);
            var userFiles = Directory.GetFiles(_userTemplatePath, "*" + FileExtension);

            // The match is an ordinal, case-sensitive comparison with the file name without
            // extension. The first hit in shared-then-personal order is taken.
            var file = commonFiles.Concat(userFiles).ToArray().FirstOrDefault(f =>
                                                                         Path.GetFileNameWithoutExtension(f).Equals(
                                                                             template));

            if (file == null)
            {
                return null;
            }

            // FileName records the full path actually found. SaveTemplate and SaveTemplateOptions
            // later write back to this path.
            XDocument xDocument = XDocument.Load(file);

            // A missing AxisReference, RailHeightReference or RailPositionReference becomes an
            // empty string, and Enum.Parse throws on it. A missing ExportHeaders gives null, which
            // Convert.ToBoolean turns into false. The six rail reference labels stay null when
            // absent.
            GenericCsvExportTemplate result = new GenericCsvExportTemplate
            {
                TemplateName = xDocument.Root?.Element("TemplateName")?.Value,
                FileName = file,
                AxisReference = (TrackCoordinateExportOptions.TrackCoordinateExportAxisReference)Enum.Parse(typeof(TrackCoordinateExportOptions.TrackCoordinateExportAxisReference), xDocument.Root?.Element("Options")?.Element("AxisReference")?.Value ?? string.Empty),
                RailHeightReference = (TrackCoordinateExportOptions.TrackCoordinateRailReference)Enum.Parse(typeof(TrackCoordinateExportOptions.TrackCoordinateRailReference), xDocument.Root?.Element("Options")?.Element("RailHeightReference")?.Value ?? string.Empty),
                RailPositionReference = (TrackCoordinateExportOptions.TrackCoordinateRailReference)Enum.Parse(typeof(TrackCoordinateExportOptions.TrackCoordinateRailReference), xDocument.Root?.Element("Options")?.Element("RailPositionReference")?.Value ?? string.Empty),
                ExportHeaders = Convert.ToBoolean(xDocument.Root?.Element("Options")?.Element("ExportHeaders")?.Value),
                HeightReferenceRailLeft = xDocument.Root?.Element("Options")?.Element("HeightReferenceRailLeft")?.Value,
                HeightReferenceRailRight = xDocument.Root?.Element("Options")?.Element("HeightReferenceRailRight")?.Value,
                HeightReferenceRailUnknown = xDocument.Root?.Element("Options")?.Element("HeightReferenceRailUnknown")?.Value,
                PositionReferenceRailLeft = xDocument.Root?.Element("Options")?.Element("PositionReferenceRailLeft")?.Value,
                PositionReferenceRailRight = xDocument.Root?.Element("Options")?.Element("PositionReferenceRailRight")?.Value,
                PositionReferenceRailUnknown = xDocument.Root?.Element("Options")?.Element("PositionReferenceRailUnknown")?.Value
            };

            // Each child of Values is named after an ExportHeaderType member and holds its column
            // index, with -1 for an unselected column. Columns are added in document order, not
            // sorted by index. Order survives a round trip because SetTemplateValues writes the
            // selected columns first, in list order.
            foreach (var element in xDocument.Root?.Element("Values")?.Elements())
            {
                // A value that is not an integer throws here.
                if (Convert.ToInt32(element.Value) == -1)
                {
                    continue;
                }

                // An element name that is not an enum member throws, so the whole template fails
                // to load.
                var columnType = (ExportHeaderType)Enum.Parse(typeof(ExportHeaderType), element.Name.LocalName);
                result.Columns.Add(GetExportColumn(columnType));
            }

            return result;
        }

        /// <summary>
        /// Deletes the file held in FileName when it exists. Otherwise the path is built from
        /// TemplateName, trying the personal folder first and then the shared path without checking
        /// it exists.
        /// </summary>
        public void RemoveCsvTemplate(GenericCsvExportTemplate template)
        {
            var filePath = template.FileName;

            if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                filePath = Path.Combine(_userTemplatePath, template.TemplateName + FileExtension);

                if (!File.Exists(filePath))
                {
                    filePath = Path.Combine(_commonTemplatePath, template.TemplateName + FileExtension);
                }
            }

            File.Delete(filePath);
        }

        /// <summary>
        /// FileName must already be a full path. A null FileName throws at the extension check.
        /// </summary>
        public static void SaveTemplate(GenericCsvExportTemplate template, bool isNew)
        {
            if (template == null)
            {
                return;
            }

            // Example: "C:\\t\\Rails" becomes "C:\\t\\Rails.csvtpl", and the template object keeps
            // the new name.
            if (!template.FileName.EndsWith(FileExtension))
            {
                template.FileName += FileExtension;
            }

            // Asks before overwriting only when creating a template. Choosing No leaves the file
            // untouched and saves nothing.
            if (isNew && File.Exists(template.FileName))
            {
                if (MessageBox.Show(Localizer.Get("CsvTemplateHelper/OverrideFile/Message"),
                                    Localizer.Get("CsvTemplateHelper/OverrideFile/Header"),
                                    MessageBoxButton.YesNo, MessageBoxImage.Exclamation) == MessageBoxResult.No)
                {
                    return;
                }
            }

            XDocument newDoc;

            // A new file always gets the fixed default options below, whatever option values the
            // template object holds. These must stay parseable by GetTemplate, because it reads
            // the enum options with Enum.Parse. Use SaveTemplateOptions to change them afterwards.
            if (isNew)
            {
                newDoc = new XDocument();

                XElement root = new XElement("Template");

                root.Add(new XElement("TemplateName", template.TemplateName));

                XElement newOptions = new XElement("Options");
                newOptions.Add(
                    new XElement("AxisReference", "TrackCenter"));
                newOptions.Add(new XElement("RailHeightReference",
                                            "InnerEdge"));
                newOptions.Add(new XElement("RailPositionReference",
                                            "InnerEdge"));
                newOptions.Add(new XElement("ExportHeaders", "True"));
                // Default labels written for the left, right and unknown rail in the rail
                // reference columns.
                newOptions.Add(new XElement("HeightReferenceRailLeft", "L"));
                newOptions.Add(new XElement("HeightReferenceRailRight", "R"));
                newOptions.Add(new XElement("HeightReferenceRailUnknown", "U"));
                newOptions.Add(new XElement("PositionReferenceRailLeft", "L"));
                newOptions.Add(new XElement("PositionReferenceRailRight", "R"));
                newOptions.Add(new XElement("PositionReferenceRailUnknown", "U"));

                root.Add(newOptions);

                XElement newType = new XElement("Values");
                SetTemplateValues(newType, template.Columns);
                root.Add(newType);

                newDoc.Add(root);
            }
            else
            {
                // For an existing template the file must already exist and have Values under its
                // root. The Values children are replaced and Options is kept exactly as stored.
                newDoc = XDocument.Load(template.FileName);
                newDoc.Root?.Element("Values")?.Elements().Remove();
                SetTemplateValues(newDoc.Root?.Element("Values"), template.Columns);
            }

            newDoc.Save(template.FileName);
        }

        /// <summary>
        /// Replaces every child of Options with one element per dictionary entry and leaves Values
        /// unchanged. The file must already exist.
        /// </summary>
        public static void SaveTemplateOptions(GenericCsvExportTemplate template,
                                               Dictionary<string, string> templateOptions)
        {
            if (template == null)
            {
                return;
            }

            if (!template.FileName.EndsWith(FileExtension))
            {
                template.FileName += FileExtension;
            }

            // Keys become element names, so they must be valid XML names. They must also match the
            // names GetTemplate reads, or those options load as missing.
            var newDoc = XDocument.Load(template.FileName);
            newDoc.Root?.Element("Options")?.Elements().Remove();
            SetTemplateOptions(newDoc.Root?.Element("Options"), templateOptions);

            newDoc.Save(template.FileName);
        }

        /// <summary>
        /// Unit styles are read from UnitsManager on every call, so columns follow the distance
        /// unit system active when the template is loaded. Coordinate, elevation, gradient and
        /// chainage columns use the length export style. Cant, signed cant and gauge use the small
        /// distance style. The two rail reference columns use a default UnitDisplayStyle. An enum member
        /// with no case here returns null, and GetTemplate would add that null to Columns.
        /// </summary>
        public static IGenericCsvColumn GetExportColumn(ExportHeaderType columnType)
        {
            DistanceUnitSystem distanceUnitSystem = UnitsManager.DistanceUnitSystem;
            UnitDisplayStyle lengthStyle = UnitsManager.GetAsciiExportStyle(distanceUnitSystem, UnitType.Length);
            UnitDisplayStyle smallDistanceStyle = UnitsManager.GetAsciiExportStyle(distanceUnitSystem, UnitType.SmallDistance);

            IGenericCsvColumn column = null;

            switch (columnType)
            {
                case ExportHeaderType.LeftEasting:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.LeftNorthing:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.LeftElevation:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.RightEasting:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.RightNorthing:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.RightElevation:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.CenterEasting:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.CenterNorthing:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.CenterElevation:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle, null);
                    break;

                case ExportHeaderType.ElevationGradient:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle,
                                                        null);
                    break;

                case ExportHeaderType.SignedCant:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, smallDistanceStyle,
                                                        null);
                    break;

                case ExportHeaderType.Cant:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, smallDistanceStyle,
                                                        null);
                    break;

                case ExportHeaderType.Gauge:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, smallDistanceStyle,
                                                        null);
                    break;

                case ExportHeaderType.Chainage:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType, lengthStyle,
                                                        null);
                    break;
                case ExportHeaderType.HeightReferenceRail:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType,
                                                        new UnitDisplayStyle(), null);
                    break;
                case ExportHeaderType.PositionReferenceRail:
                    column = new GenericCsvExportColumn(GetTranslation(columnType), columnType,
                                                        new UnitDisplayStyle(), null);
                    break;
            }

            return column;
        }

        /// <summary>
        /// Falls back to the enum member name when no case matches.
        /// </summary>
        public static string GetTranslation(ExportHeaderType exportHeaderType)
        {
            string text = exportHeaderType.ToString();

            switch (exportHeaderType)
            {
                case ExportHeaderType.LeftEasting:
                    // Resource keys put the axis before the side, so LeftEasting looks up
                    // "ExportHeaderType/EastingLeft".
                    text = Localizer.Get("ExportHeaderType/EastingLeft");
                    break;

                case ExportHeaderType.LeftNorthing:
                    text = Localizer.Get("ExportHeaderType/NorthingLeft");
                    break;

                case ExportHeaderType.LeftElevation:
                    text = Localizer.Get("ExportHeaderType/ElevationLeft");
                    break;

                case ExportHeaderType.RightEasting:
                    text = Localizer.Get("ExportHeaderType/EastingRight");
                    break;

                case ExportHeaderType.RightNorthing:
                    text = Localizer.Get("ExportHeaderType/NorthingRight");
                    break;

                case ExportHeaderType.RightElevation:
                    text = Localizer.Get("ExportHeaderType/ElevationRight");
                    break;

                case ExportHeaderType.CenterEasting:
                    text = Localizer.Get("ExportHeaderType/EastingCenter");
                    break;

                case ExportHeaderType.CenterNorthing:
                    text = Localizer.Get("ExportHeaderType/NorthingCenter");
                    break;

                case ExportHeaderType.CenterElevation:
                    text = Localizer.Get("ExportHeaderType/ElevationCenter");
                    break;

                case ExportHeaderType.ElevationGradient:
                    text = Localizer.Get("ExportHeaderType/ElevationGradient");
                    break;

                case ExportHeaderType.Cant:
                    text = Localizer.Get("ExportHeaderType/Cant");
                    break;

                case ExportHeaderType.SignedCant:
                    text = Localizer.Get("ExportHeaderType/SignedCant");
                    break;

                case ExportHeaderType.Gauge:
                    text = Localizer.Get("ExportHeaderType/Gauge");
                    break;

                case ExportHeaderType.Chainage:
                    text = Localizer.Get("ExportHeaderType/Chainage");
                    break;

                case ExportHeaderType.HeightReferenceRail:
                    text = Localizer.Get("ExportHeaderType/HeightReferenceRail");
                    break;

                case ExportHeaderType.PositionReferenceRail:
                    text = Localizer.Get("ExportHeaderType/PositionReferenceRail");
                    break;
            }

            return text;
        }

        /// <summary>
        /// Writes every ExportHeaderType member exactly once. Selected columns come first, numbered
        /// from zero in list order, and all other members follow with -1. Example: columns Chainage
        /// then CenterEasting give Chainage=0 and CenterEasting=1, followed by each remaining
        /// member set to -1 in Enum.GetValues order.
        /// </summary>
        private static void SetTemplateValues(XElement valuesElement, List<IGenericCsvColumn> values)
        {
            int index = 0;

            foreach (var column in values)
            {
                valuesElement.Add(new XElement(column.ExportHeaderType.ToString(), index++));
            }

            // The selection is lazy, so it is enumerated again for each Contains check.
            var columns = values.Select(v => v.ExportHeaderType);
            var notSelectedOptions = ((ExportHeaderType[])Enum.GetValues(typeof(ExportHeaderType))).Where(h => !columns.Contains(h));

            foreach (var v in notSelectedOptions)
            {
                valuesElement.Add(new XElement(v.ToString(), -1));
            }
        }

        /// <summary>
        /// Entries are written in the dictionary's enumeration order, and each value becomes the
        /// element's text.
        /// </summary>
        private static void SetTemplateOptions(XElement optionsElement, Dictionary<string, string> templateOptions)
        {
            foreach (var key in templateOptions.Keys)
            {
                optionsElement.Add(new XElement(key, templateOptions[key]));
            }
        }
    }
}
