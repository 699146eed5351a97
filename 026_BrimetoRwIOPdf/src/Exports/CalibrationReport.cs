/*
 * Lays out a fixed two-page A4 PDF from calibration results, statistics and images, and draws all
 * of it in the constructor through the PdfExportBase calls AddPage, AddText, AddImage and
 * AddTable. Each page method starts a vertical cursor y at the top margin and passes it by ref to
 * its section methods. Each section places its content top-aligned at y and then subtracts the
 * height it used, so sections stack downward in the order they are called. Numbers become text
 * through three UnitDisplayStyle instances chosen from the unit system. Statistics states map to
 * body, warning or error fonts with OK/WARN/FAIL labels, and both pages share one footer image
 * object.
 */
using System;
using System.Drawing;
using System.Linq;
using OxyPlot;
using Brimeto.Rw.Core;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Core.Devices.Scanners.Calibration;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.Pdf.PdfObjects;
using Brimeto.Rw.IO.Pdf.Resources;

namespace Brimeto.Rw.IO.Pdf.Exports
{
    /// <summary>
    /// Report generator whose content is fully produced during construction; afterwards the
    /// properties only expose the inputs and the chosen display styles.
    /// </summary>
    public class CalibrationReport : PdfExportBase
    {
        /// <summary>
        /// Holds the footer image returned by the first AddFooter call, so the second page reuses
        /// that object instead of adding the bitmap again.
        /// </summary>
        private PdfImage _footerImg;

        /// <summary>
        /// Every property the page methods read is assigned before CreatePage1 and CreatePage2 run
        /// at the end, so any new input must be set above those calls. Null inputs and an unknown
        /// unit system throw before any page is added.
        /// </summary>
        public CalibrationReport(CalibrationReportData data, ScannerCalibration calib, ScannerCalibrationStatistics stats,
            Bitmap imgCustomerLogo, Bitmap imgActualSetup, DistanceUnitSystem unitSystem)
        {
            Data = data ?? throw new ArgumentNullException();
            Calib = calib ?? throw new ArgumentNullException();
            Statistics = stats ?? throw new ArgumentNullException();
            ImgCustomerLogo = imgCustomerLogo ?? throw new ArgumentNullException(nameof(imgCustomerLogo));
            ImgActualSetup = imgActualSetup ?? throw new ArgumentNullException(nameof(imgActualSetup));
            
            AngleStyle = new UnitDisplayStyle(Unit.Deg, 3);
            // International and UsSurvey use feet and inches (survey units for UsSurvey) with 4
            // and 2 decimals, and Metric uses metres with 3 and centimetres with 1. The large
            // style serves positions and offsets, the small one errors.
            switch (unitSystem)
            {
                case DistanceUnitSystem.International:
                    LargeDistanceStyle = new UnitDisplayStyle(Unit.Ft, 4);
                    SmallDistanceStyle = new UnitDisplayStyle(Unit.Inch, 2);
                    break;
                case DistanceUnitSystem.Metric:
                    LargeDistanceStyle = new UnitDisplayStyle(Unit.M, 3);
                    SmallDistanceStyle = new UnitDisplayStyle(Unit.CM, 1);
                    break;
                case DistanceUnitSystem.UsSurvey:
                    LargeDistanceStyle = new UnitDisplayStyle(Unit.USSurvey_FT, 4);
                    SmallDistanceStyle = new UnitDisplayStyle(Unit.USSurvey_IN, 2);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unitSystem), unitSystem, null);
            }

            ImgFooterTagline = EmbeddedResources.BrimetoTagLineFooter;
            // Only Metric gets the metric requirements picture; International and UsSurvey both
            // get the feet version.
            ImgPreferredSetup = 
                unitSystem == DistanceUnitSystem.Metric
                ? EmbeddedResources.CalibrationSetupRequirementsMetric
                : EmbeddedResources.CalibrationSetupRequirementsFeet;

            Title = "Calibration Report";
            // Creator is required here because AddFooter prints it on every page.
            Creator = data.Application ?? throw new ArgumentNullException(nameof(data.Application));
            Author = data.Issuer ?? throw new ArgumentNullException(nameof(data.Issuer));

