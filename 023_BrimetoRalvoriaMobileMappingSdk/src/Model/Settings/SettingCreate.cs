namespace Brimeto.Ralvoria.MobileMapping.Sdk.Model.Settings;

/// <summary>
/// Represent create setting model used for Setting service.
/// </summary> 
public class SettingCreate : SettingBase
{
}
