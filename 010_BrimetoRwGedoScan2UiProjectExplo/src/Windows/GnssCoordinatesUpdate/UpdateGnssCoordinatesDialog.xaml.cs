/*
 * Code-behind for a WPF window whose constructor only loads its XAML layout; everything the dialog
 * shows and does is defined in its markup.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.GnssCoordinatesUpdate
{
    /// <summary>
    /// Dialog window for updating GNSS coordinates.
    /// </summary>
    public partial class UpdateGnssCoordinatesDialog : Window
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UpdateGnssCoordinatesDialog"/> class.
        /// </summary>
        public UpdateGnssCoordinatesDialog()
        {
            this.InitializeComponent();
        }
    }
}
