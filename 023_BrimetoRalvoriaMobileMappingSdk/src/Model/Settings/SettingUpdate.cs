namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;

/// <summary>
/// Represent update setting model used for Setting service.
/// </summary>
public class SettingUpdate : SettingBase
{
}
