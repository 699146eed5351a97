/*
 * Settings for the plane target, where only the search radius is shown. The radius is read from
 * and written straight to the application's default settings, where PlaneHandler picks it up on
 * each fit. The hidden height and lateral values still exist and use the checker board settings,
 * so changing them here changes that mode too.
 */
using System;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings
{
  /// <summary>
  /// Defines the evaluation settings for plane detection and intersection with picking ray.
  /// </summary>
  public class PlaneMode : ValidatableViewModelBase<PlaneMode>, IRegisteredPointsSettingsMode
  {
    public RegisteredPointReferenceType ReferenceType => RegisteredPointReferenceType.Plane;

    public bool OptionsFieldVisible => true;

    public string OptionsFieldLabel => Localizer.Get("RegisteredPoints/PlaneRadius");

    public string TargetHeightFieldLabel => Localizer.Get("RegisteredPoints/TargetHeight");

    public string TargetLateralFieldLabel => Localizer.Get("RegisteredPoints/TargetLateral");

    public double OptionsFieldValue
    {
      get => AppSettings.Default.FitPickedPointToPlaneRadius;
      set
      {
        // Changes of 1e-5 or less are neither stored nor announced.
        if (Math.Abs(AppSettings.Default.FitPickedPointToPlaneRadius - value) > 1e-5)
        {
          AppSettings.Default.FitPickedPointToPlaneRadius = value;
          OnPropertyChanged(nameof(OptionsFieldValue));
        }
      }
    }

    public bool TargetHeightFieldVisible => false;

    public bool TargetLateralFieldVisible => false;
    /// <summary>
    /// Hidden from the view, yet virtual and backed by the checker board target height.
    /// </summary>
    public virtual double TargetHeightFieldValue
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

    public virtual double TargetLateralFieldValue
    {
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

    protected override IValidator<PlaneMode> Validator() => new PlaneModeValidator();

    public void OnSelected()
    {
      // Selecting the mode re-announces all three values so bound fields show what is currently
      // stored.
      OnPropertyChanged(nameof(OptionsFieldValue));
      OnPropertyChanged(nameof(TargetHeightFieldValue));
      OnPropertyChanged(nameof(TargetLateralFieldValue));
    }
  }
}
