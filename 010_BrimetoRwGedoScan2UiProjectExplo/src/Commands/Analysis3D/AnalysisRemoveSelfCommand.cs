/*
 * Deletes a whole 3D analysis: it closes the analysis view through the mediator, deletes all of
 * its point clouds concurrently and waits for them, removes the node from the root list, disposes
 * it and finally deletes its folder under the project's object directory, named after the analysis
 * header.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.GedoScan2.Ui.Core.Messaging;
using Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Analysis3D;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Commands.Analysis3D
{
    public class AnalysisRemoveSelfCommand : AsyncCommandBase
    {
        private readonly Analysis3DNodeViewModel _analysis3D;

        public AnalysisRemoveSelfCommand(Analysis3DNodeViewModel analysis3D)
        {
            _analysis3D = analysis3D;
        }

        public override bool CanExecute(object parameter)
        {
            // Disabled only in demo mode; no selection or state check is made.
            return(!AppArmor.IsDemo());
        }

        protected override async Task ExecuteAsync(object parameter, CancellationToken ct)
        {
            // close SdeViewer window already in RootNode template views
            await Mediator.CloseAnalysis(_analysis3D);

            // delete all clouds
            List<Task> deleteCloudTasks = new List<Task>();
            // ToArray takes a copy first, so clouds that drop out of the collection while deleting
            // do not disturb the loop; all deletions run at once.
            foreach (var c in _analysis3D.Clouds.ToArray())
            {
                deleteCloudTasks.Add(c.HideAndDeleteSelfAsync());
            }

            await Task.WhenAll(deleteCloudTasks);

            // remove self
            ProjectExplorerTool.Instance.Analysis3DRootNode.Remove(_analysis3D);

            // remove directory
            string dir = Path.Combine(GedoScan2Project.Current.ObjectDirectory, _analysis3D.Header);
            // The folder path is built from Header before Dispose, so the name is read while the
            // node is still live.
            _analysis3D.Dispose();

            if (Directory.Exists(dir))
            {
                // Recursive, so the folder is removed with everything left in it.
                Directory.Delete(dir, true);
            }
        }
    }
}
