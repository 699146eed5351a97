/*
 * Rejects a LineName that contains a backslash or a forward slash, such as A/B; no other setting
 * is checked.
 */
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.PlatformDetector.Settings;

public class PlatformDetectorSettingsValidator : AbstractValidator<PlatformDetectorSettings>
{
    public PlatformDetectorSettingsValidator() 
    {
        RuleFor(vm => vm.LineName)
            .Must(s => !s.Contains(@"\") && !s.Contains(@"/"));
    }
}
