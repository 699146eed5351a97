/*
 * Code-behind for the figure user control, which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Core.CanvasSupport
{
    public partial class FigureView : UserControl
    {
        public FigureView()
        {
            InitializeComponent();
        }
    }
}
