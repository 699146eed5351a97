/*
 * Fields shared by read, create and update setting payloads; Setting adds only an Id.
 */
namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;

/// <summary>
/// Represent base model used for Setting service.
/// </summary>
public class SettingBase
{
    /// <summary>
    /// TenantId in which the setting is located in custom service.
    /// </summary>
    public string? TenantId { get; set; }

    /// <summary>
    /// Key of the setting.
    /// </summary>
    public string Key { get; set; } = null!;

    /// <summary>
    /// Plain string; starts null until set.
    /// </summary>
    public string Value { get; set; } = null!;
}
