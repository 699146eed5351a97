/*
 * Holds editable copies of one point's number and feature code and writes them back to the point
 * only when WriteChanges is called. The code choices start as the distinct non-empty codes in the
 * full list and grow as new codes are set. The validator keeps a changed number non-empty and
 * unused by any point in the list and by the new number of any other row of the dialog.
 */
namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.UserControls.RegisteredPointList.EditPointsDialog
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using FluentValidation;
    using GedoScan2.Ui.Core.Analysis3D;
    using Wpf.Core.Commands;
    using Wpf.Core.ViewModels;

    public class PointEditViewModel : ValidatableViewModelBase<PointEditViewModel>
    {
        private string _pointNumber;
        private string _featureCode;
        private CommandBase _applyToAllCommand;
        private readonly Action<string> _applyToallAction;

        public RegisteredPoint Point { get; }

        public string PointNumber
        {
            get => _pointNumber;
            set
            {
                if (_pointNumber != value)
                {
                    _pointNumber = value;
                    OnPropertyChanged(nameof(PointNumber));
                }
            }
        }

        public string FeatureCode
        {
            get => _featureCode;
            set
            {
                if (_featureCode != value)
                {
                    _featureCode = value;
                    // A new non-empty code joins this row's choices, so a value that was typed in
                    // or applied from another row stays available as an option.
                    if (!string.IsNullOrEmpty(value) && !FeatureCodes.Contains(value))
                    {
                        FeatureCodes.Add(value);
                    }

                    OnPropertyChanged(nameof(FeatureCode));
                }
            }
        }

        public IList<RegisteredPoint> PointList { get; }

        /// <summary>
        /// The dialog's rows, this one included; null for a row edited on its own.
        /// </summary>
        public IEnumerable<PointEditViewModel> Rows { get; set; }

        /// <summary>
        /// Compares the edited values, before trimming, with the point's current ones.
        /// </summary>
        public bool HasChanges => PointNumber != Point.PointNumber || FeatureCode != Point.Code;

        public ObservableCollection<string> FeatureCodes { get; }

        public PointEditViewModel(RegisteredPoint point, IList<RegisteredPoint> pointsList, Action<string> applyToAllAction)
        {
            // The point's code must be empty or carried by some point in the list; otherwise
            // construction fails.
            if (!string.IsNullOrEmpty(point.Code) && pointsList.All(p => p.Code != point.Code))
            {
                throw new InvalidOperationException($"Cannot find point code {point.Code} in given feature code list.");
            }
            FeatureCodes = new ObservableCollection<string>(pointsList.Where(p => !string.IsNullOrEmpty(p.Code)).Select(p => p.Code).Distinct());
            PointNumber = point.PointNumber;
            FeatureCode = point.Code;
            Point = point;
            PointList = pointsList;
            _applyToallAction = applyToAllAction;
        }

        public void WriteChanges()
        {
            // Writes only the values that differ, trimming surrounding whitespace on the way.
            if (PointNumber != Point.PointNumber)
            {
                Point.PointNumber = PointNumber.Trim();
            }

            if (FeatureCode != Point.Code)
            {
                Point.Code = FeatureCode.Trim();
            }
        }

        public CommandBase ApplyToAllCommand => _applyToAllCommand ?? (_applyToAllCommand = new DelegateCommand(ApplyToAllExecute, nameof(ApplyToAllCommand)));

        private void ApplyToAllExecute(object parameter)
        {
            _applyToallAction.Invoke(FeatureCode);
        }

        protected override IValidator<PointEditViewModel> Validator() => new PointsEditValidator();
    }

    public class PointsEditValidator : AbstractValidator<PointEditViewModel>
    {
        public PointsEditValidator()
        {
            // The rule runs only for a changed number. PointList is checked first, so Point is not
            // read while it is unset. Example: with numbers 1 and 2 in the list, changing 1 to 2
            // fails with the in-use message, and changing it back to 1 skips the rule. Two rows
            // given the same new number both fail.
            When(vm => vm.PointList != null && vm.Point.PointNumber != vm.PointNumber, () =>
            {
                RuleFor(vm => vm.PointNumber).NotEmpty().Must((s, k) => s.PointList.All(p => p == s.Point || p.PointNumber != k?.Trim())
                    && (s.Rows ?? []).All(r => r == s || r.PointNumber?.Trim() != k?.Trim())).WithMessage("The value is already in use.");
            });
        }
    }
}
