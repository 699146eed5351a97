/*
 * Applies a prepared deletion preview. Each deletion block is taken out of the preview and
 * replaced in the analysis database, and the id of its previous cloud is collected. The outdated
 * ids are freed only after a wait on the OpenGL rendering threads, and then the project is saved.
 * IsBusy stays true for the whole run and is cleared in finally, even on failure or cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Commands;

public sealed class DeleteScanPointsCommand : AsyncCommandBase
{
    private readonly DeleteScanPointsTool _tool;

    public DeleteScanPointsCommand(DeleteScanPointsTool tool)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));

        ListenOn<DeleteScanPointsTool, bool>(
            tool,
            vm => vm.IsDeletionPreviewReady);
    }

    public override bool CanExecute(object? parameter)
        => _tool.IsDeletionPreviewReady;

    protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
    {
        _tool.IsBusy = true;
        try
        {
            var project = GedoScan2Project.Current
                ?? throw new InvalidOperationException();
            var db = project.Database;

            var oldCloudIdsToDelete = new List<Brimeto.Sde.CloudId>();
            // Works on a copy so that removing previews inside the loop does not change the
            // sequence being enumerated.
            foreach (var item in _tool.GetDeletionBlocksCopy())
            {
                // Cancelling stops before the next block. Blocks already replaced stay replaced,
                // the outdated ids collected so far are not freed, and the project is not saved.
                if (ct.IsCancellationRequested)
                    return;

                _tool.RemoveDeletionPreview(item);

                // A null result means the block's points were removed and no replacement cloud was
                // created.
                var cloudId = await item.ReplaceInAnalysisAsync(db);
                if (cloudId != null)
                    Logger.InfoFormat("Replaced {0}:{1} with {2}", item.Source.Source, item.Source.SourceId, cloudId);
                else
                    Logger.InfoFormat("Removed  {0}:{1}", item.Source.Source, item.Source.SourceId);

                if (item.Source.TryGetPreviousCloudId(out var previousCloudId))
                {
                    var sdeCloudId = db.GetCloudId(previousCloudId);
                    if (sdeCloudId is not null)
                        oldCloudIdsToDelete.Add(sdeCloudId); // remove CloudId after RenderingThread is no longer using it
                }
            }

            // If no block had a previous cloud, the wait and the freeing step are both skipped.
            if (oldCloudIdsToDelete.Count != 0)
            {
                await _tool.WaitForOpenGlRenderingThreadsAsync(1000);

                Logger.InfoFormat("Remove {0} outdated CloudIds", oldCloudIdsToDelete.Count);
                // RemoveIdList runs on a thread-pool thread so the UI thread stays responsive.
                await Task.Run(() => Brimeto.Sde.Database.RemoveIdList(oldCloudIdsToDelete));
            }

            Logger.Info("Save changes to project file...");
            project.Save();
        }
        finally
        {
            _tool.IsBusy = false;
        }
    }
}
