/*
 * Code-behind for the platform detector tool view; it only loads its XAML.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector;

public partial class PlatformDetectorToolView {
	public PlatformDetectorToolView() {
		InitializeComponent();
	}
}
