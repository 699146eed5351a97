/*
 * Lets an object react when it is handed a changed AppSettings instance.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core
{
    /// <summary>
    /// An object that has behaviors that are influenced by the AppSettings
    /// </summary>
    public interface IAppSettingsAware
    {
        void OnSettingsChanged(AppSettings settings);
    }
}
