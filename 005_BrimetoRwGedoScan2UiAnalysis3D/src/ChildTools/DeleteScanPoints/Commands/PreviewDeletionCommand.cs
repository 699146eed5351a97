/*
 * Builds the deletion preview. Temporary render models are cleared, the deletable data sources of
 * the active analysis are enumerated, and the deletion blocks that the selected mode yields are
 * streamed into the tool as preview entries. The command is enabled only while the selected mode
 * reports no errors. On cancellation the partial preview is discarded in finally, and IsBusy is
 * always cleared.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.Wpf.Core.Commands;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.DeleteScanPoints.Commands;

public sealed class PreviewDeletionCommand : AsyncCommandBase
{
    private readonly DeleteScanPointsTool _tool;

    public PreviewDeletionCommand(DeleteScanPointsTool tool)
    {
        _tool = tool ?? throw new ArgumentNullException(nameof(tool));
    }

    public override bool CanExecute(object? parameter)
        => !_tool.SelectedDeletionMode.HasErrors;

    protected override async Task ExecuteAsync(object? parameter, CancellationToken ct)
    {
        _tool.IsBusy = true;
        try
        {
            var deletionMode = _tool.SelectedDeletionMode;
            var analysis = _tool.ActiveAnalysis;

            _tool.ResetTemporaryRenderingModels(true);
            var renderModels = _tool.GetDeletableRenderModels();
            var sources = DeletionScanDataSource.Enumerate(analysis, renderModels);

            IAsyncEnumerable<DeletionBlock> previewResultCloudIds = deletionMode.EnumerateCloudsAsync(sources, ct);
            // Each block is added as it arrives, so the preview grows while the mode is still
            // computing.
            await foreach (var cloudId in previewResultCloudIds)
            {
                if (ct.IsCancellationRequested)
                    return;

                Logger.InfoFormat("preview {0} ({1})", cloudId, cloudId.Source);
                _tool.AddPreview(cloudId);
            }
        }
        finally
        {
            if(ct.IsCancellationRequested)
                _tool.ResetTemporaryRenderingModels(true);

            _tool.IsBusy = false;
        }
    }
}
