/*
 * Holds the chainage interval and point spacing that the user edits, while the analysis view model
 * sets the permitted range. Every edit re-raises the add command's CanExecute, which allows adding
 * only while OverheadLineIntervalValidator reports no errors. Running the command only raises
 * AddInterval, and the owner builds the points.
 */
using System;
using FluentValidation;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.OverheadLineTool.OverheadLineAnalysis;

public class OverheadLineIntervalViewModel : ValidatableViewModelBase<OverheadLineIntervalViewModel>
{
    private double _startChainage;
    private double _stopChainage;
    private double _pointsDistance;
    private CommandBase _addIntervalCommand;
    private double _minChainage;
    private double _maxChainage;

    public OverheadLineIntervalViewModel()
    {
        // Spacing starts at 1 so the positive-spacing rule passes before the user edits it.
        PointsDistance = 1;
    }

    public double StartChainage
    {
        get => _startChainage;
        set
        {
            // Changes of 1e-6 or less are ignored, so near-equal values raise no notifications.
            if (Math.Abs(_startChainage - value) > 1e-6)
            {
                _startChainage = value;
                OnPropertyChanged(nameof(StartChainage));
                // Start and stop are checked against each other, so the other field's error state
                // may change too.
                OnPropertyChanged(nameof(StopChainage));
                AddIntervalCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public double StopChainage
    {
        get => _stopChainage;
        set
        {
            if (Math.Abs(_stopChainage - value) > 1e-6)
            {
                _stopChainage = value;
                OnPropertyChanged(nameof(StopChainage));
                // Re-notifies start because its rules compare it with stop.
                OnPropertyChanged(nameof(StartChainage));
                AddIntervalCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public double PointsDistance
    {
        get => _pointsDistance;
        set
        {
            if (Math.Abs(_pointsDistance - value) > 1e-6)
            {
                _pointsDistance = value;
                OnPropertyChanged(nameof(PointsDistance));
                AddIntervalCommand.RaiseCanExecuteChanged();
            }
        }
    }

    public double MinChainage
    {
        get => _minChainage;
        internal set
        {
            if (Math.Abs(value - _minChainage) > 1e-6)
            {
                _minChainage = value;
                OnPropertyChanged(nameof(MinChainage));
                OnPropertyChanged(nameof(StartChainage));
            }

            // Runs even when the minimum is unchanged, so setting the range always resets start to
            // 0.1 inside it; for example, Min 1180.0 gives Start 1180.1.
            StartChainage = value + 0.1;
        }
    }

    public double MaxChainage
    {
        get => _maxChainage;
        internal set
        {
            if (Math.Abs(value - _maxChainage) > 1e-6)
            {
                _maxChainage = value;
                OnPropertyChanged(nameof(MaxChainage));
                OnPropertyChanged(nameof(StopChainage));
            }

            // Likewise resets stop to 0.1 inside the maximum; for example, Max 1250.0 gives Stop
            // 1249.9.
            StopChainage = value - 0.1;
        }
    }

    /// <summary>
    /// The empty default handler lets Invoke run with no subscribers.
    /// </summary>
    public event EventHandler AddInterval = delegate { };

    public CommandBase AddIntervalCommand =>
        _addIntervalCommand ?? (_addIntervalCommand = new DelegateCommand(AddIntervalExecute, AddIntervalCanExecute, nameof(AddIntervalCommand)));

    private bool AddIntervalCanExecute(object parameter)
    {
        // HasErrors reflects the validator rules, so adding is blocked while any interval field is
        // invalid.
        return !HasErrors;
    }

    private void AddIntervalExecute(object parameter)
    {
        AddInterval.Invoke(this, null);
    }

    protected override IValidator<OverheadLineIntervalViewModel> Validator()
    {
        return new OverheadLineIntervalValidator();
    }
}
