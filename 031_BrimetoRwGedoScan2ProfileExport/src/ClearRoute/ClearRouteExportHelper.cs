/*
 * Writes one survey position as a text file of KEY=value lines followed by coordinate lines, each
 * coordinate ending in a three-digit point key. WriteHeader emits survey fields, a numbered block
 * per track, the point count and each track's rail points; GetPolyLineData turns the stored
 * outline annotations into coordinate lines; WriteSteppingPoint appends the platform edge point.
 * All coordinate text goes through WritePolyLinePoint, and the dx, dy shift is added to outline
 * and stepping points but not to rail points. BatchExport forwards to ExportSingleFile and ignores
 * the group name and save flag.
 */
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.ComplexTypes;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.DB.Tools;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.Wpf.Core.Windows.ConfirmFileReplace;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using log4net;

namespace Brimeto.Rw.GedoScan2.Profile.Export.ClearRoute
{
    public partial class ClearRouteExportHelper : BaseExportHelper, IExportHelper
    {
        private static readonly ILog Logger = LogManager.GetLogger("ClearRouteExportHelper");
        private readonly string _outPutFolderPath;
        private readonly string _objectsFolderPath;

        /// <summary>
        /// Written verbatim after VER= as the first header line.
        /// </summary>
        private const string HeaderVersion = "5.01";

        public ClearRouteExportHelper(string outPutFolderPath, string objectsFolderPath)
        {
            _outPutFolderPath = outPutFolderPath;
            _objectsFolderPath = objectsFolderPath;
        }

        /// <summary>
        /// groupName and save are not used, so a batch export produces the same output as a single
        /// export.
        /// </summary>
        public bool BatchExport(string groupName, string exportEntryName, ScanSection scanSection, long exportEntryID, long settingsID, bool save = false)
        {
            return ExportSingleFile(exportEntryName, scanSection, exportEntryID, settingsID);
        }

        /// <summary>
        /// numberOfCoordinates is written as NPT without being checked against the coordinate lines
        /// that follow, so the caller must pass the count it will write.
        /// </summary>
        private void WriteHeader(StreamWriter outputFile, ClearRouteSetting clearRouteSetting, string fileName, int numberOfCoordinates)
        {
            // Numbers the per-track blocks. It advances for every track, including ignored ones,
            // so an ignored second track leaves a gap (ID1, ID3).
            var trackBlockNumber = 1;
            // Dates use dd/MM/yyyy with the invariant culture, and DIST uses six decimals with
            // en-GB formatting. NTK counts all tracks, ignored ones included.
            var headerString = $"VER={HeaderVersion}" + Environment.NewLine +
                               "SYD=" + DateTime.Now.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + Environment.NewLine +
                               "KEY=" + clearRouteSetting.SystemKeyID + Environment.NewLine +
                               "CUS=" + clearRouteSetting.CustomerID + Environment.NewLine +
                               "SYS=" + clearRouteSetting.UniqueSystemID + Environment.NewLine +
                               "DATE=" + clearRouteSetting.MeasurementDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + Environment.NewLine +
                               "ELR=" + clearRouteSetting.EngineersLineReference + Environment.NewLine +
                               "NAME=" + clearRouteSetting.Keywords + Environment.NewLine +
                               "TSID=" + clearRouteSetting.TrackStructureID + Environment.NewLine +
                               "SCAT=" + clearRouteSetting.StructureCategory + Environment.NewLine +
                               "SSUB=" + clearRouteSetting.StructureSubCategory + Environment.NewLine +
                               "MODE=" + clearRouteSetting.CaptureMethod + Environment.NewLine +
                               "DIST=" + clearRouteSetting.Distance.ToString("F6", CultureInfo.GetCultureInfo("en-GB")) + Environment.NewLine +
                               "DTYP=" + clearRouteSetting.DistanceBase + Environment.NewLine +
                               "FLN=" + Path.GetFileName(fileName) + Environment.NewLine +
                               $"NTK={clearRouteSetting.Tracks.Count}";
            foreach (var track in clearRouteSetting.Tracks)
            {
                // Curve radius and the four R/C±J values are sign-flipped for the track with order
                // 1, and also for order 2 when there are more than two tracks. With two tracks
                // only order 1 is flipped, e.g. radius 800 becomes RAD1=-800.
                var scaleFactor = 1;
                if (track.OrderNumber == 1 || (track.OrderNumber == 2 && clearRouteSetting.Tracks.Count > 2))
                    scaleFactor = -1;

                if (!track.IgnoreTrack)
                {
                    // The cast writes the enum member name (a single letter), not its Description
                    // text.
                    headerString += Environment.NewLine +
                                    $"ID{trackBlockNumber}={(ClearRouteTrackID)track.TrackID}" + Environment.NewLine +
                                    $"TTT{trackBlockNumber}={track.Tolerance}" + Environment.NewLine +
                                    $"LSP{trackBlockNumber}={track.LineSpeed}" + Environment.NewLine +
                                    $"RAD{trackBlockNumber}={track.CurveRadius * scaleFactor}";
                    // The GPS lines appear once, inside the block numbered 1. If the first track
                    // is ignored, trackBlockNumber is already 2 at the next written block and no GPS
                    // lines are written.
                    if (trackBlockNumber == 1)
                    {
                        headerString += Environment.NewLine +
                                        "GPSLAT=" + clearRouteSetting.Latitude.ToString("F6", CultureInfo.GetCultureInfo("en-GB")) + Environment.NewLine +
                                        "GPSLON=" + clearRouteSetting.Longitude.ToString("F6", CultureInfo.GetCultureInfo("en-GB"));
                    }

                    // The comparison is exact and case-sensitive, so only "SCP" suppresses the
                    // R-J, R+J, C-J, C+J and VRA lines.
                    if (!clearRouteSetting.FileExtension.Equals("SCP"))
                    {
                        headerString += Environment.NewLine +
                                        $"R-J{trackBlockNumber}=" + track.RadiusMinusTen * scaleFactor + Environment.NewLine +
                                        $"R+J{trackBlockNumber}=" + track.RadiusPlusTen * scaleFactor + Environment.NewLine +
                                        $"C-J{trackBlockNumber}=" + track.CantMinusTen * scaleFactor + Environment.NewLine +
                                        $"C+J{trackBlockNumber}=" + track.CantPlusTen * scaleFactor + Environment.NewLine +
                                        $"VRA{trackBlockNumber}={track.VerticalRadius}";
                    }
                }

                trackBlockNumber++;
            }

            headerString += Environment.NewLine +
                            $"NPT={numberOfCoordinates}";
            // Rail positions are written for every track, ignored ones too, as key 003 (left) and
            // 004 (right), with no dx, dy shift.
            foreach (var track in clearRouteSetting.Tracks)
            {
                headerString += Environment.NewLine + WritePolyLinePoint(new DBCoordinate2D(track.LeftRail.X, track.LeftRail.Y), "003") + Environment.NewLine +
                                WritePolyLinePoint(new DBCoordinate2D(track.RightRail.X, track.RightRail.Y), "004");
            }

            outputFile.WriteLine(headerString);
        }

