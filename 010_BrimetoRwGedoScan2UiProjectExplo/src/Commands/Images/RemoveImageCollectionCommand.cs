/*
 * Removes an image collection node in one of two ways. A node under a 3D analysis is only unlinked
 * from that analysis. A node in the images root deletes the collection: first every same-named
 * copy is unlinked from all analyses, then its folder and finally the tree node are removed.
 */
using System;
using System.IO;
using System.Linq;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Images;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Images
{
  public class RemoveImageCollectionCommand : CommandBase
  {
    private readonly ImageCollectionNodeViewModel _node;

    public RemoveImageCollectionCommand(ImageCollectionNodeViewModel node)
    {
      _node = node ?? throw new ArgumentNullException(nameof(node));
    }

    protected override void DoExecute(object parameter)
    {
      if (_node.ParentAnalysis3D is Analysis3DNodeViewModel analysis3D)
      {
        this.Logger.InfoFormat(
          "Unlink image collection '{0}' from analysis '{1}'",
          _node.Name,
          analysis3D.Header);
        analysis3D.Remove(_node);
        return;
      }

      DeleteNodeAndImportedData();
    }

    private void DeleteNodeAndImportedData()
    {
      ProjectExplorerTool mainTreeView = ProjectExplorerTool.Instance;
      GedoScan2Project project = GedoScan2Project.Current;
      if (mainTreeView == null || project == null)
      {
        return;
      }

      string name = _node.Name;

      // ToArray snapshots the matches because each removal changes the analyses' linked lists.
      // Each copy runs its own remove command, which takes the unlink branch when it has a parent
      // analysis.
      foreach (ImageCollectionNodeViewModel? node in mainTreeView.Analysis3DRootNode.Nodes
                                                                 .SelectMany(s => s.LinkedImages)
                                                                 .Where(w => w.Name == name)
                                                                 .ToArray())
      {
        node.RemoveImageCollectionCommand.Execute(null);
      }

      string target = Path.Combine(project.ImagesDirectory, name);
      this.Logger.InfoFormat("rmdir '{0}'", target);
      // If the folder is already missing, the delete is skipped and the node is still removed.
      if (Directory.Exists(target))
      {
        Directory.Delete(target, true);
      }

      mainTreeView.ImagesRootNode.Remove(_node);
    }
  }
}
