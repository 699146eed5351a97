/*
 * Settings for picking a plain cloud point, which has no adjustable options: every field is
 * hidden, each value reads as NaN and none can be set.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Core.ViewModels.PointPicking.Settings
{
  /// <summary>
  /// Evaluation settings for cloud points.
  /// </summary>
  public class CloudPointMode : IRegisteredPointsSettingsMode
  {
    public RegisteredPointReferenceType ReferenceType => RegisteredPointReferenceType.CloudPoint;

    public bool OptionsFieldVisible => false;

    public bool TargetHeightFieldVisible => false;

    public bool TargetLateralFieldVisible => false;

    public string OptionsFieldLabel => "Not available";

    public string TargetHeightFieldLabel => "Not available";

    public string TargetLateralFieldLabel => "Not available";

    public double OptionsFieldValue
    {
      get => double.NaN;
      // Writing any value throws NotSupportedException, so no binding may push values into this
      // mode.
      set => throw new System.NotSupportedException();
    }

    public double TargetHeightFieldValue
    {
      get => double.NaN;
      set => throw new System.NotSupportedException();
    }

    public double TargetLateralFieldValue
    {
      get => double.NaN;
      set => throw new System.NotSupportedException();
    }

    /// <summary>
    /// There is nothing to validate, so errors are never reported, and OnSelected has nothing to
    /// refresh.
    /// </summary>
    public bool HasErrors => false;

    public void OnSelected() { }
  }
}