        /// <summary>
        /// Each annotation's first point is keyed 001, its inner points 000 and its last point 002,
        /// each moved by dx, dy. A one-point annotation yields both a 001 and a 002 line for that
        /// point. An annotation with no points makes First() throw.
        /// </summary>
        private List<string> GetPolyLineData(long exportEntryID, double dx, double dy)
        {
            var polyLines = new List<string>();
            var overViewPolyLines = ScanOfficeDatabase.GetPolyLineAnnotations(exportEntryID);
            foreach (var p in overViewPolyLines)
            {
                polyLines.Add(WritePolyLinePoint(p.PolyLineAnnotationPointPoints.First().Coordinate.Move(dx, dy), "001"));
                for (int i = 1; i < p.PolyLineAnnotationPointPoints.Count - 1; i++)
                {
                    polyLines.Add(WritePolyLinePoint(p.PolyLineAnnotationPointPoints.ElementAt(i).Coordinate.Move(dx, dy), "000"));
                }

                polyLines.Add(WritePolyLinePoint(p.PolyLineAnnotationPointPoints.Last().Coordinate.Move(dx, dy), "002"));
            }

            return polyLines;
        }

        /// <summary>
        /// Write Stepping Point with x=Lateral
        /// </summary>
        private void WriteSteppingPoint(StreamWriter outputFile, CoordinateOffset steppingPoint, double dx, double dy)
        {
            // The stored lateral offset becomes x and the height becomes y, both shifted by the
            // same dx, dy as the outline points.
            var x = steppingPoint.Lateral + dx;
            var y = steppingPoint.Height + dy;
            // The leading newline plus WriteLine puts an empty line before the 013 line.
            var dataStr = Environment.NewLine + WritePolyLinePoint(new DBCoordinate2D(x, y), "013");
            outputFile.WriteLine(dataStr);
        }

        private string WritePolyLinePoint(DBCoordinate2D coordinate, string key)
        {
            // The "00.0000" format gives at least two integer digits and four decimals.
            // Non-negative values get an explicit "+", and negatives keep the "-" from ToString.
            // Example: (1.5, -0.25) with key 003 gives "+01.5000 -00.2500 003".
            var formatedX = coordinate.X >= 0 ? "+" + coordinate.X.ToString("00.0000", CultureInfo.GetCultureInfo("en-GB")) : coordinate.X.ToString("00.0000", CultureInfo.GetCultureInfo("en-GB"));
            var formatedY = coordinate.Y >= 0 ? "+" + coordinate.Y.ToString("00.0000", CultureInfo.GetCultureInfo("en-GB")) : coordinate.Y.ToString("00.0000", CultureInfo.GetCultureInfo("en-GB"));
            return formatedX + " " + formatedY + " " + key;
        }
    }
}