            CreatePage1();
            CreatePage2();
        }

        public CalibrationReportData Data { get; set; }
        public ScannerCalibration Calib { get; }
        public ScannerCalibrationStatistics Statistics { get; }
        public UnitDisplayStyle AngleStyle { get; }
        public UnitDisplayStyle LargeDistanceStyle { get; }
        public UnitDisplayStyle SmallDistanceStyle { get; }
        public Bitmap ImgCustomerLogo { get; }
        public Bitmap ImgActualSetup { get; }
        public Bitmap ImgFooterTagline { get; }
        public Bitmap ImgPreferredSetup { get; }

        /// <summary>
        /// Key that picks this scanner's entry from both the measured and the calibrated scan
        /// geometry on page 1.
        /// </summary>
        public int ScannerDeviceId => Calib.DeviceId;

        #region Fonts

        /// <summary>
        /// All fonts are 10 pt Arial except the 6 pt footer; the warning and error fonts are bold
        /// and differ only in colour, which is how GetFont and GetFontAndText signal severity. Font
        /// is a const, so these static initializers can use it even though it is declared further
        /// down.
        /// </summary>
        private static readonly PdfFont FontH3 = new PdfFont(Font,  10, true,  false, BrimetoColors.Blue);
        private static readonly PdfFont FontBody = new PdfFont(Font, 10, false, false, Color.Black);
        private static readonly PdfFont FontWarn = new PdfFont(Font, 10, true,  false, BrimetoColors.OrangeDark);
        private static readonly PdfFont FontErr = new PdfFont(Font,  10, true,  false, BrimetoColors.RedDark);
        private static readonly PdfFont FontFooter = new PdfFont(Font, 6, false, false, BrimetoColors.Gray);

        #endregion Fonts
        
        #region Page/Content layout

        private const string Font = "Arial";

        private const double Margin = 56.69291338582678; // 20mm
        private const double ParagraphOffset = 14.173228346456694; // 5mm
        private const double TableHeaderOffset = 3.5433070866141736; // 1.25mm
        private const double Col2X = 255.85;
        

        /// <summary>
        /// Page 1 stacks the address and logo header, the setup and equipment details, and the two
        /// tables with the requirement sentence, each part lowering the shared y; the footer uses
        /// fixed positions and does not depend on y.
        /// </summary>
        private void CreatePage1()
        {
            AddPage(DinA4Width, DinA4Height);
            double y = PageHeight - Margin;

            CreatePage1Part1(ref y);
            CreatePage1Part2(ref y);
            CreatePage1Part3(ref y);
            
            AddFooter(1, 2);
        }
        
        /// <summary>
        /// The logo is drawn at least 64 high and grows with a taller address block. y then drops
        /// by whichever of text or logo is taller plus a paragraph gap, so the next part overlaps
        /// neither.
        /// </summary>
        private void CreatePage1Part1(ref double y)
        {
            var txt = AddText(Data.Address, Margin, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontBody);

            // Customer logo
            var height = System.Math.Max(64, txt.Height);
            var img = AddLogo(height);

            var space = System.Math.Max(txt.Height, img.Height);
            y -= (space + ParagraphOffset);
        }

        /// <summary>
        /// Scales the logo to the given height, keeping its aspect ratio, and right-aligns it at
        /// the top margin, ignoring the caller's y. Example: a 300x100 bitmap with maxHeight 64
        /// gets width 192 and its left edge at PageWidth - Margin - 192.
        /// </summary>
        private PdfImage AddLogo(double maxHeight)
        {
            var bmp = ImgCustomerLogo;
            var height = maxHeight;
            var width = maxHeight * bmp.Width / bmp.Height;
            var x = PageWidth - Margin - width;
            var y = PageHeight - Margin;
            return AddImage(bmp, x, y, width, height);
        }

        private void CreatePage1Part2(ref double y)
        {
            var geom = Calib.CalibratedScanGeometry;
            var gd = geom[ScannerDeviceId];
            // Measurement time comes from the uncalibrated geometry and falls back to "N/A"; the
            // calibration date comes from the calibrated device entry.
            var calTime = Calib.ScanGeometry.TryGetMeasurementTime(out var time)
                ? time.ToShortDateString() 
                : "N/A";

            // The screenshot goes in the right column before the text fills the left column, both
            // starting at the same y.
            var img = AddScreenshot(Col2X, y);

            // Orientations use the short angle form. The label is plural only with more than one
            // entry; with none it stays singular and the list is empty.
            var settings = Calib.EnumerateUserOrientations(a => Angle(a,true));
            var orientations = settings.ToArray();
            var orientationsTitle = orientations.Length > 1 ? "Scanner positions" : "Scanner position";
            var orientationsText = string.Join(", ", orientations);

            AddTextHeading("General", Margin, ref y);
            AddTextBody(
                $"Issuer: {Data.Issuer}\n" +
                $"Measurement date: {calTime}\n" +
                $"Calibration date:      {gd.ScannerCalibrationDate:d}\n" +
                $"{orientationsTitle}: {orientationsText}", Margin, ref y);
            y -= ParagraphOffset;
            
            AddTextHeading("Scanner", Margin, ref y);
            AddTextBody(
                $"Model: {Data.ScannerModel ?? "N/A"}\n" +
                $"Serial number: {Data.ScannerSerialNo ?? "N/A"}\n" +
                $"Firmware: {Data.ScannerFirmware ?? "N/A"}\n" +
                $"Offset {Offset(gd.ScannerDq, gd.ScannerDs, gd.ScannerDh)}", Margin, ref y);
            y -= ParagraphOffset;
            
            AddTextHeading("Tower", Margin, ref y);
            AddTextBody(
                $"Position: {geom.TowerPositionOnTrolley}\n" +
                $"Offset {Offset(geom.TowerDq, geom.TowerDs, geom.TowerDh)}\n" +
                $"Joint angle: {Angle(geom.TowerJointAngle, true)}\n" +
                $"Horizontal rotation angle: {Angle(geom.TowerHorizontalRotationAngle, true)}\n" +
                $"Joint length: {Length(geom.TowerJointLength)}", Margin, ref y);
            y -= ParagraphOffset;
            
            AddTextHeading("Trolley", Margin, ref y);
            // The adapter offset shown depends on the tower position: Center uses the trolley's
            // center offsets, and every other position uses the fixed ones.
            string dqsdhOfTower = geom.TowerPositionOnTrolley == Core.Devices.Scanners.ScanGeometry.TowerPosition.Center
                ? Offset(geom.TrolleyCenterDq, geom.TrolleyCenterDs, geom.TrolleyCenterDh)
                : Offset(geom.TrolleyFixedDq, geom.TrolleyFixedDs, geom.TrolleyFixedDh);
            AddTextBody(
                $"Serial number: {geom.TrolleySerialNo}\n" +
                $"Firmware: {geom.TrolleyFirmwareVersion}\n" +
                $"Gauge: {Length(geom.TrolleyGaugeAdapterDq + 1)}\n" +
                $"Adapter {dqsdhOfTower}", Margin, ref y);

            // The code takes img.Y - img.Height as the screenshot's lower edge. y moves below
            // whichever column reaches lower, plus a fixed gap, so part 3 starts clear of both.
            y = System.Math.Min(y, img.Y - img.Height) - 28.34645669291339;
        }

        /// <summary>
        /// Fills the space from x to the right margin and derives the height from the bitmap's
        /// aspect ratio. Example: at Col2X the width is PageWidth - Col2X - Margin, and an 800x600
        /// bitmap gets three quarters of that as its height.
        /// </summary>
        private PdfImage AddScreenshot(double x, double y)
        {
            var bmp = ImgActualSetup;
            var width = PageWidth - x - Margin;
            var height = width * bmp.Height / bmp.Width;
            return AddImage(bmp, x, y, width, height);
        }

        /// <summary>
        /// Builds the angle and error tables side by side from the same top y, then places the
        /// requirement sentence below the taller table.
        /// </summary>
        private void CreatePage1Part3(ref double y)
        {
            var hdr1 = AddText("Calibration angles", Margin, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontH3);
            var hdr2 = AddText("Target errors"     , Col2X, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontH3);
            // Both headers start at the same y, so y drops by the taller header plus the small gap
            // before the tables.
            y -= (System.Math.Max(hdr1.Height, hdr2.Height) + TableHeaderOffset);
            
            // Angle table
            var devdef = Calib.ScanGeometry[ScannerDeviceId];
            var devcal = Calib.CalibratedScanGeometry[ScannerDeviceId];

            {
                // Before values come from the uncalibrated geometry and After values from the
                // calibrated one, all in the long angle form with unit.
                var skDef = Angle(devdef.ScannerCalibrationX, false);
                var skCal = Angle(devcal.ScannerCalibrationX, false);
                var svDef = Angle(devdef.ScannerCalibrationY, false);
                var svCal = Angle(devcal.ScannerCalibrationY, false);
                var szDef = Angle(devdef.ScannerCalibrationZ, false);
                var szCal = Angle(devcal.ScannerCalibrationZ, false);
                // Row 0 is the column header row with an empty top-left cell; rows 1 to 3 pair
                // each axis label with its before and after angle.
                var data = new PdfTableCell[,]
                {
                    {
                        null,
                        new PdfTableCell($"Before\n"         , FontH3 , HorizontalAlignment.Center , VerticalAlignment.Top), 
                        new PdfTableCell($"After\n"          , FontH3 , HorizontalAlignment.Center , VerticalAlignment.Top)
                    },
                    {
                        new PdfTableCell($"sk"               , FontH3 , HorizontalAlignment.Right  , VerticalAlignment.Top), 
                        new PdfTableCell(skDef               , FontBody, HorizontalAlignment.Right , VerticalAlignment.Top),
                        new PdfTableCell(skCal               , FontBody, HorizontalAlignment.Right , VerticalAlignment.Top)
                    },
                    {
                        new PdfTableCell($"sv"               , FontH3 , HorizontalAlignment.Right  , VerticalAlignment.Top), 
                        new PdfTableCell(svDef               , FontBody, HorizontalAlignment.Right , VerticalAlignment.Top),
                        new PdfTableCell(svCal               , FontBody, HorizontalAlignment.Right , VerticalAlignment.Top)
                    },
                    {
                        new PdfTableCell($"shz"              , FontH3 , HorizontalAlignment.Right  , VerticalAlignment.Top), 
                        new PdfTableCell(szDef               , FontBody, HorizontalAlignment.Right , VerticalAlignment.Top),
                        new PdfTableCell(szCal               , FontBody, HorizontalAlignment.Right , VerticalAlignment.Top)
                    }
                };
                var colWidths = new[] { 50.0, 60.0, 60.0 };
                var angleTable = AddTable(data, Margin , y, 5, colWidths);

                // Error table
                var tmp = Calib.ErrorBefore.X; string l1X = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.ErrorBefore.Y; string l1Y = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.ErrorBefore.Z; string l1Z = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.ErrorAfter .X; string l2X = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.ErrorAfter .Y; string l2Y = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.ErrorAfter .Z; string l2Z = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.SystemTranslation.X; string sX = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.SystemTranslation.Y; string sY = SmallDistanceStyle.FormatWithUnit(tmp);
                    tmp = Calib.SystemTranslation.Z; string sZ = SmallDistanceStyle.FormatWithUnit(tmp);
                    // Each error cell's font comes from the size of its value measured against a
                    // warn and an error threshold. Chainage before and after use 0.01 for both, so
                    // they go straight from body to error: |y| = 0.008 gives body and |y| = 0.01
                    // gives error. For the other axes |x| = 0.007 gives the warning font.
                    var f = GetFont(Calib.ErrorBefore.X, 0.005, 0.01); var l1XF = new PdfTableCell(l1X, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.ErrorBefore.Y, 0.01 , 0.01); var l1YF = new PdfTableCell(l1Y, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.ErrorBefore.Z, 0.005, 0.01); var l1ZF = new PdfTableCell(l1Z, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.ErrorAfter .X, 0.005, 0.01); var l2XF = new PdfTableCell(l2X, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.ErrorAfter .Y, 0.01 , 0.01); var l2YF = new PdfTableCell(l2Y, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.ErrorAfter .Z, 0.005, 0.01); var l2ZF = new PdfTableCell(l2Z, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.SystemTranslation.X, 0.005, 0.01); var sXF = new PdfTableCell(sX, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.SystemTranslation.Y, 0.005, 0.01); var sYF = new PdfTableCell(sY, f, HorizontalAlignment.Right, VerticalAlignment.Top);
                    f = GetFont(Calib.SystemTranslation.Z, 0.005, 0.01); var sZF = new PdfTableCell(sZ, f, HorizontalAlignment.Right, VerticalAlignment.Top);

                    // data2[0,0] stays null as the empty corner. Row 0 holds the column headers,
                    // column 0 the axis labels, and the remaining cells the before, after and
                    // systematic values.
                    var data2 = new PdfTableCell[4, 4];
                    data2[0, 1] = new PdfTableCell("Before"   , FontH3, HorizontalAlignment.Center, VerticalAlignment.Top);
                    data2[0, 2] = new PdfTableCell("After\r\n(Estimate)", FontH3, HorizontalAlignment.Center, VerticalAlignment.Top);
                    data2[0, 3] = new PdfTableCell("Systematic", FontH3, HorizontalAlignment.Center, VerticalAlignment.Top);
                    data2[1, 0] = new PdfTableCell("Lateral", FontH3, HorizontalAlignment.Right, VerticalAlignment.Top);
                    data2[2, 0] = new PdfTableCell("Chainage", FontH3, HorizontalAlignment.Right, VerticalAlignment.Top);
                    data2[3, 0] = new PdfTableCell("Height", FontH3, HorizontalAlignment.Right, VerticalAlignment.Top);
                    data2[1, 1] = l1XF;
                    data2[2, 1] = l1YF;
                    data2[3, 1] = l1ZF;
                    data2[1, 2] = l2XF;
                    data2[2, 2] = l2YF;
                    data2[3, 2] = l2ZF;
                    data2[1, 3] = sXF;
                    data2[2, 3] = sYF;
                    data2[3, 3] = sZF;
                    var colWidths2 = new[] { 50.0, 60.0, 60.0, 60.0 };
                var errTable = AddTable(data2, Col2X, y, 5, colWidths2);

                // The gray colour is set just before the separators so that only the separator
                // lines use it; both tables are already laid out at this point.
                SetColor(BrimetoColors.Gray);
                angleTable.DrawSeparators();
                errTable.DrawSeparators();
                y -= System.Math.Max(angleTable.Height, errTable.Height);
            }
            
            y -= 28.34645669291339;

            var fit = AddText("The minimum requirements of the calibration are ", Margin, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontBody);
            var x = fit.X + fit.Width;
            // Any overall status other than Ok, warnings included, inserts a red "NOT " between
            // the fixed pieces. x advances by each piece's width so the sentence continues on one
            // line.
            if (Statistics.OverallStatus != StatisticsPropertyErrorState.Ok)
            {
                var hdrNot = AddText("NOT ", x, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontErr);
                x += hdrNot.Width;
            }
            // Only this call and the next lower y; the earlier pieces sit on the same line without
            // moving it.
            AddTextBody("fullfilled.", x, ref y);
            AddTextBody("More details can be found on the following page.", Margin, ref y);
        }

        #endregion Page/Content layout

        #region Page 2

        /// <summary>
        /// Page 2 shows the full-width setup requirements picture, then the requirement table and
        /// the data quality table with shared column widths, then the footer.
        /// </summary>
        private void CreatePage2()
        {
            AddPage(DinA4Width, DinA4Height);
            double y = PageHeight - Margin;
            AddTextHeading("Setup requirements", Margin, ref y);
            
            // Setup requirements image
            var imgSetup = ImgPreferredSetup;
            var width = PageWidth - 2 * Margin;
            var height = 1.0 * imgSetup.Height * width / imgSetup.Width;
            var img = AddImage(imgSetup, Margin, y, width, height);

            y -= img.Height + ParagraphOffset;

            // The same array goes to both tables: the first table writes its real column widths
            // back into it, so the second table's columns line up. Table1 must therefore run
            // before Table2.
            var minWidths = new[] { 390.0, 50.0, 35.0 };
            CreatePage2Table1(2.0, minWidths, ref y);
            CreatePage2Table2(2.0, minWidths, y);

            AddFooter(2, 2);
        }

        /// <summary>
        /// Five requirement rows. Thresholds in the descriptions go through Length, which picks the
        /// unit style by size, while measured values always use the large style. Example:
        /// Length(0.5) is not below 0.100, so it also uses the large style.
        /// </summary>
        private void CreatePage2Table1(double tablePadding, double[] minWidths, ref double y)
        {
            // Statistics table
            var data = new PdfTableCell[5, 3];
            var stats = Statistics;
            {
                int row = 0;
                var style = LargeDistanceStyle;
                var dist = Length(15.0);
                string desc = $"Track length of up or down measurement less than {dist}"; 
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.TrackMaxLength), stats.TrackMaxLengthStatus);

                dist = Length(6.0);
                desc = $"Track must be measured with max. distance between track points of {dist}";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.TrackPointsMaxDistance), stats.TrackPointsMaxDistanceStatus);

                dist = Length(0.5);
                desc = $"Spheres placed at different height levels (min. {dist} difference)";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.SpheresHeightVariation), stats.SpheresHeightVariationStatus);

                dist = Length(0.5);
                desc = $"Spheres placed at different distances to the track (min. {dist} difference)";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.SpheresDistanceVariation), stats.SpheresDistanceVariationStatus);

                dist = Length(7.0);
                desc = $"Spheres not more than {dist} away from the track";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.SpheresDistanceMax), stats.SpheresDistanceMaxStatus);

            }

            var table = AddTable(data, Margin, y, tablePadding, minWidths);
            table.DrawSeparators();
            y -= (table.Height + ParagraphOffset);
            // Copies the widths actually used back into the caller's array for the next table;
            // these may exceed the minimums when the content is wider.
            for (int i = 0; i < minWidths.Length; i++)
            {
                minWidths[i] = table.ColumnWidths[i];
            }
        }

        /// <summary>
        /// y is passed by value because nothing follows this table on the page.
        /// </summary>
        private void CreatePage2Table2(double tablePadding, double[] minWidths, double y)
        {
            AddTextHeading("Data quality check", Margin, ref y);
            y -= TableHeaderOffset;

            var data = new PdfTableCell[4, 3];
            var stats = Statistics;
            {
                int row = 0;
                // Values here use the small style. The thresholds 0.004 and 0.003 are below 0.100,
                // so Length formats them in the small style too, which keeps each value and its
                // limit in the same unit.
                var style = SmallDistanceStyle;
                var dist = Length(0.004);
                string desc = $"Lateral differences between up and down measurement (max. {dist})";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.TrackMaxDq), stats.TrackMaxDqStatus);

                dist = Length(0.003);
                desc = $"Differences in height between up and down measurement (max. {dist})";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.TrackMaxDh), stats.TrackMaxDhStatus);

                dist = Length(0.003);
                desc = $"Differences in cant between up and down measurement (max. {dist})";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.TrackMaxDeltaCant), stats.TrackMaxDeltaCantStatus);

                dist = Length(0.003);
                desc = $"Differences in gauge between up and down measurement (max. {dist})";
                FillTableRow(data, row++, desc, style.FormatWithUnit(stats.TrackMaxDeltaGauge), stats.TrackMaxDeltaGaugeStatus);
            }

            var table = AddTable(data, Margin, y, tablePadding, minWidths);
            table.DrawSeparators();
        }

        /// <summary>
        /// The whole row shares the status font, so description, value and label are all coloured
        /// by the status. The row index must lie within the array the caller built.
        /// </summary>
        private static void FillTableRow(PdfTableCell[,] cells, int row, string description, string value, StatisticsPropertyErrorState status)
        {
            var (font, text) = GetFontAndText(status);
            cells[row, 0] = new PdfTableCell(description, font, HorizontalAlignment.Left  , VerticalAlignment.Top);
            cells[row, 1] = new PdfTableCell(value      , font, HorizontalAlignment.Right , VerticalAlignment.Top);
            cells[row, 2] = new PdfTableCell(text       , font, HorizontalAlignment.Center, VerticalAlignment.Top);
        }

        #endregion Page 2
        
        #region Helpers

        private void AddTextHeading(string text, double x, ref double y)
        {
            var txt = AddText(text, x, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontH3);
            y -= txt.Height;
        }

        private void AddTextBody(string text, double x, ref double y)
        {
            var txt = AddText(text, x, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontBody);
            y -= txt.Height;
        }

        /// <summary>
        /// Compares absolute values, so negative errors are judged like positive ones. A value
        /// below thresholdWarn gives body, below thresholdErr gives warning, and anything else
        /// gives error. When both thresholds are equal, the warning font is never returned.
        /// </summary>
        private static PdfFont GetFont(double x, double thresholdWarn, double thresholdErr)
        {
            var absx = System.Math.Abs(x);
            return absx < thresholdWarn ? FontBody 
                 : absx < thresholdErr  ? FontWarn 
                 : FontErr;
        }

        /// <summary>
        /// Unknown enum values throw instead of falling back to a default label.
        /// </summary>
        private static (PdfFont Font, string Text) GetFontAndText(StatisticsPropertyErrorState status)
        {
            switch (status)
            {
                case StatisticsPropertyErrorState.Ok: return (FontBody, "OK");
                case StatisticsPropertyErrorState.Warning: return (FontWarn, "WARN");
                case StatisticsPropertyErrorState.Error: return (FontErr, "FAIL");
                default: throw new ArgumentOutOfRangeException(nameof(status), status, null);
            }
        }

        /// <summary>
        /// The short form appends the unit symbol after a space to FormatShort's text, and the long
        /// form uses FormatWithUnit as is. With forceSign, a '+' is added for zero and positive
        /// values; negatives keep the sign from the formatting.
        /// </summary>
        private string Angle(double rad, bool @short, bool forceSign = false)
        {
            var res = @short
                ? $"{AngleStyle.FormatShort(rad)} {AngleStyle.Unit.Symbol()}"
                : $"{AngleStyle.FormatWithUnit(rad)}";
            return forceSign && rad >= 0 
                ? $"+{res}"
                : $"{res}"; 
        }

        /// <summary>
        /// Magnitudes under 0.100 use the small style and all others the large one; the sign plays
        /// no part in this choice. Example: Length(-0.05) uses the small style and Length(6.0) the
        /// large one.
        /// </summary>
        private string Length(double x, bool @short = true)
        {
            var style = System.Math.Abs(x) < 0.100 ? SmallDistanceStyle : LargeDistanceStyle;
            return @short
                ? $"{style.FormatShort(x)} {style.Unit.Symbol()}"
                : $"{style.FormatWithUnit(x)}";
        }

        /// <summary>
        /// All three components share the large style, with a single unit symbol printed after the
        /// bracket.
        /// </summary>
        private string Offset(double dq, double ds, double dh)
        {
            var s = LargeDistanceStyle;
            return $"[dq={s.FormatShort(dq)} dst={s.FormatShort(ds)} dh={s.FormatShort(dh)}] {s.Unit.Symbol()}"; 
        }

        /// <summary>
        /// The footer image runs from the left page edge to the right margin at y = Margin, with
        /// its height taken from the bitmap's aspect ratio. The creator text sits at the left
        /// margin and the page number toward the right, both bottom-aligned at the same fixed
        /// height.
        /// </summary>
        private void AddFooter(int pageNumber, int pagesTotal)
        {
            double maxWidth = PageWidth - 0.0 - Margin;
            double height = maxWidth * ImgFooterTagline.Height / ImgFooterTagline.Width;

            // The first call creates the image from the bitmap and keeps it; later calls pass the
            // stored PdfImage instead.
            if (_footerImg == null) { _footerImg = AddImage(ImgFooterTagline, 0.0, Margin, maxWidth, height); }
            else { AddImage(_footerImg, 0.0, Margin, maxWidth, height); }

            AddText($"Created by {Creator}", Margin, 52.69291338582678, HorizontalAlignment.Left, VerticalAlignment.Bottom, FontFooter);
            AddText($"Page {pageNumber}/{pagesTotal}", PageWidth - Margin - 91.84251968503938, 52.69291338582678, HorizontalAlignment.Right, VerticalAlignment.Bottom, FontFooter);
        }

        #endregion Helpers
    }

    /// <summary>
    /// Plain text inputs for the report. Application and Issuer must be set or the constructor
    /// throws, the scanner fields print as "N/A" when null, and Address is the block at the top of
    /// page 1.
    /// </summary>
    public class CalibrationReportData
    {
        public string Application { get; set; }
        public string Address { get; set; }
        public string Issuer { get; set; }
        public string ScannerModel { get; set; }
        public string ScannerSerialNo { get; set; }
        public string ScannerFirmware { get; set; }
    }
}
