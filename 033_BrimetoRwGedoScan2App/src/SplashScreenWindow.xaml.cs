/*
 * Fills the splash screen labels by replacing the MAJOR, MINOR, BUILD and CURRENTYEAR placeholders
 * from the XAML with the parts of the published version and the year of the build date. The year
 * shown therefore follows the build, not the current clock.
 */
using System.Windows;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.GedoScan2.Ui.Core;

namespace Brimeto.Rw.GedoScan2.App;

public partial class SplashScreenWindow
{
    public SplashScreenWindow()
    {
        InitializeComponent();

        var version = Utilities.GetPublishedVersion();
        var currentYear = AssemblyLicense.BuildDateUtc.Year;
        Title = Appdata.ApplicationDisplayName;
        LblMainVersion.Text = LblMainVersion.Text.Replace("MAJOR", version.Major.ToString());
        LblVersion.Text = LblVersion.Text.Replace("MAJOR", version.Major.ToString());
        LblVersion.Text = LblVersion.Text.Replace("MINOR", version.Minor.ToString());
        LblVersion.Text = LblVersion.Text.Replace("BUILD", version.Build.ToString());
        LblYear.Text = LblYear.Text.Replace("CURRENTYEAR", currentYear.ToString());
    }
}
