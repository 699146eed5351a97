/*
 * Validation rules for the design data dialog's view model. Each optional file path is checked for
 * existence only when it is filled in, and the chainage file must differ from the horizontal
 * alignment file. A single-tangent track needs a left or right field side. Reference gauge and
 * base cant are judged together through InvalidRefGaugeAndCantBaseException.IsInvalid.
 */
using System.IO;
using FluentValidation;
using Brimeto.Rw.Core.Exceptions;
using Brimeto.Rw.Core.Track.Factory;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportDesignData
{
    public class ImportDesignDataValidator : AbstractValidator<ImportDesignDataViewModel>
    {
        public ImportDesignDataValidator()
        {
            // apply rule files exist only if they were actually provided
            When(vm => !string.IsNullOrEmpty(vm.HorizontalAlignmentFile), () =>
                RuleFor(vm => vm.HorizontalAlignmentFile)
                    .Must(File.Exists)
                    .WithMessage(FileNotFound));
            When(vm => !string.IsNullOrEmpty(vm.VerticalAlignmentFile), () => 
                RuleFor(vm => vm.VerticalAlignmentFile)
                .Must(File.Exists)
                .WithMessage(FileNotFound));
            When(vm => !string.IsNullOrEmpty(vm.CantFile), () =>
                RuleFor(vm => vm.CantFile)
                .Must(File.Exists)
                .WithMessage(FileNotFound));
            // The second check compares exact path strings, so a differently written path to the
            // same file passes.
            When(vm => !string.IsNullOrEmpty(vm.ChainageFile), () =>
                RuleFor(vm => vm.ChainageFile)
                .Must(File.Exists)
                .WithMessage(FileNotFound)
                .Must((vm, file) => file!=vm.HorizontalAlignmentFile)
                .WithMessage(AxisAndChainageFileIdentical));
            When(vm=> !string.IsNullOrEmpty(vm.GaugeExtensionFile), () =>
                RuleFor(vm => vm.GaugeExtensionFile)
                .Must(File.Exists)
                .WithMessage(FileNotFound));
            When(vm=> !string.IsNullOrEmpty(vm.PrecamberFile), () =>
                RuleFor(vm => vm.PrecamberFile)
                .Must(File.Exists)
                .WithMessage(FileNotFound));

            // Other track types skip the field side check entirely.
            When(vm => vm.TrackType == DesignTrackType.SingleTangent, () =>
                RuleFor(vm=>vm.FieldSide)
                    .Must(side=> side is Brimeto.Rw.Core.Side.Left or Brimeto.Rw.Core.Side.Right)
                    .WithMessage(FieldSideDescription));

            // Both values go through the same IsInvalid call, and each property reports only the
            // reasons that concern it: a gauge reason on ReferenceGauge, a cant reason on
            // BaseCant, and a mismatch on both. Because IsInvalid gives one reason per call, at
            // most one check per property fails.
            RuleFor(vm => vm.ReferenceGauge)
                .Must(IsReferenceGaugeWithinRange)
                .WithMessage(RefGaugeOutOfRange)
                .Must(RefGaugeAndCantBaseMatch)
                .WithMessage(RefGaugeMustBeSmallerThanCantBase);

            RuleFor(vm => vm.BaseCant)
                .Must(IsCantBaseWithinRange)
                .WithMessage(CantBaseOutOfRange)
                .Must(RefGaugeAndCantBaseMatch)
                .WithMessage(RefGaugeMustBeSmallerThanCantBase);
        }

        /// <summary>
        /// Passes when the pair is valid, or invalid for a reason other than gauge, so cant and
        /// mismatch problems are left to their own checks.
        /// </summary>
        static bool IsReferenceGaugeWithinRange(ImportDesignDataViewModel vm, double refGauge)
        {
            var baseCant = vm.BaseCant;
            return !InvalidRefGaugeAndCantBaseException.IsInvalid(refGauge, baseCant, out var reason) || reason != InvalidRefGaugeAndCantBaseException.Reason.ReferenceGaugeOutOfRange;
        }

        static bool IsCantBaseWithinRange(ImportDesignDataViewModel vm, double cantBase)
        {
            return !InvalidRefGaugeAndCantBaseException.IsInvalid(vm.ReferenceGauge, cantBase, out var reason) || reason != InvalidRefGaugeAndCantBaseException.Reason.CantBaseOutOfRange;
        }

        /// <summary>
        /// Ignores its value argument and rereads both properties, so one method can serve the
        /// ReferenceGauge and BaseCant rules alike.
        /// </summary>
        static bool RefGaugeAndCantBaseMatch(ImportDesignDataViewModel vm, double value)
        {
            var refGauge = vm.ReferenceGauge;
            var baseCant = vm.BaseCant;
            return !InvalidRefGaugeAndCantBaseException.IsInvalid(refGauge, baseCant, out var reason) || reason != InvalidRefGaugeAndCantBaseException.Reason.ValuesDoNotMatch;
        }

        /// <summary>
        /// These properties are read while the constructor builds the rules, so each message keeps
        /// the text Localizer returned at that moment.
        /// </summary>
        static string FileNotFound => Localizer.Get("Validation/FileNotFound");

        static string AxisAndChainageFileIdentical => Localizer.Get("Validation/AxisAndChainageFileIdentical");

        static string RefGaugeOutOfRange => Localizer.Get("Validation/RefGaugeOutOfRange");

        static string CantBaseOutOfRange => Localizer.Get("Validation/CantBaseOutOfRange");

        static string RefGaugeMustBeSmallerThanCantBase => Localizer.Get("Validation/RefGaugeMustBeSmallerThanCantBase");

        static string FieldSideDescription => Localizer.Get("Validation/FieldSideDescription");
    }
}
