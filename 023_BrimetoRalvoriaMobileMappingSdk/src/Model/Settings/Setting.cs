namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;

/// <summary>
/// Setting dto.
/// </summary>
public class Setting : SettingBase
{
    /// <summary>
    /// Id of the setting.
    /// </summary>
    public string Id { get; set; } = null!;
}
