/*
 * Code-behind for the pause editor view; it only loads the XAML-defined layout.
 */
namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Controls.Preprocessing
{
    /// <summary>
    ///     Interaction logic for PauseEditorView.xaml
    /// </summary>
    public partial class PauseEditorView
    {
        public PauseEditorView()
        {
            InitializeComponent();
        }
    }
}
