/*
 * Code-behind for the background job exception panel; the constructor only loads the XAML. A
 * design-time exception of cloud-upload type, wrapping a BarrierPostPhaseException with
 * placeholder text, gives the designer sample content.
 */
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.Core.LongRunningJobs.Messages;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Metadata
{
    public partial class BackgroundJobExceptionView : UserControl
    {
        public BackgroundJobExceptionView()
        {
            InitializeComponent();
        }
    }

    #region Designer Test Code

    /// <summary>
    /// Used only as designer sample data, with a fixed job type and placeholder message.
    /// </summary>
    internal class DesignTimeBackgroundJobException : BackgroundJobException
    {
        private const string Lorem = "Lorem ipsum dolor sit amet, consectetur adipisici elit, sed eiusmod tempor incidunt ut labore et dolore magna aliqua.";

        public DesignTimeBackgroundJobException() 
            : base(BackgroundJobType.CloudUploadService, new System.Threading.BarrierPostPhaseException(Lorem))
        {
        }
    }
    #endregion
}
