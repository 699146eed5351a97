/*
 * Code-behind of the tool's view; it only loads the XAML layout through InitializeComponent and
 * holds no logic of its own.
 */
using System.Windows.Controls;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Initialization;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector
{
    /// <summary>
    /// Interaction logic for TrackDetectorToolView.xaml
    /// </summary>
    public partial class TrackDetectorToolView : UserControl
    {
        public TrackDetectorToolView()
        {
            this.InitializeComponent();
        }
    }
}
