/*
 * View model behind the complete-track import dialog. On load it shows an open-file picker at once
 * and then validates every field. Gauge and cant live in fields, while the smoothing flag and
 * minimum distance read and write WpfCoreSettings.Default directly, so they carry over between
 * dialogs. Validation comes from ImportOfficeCompleteTrackValidator through the base class, and
 * every change in the error set re-queries OkCommand, which only controls whether OK is enabled.
 */
using System.IO;
using Microsoft.Win32;
using Brimeto.Rw.Core.Units;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using FluentValidation;
using System.Windows;

namespace Brimeto.Rw.Wpf.Core.Windows.ImportOfficeCompleteTrack;

public class ImportOfficeCompleteTrackViewModel : ValidatableViewModelBase<ImportOfficeCompleteTrackViewModel>
{
    private string _filename;
    private DelegateCommand _openCompleteTrackCommand;
    private DelegateCommand _okCommand;
    /// <summary>
    /// These defaults put gauge (1.435) below cant (1.5), so the validator's ordering rule holds
    /// from the start.
    /// </summary>
    private double _referenceGauge = 1.435;
    private double _baseCant = 1.5;
    /// <summary>
    /// Read from settings once at construction; the setter changes only this instance.
    /// </summary>
    private DistanceUnitSystem _unitSystem = WpfCoreSettings.Default.DistanceUnitSystem;

    public ImportOfficeCompleteTrackViewModel()
    {
        ErrorsChanged += (o, args) =>
        {
            // The sole purpose of subscribing to the validation change event is to 
            // indicate to the command to recheck its state.
            this.OkCommand.RaiseCanExecuteChanged();
        };
    }

    public string Filename
    {
        get => _filename;
        set
        {
            if (_filename != value)
            {
                _filename = value;
                OnPropertyChanged(nameof(Filename));
            }
        }
    }

    public DistanceUnitSystem UnitSystem
    {
        get => _unitSystem;
        set
        {
            if (value != _unitSystem)
            {
                _unitSystem = value;
                OnPropertyChanged(nameof(UnitSystem));
            }
        }
    }

    public double ReferenceGauge
    {
        get => _referenceGauge;
        set
        {
            // The validator compares gauge and cant with each other, so a change to either one
            // also announces the other.
            _referenceGauge = value;
            OnPropertyChanged(nameof(ReferenceGauge));
            OnPropertyChanged(nameof(BaseCant));
        }
    }

    public double BaseCant
    {
        get => _baseCant;
        set
        {
            _baseCant = value;
            OnPropertyChanged(nameof(BaseCant));
            OnPropertyChanged(nameof(ReferenceGauge));
        }
    }

    public bool SmoothDataPoints
    {
        get => WpfCoreSettings.Default.CompleteTrackSmoothMeasuredCoordinates;
        set
        {
            if (WpfCoreSettings.Default.CompleteTrackSmoothMeasuredCoordinates != value)
            {
                WpfCoreSettings.Default.CompleteTrackSmoothMeasuredCoordinates = value;
                OnPropertyChanged(nameof(SmoothDataPoints));
            }
        }
    }

    public double MinDistance
    {
        get => WpfCoreSettings.Default.CompleteTrackFilterMinDistanceValue;
        set
        {
            // Written straight to the shared settings with no equality check, so every edit raises
            // a notification.
            WpfCoreSettings.Default.CompleteTrackFilterMinDistanceValue = value;
            OnPropertyChanged(nameof(MinDistance));
        }
    }

    public override void OnLoaded(object sender)
    {
        // Opening the picker before validating means the first validation already sees the chosen
        // file, or the unchanged name if the picker was cancelled.
        OpenCompleteTrackExecute(null);
        ValidateAll();
    }

    public DelegateCommand OpenCompleteTrackCommand =>
           _openCompleteTrackCommand
           ?? (_openCompleteTrackCommand = new DelegateCommand(OpenCompleteTrackExecute, nameof(OpenCompleteTrackCommand)));

    private void OpenCompleteTrackExecute(object? parameter)
    {
        var fileDialog = new OpenFileDialog
        {
            Title = "Select Complete Track File",
            CheckFileExists = true,
            Filter = "GEDO Office Complete Track|*.csv"
        };

        // Parents the picker on the most recently created import dialog, or on the main window
        // when there is none.
        var owner = ImportOfficeCompleteTrackDialog.Instance ?? Application.Current.MainWindow;
        if (fileDialog.ShowDialog(owner) == true)
        {
            Filename = fileDialog.FileName;
        }
    }

    /// <summary>
    /// The execute action is empty; the dialog's Click handler sets the result, and the command
    /// only decides whether OK is enabled.
    /// </summary>
    public DelegateCommand OkCommand =>
        _okCommand
        ?? (_okCommand = new DelegateCommand(param => { }, OkCanExecute, nameof(OkCommand)));

    /// <summary>
    /// File.Exists returns false for a null or empty name, so OK stays disabled until a file is
    /// picked, as well as while any validation error remains.
    /// </summary>
    private bool OkCanExecute(object? parameter)
        => File.Exists(Filename) && !HasErrors;
    protected override IValidator<ImportOfficeCompleteTrackViewModel> Validator()
    {
        return new ImportOfficeCompleteTrackValidator();
    }
}
