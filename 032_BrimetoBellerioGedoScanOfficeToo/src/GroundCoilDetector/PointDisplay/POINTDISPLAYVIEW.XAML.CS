using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.PointDisplay
{
  public partial class PointDisplayView : UserControl
  {
    public PointDisplayView()
    {
      InitializeComponent();
    }
  }
}
