using System;
using System.ComponentModel;
using System.Windows.Input;
using Brimeto.Callarel.Activities;

namespace Brimeto.Rw.GedoScan2.Ui.Cloud.RealityCapture
{
    /// <summary>
    /// Represents a upload job
    /// </summary>
    public interface ISeuratUploadJob: INotifyPropertyChanged
    {
        /// <summary>
        /// Brimeto connect project Id
        /// </summary>
        string BrimetoConnectProjectId { get; }
        
        /// <summary>
        /// The point cloud file name on TC side
        /// </summary>
        string UploadPointCloudName { get; }
        
        /// <summary>
        /// Status of execution
        /// </summary>
        ExecutionStatus Status { get; }
        
        /// <summary>
        /// Progress in percents, range from 0 up to 100 inclusively
        /// </summary>
        int Progress { get; }
        
        /// <summary>
        /// Gets a link to cloud console activity
        /// </summary>
        Uri ViewInConnectUri { get; }
        
        /// <summary>
        /// Gets a progress status message
        /// </summary>
        [Obsolete("localized")]
        string ProgressMessage { get; }
        
        /// <summary>
        /// Gets a message with a reason of current status
        /// </summary>
        [Obsolete("localized")]
        string StatusUpdateReason { get; }
        
        /// <summary>
        /// Error message
        /// </summary>
        string ErrorMessage { get; }
        
        /// <summary>
        /// Delete this job
        /// </summary>
        ICommand DeleteJobCommand { get; }
    }
}
