/*
 * Code-behind for the palette user control, which only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ColorPalettes
{
    public partial class ColorPaletteView : UserControl 
    {
        public ColorPaletteView()
        {
            InitializeComponent();
        }
    }
}
