/*
 * Defines a settings class with no entries: EnumerateEntries yields nothing, so it carries no
 * values at all.
 */
using Brimeto.Rw.Wpf.Core.UserSettings;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Settings;

public class CloudSettings : BaseSettings<CloudSettings>
{
    public CloudSettings() : base(string.Empty)
    {
    }

    protected override IEnumerable<SettingsEntry> EnumerateEntries()
    {
        yield break;
    }
}
