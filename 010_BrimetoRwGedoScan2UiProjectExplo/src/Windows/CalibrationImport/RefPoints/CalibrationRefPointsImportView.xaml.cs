/*
 * Code-behind that only loads the XAML layout of the reference point import view.
 */
using System.Windows.Controls;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.CalibrationImport.RefPoints;

public partial class CalibrationRefPointsImportView
{
    public CalibrationRefPointsImportView()
    {
        InitializeComponent();
    }
}
