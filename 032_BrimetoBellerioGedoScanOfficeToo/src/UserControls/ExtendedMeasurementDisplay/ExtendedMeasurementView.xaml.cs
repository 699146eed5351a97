/*
 * Code-behind that only loads the markup of the extended measurement view.
 */
using System.Windows.Controls;

namespace Brimeto.Bellerio.GedoScanOfficeTool.UserControls.ExtendedMeasurementDisplay;

public partial class ExtendedMeasurementView : UserControl
{
    public ExtendedMeasurementView()
    {
        InitializeComponent();
    }
}
