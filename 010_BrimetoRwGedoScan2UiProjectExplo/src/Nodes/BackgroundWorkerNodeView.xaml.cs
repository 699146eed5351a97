/*
 * Code-behind for the view of a background job node. Its constructor only loads the XAML-defined
 * layout through InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Nodes
{
    /// <summary>
    /// Represents an UI component for a backgroundworker instance.
    /// </summary>
    public partial class BackgroundWorkerNodeView : UserControl
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="BackgroundWorkerNodeView" /> class.
        /// </summary>
        public BackgroundWorkerNodeView()
        {
            InitializeComponent();
        }
    }
}
