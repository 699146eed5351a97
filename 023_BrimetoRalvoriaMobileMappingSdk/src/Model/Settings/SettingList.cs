/*
 * Holds only a Pagination, created up front with index 0 and size 100.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;

/// <summary>
/// Represent paginated setting model used for Setting service.
/// </summary>
public class SettingList
{
    public Pagination Pagination { get; set; } = new Pagination();
}
