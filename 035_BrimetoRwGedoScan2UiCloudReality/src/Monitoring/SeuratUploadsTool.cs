/*
 * Dock pane of the main window that shows the upload jobs the monitor keeps in
 * ISeuratUploadCollections (SeuratUploadsView is its view).
 */
using Brimeto.Rw.GedoScan2.Ui.Core.Avalon;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture.Monitoring
{
    public sealed class SeuratUploadsTool : AvalonToolBase
    {
        private const string SeuratUploadsContentId = "SeuratUploads";

        public SeuratUploadsTool(ISeuratUploadCollections uploads)
            : base(SeuratUploadsContentId)
        {
            Uploads = uploads;
        }

        public ISeuratUploadCollections Uploads { get; }
    }
}
