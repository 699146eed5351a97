/*
 * Writes one section's outline annotations as a text file of integer-millimetre point pairs, named
 * from the entry name plus a timestamp, with a .txt extension. ExportSingleFile starts a new
 * header block for each polyline, and BatchExport keeps all polylines in one block. Each block is
 * a header line, two zero lines, then the points. Between blocks a -99999 line separates them, and
 * none follows the last polyline. Any exception is logged and turned into a false result.
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;
using System;
using System.Globalization;
using System.IO;
using System.Windows;
using log4net;

namespace Brimeto.Rw.GedoScan2.Profile.Export.ElroNor
{
    public class ElroNorExportHelper : BaseExportHelper, IExportHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("ElroNorExportHelper");
        private readonly string _folderPath;

        public ElroNorExportHelper(string folderPath)
        {
            _folderPath = folderPath;
        }

        public bool ExportSingleFile(string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID)
        {
            return Export(exportEntryName, scanSection, exportEntryID, settingsID);
        }

        public bool BatchExport(string groupName, string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID, bool save = false)
        {
            Logger.Info("Export to one data set..");
            return Export(exportEntryName, scanSection, exportEntryID, settingsID, false);
        }

        /// <summary>
        /// A specific setting is looked up only when settingsID is positive, and the group fallback
        /// is used when that lookup yields null. The timestamp has one-second resolution, so two
        /// exports of the same name within a second write to the same path and the later one
        /// overwrites it.
        /// </summary>
        private bool Export(string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID, bool dividePolyLines = true)
        {
            Logger.Info("Start Export..");
            try
            {
                var exportGroup = (ElroNorSetting)SettingsHelper.GetFallBackSettingFromGroup(ExportType.ElroNor, exportEntryID);
                ElroNorSetting exportEntrySetting = null;
                if (settingsID > 0)
                {
                    exportEntrySetting = (ElroNorSetting)SettingsHelper.GetSettingByID(ExportType.ElroNor, settingsID);
                }

                if (exportEntrySetting == null) exportEntrySetting = exportGroup;

                var filePath = Path.Combine(_folderPath, exportEntryName + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");
                var overViewPolyLines = ScanOfficeDatabase.GetPolyLineAnnotations(exportEntryID);
                // With no annotations nothing is written, yet the method still returns true.
                if (overViewPolyLines != null)
                {
                    using (var outputFile = new StreamWriter(filePath))
                    {
                        WriteHeader(outputFile, exportEntrySetting, scanSection);
                        WritePreAmble(outputFile);
                        for (var i = 0; i < overViewPolyLines.Length; i++)
                        {
                            WritePolyLinePoints(outputFile, overViewPolyLines[i]);
                            if (i != overViewPolyLines.Length - 1)
                            {
                                if (dividePolyLines)
                                {
                                    WritePostAmble(outputFile);
                                    WriteHeader(outputFile, exportEntrySetting, scanSection);
                                    WritePreAmble(outputFile);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not save poly lines to one file: " + e.StackTrace);
                return false;
            }

            return true;
        }

        private static void WriteHeader(StreamWriter outputFile, ElroNorSetting elroNorSetting, ScanSection scanSection)
        {
            Logger.Info("Start writing extended exportEntryName..");
            var isValid = !string.IsNullOrEmpty(elroNorSetting.Issuer) ? elroNorSetting.Issuer : "?????";
            // Route, section and track are zero-padded to three digits. The station is converted
            // to kilometres, rounded to three decimals and right-aligned in 7, e.g. 12345.6
            // becomes " 12.346". The issuer falls back to "?????" and is left-aligned in 5. Code
            // must have at least three characters or Substring throws, which Export turns into
            // false. The width of 5 on the date has no effect, since the formatted date is ten
            // characters.
            var outputStr = $"{elroNorSetting.RouteID.ToString().PadLeft(3, '0'),3}" +
                            " " +
                            $"{elroNorSetting.Section.ToString().PadLeft(3, '0'),3}" +
                            " " +
                            $"{elroNorSetting.TrackNumber.ToString().PadLeft(3, '0'),3}" +
                            " " +
                            $"{Math.Round(scanSection.TrackInfo.GlobalStation.Value / 1000d, 3).ToString(CultureInfo.InvariantCulture),7}" +
                            " " +
                            $"{$"{isValid,-5}"}" +
                            " " +
                            $"{$"{elroNorSetting.Date.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture),5}"}" +
                            " " +
                            $"{$"{elroNorSetting.Code.Substring(0, 3),3}"}" +
                            " " +
                            $"{elroNorSetting.Comment}";
            outputFile.WriteLine(outputStr);
        }

        private static void WritePreAmble(StreamWriter outputFile)
        {
            // Each of the two lines is "0" right-aligned in two six-character columns.
            string preambleLine = $"{"0",6}" +
                                  " " +
                                  $"{"0",6}";
            outputFile.WriteLine(preambleLine);
            outputFile.WriteLine(preambleLine);
        }

        private static void WritePostAmble(StreamWriter outputFile)
        {
            // Both values are six characters wide, so the line is always "-99999 -99999".
            var postambleLine = $"{"-99999",5}" +
                                " " +
                                $"{"-99999",6}";
            outputFile.WriteLine(postambleLine);
        }

        private static void WritePolyLinePoints(StreamWriter outputFile, PolyLineAnnotation polyLineAnnotation)
        {
            Logger.Info("Start writing poly line points..");
            foreach (var polyLineAnnotationPoint in polyLineAnnotation.PolyLineAnnotationPointPoints)
            {
                // Coordinates are multiplied by 1000 and truncated toward zero by the int cast,
                // then right-aligned in six characters, e.g. 1.2345 becomes "  1234" and -0.0005
                // becomes "0".
                var pointLine = $"{$"{(int)(polyLineAnnotationPoint.Coordinate.X * 1000d)}",6}" +
                                " " +
                                $"{$"{(int)(polyLineAnnotationPoint.Coordinate.Y * 1000d)}",6}";
                outputFile.WriteLine(pointLine);
            }
        }
    }
}
