/*
 * Copies the detected sleeper points into the active analysis's registered point list and then
 * clears the detection results. A point is skipped if its number already exists there or appeared
 * earlier in the batch.
 */
using System.Linq;

using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Commands;

public class StoreSleepersCommand : CommandBase
{
    private readonly ClassificationTool _tool;

    public StoreSleepersCommand(ClassificationTool tool)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));
    }

    public IAnalysis3D ActiveAnalysis => _tool.ActiveAnalysis;

    protected override void DoExecute(object parameter)
    {
        var points = _tool.SleeperDetectionResults.SleeperPoints;
        var registeredPoints = ActiveAnalysis?.RegisteredPointList?.RegisteredPoints;
        if (points == null || registeredPoints == null)
        {
            return;
        }
        // HashSet.Add returns false for a number it already holds, so the first point with a given
        // number wins.
        var names = new HashSet<string>(registeredPoints.Select(s => s.PointNumber));
        foreach (RegisteredPointData point in points)
        {
            if (names.Add(point.PointNumber))
            {
                registeredPoints.Add(new RegisteredPoint(point));
            }
        }

        // The results are cleared even when every point was skipped, but not after the early
        // return above.
        _tool.SleeperDetectionResults.Clear();
    }
}
