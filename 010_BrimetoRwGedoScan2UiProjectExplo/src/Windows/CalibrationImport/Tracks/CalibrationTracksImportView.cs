/*
 * Code-behind for the calibration tracks import view; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks
{
    /// <summary>
    /// Interaction logic for <see cref="CalibrationTracksImportView.xaml"/>
    /// </summary>
    public partial class CalibrationTracksImportView : UserControl
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="CalibrationTracksImportView"/> class.</summary>
        public CalibrationTracksImportView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
