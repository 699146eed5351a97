namespace Brimeto.Rw.GedoScan2.Ui.Core.License;

/// <summary>
///     <see cref="AppArmor.Modules" />
/// </summary>
public record struct AppArmorModule(uint ModuleId, bool IsEnabled);
