/*
 * Wraps one device configuration for the combo boxes. The items display ToString, which returns
 * the localized text looked up once with the key ScanGeometryConfigName/ followed by the
 * ConfigName.
 */
using System;
using Brimeto.Rw.Core.Devices.Scanners;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.Ui.ProjectExplorer.Windows.TowerEditor;

public sealed class Gx50ConfigurationViewModel
{
    public Gx50ConfigurationViewModel(ScanGeometryDevice configuration)
    {
        Configuration = configuration ?? throw new ArgumentNullException(nameof(configuration));
        LocalizedConfigName = Localizer.Get($"ScanGeometryConfigName/{configuration.ConfigName}");
    }

    public ScanGeometryDevice Configuration { get; }

    public string LocalizedConfigName { get; }

    public override string ToString()
    {
        return LocalizedConfigName;
    }
}
