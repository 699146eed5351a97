/*
 * The main ClearRoute writer, the half of ClearRouteExportHelper that was missing (written from
 * its callers and the other half). It picks the setting given by ID, or else the group's fallback
 * setting, names the file after the entry with the setting's file extension appended (km12.5
 * gives km12.5.SCP) in the output folder and asks before replacing it. The outline and stepping points are moved by the centre between
 * the rails of the track with order 1, so they stand in the frame of the rail points that the
 * header writes. NPT counts the rail, outline and stepping point lines that follow the header.
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using System;
using System.IO;
using System.Linq;

namespace Brimeto.Rw.GedoScan2.Profile.Export.ClearRoute
{
    public partial class ClearRouteExportHelper
    {
        public bool ExportSingleFile(string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID)
        {
            Logger.Info("Start Export..");
            try
            {
                ClearRouteSetting clearRouteSetting = null;
                if (settingsID > 0)
                {
                    clearRouteSetting = (ClearRouteSetting)SettingsHelper.GetSettingByID(ExportType.ClearRoute, settingsID);
                }

                if (clearRouteSetting == null)
                {
                    clearRouteSetting = (ClearRouteSetting)SettingsHelper.GetFallBackSettingFromGroup(ExportType.ClearRoute, exportEntryID);
                }

                // The plain setting lookup leaves the tracks unloaded.
                clearRouteSetting = ScanOfficeDatabase.GetClearRouteSettingWithTracks(clearRouteSetting.SettingID);
                var filePath = Path.Combine(_outPutFolderPath, exportEntryName + "." + clearRouteSetting.FileExtension);
                if (!CheckFileExistsAndConfirmReplace(filePath))
                {
                    return false;
                }

                double dx = 0, dy = 0;
                var scannedTrack = clearRouteSetting.Tracks.FirstOrDefault(t => t.OrderNumber == 1);
                if (scannedTrack != null)
                {
                    dx = (scannedTrack.LeftRail.X + scannedTrack.RightRail.X) / 2;
                    dy = (scannedTrack.LeftRail.Y + scannedTrack.RightRail.Y) / 2;
                }

                var polyLines = GetPolyLineData(exportEntryID, dx, dy);
                var hasSteppingPoint = ClearRouteSteppingPointCalculation.TryGetSteppingPoint(scanSection, _objectsFolderPath, out var steppingPoint);
                var numberOfCoordinates = 2 * clearRouteSetting.Tracks.Count + polyLines.Count + (hasSteppingPoint ? 1 : 0);

                using (var outputFile = new StreamWriter(filePath))
                {
                    WriteHeader(outputFile, clearRouteSetting, filePath, numberOfCoordinates);
                    foreach (var line in polyLines)
                    {
                        outputFile.WriteLine(line);
                    }

                    if (hasSteppingPoint)
                    {
                        WriteSteppingPoint(outputFile, steppingPoint, dx, dy);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("Could not write the ClearRoute file", e);
                return false;
            }

            return true;
        }
    }
}
