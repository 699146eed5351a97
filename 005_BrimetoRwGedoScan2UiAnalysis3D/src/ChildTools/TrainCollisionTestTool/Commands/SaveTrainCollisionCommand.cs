/*
 * Command for the collision results, gated on the same license check as the other tool commands.
 * It is enabled only when the tool holds at least one collision. Listening on `TrainCollisions`
 * makes it re-check that condition whenever the property changes. Saving stores each collision as
 * a registered point of the active analysis (number TC1, TC2, ... not yet taken there; the point
 * is the reference track centre at the collision, the code the compared track's name) and writes
 * the analysis's registered points.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrainCollisionTestTool.Commands;

using System.Threading.Tasks;
using Ui.Core;
using Ui.Core.Analysis3D;
using Ui.Core.DataTree;
using Ui.Core.License;
using Wpf.Core.Commands;
using Wpf.SdeViewer;

/// <summary>
/// Command for saving the train collision results
/// </summary>
internal class SaveTrainCollisionCommand : AsyncCommandBase
{
    private readonly TrainCollisionTestTool _tool;
    private readonly PointCloud3DViewModel _pointCloud3DViewModel;

    public SaveTrainCollisionCommand(TrainCollisionTestTool tool, PointCloud3DViewModel pointCloud3DViewModel)
    {
        _tool = tool;
        _pointCloud3DViewModel = pointCloud3DViewModel;
        ListenOn(tool, vm => vm.TrainCollisions);
    }

    private IAnalysis3D? ActiveAnalysisNode => _tool.ActiveAnalysis;

    public override bool CanExecute(object parameter)
    {
        if (!AppArmor.Check(202u))
            return false;

        return _tool.TrainCollisions.Count > 0;
    }

    protected override Task ExecuteAsync(object parameter, CancellationToken ct)
    {
        var registeredPointList = ActiveAnalysisNode?.RegisteredPointList;
        if (registeredPointList == null)
            return Task.CompletedTask;

        var names = new HashSet<string>(registeredPointList.RegisteredPoints.Select(p => p.PointNumber));
        string code = _tool.ComparedTrack?.Name ?? string.Empty;
        int number = 0;
        foreach (var collision in _tool.TrainCollisions.ToArray())
        {
            string pointNumber;
            do
            {
                pointNumber = "TC" + ++number;
            }
            while (!names.Add(pointNumber));

            registeredPointList.RegisteredPoints.Add(new RegisteredPoint(pointNumber, collision.PrimaryTrackInfo.TrackCenter, code, DateTime.Now));
        }

        registeredPointList.WriteRegisteredPoints();
        return Task.CompletedTask;
    }
}
