/*
 * Validation rules for the tool settings: a line name is invalid if it contains a backslash or a
 * forward slash.
 */
using FluentValidation;

namespace Brimeto.Bellerio.GedoScanOfficeTool.GroundCoilDetector.Settings;

public class GroundCoilToolSettingsValidator : AbstractValidator<GroundCoilToolSettings>
{
    public GroundCoilToolSettingsValidator()
    {
        RuleFor(vm => vm.LineName)
            .Must(s => !s.Contains(@"\") && !s.Contains("/"));
    }
}
