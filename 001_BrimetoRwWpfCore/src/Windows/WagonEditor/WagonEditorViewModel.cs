/*
 * Edits one wagon of a train, which may follow a previous wagon. The constructor lists the wagon
 * base types allowed after that previous wagon, always keeping the edited wagon's own type, and
 * selects one. Selecting a type copies its bogie types and fills in any length or offset that is
 * still zero or negative from that type's template wagon. Every setter raises change notification
 * for itself and for Wagon, which builds a new Wagon from the current fields on every read. OK is
 * allowed only while validation reports no errors.
 */
using FluentValidation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Brimeto.Rw.Core.ClearanceProfiles.Dynamic.Composition.Model;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.Wpf.Core.Windows.WagonEditor
{
    public class WagonEditorViewModel : ValidatableViewModelBase<WagonEditorViewModel>
    {
        /// <summary>
        /// Created on the first read of OkCommand and reused after that.
        /// </summary>
        private CommandBase _okCommand;

        private WagonBaseTypeModel _selectedWagonType;
        /// <summary>
        /// All numeric fields start at 0. OnSelectedWagonTypeChanged treats zero or a negative
        /// value as "not entered yet" and replaces it with the template value.
        /// </summary>
        private double _length;
        private WagonEditorBogieType _rearBogieType;
        private double _rearOffset;
        private double _rearBogieRearAxleOffset;
        private double _rearBogieFrontAxleOffset;
        private WagonEditorBogieType _frontBogieType;
        private double _frontOffset;
        private double _frontBogieRearAxleOffset;
        private double _frontBogieFrontAxleOffset;

        /// <summary>
        /// A null previousWagon means this wagon starts the train. A non-null editWagon means an
        /// existing wagon is being edited, and its type must appear among the available types.
        /// </summary>
        public WagonEditorViewModel(Wagon previousWagon = null, Wagon editWagon = null)
        {
            PreviousWagon = previousWagon;
            // Set once here. It can only be true when previousWagon is not null, and Wagon relies
            // on that when it reads PreviousWagon.FrontBogie.
            IsRearBogieSharedReference = previousWagon != null && previousWagon.FrontIsSharedJacobsBogie;

            AvailableWagonTypes = GetValidWagonTypes(previousWagon, editWagon).ToArray();

            // Nothing may follow the previous wagon, so there is no type to select.
            if (AvailableWagonTypes.Length == 0)
            {
                throw new InvalidOperationException("cannot add any wagon, prev=" + previousWagon?.GetBaseType());
            }

            if (editWagon == null)
            {
                // Assigning through the setter, not the field, so the template defaults are
                // applied at once.
                SelectedWagonType = AvailableWagonTypes[0];
            }
            else
            {
                var type = editWagon.GetBaseType();
                // Matched by Type. A miss throws here instead of leaving the selection null.
                SelectedWagonType = AvailableWagonTypes.FirstOrDefault(f => f.Type == type);
                if (SelectedWagonType == null)
                {
                    throw new ArgumentException(
                        $"given edit wagon {type} is not a valid successor for {previousWagon?.GetBaseType().ToString() ?? "null"}");
                }
            }
        }

        /// <summary>
        /// Lazy iterator over the enum in declaration order, turned into an array in the
        /// constructor. The edited wagon's own type is always yielded, with editWagon as its model
        /// source, even where TryGetValidSuccessor would reject it. Every other type is included
        /// only when TryGetValidSuccessor accepts it after previousWagon.
        /// </summary>
        private static IEnumerable<WagonBaseTypeModel> GetValidWagonTypes(Wagon previousWagon, Wagon editWagon)
        {
            var editType = editWagon?.GetBaseType();

            foreach (WagonBaseType wagonType in Enum.GetValues(typeof(WagonBaseType)))
            {
                if (editType.HasValue && editType.Value == wagonType)
                {
                    yield return new WagonBaseTypeModel(wagonType, editWagon);
                }
                else if (WagonBaseTypeModel.TryGetValidSuccessor(previousWagon, wagonType, out var model))
                {
                    yield return model;
                }
            }
        }

        public Wagon PreviousWagon { get; }

        /// <summary>
        /// Built again on every read, so each binding gets a new object. Example: rear Standard and
        /// front JacobsBogie give a new rear Bogie and a null front bogie. Any exception while
        /// building is caught and turned into null.
        /// </summary>
        public Wagon Wagon
        {
            get
            {
                try
                {
                    // A shared rear bogie reuses the previous wagon's FrontBogie object itself. A
                    // JacobsBogie end has no bogie of its own, so it is null.
                    var rearBogie = IsRearBogieSharedReference ? PreviousWagon.FrontBogie :
                        RearBogieType == WagonEditorBogieType.JacobsBogie ? null :
                        new Bogie(RearBogieRearAxleOffset, RearBogieFrontAxleOffset);

                    var frontBogie =
                        FrontBogieType == WagonEditorBogieType.JacobsBogie ? null :
                        new Bogie(FrontBogieRearAxleOffset, FrontBogieFrontAxleOffset);

                    // Both ends without a bogie of their own cannot form a wagon.
                    if (rearBogie == null && frontBogie == null)
                    {
                        return null;
                    }

                    // RearOffset and FrontOffset are read through their getters, which give 0 for
                    // any end that is not Standard.
                    return new Wagon(
                        Length,
                        rearBogie,
                        RearOffset,
                        frontBogie,
                        FrontOffset);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        public WagonBaseTypeModel[] AvailableWagonTypes { get; }

        public WagonBaseTypeModel SelectedWagonType
        {
            get => _selectedWagonType;
            // There is no equality check, so assigning the same type again applies the defaults
            // again. Null clears the selection and leaves the fields as they are.
            set
            {
                _selectedWagonType = value;
                OnPropertyChanged();
                if (value == null)
                {
                    return;
                }

                OnSelectedWagonTypeChanged(value);
            }
        }

        /// <summary>
        /// The bogie types always follow the chosen type. A numeric value is only replaced while it
        /// is zero or negative, so a Length of 18.5 that was entered survives a change of type,
        /// while a Length of 0 takes wag.Length.
        /// </summary>
        private void OnSelectedWagonTypeChanged(WagonBaseTypeModel t)
        {
            var wag = t.Wagon;

            if (Length <= 0)
            {
                Length = wag.Length;
            }

            // This is set before the offset check so that the RearOffset getter below sees the new
            // type. For any non-Standard type the getter gives 0, so the template offset is always
            // written, and only a Standard end keeps an offset that was entered earlier.
            RearBogieType = t.RearBogieType;

            if (t.RearBogieType == WagonEditorBogieType.JacobsBogie || RearOffset <= 0)
            {
                RearOffset = wag.RearOffset;
            }

            // Axle offsets are only copied when the template has its own bogie at that end.
            if (wag.RearBogie != null)
            {
                if (RearBogieRearAxleOffset <= 0)
                {
                    RearBogieRearAxleOffset = wag.RearBogie.RearAxleOffset;
                }

                if (RearBogieFrontAxleOffset <= 0)
                {
                    RearBogieFrontAxleOffset = wag.RearBogie.FrontAxleOffset;
                }
            }

            // Same order and the same rules as for the rear end.
            FrontBogieType = t.FrontBogieType;
            if (t.FrontBogieType == WagonEditorBogieType.JacobsBogie || FrontOffset <= 0)
            {
                FrontOffset = wag.FrontOffset;
            }

            if (wag.FrontBogie != null)
            {
                if (FrontBogieRearAxleOffset <= 0)
                {
                    FrontBogieRearAxleOffset = wag.FrontBogie.RearAxleOffset;
                }

                if (FrontBogieFrontAxleOffset <= 0)
                {
                    FrontBogieFrontAxleOffset = wag.FrontBogie.FrontAxleOffset;
                }
            }
        }

        public WagonEditorBogieType RearBogieType
        {
            get => _rearBogieType;
            set
            {
                // The equality check keeps the dependent notifications from firing when nothing
                // changed.
                if (_rearBogieType != value)
                {
                    _rearBogieType = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsRearBogieEditable));
                    OnPropertyChanged(nameof(IsRearOffsetEditable));
                    OnPropertyChanged(nameof(Wagon));
                }
            }
        }

        /// <summary>
        /// The rear bogie can only be edited when it belongs to this wagon: it is not Jacobs and
        /// not shared with the previous wagon.
        /// </summary>
        public bool IsRearBogieEditable => RearBogieType != WagonEditorBogieType.JacobsBogie && !IsRearBogieSharedReference;

        public bool IsRearBogieSharedReference { get; }

        /// <summary>
        /// Matches the RearOffset getter, which shows 0 for any end that is not Standard.
        /// </summary>
        public bool IsRearOffsetEditable => RearBogieType == WagonEditorBogieType.Standard;

        public WagonEditorBogieType FrontBogieType
        {
            get => _frontBogieType;
            set
            {
                if (_frontBogieType != value)
                {
                    _frontBogieType = value;
                    OnPropertyChanged();
                    OnPropertyChanged(nameof(IsFrontBogieEditable));
                    OnPropertyChanged(nameof(IsFrontOffsetEditable));
                    OnPropertyChanged(nameof(Wagon));
                }
            }
        }

        /// <summary>
        /// The front end has no shared-reference case, because sharing is only taken from the
        /// previous wagon.
        /// </summary>
        public bool IsFrontBogieEditable => FrontBogieType != WagonEditorBogieType.JacobsBogie;

        public bool IsFrontOffsetEditable => FrontBogieType == WagonEditorBogieType.Standard;

        public double Length
        {
            get => _length;
            set
            {
                _length = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Wagon));
            }
        }

        public double RearOffset
        {
            // The stored value is kept while the end is not Standard. Changing RearBogieType
            // directly back to Standard shows the old value again.
            get => RearBogieType == WagonEditorBogieType.Standard ? _rearOffset : 0;
            set
            {
                _rearOffset = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Wagon));
            }
        }

        public double RearBogieRearAxleOffset
        {
            get => _rearBogieRearAxleOffset;
            set
            {
                _rearBogieRearAxleOffset = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Wagon));
            }
        }

        public double RearBogieFrontAxleOffset
        {
            get => _rearBogieFrontAxleOffset;
            set
            {
                _rearBogieFrontAxleOffset = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Wagon));
            }
        }

        public double FrontOffset
        {
            get => FrontBogieType == WagonEditorBogieType.Standard ? _frontOffset : 0;
            set
            {
                _frontOffset = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Wagon));
            }
        }

        public double FrontBogieRearAxleOffset
        {
            get => _frontBogieRearAxleOffset;
            set
            {
                _frontBogieRearAxleOffset = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Wagon));
            }
        }

        public double FrontBogieFrontAxleOffset
        {
            get => _frontBogieFrontAxleOffset;
            set
            {
                _frontBogieFrontAxleOffset = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(Wagon));
            }
        }

        public CommandBase OkCommand
        {
            get
            {
                // CanExecute is tied to this view model's validation errors through
                // ListenOnValidationErrors.
                return _okCommand ?? (_okCommand = new DelegateCommand(OkExecute, OkCanExecute, "OkCommand").ListenOnValidationErrors(this));
            }
        }

        private bool OkCanExecute(object parameter)
        {
            return !HasErrors;
        }

        /// <summary>
        /// The parameter must be the dialog Window, or the cast throws. In WPF, setting
        /// DialogResult closes a window opened with ShowDialog and throws for a window that was not
        /// opened that way.
        /// </summary>
        private void OkExecute(object parameter)
        {
            ((Window)parameter).DialogResult = true;
        }

        /// <summary>
        /// A new validator instance is returned on each call.
        /// </summary>
        protected override IValidator<WagonEditorViewModel> Validator()
        {
            return new WagonEditorValidator();
        }
    }
}
