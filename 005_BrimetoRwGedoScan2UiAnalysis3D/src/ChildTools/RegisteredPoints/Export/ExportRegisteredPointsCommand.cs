/*
 * Writes the registered points of the active analysis to a CSV file the user picks: number,
 * coordinates and code, followed by the track measurement columns for points that carry one.
 * Distances use the ASCII export style of the current unit system, ';' separates the columns.
 */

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

    /// <summary>
    /// One row per point in the registered points' own row format (the one the point list copies
    /// to the clipboard), without a header, so the file reads back through the column selector
    /// import: name column 1, coordinates 2 to 4, code 5.
    /// </summary>
    internal static void Write(string filename, IEnumerable<RegisteredPoint> points)
    {
        File.WriteAllLines(filename, points.Select(p => p.ToClipboardString()));
    }
}
