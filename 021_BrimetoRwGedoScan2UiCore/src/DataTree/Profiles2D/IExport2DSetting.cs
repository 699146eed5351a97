namespace Brimeto.Rw.GedoScan2.Ui.Core.DataTree.Profiles2D;

/// <summary>
/// Common behavior for exports containing plot settings matching a given measurement. 
/// </summary>
public interface IExport2DSetting
{
    /// <summary>
    /// Internal id, which is used to map the entry in Database.
    /// </summary>
    long SettingsID { get; set; }
}
