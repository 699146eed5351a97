/*
 * Window that only loads its XAML and holds no logic of its own.
 */
using System.Windows;

namespace Brimeto.Rw.GedoScan2.App.Windows;

public partial class PermissionErrorDialog
{
    public PermissionErrorDialog()
    {
        InitializeComponent();
    }
}
