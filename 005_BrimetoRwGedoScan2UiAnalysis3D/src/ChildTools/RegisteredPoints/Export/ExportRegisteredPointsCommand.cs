/*
 * Writes the registered points of the active analysis to a CSV file the user picks: number, code
 * and coordinates, followed by the track measurement columns for points that carry one. Distances
 * use the ASCII export style of the current unit system, ';' separates the columns.
 */
using System.Globalization;

using Brimeto.Rw.Core.Units;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.RegisteredPoints.Export;

internal sealed class ExportRegisteredPointsCommand : CommandBase
{
    private readonly RegisteredPointsTool _tool;

    public ExportRegisteredPointsCommand(RegisteredPointsTool tool)
        : base(nameof(RegisteredPointsTool.ExportRegisteredPointsCommand))
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));
        ListenOn(tool.RegisteredPointsListVm, vm => vm.RegisteredPoints);
    }

    public override bool CanExecute(object parameter) => _tool.RegisteredPointsListVm.RegisteredPoints?.Count > 0;

    protected override void DoExecute(object parameter)
    {
        var points = _tool.RegisteredPointsListVm.RegisteredPoints;
        if (points is null || !Dialogs.SaveFile("CSV Files|*.csv", string.Empty, out var filename))
        {
            return;
        }

        Write(filename, points);
    }

    internal static void Write(string filename, IEnumerable<RegisteredPoint> points)
    {
        var units = UnitsManager.DistanceUnitSystem;
        var distanceStyle = UnitsManager.GetAsciiExportStyle(units, UnitType.Distance);
        var smallDistanceStyle = UnitsManager.GetAsciiExportStyle(units, UnitType.Height);
        var nf = CultureInfo.CurrentUICulture.NumberFormat;

        using var writer = new RegisteredPointsWriterWithMeasurements(filename, distanceStyle, smallDistanceStyle, ";", nf, WpfCoreSettings.Default.GlobalStationFormat);
        foreach (var point in points)
        {
            var m = point.Measurement;
            if (m is null)
            {
                writer.Write(point.PointNumber, point.Code, point.Point);
            }
            else
            {
                writer.Write(point.PointNumber, point.Code, point.Point, m.TrackName, m.GlobalStation, m.SignedCant, m.Gauge, m.ReferenceType.ToString(),
                    m.CenterlineOffsetPerpendicular, m.CenterlineOffsetVerticalUp, m.NearOffsetPerpendicular, m.NearOffsetVerticalUp, m.HeightOffsetToGradient, m.HeightRefRail);
            }
        }
    }
}
