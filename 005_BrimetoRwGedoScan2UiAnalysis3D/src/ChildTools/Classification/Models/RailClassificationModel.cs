/*
 * The built-in rail model holds eight fixed classes and the ballast settings the user edits,
 * validates those settings and turns them into a configured rail job. Rails, sleepers and ballast
 * are created with the flag set, and the other five classes without it. The IsChecked state of
 * each class decides what the job does: rails, sleepers and ballast each drive their own flag, and
 * any checked terrestrial class switches on the terrestrial classification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FluentValidation;
using Brimeto.Rw.eCognition;
using Brimeto.Rw.eCognition.Rail;
using Brimeto.eCognition.Engine;
using Brimeto.Rw.Core.VectorMath.Geometry;
using Brimeto.Rw.Wpf.Core.Commands;
using static Brimeto.Rw.Wpf.Core.Dialogs;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.Classification.Models
{
  public sealed class RailClassificationModel
    : ValidatableViewModelBase<RailClassificationModel>, IClassificationModel
  {
    /// <summary>
    /// Both defaults lie inside the validator ranges, and 0.03 is exactly the lower sparsity limit.
    /// </summary>
    private double _ballastWidth = 4.6d;
    private double _ballastSparsity = 0.03;

    public RailClassificationModel(Func<string, IEnumerable<string>> getActiveCloudNamesFunc)
    {
      Rails = new ClassificationClassViewModel(ECognitionClass.Rails, true, Localizer.Get("ClassificationTool/ClassRails"), getActiveCloudNamesFunc);
      Sleepers = new ClassificationClassViewModel(ECognitionClass.Sleeper, true, Localizer.Get("ClassificationTool/ClassSleepers"), getActiveCloudNamesFunc);
      Ballast = new ClassificationClassViewModel(ECognitionClass.Ballast, true, Localizer.Get("ClassificationTool/ClassBallast"), getActiveCloudNamesFunc);
      Poles = new ClassificationClassViewModel(ECognitionClass.Pole, false, Localizer.Get("ClassificationTool/ClassPoles"), getActiveCloudNamesFunc);
      Signs = new ClassificationClassViewModel(ECognitionClass.Signs, false, Localizer.Get("ClassificationTool/ClassSigns"), getActiveCloudNamesFunc);
      Buildings = new ClassificationClassViewModel(ECognitionClass.Buildings, false, Localizer.Get("ClassificationTool/ClassBuildings"), getActiveCloudNamesFunc);
      Wires = new ClassificationClassViewModel(ECognitionClass.Wires, false, Localizer.Get("ClassificationTool/ClassWires"), getActiveCloudNamesFunc);
      Vegetation = new ClassificationClassViewModel(ECognitionClass.Vegetation, false, Localizer.Get("ClassificationTool/ClassVegetation"), getActiveCloudNamesFunc);

      // The display name lists only the first three classes, joined with ", ".
      Name = String.Join(", ",
        Rails.Name, Sleepers.Name, Ballast.Name);

      Classes = new[]
      {
        Rails, Sleepers, Ballast,
        Poles, Signs, Buildings, Wires, Vegetation
      };
    }

    public ClassificationClassViewModel Rails { get; }
    public ClassificationClassViewModel Sleepers { get; }
    public ClassificationClassViewModel Ballast { get; }
    public ClassificationClassViewModel Poles { get; }
    public ClassificationClassViewModel Signs { get; }
    public ClassificationClassViewModel Buildings { get; }
    public ClassificationClassViewModel Wires { get; }
    public ClassificationClassViewModel Vegetation { get; }

    public double BallastWidth
    {
      get => _ballastWidth;
      // Any value is stored here, and range checks happen only in Validator.
      set
      {
        _ballastWidth = value;
        OnPropertyChanged(nameof(BallastWidth));
      }
    }

    public double BallastSparsity
    {
      get => _ballastSparsity;
      set
      {
        _ballastSparsity = value;
        OnPropertyChanged(nameof(BallastSparsity));
      }
    }

    /// <summary>
    /// These give the fixed Y extent of the ballast cut-out rectangle, from -2.0 to 0.0.
    /// </summary>
    public double BallastMinY => -2.0;
    public double BallastMaxY => 0.0;

    public string Name { get; }

    /// <summary>
    /// This is always true, so out-of-range ballast settings are caught only by the run command's
    /// HasErrors check.
    /// </summary>
    public bool CanExecute => true;

    public ClassificationClassViewModel[] Classes { get; }

    public ClassificationJobBase CreateClassificationJob(ECognitionApiWrapper eCogInstance, Brimeto.Sde.Database db, Brimeto.Sde.Cloud inputCloud, Brimeto.Rw.Core.Track.BSplineTrack[] tracks)
    {
      // The cut-out is half the absolute width, with a minimum of 0.1. A width of 4.6 gives 2.3
      // and the bounds (-2.3, -2.0, 2.3, 0.0), while a width of 0.1 gives 0.05, which is raised to
      // 0.1. The same value is used as the search distance around the rails.
      var ballastCutOut = Math.Max(0.1, Math.Abs(BallastWidth) / 2.0);
      return new RailClassificationJob(eCogInstance, db, inputCloud, tracks)
      {
        BallastCutOut = new Bounds2D(-ballastCutOut, BallastMinY, ballastCutOut, BallastMaxY),
        BallastSearchDistanceAroundRails = ballastCutOut,
        BallastFinalDensitySamplingSize = BallastSparsity,
        FindRails = Rails.IsChecked,
        FindSleepers = Sleepers.IsChecked,
        FindBallast = Ballast.IsChecked,
        UseTerrestrialClassification = Poles.IsChecked || Signs.IsChecked || Buildings.IsChecked || Wires.IsChecked || Vegetation.IsChecked,
      };
    }

    /// <summary>
    /// Width must lie in [1.5, 10.0] and sparsity in [0.03, 1.0], with both ends included.
    /// </summary>
    protected override IValidator<RailClassificationModel>? Validator()
    {
      var validator = new InlineValidator<RailClassificationModel>();

      validator.RuleFor(vm => vm.BallastWidth)
        .GreaterThanOrEqualTo(1.5)
        .LessThanOrEqualTo(10.0);

      validator.RuleFor(vm => vm.BallastSparsity)
        .GreaterThanOrEqualTo(0.03)
        .LessThanOrEqualTo(1.0);

      return validator;
    }
  }
}
