/*
 * Builds a one-page PDF report of detected ground coils. The page holds a date, an optional
 * screenshot, a table of each coil's name, coordinate and lateral and height offsets, and a
 * footer. The constructor fixes the unit display styles from the chosen unit system and then lays
 * out the page. Layout runs top-down with a shared y value that starts at the top margin and
 * decreases as each part is placed. Distances are formatted through the chosen styles; small
 * values switch to the smaller unit.
 */
using System;
using System.Drawing;
using OxyPlot;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.IO.Pdf;
using Brimeto.Rw.IO.Pdf.PdfObjects;
using Brimeto.Rw.IO.Pdf.Resources;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.ResultsList;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilReport;

public class GroundCoilReport : PdfExportBase
{
    #region Constants

    const string Font = "Arial";
    static readonly PdfFont FontH3 = new PdfFont(Font, 10, true, false, BrimetoColors.Blue);
    static readonly PdfFont FontBody = new PdfFont(Font, 10, false, false, Color.Black);
    static readonly PdfFont FontFooter = new PdfFont(Font, 6, false, false, BrimetoColors.Gray);

    const double Margin = 51.0236220472441; // 18 mm
    const double ParagraphOffset = 5.669291338582678; // 2 mm
    const double TableHeaderOffset = 2.2677165354330713; // 0.8 mm
    const double Col2X = 59.5;
    #endregion



    #region Fields

    PdfImage _footerImg;

    #endregion

    #region Constructor

    public GroundCoilReport(
        string creator,
        GroundCoilResultsListViewModel results,
        Bitmap imgActualSetup,
        DistanceUnitSystem unitSystem)
    {
        // Styles and images must be assigned before CreatePage1, because the layout methods read
        // them.
        Results = results ?? throw new ArgumentNullException();
        ImgActualSetup = imgActualSetup;
        AngleStyle = new UnitDisplayStyle(Unit.Degrees, 3);
        
        switch (unitSystem)
        {
            case DistanceUnitSystem.Metric:
                LargeDistanceStyle = new UnitDisplayStyle(Unit.Meters, 3);
                SmallDistanceStyle = new UnitDisplayStyle(Unit.Millimeters, 1);
                break;
            case DistanceUnitSystem.Imperial:
                LargeDistanceStyle = new UnitDisplayStyle(Unit.Feet, 4);
                SmallDistanceStyle = new UnitDisplayStyle(Unit.Inches, 2);
                break;
            case DistanceUnitSystem.US_Survey:
                LargeDistanceStyle = new UnitDisplayStyle(Unit.UsSurveyFeet, 4);
                SmallDistanceStyle = new UnitDisplayStyle(Unit.UsSurveyInches, 2);
                break;
            default:
                // Unknown unit systems throw before any page is created.
                throw new ArgumentOutOfRangeException(nameof(unitSystem), unitSystem, null);
        }
        ImgFooterTagline = EmbeddedResources.BrimetoTagLineFooter;

        Title = "GroundCoil Detection Report";
        Creator = creator ?? throw new ArgumentNullException(nameof(creator));

        CreatePage1();
    }

    #endregion

    #region Properties

    public GroundCoilResultsListViewModel Results { get; }
    public UnitDisplayStyle AngleStyle { get; }
    public UnitDisplayStyle LargeDistanceStyle { get; }
    public UnitDisplayStyle SmallDistanceStyle { get; }
    public Bitmap ImgActualSetup { get; }
    public Bitmap ImgFooterTagline { get; }
    public Bitmap ImgPreferredSetup { get; }

    #endregion
    #region CreatePages

    void CreatePage1()
    {
        AddPage(595, 842);
        // y counts upward from the page bottom, so layout starts one margin below the top edge and
        // subtracts as content is added.
        var y = PageHeight - Margin;

        CreatePage1Part1(ref y);
        CreatePage1Part2(ref y);
        CreatePage1Part3(ref y);

        AddFooter(1, 1);
    }

    void CreatePage1Part1(ref double y)
    {
        var tbDate = AddText(DateTime.Now.ToString("d"), PageWidth - Margin, y, HorizontalAlignment.Right,
            VerticalAlignment.Top, FontBody);
        // Moves y below the date text plus a paragraph gap.
        y -= tbDate.Height + ParagraphOffset;
    }

    void CreatePage1Part2(ref double y)
    {
        PdfImage imgScreenshot = null;
        if (ImgActualSetup != null)
            imgScreenshot = AddScreenshot(Col2X, y);

        // Continues below the image's bottom edge, or just adds a gap when there is no screenshot.
        if (imgScreenshot != null)
            y = Math.Min(y, imgScreenshot.Y - imgScreenshot.Height) - ParagraphOffset;
        else
            y -= ParagraphOffset;
    }

