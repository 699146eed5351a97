/*
 * Backs a form that registers a measured scan point in the active analysis's registered point
 * list, with a point number and an optional code, and then saves the list. Setting AnalysisNode
 * refills the code suggestions from codes already in use, selects the first one and resets the
 * point number to a unique value starting from 1. MeasuredPoint and AnalysisNode drive IsValid and
 * IsDuplicate. These two, together with validation errors and a license check, decide whether
 * StorePointCommand may run. After each store the point number advances to the next free number
 * and the list is written out.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using FluentValidation;
using log4net;
using Brimeto.Rw.Core.VectorMath;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.IO.RegisteredPoints;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.Validation;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.GedoScan2.Ui.Core.DataTree;
using Brimeto.Rw.GedoScan2.Ui.Core.License;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.AddRegisteredPointForm
{
  public class AddRegisteredPointFormViewModel : ValidatableViewModelBase<AddRegisteredPointFormViewModel>
  {
    private static readonly ILog Logger = LogManager.GetLogger(nameof(AddRegisteredPointFormViewModel));

    #region ViewModel Data Binding Methods

    public AddRegisteredPointFormViewModel()
    {
      Codes = new ObservableCollection<string>();
    }

    public ObservableCollection<string> Codes { get; }

    public IAnalysis3D AnalysisNode
    {
      get => _analysisNode;
      set
      {
        if (ReferenceEquals(_analysisNode, value))
        {
          return;
        }

        _analysisNode = value;

        // Cleared even when the new node is null, so suggestions from a previous analysis never
        // remain.
        Codes.Clear();

        if (value != null)
        {
          var registeredPoints = value.RegisteredPointList.RegisteredPoints.Select(s => s.Code);
          // Blank and whitespace-only codes are skipped and duplicates collapse in first-seen
          // order; for example, codes A, empty, B, A give A, B.
          foreach (var codeText in registeredPoints.Where(w => !string.IsNullOrWhiteSpace(w)).Distinct())
          {
            Codes.Add(codeText);
          }

          // Null when no code has been used yet.
          Code = Codes.FirstOrDefault();
        }

        // Starts from 1 and is then replaced by the generator if 1 is already taken.
        PointNumber = "1";

        EnsureUniquePointNumber();

        OnPropertyChanged(nameof(AnalysisNode));
        OnPropertyChanged(nameof(IsValid));
        OnPropertyChanged(nameof(IsDuplicate));
      }
    }

    public string PointNumber
    {
      get => _pointNumber;
      set
      {
        if (_pointNumber == value)
        {
          return;
        }

        _pointNumber = value;
        OnPropertyChanged(nameof(PointNumber));
      }
    }

    public string Code
    {
      get => _code;
      set
      {
        if (_code == value)
        {
          return;
        }

        _code = value;
        OnPropertyChanged(nameof(Code));
      }
    }

    public RegisteredMeasurement Measurement
    {
      get => _measurement;
      set
      {
        _measurement = value;
        OnPropertyChanged(nameof(Measurement));
      }
    }

    /// <summary>
    /// Raises no change for MeasuredPoint itself, only for IsValid and IsDuplicate, which derive
    /// from it; StorePointCommand listens to IsValid.
    /// </summary>
    public Point3D MeasuredPoint
    {
      get => _measuredPoint;
      set
      {
        _measuredPoint = value;
        OnPropertyChanged(nameof(IsValid));
        OnPropertyChanged(nameof(IsDuplicate));
      }
    }

    /// <summary>
    /// A point can be stored only if it is defined and not already registered at the same
    /// coordinates.
    /// </summary>
    public bool IsValid
    {
      get { return !MeasuredPoint.IsUndefined && !IsDuplicate; }
    }

    /// <summary>
    /// Uses exact Point3D equality and is false when there is no node or list. It is computed on
    /// each read, so adding to the list changes it without any notification.
    /// </summary>
    public bool IsDuplicate
    {
      get { return AnalysisNode?.RegisteredPointList?.RegisteredPoints?.Any(p => p.Point == MeasuredPoint) == true; }
    }

    /// <summary>
    /// Collects the point numbers in use, or an empty set when there is no list, and lets
    /// RegisteredPointNumberGenerator replace PointNumber with a unique one.
    /// </summary>
    public void EnsureUniquePointNumber()
    {
      var existingPoints = AnalysisNode?.RegisteredPointList?.RegisteredPoints;
      var existingPointNumbers = existingPoints == null ? new() : new HashSet<string>(existingPoints.Select(s => s.PointNumber));
      PointNumber = RegisteredPointNumberGenerator.EnsureUniquePointNumber(PointNumber, existingPointNumbers);
    }

    #endregion ViewModel Data Binding Methods

    #region Data binding commands

    /// <summary>
    /// Re-evaluated on license changes, on validation error changes and on IsValid changes.
    /// </summary>
    public CommandBase StorePointCommand =>
      _storePointCommand ??= new DelegateCommand(StorePointExecute, StorePointCanExecute, nameof(StorePointCommand))
        .ListenToAppArmorChanges()
        .ListenOnValidationErrors(this)
        .ListenOn(this, vm => vm.IsValid);

    private bool StorePointCanExecute(object parameter)
    {
      // All three must hold: the AppArmor check, no errors from RegisteredPointsValidator, and a
      // defined, non-duplicate point.
      return AppArmor.Check(202u) &&
             !HasErrors &&
             IsValid;
    }

    private void StorePointExecute(object parameter)
    {
      // Does nothing without an analysis or point list; the pattern also binds the list for the
      // steps below.
      if (AnalysisNode?.RegisteredPointList?.RegisteredPoints is not { } pointList)
      {
        return;
      }

      // A newly typed code is trimmed and added to the suggestions so it can be picked for later
      // points.
      var codeText = Code?.Trim();
      if (!string.IsNullOrWhiteSpace(codeText) && !Codes.Contains(codeText))
      {
        Codes.Add(codeText);
      }

      var now = DateTime.Now;
      // The constructor without a measurement is used when none is set; the point number is stored
      // trimmed.
      var point = Measurement == null
        ? new RegisteredPoint(PointNumber.Trim(), MeasuredPoint, codeText, now)
        : new RegisteredPoint(PointNumber.Trim(), MeasuredPoint, codeText, Measurement, now);

      Logger.InfoFormat("Register new point {0}", point);

      pointList.Add(point);

      // The set is rebuilt after the add so it includes the new number; the next number is derived
      // from the one just stored.
      var existingPointNumbers = new HashSet<string>(pointList.Select(s => s.PointNumber));
      PointNumber = RegisteredPointNumberGenerator.GenerateNextPointNumber(point.PointNumber, existingPointNumbers);

      // IsDuplicate now holds for the current MeasuredPoint without any notification, so the
      // command state is refreshed here explicitly.
      StorePointCommand.RaiseCanExecuteChanged();

      // Written only after the in-memory add and the point number update.
      AnalysisNode.RegisteredPointList.WriteRegisteredPoints();
    }

    #endregion Data binding commands

    /// <summary>
    /// These rules produce the validation errors that gate StorePointCommand.
    /// </summary>
    protected override IValidator<AddRegisteredPointFormViewModel> Validator()
    {
      return new RegisteredPointsValidator();
    }

    #region Fields

    private CommandBase _storePointCommand;
    private string _code;
    private IAnalysis3D _analysisNode;
    private string _pointNumber;
    private RegisteredMeasurement _measurement;
    private Point3D _measuredPoint = Point3D.Undefined;

    #endregion Fields
  }
}
