/*
 * Code-behind for the view of a job-based calibration track item; it only loads its markup through
 * InitializeComponent.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.Tracks
{
    /// <summary>
    /// View for Job based calibration track view item.
    /// </summary>
    public partial class CalibrationJobTrackView : UserControl
    {
        #region Constructors

        /// <summary>Initializes a new instance of the <see cref="CalibrationJobTrackView"/> class.</summary>
        public CalibrationJobTrackView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