    PdfImage AddScreenshot(double x, double y)
    {
        var img = ImgActualSetup;
        // The image spans from x to the right margin and keeps the bitmap's aspect ratio. Example:
        // a 1000×500 bitmap at x 59.5 becomes about 484.5 wide and 242.2 high.
        var width = PageWidth - x - Margin;
        var height = width * img.Height / img.Width;
        return AddImage(img, x, y, width, height);
    }
    
    void CreatePage1Part3(ref double y)
    {
        var x = Col2X;

        var tbCaptionOfTable = AddText(Localizer.Get("GroundCoilTool/CaptionOfTable"), x, y, HorizontalAlignment.Left, VerticalAlignment.Top, FontH3);
        y -= tbCaptionOfTable.Height + TableHeaderOffset;

        // Headers and names use the bold font, values the body font. A null string leaves the cell
        // null.
        PdfTableCell C(string str) => str == null
            ? null
            : new PdfTableCell(str, FontH3, HorizontalAlignment.Center, VerticalAlignment.Top);

        PdfTableCell V(string str) => str == null
            ? null
            : new PdfTableCell(str, FontBody, HorizontalAlignment.Center, VerticalAlignment.Top);

        // prepare measurement table
        var measData = new PdfTableCell[Results.NumberOfResults + 1, 4];

        // Header
        measData[0, 0] = C("Point ID");
        measData[0, 1] = C("Coordinate");
        measData[0, 2] = C("delta(lateral)");
        measData[0, 3] = C("delta(Height)");

        // Data
        var rowIdx = 1;
        foreach (var groundCoilResultContainer in Results.Results) {
            measData[rowIdx, 0] = C(groundCoilResultContainer.Name);
            measData[rowIdx, 1] =
                V(Coordinate(groundCoilResultContainer.Result.X, groundCoilResultContainer.Result.Y, groundCoilResultContainer.Result.Z));
            measData[rowIdx, 2] =
                V(Length(groundCoilResultContainer.Offset.Lateral));
            measData[rowIdx, 3] =
                V(Length(groundCoilResultContainer.Offset.Height));
            rowIdx++;
        }

        var tblMeasurements = AddTable(
            measData,
            x, y,
            minWidths: new double[] { 60, 120, 60, 60 });
        
        // The gray color is set before drawing the table's separator lines.
        SetColor(BrimetoColors.Gray);
        tblMeasurements.DrawSeparators();
    }

    string Length(double x, bool @short=true)
    {
        // Values with magnitude under 0.1 use the small style. For example, 0.05 in metric uses
        // millimetres and 0.25 uses metres.
        var viewModel = Math.Abs(x) < 0.1 ? SmallDistanceStyle : LargeDistanceStyle;
        // With @short false the style's own unit formatting is used. Otherwise the short number is
        // followed by the unit symbol.
        if (!@short)
            return viewModel.FormatWithUnit(x);
        return viewModel.FormatShort(x) + " " + viewModel.Unit.Symbol();
    }

    string Coordinate(double x, double y, double z)
    {
        var viewModel = LargeDistanceStyle;
        // All three axes use the large-distance style, with a single unit symbol after the
        // bracket.
        return $"[{viewModel.FormatShort(x)},{viewModel.FormatShort(y)},{viewModel.FormatShort(z)}] {viewModel.Unit.Symbol()}";
    }

    void AddFooter(int pageNumber, int pagesTotal)
    {
        var imgWidth = PageWidth - 0 - Margin;
        var imgHeight = imgWidth * ImgFooterTagline.Height / ImgFooterTagline.Width;
        // The first call adds the bitmap and keeps the returned PdfImage. Later calls pass that
        // stored image instead.
        if (_footerImg == null)
            _footerImg = AddImage(ImgFooterTagline, 0, Margin, imgWidth, imgHeight);
        else
            AddImage(_footerImg, 0, Margin, imgWidth, imgHeight);

        // The footer texts sit 4 points below the margin line, at the image's bottom edge.
        AddText("Created by " + this.Creator, Margin, 47.0236220472441, HorizontalAlignment.Left, VerticalAlignment.Bottom, FontFooter);
        AddText($"Page {pageNumber}/{pagesTotal}", PageWidth - Margin - 91.84251968503938, 47.0236220472441, HorizontalAlignment.Right, VerticalAlignment.Bottom, FontFooter);
    }

    #endregion
}
