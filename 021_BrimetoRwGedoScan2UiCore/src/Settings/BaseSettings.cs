/*
 * Base for tool settings that hold one lazily created instance per settings type T. Load points an
 * instance at a file, registers it with the base settings system and reloads its values. Listeners
 * register through Register and are kept only as weak references. NotifySettingsHaveChanged passes
 * the shared Instance to every listener still alive.
 */
using System.Collections.Generic;
using System.Linq;
using Brimeto.Rw.Wpf.Core.UserSettings;
using Brimeto.Rw.Wpf.Core.Utils;

namespace Brimeto.Rw.GedoScan2.Ui.Core.Settings;

/// <summary>
///     Exposes an object which contains tool settings and synchronises the properties
///     with the UserSettings.xml file.
/// </summary>
/// <typeparam name="T">
///     The specific type of settings being configured.
/// </typeparam>
public abstract class BaseSettings<T> : Wpf.Core.UserSettings.Settings
    where T : class, new()
{
    private static readonly WeakReferenceManager ReferenceManager = new(10000);

    /// <summary>
    /// Because the field is static in a generic class, each closed type T gets its own instance.
    /// </summary>
    private static T? _instance;

    protected BaseSettings(string filename)
        : base(filename)
    {
    }

    protected abstract override IEnumerable<SettingsEntry> EnumerateEntries();

    /// <summary>
    ///     Gets the singleton instance of these settings.
    /// </summary>
    public static T Instance => _instance ??= new();

    /// <summary>
    ///     Loads the settings values from the specified file.
    /// </summary>
    public new void Load(string filename)
    {
        // A null or empty filename leaves the filename and the current values untouched.
        if (string.IsNullOrEmpty(filename))
        {
            return;
        }

        Filename = filename;
        Wpf.Core.UserSettings.Settings.Register(this);
        Reload();
    }

    /// <summary>
    ///     Registers a reference to make aware of changes.
    /// </summary>
    /// <param name="aware">
    ///     The reference.
    /// </param>
    public new static void Register(ISettingsAware aware)
        => ReferenceManager.Register(aware);

    /// <summary>
    ///     Notifies all settings-aware aspects that the settings have changed.
    /// </summary>
    protected new void NotifySettingsHaveChanged()
    {
        foreach (var aware in SettingsAwares)
        {
            aware.OnSettingsChanged(Instance as BaseSettings<T>);
        }
    }

    /// <summary>
    /// Only references still alive that implement ISettingsAware are notified.
    /// </summary>
    private static IEnumerable<ISettingsAware> SettingsAwares => ReferenceManager.ActiveReferences.OfType<ISettingsAware>();
}
