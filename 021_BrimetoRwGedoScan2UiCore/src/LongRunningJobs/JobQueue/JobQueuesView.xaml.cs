/*
 * Code-behind of the job queue view; it only loads the content defined in XAML.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Core.LongRunningJobs.JobQueue;

/// <summary>
///     Interaction logic for JobQueuesView.xaml
/// </summary>
public partial class JobQueuesView : UserControl
{
    public JobQueuesView()
    {
        InitializeComponent();
    }
}
