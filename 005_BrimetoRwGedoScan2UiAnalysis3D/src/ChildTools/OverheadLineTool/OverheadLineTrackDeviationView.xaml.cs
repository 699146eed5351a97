/*
 * Code-behind of the track deviation view; the constructor only loads the XAML-defined layout,
 * with the plot and its data supplied entirely through bindings.
 */
using System.Windows;
using System.Windows.Controls;
using Brimeto.Rw.Wpf.Core;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool
{
    /// <summary>
    /// Interaction logic for OverheadLineTrackDeviationView.xaml
    /// </summary>
    public partial class OverheadLineTrackDeviationView : UserControl
    {
        /// <summary>
        /// Creates a new instance of type <see cref="OverheadLineTrackDeviationView"/>.
        /// </summary>
        public OverheadLineTrackDeviationView()
        {
            InitializeComponent();
        }
    }
}
