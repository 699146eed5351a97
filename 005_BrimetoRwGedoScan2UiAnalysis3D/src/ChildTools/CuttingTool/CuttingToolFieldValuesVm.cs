/*
 * Holds the box sizes and chainage that the cutting tool binds to the UI. The size setters ignore
 * changes of 0.00001 or less and write into the linked box only while validation reports no
 * errors. The validator requires each size to be greater than zero. UpdateBox and UpdateBoxSize
 * pull the sizes back from the box after it changes elsewhere.
 */
using System;
using FluentValidation;
using Brimeto.Rw.Core.Track;
using Brimeto.Rw.Wpf.Core.Localization;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.Wpf.SdeViewer.Objects.Interactive;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.CuttingTool;

public class CuttingToolFieldValuesVm : ValidatableViewModelBase<CuttingToolFieldValuesVm>
{
    private ResizableBox _box;
    private double _boxLength;
    private Station _chainage;
    private double _boxHeight;
    private double _boxWidth;
 
    public double BoxLength
    {
        get => _boxLength;
        set
        {
            if (Math.Abs(_boxLength - value) > 0.00001)
            {
                _boxLength = value;
                OnPropertyChanged();
                // A rejected value stays in the field but is not pushed to the box.
                if (_box != null && !HasErrors)
                {
                    _box.Length = _boxLength;
                }
            }
        }
    }

   
    public double BoxHeight
    {
        get => _boxHeight;
        set
        {
            if (Math.Abs(_boxHeight - value) > 0.00001)
            {
                _boxHeight = value;
                OnPropertyChanged();
                if (_box != null && !HasErrors)
                {
                    _box.Height = _boxHeight;
                }
            }
        }
    }
    
    public double BoxWidth
    {
        get => _boxWidth;
        set
        {
            if (Math.Abs(_boxWidth - value) > 0.00001)
            {
                _boxWidth = value;
                OnPropertyChanged();
                if (_box != null && !HasErrors)
                {
                    _box.Width = _boxWidth;
                }
            }
        }
    }
    /// <summary>
    /// Notifies on every assignment, even when the station is unchanged.
    /// </summary>
    public Station Chainage
    {
        get => _chainage;
        set
        {
            _chainage = value;
            OnPropertyChanged();
        }
    }

    /// <summary>
    /// A null box is allowed and zeroes all three sizes.
    /// </summary>
    public void UpdateBox(ResizableBox box)
    {
        _box = box;
        UpdateBoxSize();
    }

    public void UpdateBoxSize()
    {
        // Length and width skip their setters and so never write back to the box; all three
        // properties are notified together at the end.
        _boxLength = _box?.Length ?? 0;
        _boxWidth = _box?.Width ?? 0;
        BoxHeight = _box?.Height ?? 0;
        OnPropertyChanged(nameof(BoxLength));
        OnPropertyChanged(nameof(BoxWidth));
        OnPropertyChanged(nameof(BoxHeight));
    }

    protected override IValidator<CuttingToolFieldValuesVm> Validator()
    {
        return new CuttingToolValidator();
    }
}

/// <summary>
/// A size of zero or less fails with the same localized message for each dimension.
/// </summary>
internal class CuttingToolValidator : AbstractValidator<CuttingToolFieldValuesVm>
{
    public CuttingToolValidator()
    {
        RuleFor(vm => vm.BoxHeight).GreaterThan(0).WithMessage(Localizer.Get("CuttingTool/ValueToSmall"));
        RuleFor(vm => vm.BoxWidth).GreaterThan(0).WithMessage(Localizer.Get("CuttingTool/ValueToSmall"));
        RuleFor(vm => vm.BoxLength).GreaterThan(0).WithMessage(Localizer.Get("CuttingTool/ValueToSmall"));
    }
}
