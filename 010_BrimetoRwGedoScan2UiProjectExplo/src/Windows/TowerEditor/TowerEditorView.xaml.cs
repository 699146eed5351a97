/*
 * Code-behind for a user control that only loads its XAML and holds no logic of its own.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor
{
    /// <summary>
    ///     Interaktionslogik für TowerEditorView.xaml
    /// </summary>
    public partial class TowerEditorView : UserControl
    {
        public TowerEditorView()
        {
            this.InitializeComponent();
        }
    }
}
