/*
 * Code-behind that only loads the XAML markup of the collision tool view.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CollisionTesting
{
	/// <summary>
	/// Interaction logic for CollisionToolView.xaml
	/// </summary>
	public partial class CollisionToolView : UserControl
	{
		public CollisionToolView()
		{
			InitializeComponent();
		}
	}
}
