using System.Collections.ObjectModel;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture
{
    /// <summary>
    /// Contains a list of seurat uploads
    /// </summary>
    public interface ISeuratUploadCollections
    {
        /// <summary>
        /// List of seurat uploads
        /// </summary>
        ObservableCollection<ISeuratUploadJob> Uploads { get; }
        
        /// <summary>
        /// Total progress of all files
        /// </summary>
        int Progress { get; }
        
        /// <summary>
        /// Progress of all files in percents, range from 0 to 100
        /// </summary>
        int TotalProgress { get; }
    }
}
