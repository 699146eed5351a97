/*
 * Holds the checker board target settings: side length, target height and lateral value. Each is
 * read from and written straight to the application's default settings, so the values are shared
 * with every other reader of those settings. Setters ignore changes of 1e-5 or less and notify
 * only on real updates. OnSelected makes bound views re-read all three values, and
 * CheckerBoardModeValidator states the accepted ranges.
 */
using System;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings
{
  /// <summary>
  /// Evaluation settings for coordinate determination of a checker board target.
  /// </summary>
  public class CheckerBoardMode: ValidatableViewModelBase<CheckerBoardMode>, IRegisteredPointsSettingsMode
  {
    public RegisteredPointReferenceType ReferenceType => RegisteredPointReferenceType.CheckerBoard;

    public string OptionsFieldLabel => Localizer.Get("RegisteredPoints/CheckerBoardSideLength");

    public string TargetHeightFieldLabel => Localizer.Get("RegisteredPoints/TargetHeight");

    public string TargetLateralFieldLabel => Localizer.Get("RegisteredPoints/TargetLateral");

    public bool TargetHeightFieldVisible => true;

    public bool TargetLateralFieldVisible => true;

    public bool OptionsFieldVisible => true;

    public double OptionsFieldValue
    {
      get => AppSettings.Default.CheckerBoardSideLength;
      set
      {
        // A change within 1e-5 neither writes nor notifies; e.g. 0.200004 over a stored 0.2 is
        // ignored.
        if (Math.Abs(value - AppSettings.Default.CheckerBoardSideLength) > 1e-5)
        {
          AppSettings.Default.CheckerBoardSideLength = value;
          OnPropertyChanged(nameof(OptionsFieldValue));
        }
      }
    }

    public double TargetHeightFieldValue
    {
      get => AppSettings.Default.CheckerBoardTargetHeight;
      set
      {
        if (Math.Abs(value - AppSettings.Default.CheckerBoardTargetHeight) > 1e-5)
        {
          AppSettings.Default.CheckerBoardTargetHeight = value;
          OnPropertyChanged(nameof(TargetHeightFieldValue));
        }
      }
    }

    public double TargetLateralFieldValue
    {
      // The lateral value is stored under the thickness setting, which PlaneMode also reads and
      // writes.
      get => AppSettings.Default.CheckerBoardTargetThickness;
      set
      {
        if (Math.Abs(value - AppSettings.Default.CheckerBoardTargetThickness) > 1e-5)
        {
          AppSettings.Default.CheckerBoardTargetThickness = value;
          OnPropertyChanged(nameof(TargetLateralFieldValue));
        }
      }
    }

    public void OnSelected()
    {
      // Stored values may have changed elsewhere, e.g. through PlaneMode, so selection
      // re-announces all three.
      OnPropertyChanged(nameof(OptionsFieldValue));
      OnPropertyChanged(nameof(TargetHeightFieldValue));
      OnPropertyChanged(nameof(TargetLateralFieldValue));
    }

    protected override IValidator<CheckerBoardMode> Validator() => new CheckerBoardModeValidator();
  }

  internal class CheckerBoardModeValidator : AbstractValidator<CheckerBoardMode>
  {
    public CheckerBoardModeValidator()
    {
      // The setters accept any value; these rules are the range checks: side length 0.05 to 0.5,
      // height -2 to 2, lateral 0 to 0.2, ends included.
      RuleFor(vm => vm.OptionsFieldValue)
        .GreaterThanOrEqualTo(0.05).LessThanOrEqualTo(0.5);

      RuleFor(vm => vm.TargetHeightFieldValue)
        .GreaterThanOrEqualTo(-2.0).LessThanOrEqualTo(2.0);

      RuleFor(vm => vm.TargetLateralFieldValue)
        .GreaterThanOrEqualTo(0.0).LessThanOrEqualTo(0.2);
    }
  }
}
