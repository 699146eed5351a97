/*
 * Code-behind of the overhead line tool view; the constructor only loads the XAML-defined layout,
 * and all behaviour comes from its bound view model.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool
{
    /// <summary>
    /// Interaction logic for OverheadLineToolView.xaml
    /// </summary>
    public partial class OverheadLineToolView : UserControl
    {
        /// <summary>
        /// Creates a new instance of type <see cref="OverheadLineToolView"/>.
        /// </summary>
        public OverheadLineToolView()
        {
            InitializeComponent();
        }
    }
}
