/*
 * Gives the designer a measurement node with a fixed header, no project data and a background job
 * that always reports running at zero progress.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes.Measurements;

#region Using Directives

using System.Windows.Input;
using Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs;
using Brimeto.Rw.Wpf.Core.ViewModels;

#endregion

public class DesignMeasurementNodeViewModel : MeasurementNodeViewModel
{
    #region Constructors
    
    public DesignMeasurementNodeViewModel()
        : base(null, "Design Header", null)
    {
        BackgroundJob = new RunningJob();
    }
    #endregion

    #region Properties

    private class RunningJob : ViewModelBase, IGuiBackgroundJob
    {
        public bool IsRunning => true;

        /// <summary>
        /// IsPending is derived from IsRunning, so in both job classes the two flags are always
        /// opposite.
        /// </summary>
        public bool IsPending => !IsRunning;
        public int Progress => 0;
        public ICommand CancelCommand => null;
    }
    private class PendingJob : ViewModelBase, IGuiBackgroundJob
    {
        public bool IsRunning => false;

        public bool IsPending => !IsRunning;
        public int Progress => -1;
        public ICommand CancelCommand => null;
    }

    #endregion

}
