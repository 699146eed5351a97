/*
 * Code-behind for the coordinate system view; it only loads the XAML layout.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.TGL.Wpf;

public partial class GeodeticCoordinateSystemView : UserControl
{
	public GeodeticCoordinateSystemView()
	{
        this.InitializeComponent();
	}
}
