/*
 * Lets a control receive changed settings of any class type that has a parameterless constructor.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.Settings;

/// <summary>
/// Can be implemented by settings controls to be informed when settings changed.
/// </summary>
public interface ISettingsAware
{
    void OnSettingsChanged<T>(BaseSettings<T> settings) where T : class, new();
}
