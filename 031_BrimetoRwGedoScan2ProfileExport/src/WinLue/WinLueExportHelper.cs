/*
 * Writes the profile outlines of one scanned track section as fixed-width text records, one record
 * per line, and saves a JPEG image of the section next to the output. Both public exports pick the
 * setting given by ID, or else the group's fallback setting. They then load the design track file,
 * build a miniature track string from it and read the section's polyline annotations. The first
 * annotation on the Clearance layer only feeds the image; every other annotation is written as an
 * outline. Records always follow the order header, extended header, track chunks, vertices,
 * connections, so the header's point and connection counts must match the records written after
 * it.
 */
using log4net;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using Brimeto.Rw.Core.Projections;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Core.Track.Chainage.Internal;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.DB;
using Brimeto.Rw.GedoScan2.DB.Models;
using Brimeto.Rw.GedoScan2.IO;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Profile.Export.WinLue
{
    #region WinLueExportHelper

    /// <summary>
    /// Provides the necessary methods to export the GedoScan profile analysis into the
    /// WinLue file format.
    /// </summary>
    public class WinLueExportHelper : BaseExportHelper, IExportHelper
    {
        #region Private static

        private static readonly ILog Logger = LogManager.GetLogger(nameof(WinLueExportHelper));

        /// <summary>
        /// Two-character record type codes that start every line, each followed by Version; the
        /// header also embeds the extended-header code in one of its fields.
        /// </summary>
        private const String HeaderCommand = "10";
        private const String ExtendHeaderCommand = "26";
        private const String TrackCommand = "30";
        private const String VertexCommand = "40";
        private const String ConnectionCommand = "50";
        private const String Version = "03";

        #endregion
        #region Public properties

        /// <summary>
        /// Gets or sets the registered reference points sensed in the scan section.
        /// </summary>
        public RegisteredPointData[] RegisteredPoints { get; set; }

        #endregion
        #region Public methods

        /// <summary>
        /// Exports all images as single files.
        /// </summary>
        /// <param name="exportEntryName"></param>
        /// <param name="scanSection"></param>
        /// <param name="exportEntryID"></param>
        /// <param name="settingsID"></param>
        /// <returns></returns>
        public bool ExportSingleFile(String exportEntryName, ScanSection scanSection, Int64 exportEntryID, Int64 settingsID)
        {
            Logger.Info("Export to single files..");
            // The fallback is fetched every time, so a missing or unknown settingsID still yields
            // a setting.
            WinLueSetting fallbackSetting = (WinLueSetting)SettingsHelper.GetFallBackSettingFromGroup(ExportType.WinLue, exportEntryID);
            WinLueSetting winLueSetting = null;

            if (settingsID > 0)
            {
                winLueSetting = (WinLueSetting)SettingsHelper.GetSettingByID(ExportType.WinLue, settingsID);
            }

            if (winLueSetting == null)
            {
                winLueSetting = fallbackSetting;
            }

            // A design track file must exist before anything is written. The ArgumentException
            // thrown here reaches the caller with a localized message instead of a false result.
            if (String.IsNullOrEmpty(winLueSetting.Track) || !File.Exists(winLueSetting.Track))
            {
                Logger.Error(@"No design track was found");
                throw new ArgumentException(Localizer.Get("Profile2D/ExportCommand/WinLueNoDesignTrackError"));
            }

            // Declared outside the try so the catch block can tell the file-count limit error
            // apart from other failures.
            Int32 index = 0;
            try
            {
                PolyLineAnnotation[] polyLinAnnotations = ScanOfficeDatabase.GetPolyLineAnnotations(exportEntryID);
                PolyLineAnnotation clearance = polyLinAnnotations.FirstOrDefault(p => p.Layer.Equals("Clearance"));
                // The miniature track string is built once from the design track and shared by
                // every file written below. CreateMiniTrack runs before WriteHeader reads the
                // factory's Axis and Bearing.
                MiniTrackFactory miniTrackFactory = new MiniTrackFactory(scanSection);
                BSplineTrack track;

                using (FileStream sr = File.OpenRead(path: winLueSetting.Track))
                {
                    track = BSplineTrack.FromStream(sr);
                }

                String miniTrack = miniTrackFactory.CreateMiniTrack(track);

                foreach (PolyLineAnnotation annotation in polyLinAnnotations.Where(p => p.Layer != "Clearance"))
                {
                    if (!annotation.Layer.Equals("Clearance"))
                    {
                        // The two-digit index is spliced in before the extension. For example,
                        // "export.lue" becomes "export00.lue" with the image "export00.jpg", then
                        // "export01.lue", and so on.
                        String filename = exportEntryName.Replace(".lue", index.ToString("D2") + ".lue");
                        String imageFileName = Path.ChangeExtension(filename, "jpg");

                        // Only 00 to 99 fit the two-digit suffix. The 101st outline throws before
                        // its file is opened, so the first hundred files stay on disk.
                        if (index > 99)
                        {
                            throw new Exception(Localizer.Get("Profile2D/ExportCommand/WinLueFileLengthError"));
                        }

                        using (StreamWriter outputFile = new StreamWriter(filename))
                        {
                            // A single open outline with n points has n vertices and n - 1
                            // connections, because WriteConnections joins consecutive points only.
                            WriteHeader(outputFile, scanSection, miniTrackFactory, winLueSetting, annotation.PolyLineAnnotationPointPoints.Count, annotation.PolyLineAnnotationPointPoints.Count - 1);
                            WriteExtendedHeader(outputFile, imageFileName, winLueSetting, clearance, scanSection);
                            WriteTrack(outputFile, winLueSetting, miniTrack);
                            WriteVertices(outputFile, annotation, winLueSetting);
                            WriteConnections(outputFile: outputFile, polyLineAnnotation: annotation, winLueSetting: winLueSetting);

                            index++;
                        }
                    }
                }
            }
            catch (ArgumentException)
            {
                // Rethrown so that missing-track errors keep their localized message for the
                // caller.
                throw;
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error(ex);

                // Logged and reported as a false result rather than thrown.
                return false;
            }
            catch (Exception e)
            {
                // The file-count limit exception lands here and is rethrown because index has
                // passed 99; any other failure is logged and turned into false.
                if (index > 99)
                {
                    throw;
                }

                Logger.Error(@"Could not save poly lines to single files: " + e.StackTrace);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Exports all images as one file.
        /// </summary>
        /// <param name="groupName"></param>
        /// <param name="exportEntryName"></param>
        /// <param name="scanSection"></param>
        /// <param name="exportEntryID"></param>
        /// <param name="settingsID"></param>
        /// <param name="save"></param>
        /// <returns></returns>
        public bool BatchExport(String groupName, String exportEntryName, ScanSection scanSection, Int64 exportEntryID, Int64 settingsID, Boolean save = false)
        {
            Logger.Info(@"Export to one file..");

            try
            {
                WinLueSetting fallbackSetting = (WinLueSetting)SettingsHelper.GetFallBackSettingFromGroup(ExportType.WinLue, exportEntryID);
                WinLueSetting winLueSetting = null;

                if (settingsID > 0)
                {
                    winLueSetting = (WinLueSetting)SettingsHelper.GetSettingByID(ExportType.WinLue, settingsID);
                }

                if (winLueSetting == null)
                {
                    winLueSetting = fallbackSetting;
                }

                if (String.IsNullOrEmpty(winLueSetting.Track) || !File.Exists(winLueSetting.Track))
                {
                    Logger.Error(@"No design track was found");
                    throw new ArgumentException(Localizer.Get("Profile2D/ExportCommand/WinLueNoDesignTrackError"));
                }

                // One image shares the base name of the combined file, for example "all.lue" and
                // "all.jpg".
                String imageFileName = Path.ChangeExtension(exportEntryName, "jpg");
                MiniTrackFactory miniTrackFactory = new MiniTrackFactory(scanSection);
                BSplineTrack track;

                using (FileStream sr = File.OpenRead(path: winLueSetting.Track))
                {
                    track = BSplineTrack.FromStream(sr);
                }

                String miniTrack = miniTrackFactory.CreateMiniTrack(track);
                PolyLineAnnotation[] polyLinAnnotations = ScanOfficeDatabase.GetPolyLineAnnotations(exportEntryID);
                PolyLineAnnotation clearance = polyLinAnnotations.FirstOrDefault(p => p.Layer.Equals("Clearance"));
                PolyLineAnnotation[] annotations = polyLinAnnotations.Where(p => p.Layer != "Clearance").ToArray();

                #region Get PointCount

                // The sum of all outline points is the number of vertex records written below.
                Int32 totalPointsCount = 0;

                foreach (PolyLineAnnotation annotation in annotations)
                {
                    totalPointsCount += annotation.PolyLineAnnotationPointPoints.Count;
                }

                #endregion

                using (StreamWriter outputFile = new StreamWriter(path: exportEntryName))
                {
                    // Each outline contributes points minus one connections. For example, outlines
                    // of 3 and 4 points give 7 vertices and 7 - 2 = 5 connections.
                    WriteHeader(outputFile, scanSection, miniTrackFactory, winLueSetting, totalPointsCount, totalPointsCount - annotations.Length);
                    WriteExtendedHeader(outputFile, imageFileName, winLueSetting, clearance, scanSection);
                    WriteTrack(outputFile, winLueSetting, miniTrack);

                    // Vertex numbers run on across outlines: 3 and 4 points become vertices 1–3
                    // and 4–7. WriteVertices returns the next free number.
                    Int32 counter = 1;

                    foreach (PolyLineAnnotation annotation in annotations)
                    {
                        counter = WriteVertices(outputFile, annotation, winLueSetting, counter);
                    }

                    // Connection records get their own numbering, restarting at 1.
                    counter = 1;

                    Int32 startPoint = 1;

                    for (Int32 index = 0; index < annotations.Length; index++)
                    {
                        if (index > 0)
                        {
                            // After k outlines the counter equals the connections written plus
                            // one, so counter + index lands on the first vertex of the next
                            // outline. Tracing 3 and 4 points: the first outline writes
                            // connections 1–2 and 2–3 and returns counter 3, and startPoint
                            // becomes 3 + 1 = 4.
                            startPoint = counter + index;
                        }

                        counter = WriteConnections(outputFile: outputFile, polyLineAnnotation: annotations[index], winLueSetting: winLueSetting, startPoint: startPoint, counter: counter);
                    }
                }
            }
            catch (ArgumentException)
            {
                throw;
            }
            catch (InvalidOperationException ex)
            {
                Logger.Error(ex);

                return false;
            }
            catch (Exception e)
            {
                Logger.Error(@"Could not save poly lines to one file: " + e.StackTrace);

                return false;
            }

            return true;
        }

        #endregion
        #region Private methods

       
       
        #region Write

        /// <summary>
        /// Returns the distance from the nearest surveyed reference point at or behind the section.
        /// The section's internal station is computed at its local chainage. Only points coded "wa"
        /// (case-insensitive) that project onto the track are used. If none qualifies, the
        /// setting's distance is returned unchanged.
        /// </summary>
        private Double CalculateDistanceToStartNode(ScanSection scanSection, Double distance)
        {
            ITrackInfo trackInfo = scanSection.Track.EvaluateAtLocalStation(scanSection.LocalChainage);
            Double minDistance = Double.MaxValue;
            Boolean isFallBack = true;

            foreach (RegisteredPointData referencePoint in RegisteredPoints)
            {
                // The double negation reads as: the code is "wa" and the projection succeeded,
                // which also yields result.
                if (! (referencePoint.Code.ToLower() != "wa" || !scanSection.Track.TryProject(true, referencePoint.Point, true, out ITrackProjectionResult result)))
                {
                    // The difference is positive when the point lies before the section. For
                    // example, at section station 1250.0, points at 1200.0, 1240.5 and 1260.0 give
                    // 50.0, 9.5 and -10.0. The negative one is ignored and 9.5 wins.
                    Double validDistance = trackInfo.InternalStation - result.InternalStation;

                    if (validDistance >= 0)
                    {
                        isFallBack = false;

                        if (validDistance < minDistance)
                        {
                            minDistance = validDistance;
                        }
                    }
                }
            }

            return isFallBack ? distance : minDistance;
        }

        /// <summary>
        /// Writes the header to the specified text file.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="scanSection"></param>
        /// <param name="miniTrackFactory"></param>
        /// <param name="winLueSetting"></param>
        /// <param name="pointsCount"></param>
        /// <param name="connectionCount"></param>
        private void WriteHeader(StreamWriter outputFile, ScanSection scanSection, MiniTrackFactory miniTrackFactory, WinLueSetting winLueSetting, Int32 pointsCount, Int32 connectionCount)
        {
            Logger.Info(@"Start writing exportEntryName..");

            // German umlauts and ß are removed, not transliterated, so "Brücke" becomes "Brcke". A
            // null Object stays null and is padded as an empty field.
            string objectName = winLueSetting.Object?.Replace("Ä", "")
                .Replace("Ö", "")
                .Replace("Ü", "")
                .Replace("ä", "")
                .Replace("ü", "")
                .Replace("ö", "")
                .Replace("ß", "");

            String station = GetFormattedStationString(scanSection.StartInfo.GlobalStation);
            // Rounded and printed with three decimals using the invariant culture, so the decimal
            // separator is always a dot.
            String distanceToStartNode = Math.Round(CalculateDistanceToStartNode(scanSection, winLueSetting.DistanceToStartNode), 3).ToString("F3", CultureInfo.InvariantCulture);
            // ToZero truncates the extra digits, so 12.3456 becomes 12.345. The bearing below
            // rounds normally to four decimals in gon.
            String miniTrackAxisX = Math.Round(miniTrackFactory.Axis.X, 3, MidpointRounding.ToZero).ToString(CultureInfo.InvariantCulture);
            String miniTrackAxisY = Math.Round(miniTrackFactory.Axis.Y, 3, MidpointRounding.ToZero).ToString(CultureInfo.InvariantCulture);
            String miniTrackBearing = Math.Round(miniTrackFactory.Bearing.Gon, 4).ToString(CultureInfo.InvariantCulture);
            // Positive alignment widths pad on the left and negative widths pad on the right. The
            // widths are minimums, so a longer value shifts every later column. The cant field is
            // negated after scaling by 1000 and rounding to even: 0.0455 gives 45.5, which rounds
            // to 46 and is written as -46.
            String line = $"{HeaderCommand}{Version}" +
                $"{$"{winLueSetting.Database}",3}" +
                $"{"1",10}" +
                $"{ExtendHeaderCommand,2}" +
                $"{$"{pointsCount}",4}" +
                $"{$"{connectionCount}",4}" +
                $"{winLueSetting.DBRouteName ?? "",4}" +
                $"{$"{winLueSetting.DirectionSign}",1}" +
                $"{station ?? "",13}" +
                $"{"?",10}" +
                $"{winLueSetting.StartNodeDescription ?? "",5}" +
                $"{"?",40}" +
                $"{"?",10}" +
                $"{winLueSetting.EndNodeDescription ?? "",5}" +
                $"{"?",40}" +
                $"{distanceToStartNode ?? "",13}" +
                $"{$"{winLueSetting.Bottleneck}",1}" +
                $"{winLueSetting.TrackNumber ?? "",4}" +
                $"{winLueSetting.Area ?? "",-20}" +
                $"{objectName ?? "",-20}" +
                $"{winLueSetting.ESTPL ?? "",-10}" +
                $"{winLueSetting.ProfileNumber ?? "",-4}" +
                $"{winLueSetting.RBPD ?? "",-20}" +
                $"{$"{-((Int32)Math.Round(scanSection.TrackInfo.GetCant() * 1000))}",4}" +
                $"{"",3}" +
                $"{"",5}" +
                $"{winLueSetting.CaptureDate?.ToString("ddMMyyyy", CultureInfo.InvariantCulture) ?? "",8}" +
                $"{winLueSetting.CaptureDate?.ToString("ddMMyyyy", CultureInfo.InvariantCulture) ?? "",8}" +
                $"{winLueSetting.Editor ?? "",-8}" +
                $"{winLueSetting.Editor ?? "",-8}" +
                $"{winLueSetting.Order ?? "",-8}" +
                $"{"GedoScan",-8}" +
                $"{"Sample Survey Ltd",-20}" +
                $"{"81",2}" +
                $"{"",8}" +
                $"{winLueSetting.CaptureDate?.ToString("ddMMyyyy", CultureInfo.InvariantCulture) ?? "",8}" +
                $"{winLueSetting.StartNodeShort ?? "",5}" +
                $"{winLueSetting.EndNodeShort ?? "",5}" +
                $"{winLueSetting.TrackNumberCargo ?? "",25}" +
                $"{miniTrackAxisX ?? "",12}" +
                $"{miniTrackAxisY ?? "",12}" +
                $"{miniTrackBearing ?? "",8}" +
                $"{$"{scanSection.Track.ReferenceGauge * 1000}",4}";

            outputFile.WriteLine(line);
        }

        /// <summary>
        /// Writes the extended header and the image file to the specified outputFile.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="imageFileName"></param>
        /// <param name="winLueSetting"></param>
        /// <param name="clearance"></param>
        /// <param name="scanSection"></param>
        private void WriteExtendedHeader(StreamWriter outputFile, string imageFileName, WinLueSetting winLueSetting, PolyLineAnnotation clearance, ScanSection scanSection)
        {
            Logger.Info(@"Start writing extended exportEntryName..");

            // Adds half the section thickness to the start-node distance. Together with the end
            // station below, this describes the far side of the section, while the header uses the
            // start.
            Double distance = Math.Round(CalculateDistanceToStartNode(scanSection, winLueSetting.DistanceToStartNode) + scanSection.HalfSectionThickness, 3);
            String startNodeDistance = distance.ToString("F3", CultureInfo.InvariantCulture);
            String station = GetFormattedStationString(scanSection.EndInfo.GlobalStation);
            // Only the name without a folder goes into the record, and ".jpg" is replaced by
            // "JPG", so "export00.jpg" is written as "export00JPG".
            String imageFileExtendedHeader = Path.GetFileName(imageFileName).Replace(".jpg", "JPG");
            // The image is built from the section's scan points with the clearance outline. The
            // clearance may be null when no annotation lies on that layer.
            Bitmap image = HybridImage.Create(scanSection.Points, clearance);
            string line = $"{ExtendHeaderCommand}{Version}" +
                $"{$"{winLueSetting.Database}",3}" +
                $"{"0",10}" +
                $"{"1",4}" +
                $"{winLueSetting.MeasurementDate?.ToString("ddMMyyyy", CultureInfo.InvariantCulture) ?? "",8}" +
                $"{"3-D Multisensor",-24}" +
                $"{station ?? "",13}" +
                $"{startNodeDistance ?? "",13}" +
                $"{imageFileExtendedHeader ?? "",11}";
            
            outputFile.WriteLine(line);

            // The JPEG is saved as a separate file at imageFileName, after the record line has
            // been queued to the writer.
            image.Save(imageFileName, ImageFormat.Jpeg);
        }

        /// <summary>
        /// Writes the track to the specified outputFile.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="winLueSetting"></param>
        /// <param name="track"></param>
        private void WriteTrack(StreamWriter outputFile, WinLueSetting winLueSetting, string track)
        {
            Logger.Info(@"Start writing track..");

            // The miniature track is cut into records of 250 characters each, and the last one is
            // padded on the right to full width. A 600-character string gives three records of
            // 250, 250 and 100 padded characters, and an empty string gives none.
            String[] chunks = track.Chunk(250).Select(x => new String(x)).ToArray();

            Int32 counter = 1;

            foreach (String chunk in chunks)
            {
                string line = $"{TrackCommand}{Version}" +
                    $"{$"{winLueSetting.Database}",3}" +
                    $"{"1",10}" +
                    $"{$"{counter++}",4}" +
                    $"{chunk ?? "",-250}";

                outputFile.WriteLine(line);
            }
        }

        /// <summary>
        /// Writes the vertices to the specified outputFile.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="polyLineAnnotation"></param>
        /// <param name="winLueSetting"></param>
        /// <param name="index"></param>
        private int WriteVertices(StreamWriter outputFile, PolyLineAnnotation polyLineAnnotation, WinLueSetting winLueSetting, Int32 index = 1)
        {
            Logger.Info(@"Start writing vertices..");

            foreach (PolyLineAnnotationPoint point in polyLineAnnotation.PolyLineAnnotationPointPoints)
            {
                // Coordinates are rounded to three decimals, right-aligned in eight characters,
                // followed by a blank 13-character field and the closing flag "D".
                String line = $"{VertexCommand}{Version}" +
                    $"{$"{winLueSetting.Database}",3}" +
                    $"{"1",10}" +
                    $"{$"{index}",4}" +
                    $"{Math.Round(point.Coordinate.X, 3).ToString("F3", CultureInfo.InvariantCulture) ?? "",8}" +
                    $"{Math.Round(point.Coordinate.Y, 3).ToString("F3", CultureInfo.InvariantCulture) ?? "",8}" +
                    $"{"",13}" + "D";

                // index is advanced per point, so the return value is the number the next
                // outline's first vertex must use.
                index++;
                outputFile.WriteLine(line);
            }

            return index;
        }

        /// <summary>
        /// Writes the connections to the specified outputFile.
        /// </summary>
        /// <param name="outputFile">The output file.</param>
        /// <param name="polyLineAnnotation"></param>
        /// <param name="winLueSetting"></param>
        /// <param name="startPoint"></param>
        /// <param name="counter"></param>
        private int WriteConnections(StreamWriter outputFile, PolyLineAnnotation polyLineAnnotation, WinLueSetting winLueSetting, Int32 startPoint = 1, Int32 counter = 1)
        {
            Logger.Info(@"Start writing connections..");

            // Starts at 1 so that an outline of n points yields n - 1 connections, each from
            // vertex startPoint to startPoint + 1. No segment closes the last point back to the
            // first.
            for (Int32 index = 1; index < polyLineAnnotation.PolyLineAnnotationPointPoints.Count(); index++)
            {
                // Record layout: connection number, start vertex, the separator "0", end vertex,
                // and the fixed trailer "01".
                String line = $"{ConnectionCommand}{Version}" +
                    $"{$"{winLueSetting.Database}",3}" +
                    $"{"1",10}" +
                    $"{$"{counter}",4}" +
                    $"{$"{startPoint}",4}" +
                    "0" +
                    $"{$"{startPoint + 1}",4}" +
                    "01";

                outputFile.WriteLine(line);

                startPoint++;
                counter++;
            }

            // Returns the next connection number so that BatchExport can continue numbering across
            // outlines.
            return counter;
        }

        #endregion

        /// <summary>
        /// Gets the formatted string.
        /// </summary>
        /// <param name="station">The source.</param>
        /// <returns></returns>
        private string GetFormattedStationString(Station station)
        {
            UnitDisplayStyle displayStyle = new UnitDisplayStyle(Unit.Metre, 3);

            // The two parts are returned as km and m at three decimals in metres.
            StationDe.GetModulo100Parts(station, displayStyle, out Decimal km, out Decimal m);

            // The km part is shifted by 100000 and offset by 100000000 so that the text always has
            // a fixed length. For example, km 12 and m 34.567 give 101200034.567, which fills the
            // 13-character station fields exactly.
            return (100000000 + 100000 * km + m).ToString("F3", CultureInfo.InvariantCulture);
        }

        #endregion
    }

    #endregion
}
