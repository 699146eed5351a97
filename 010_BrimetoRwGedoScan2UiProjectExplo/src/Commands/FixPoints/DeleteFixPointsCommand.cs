/*
 * Deletes a fix-point file from disk unless a measurement still selects it for synchronization. In
 * that case a warning naming the node's header is shown and the file is kept.
 */
using System.IO;
using System.Linq;
using System.Windows;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.FixPoints;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.FixPoints
{
  public class DeleteFixPointsCommand : CommandBase
  {
    private readonly FixPointsNodeViewModel _fixPoints;

    public DeleteFixPointsCommand(FixPointsNodeViewModel fixPoints)
    {
      _fixPoints = fixPoints;
    }

    public override bool CanExecute(object parameter)
    {
      // Requires both the Track5 and the GS2Smu licenses.
      return AppArmor.Check(AppArmor.License.Track5) && AppArmor.Check(AppArmor.License.GS2Smu);
    }

    protected override void DoExecute(object parameter)
    {
      if (ProjectExplorerTool.Instance == null)
      {
        return;
      }

      if (CheckForExistingSynchronizations())
      {
        string title = Localizer.Get("CannotDeleteFixPointNodeDialog/Title");
        Dialogs.Show(
          string.Format(
            Localizer.Get("CannotDeleteFixPointNodeDialog/FormattedMessage"),
            _fixPoints.Header),
          title,
          MessageBoxButton.OK,
          MessageBoxImage.Warning);
        return;
      }

      // File.Delete does nothing if the file is already gone.
      File.Delete(_fixPoints.FullPath);
    }

    /// <summary>
    /// True when any measurement's selected fix points carry this node's header. Matching is by
    /// header, not by file path, so two fix-point nodes with the same header block each other.
    /// </summary>
    private bool CheckForExistingSynchronizations()
    {
      return ProjectExplorerTool.Instance
        .MeasurementsRootNode
        .GetMeasurementNodes()
        .FirstOrDefault(p => p.FixPointSelection?.Header == _fixPoints.Header)
             != null;
    }
  }

}
