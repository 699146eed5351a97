/*
 * Builds the FluentValidation rules for the general settings, with each bound scaled into the
 * active display unit system. Distance and angle factors are read from UnitsManager once, when the
 * validator is constructed, so an instance keeps the units in force at that moment.
 */
using FluentValidation;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Localization;

namespace Brimeto.Rw.GedoScan2.App.Windows;

public class GeneralSettingsValidator : AbstractValidator<GeneralSettingsViewModel>
{
    public GeneralSettingsValidator()
    {
        var unitSystem = UnitsManager.DistanceUnitSystem;
        var unitSmallFactor = UnitsManager.GetDisplayStyle(unitSystem, UnitType.DistanceSmall).Unit.ConversionFactor();
        var unitLargeFactor = UnitsManager.GetDisplayStyle(unitSystem, UnitType.DistanceLarge).Unit.ConversionFactor();
        var angleFactor = UnitsManager.GetDisplayStyle(unitSystem, UnitType.Angle).Unit.ConversionFactor();

        // Each rule scales both the property and its bound by the same factor, so for a positive
        // factor the result matches comparing the stored value directly: a stored 0.0005 fails
        // against 0.001 for any such factor. The scaling changes only the values reported. The
        // expression is not a plain member access, so the property name is overridden to key the
        // error to the view-model property.
        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.TwistBase * unitLargeFactor)
                .GreaterThanOrEqualTo(0.001 * unitLargeFactor),
            "TwistBase");

        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.ExportStepSize * unitLargeFactor)
                .GreaterThanOrEqualTo(0.001 * unitLargeFactor),
            "ExportStepSize");

        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.TrackMergeMaxDqDh * unitSmallFactor)
                .GreaterThan(0)
                .LessThanOrEqualTo(0.01 * unitSmallFactor),
            "TrackMergeMaxDqDh");
        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.TrackMergeMaxGap * unitLargeFactor)
                .GreaterThanOrEqualTo(0)
                .LessThanOrEqualTo(20 * unitLargeFactor),
            "TrackMergeMaxGap");
        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.TrackMergeMaxOverlap * unitLargeFactor)
                .GreaterThanOrEqualTo(0),
            "TrackMergeMaxOverlap");
        // Angular bounds are given in degrees and compared as Angle's Rad value, scaled by the
        // angle factor; the lower bound is strict, so zero fails.
        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.TrackMergeOverlapMaxDeltaTangentAngle * angleFactor)
                .GreaterThan(0)
                .LessThanOrEqualTo(Angle.FromDeg(4).Rad * angleFactor),
            "TrackMergeOverlapMaxDeltaTangentAngle");
        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.TrackMergeGapMaxDeltaTangentAnglePerMeter * angleFactor)
                .GreaterThan(0)
                .LessThanOrEqualTo(Angle.FromDeg(1).Rad * angleFactor),
            "TrackMergeGapMaxDeltaTangentAnglePerMeter");

        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.ImsTrackPointMinDistance  * unitLargeFactor)
                .GreaterThanOrEqualTo(0.1  * unitLargeFactor)
                .LessThanOrEqualTo(1  * unitLargeFactor),
            "ImsTrackPointMinDistance");

        // The allowed range runs from 1 to 5 and includes the value the view model restores when
        // its override is switched off.
        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.ImsPointSelectionCalibCheckMaxStationDifference * unitLargeFactor)
                .GreaterThanOrEqualTo(1 * unitLargeFactor)
                .LessThanOrEqualTo(5 * unitLargeFactor),
            "ImsPointSelectionCalibCheckMaxStationDifference");

        DefaultValidatorOptions.OverridePropertyName(
            RuleFor(vm => vm.VectorizationFactor * unitLargeFactor)
                .GreaterThanOrEqualTo(0.03 * unitLargeFactor),
            "VectorizationFactor");
    }
}
