/*
 * Checks the panel inputs with FluentValidation. The output folder must exist, and the file name
 * must be non-empty and free of invalid file name characters. Each pair of limits must be strictly
 * ordered.
 */
using System.IO;
using System.Linq;
using FluentValidation;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.ProfileCreator
{
    public class ProfileCreationToolValidator : AbstractValidator<ProfileCreationTool>
    {
        public ProfileCreationToolValidator()
        {
            RuleFor(vm => vm.OutputPath)
                .Must(Directory.Exists)
                .WithMessage("Path does not exist");

            // The message lists only invalid characters above code 31, leaving out control
            // characters, but BeValidFilename still rejects those.
            RuleFor(vm => vm.BaseName)
                .NotEmpty()
                .Must(BeValidFilename)
                .WithMessage("Invalid Characters: " +
                             string.Concat(Path.GetInvalidFileNameChars().Where(c => c > 31)));

            // Each bound of a pair is checked against the other, so the error appears on both
            // boxes. Equal values fail, for example left 2 and right 2.
            RuleFor(vm => vm.LimitScanPointsLeft)
                .LessThan(vm => vm.LimitScanPointsRight);
            RuleFor(vm => vm.LimitScanPointsRight)
                .GreaterThan(vm => vm.LimitScanPointsLeft);
            RuleFor(vm => vm.LimitScanPointsBottom)
                .LessThan(vm => vm.LimitScanPointsTop);
            RuleFor(vm => vm.LimitScanPointsTop)
                .GreaterThan(vm => vm.LimitScanPointsBottom);
        }

        private static bool BeValidFilename(string filename)
        {
            if (string.IsNullOrWhiteSpace(filename))
            {
                return false;
            }

            // Intersect tests the set of distinct characters in the name against the invalid file
            // name characters.
            return !filename.Intersect(Path.GetInvalidFileNameChars()).Any();
        }
    }
}
