/*
 * Exposes the general settings to the dialog as bindable properties that read and write
 * AppSettings.Default directly, raising change notifications, and hands the dialog its validator.
 * Writes take effect at once, including invalid values; validation only decides whether the dialog
 * may close. Some setters keep related settings consistent: the CSV separator setters never leave
 * the column and decimal separators equal, and the station-difference value drives a local
 * override flag that is not kept in the settings.
 */
using System.Globalization;
using System.Linq;
using FluentValidation;
using Brimeto.Rw.GedoScan2.Core;
using Brimeto.Rw.GedoScan2.Ui.Core;
using Brimeto.Rw.Wpf.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.App.Windows;

public class GeneralSettingsViewModel : ValidatableViewModelBase<GeneralSettingsViewModel>
{
    /// <summary>
    /// Value restored when the override is switched off; the override flag is derived by comparing
    /// against it with a 0.1 tolerance.
    /// </summary>
    internal const double ImsPointSelectionCalibCheckMaxStationDifferenceDefault = 1;

    /// <summary>
    /// Held only in this instance; the constructor sets it from the stored value, so it starts
    /// false unless that value differs from the default.
    /// </summary>
    private bool _imsPointSelectionCalibCheckMaxStationDifferenceOverride;

    /// <summary>
    /// Choices offered when system separators are off; index 0 is the fallback for a separator
    /// outside the list.
    /// </summary>
    public string[] AvailableColumnSeparators { get; } = { ";", ",", "\t" };

    public string[] AvailableDecimalSeparators { get; } = { ".", "," };

    public GeneralSettingsViewModel()
    {
        UpdateCalibCheckOverrideProperty();
    }

    /// <summary>
    /// Like most numeric settings here, this setter writes and notifies even when the value has not
    /// changed.
    /// </summary>
    public double TwistBase
    {
        get => AppSettings.Default.TwistBase;
        set
        {
            AppSettings.Default.TwistBase = value;
            OnPropertyChanged(nameof(TwistBase));
        }
    }

    public double ExportStepSize
    {
        get => AppSettings.Default.ExportStepSize;
        set
        {
            AppSettings.Default.ExportStepSize = value;
            OnPropertyChanged(nameof(ExportStepSize));
        }
    }

    public bool ExportRoundToNextMultiple
    {
        get => AppSettings.Default.ExportRoundToNextMultiple;
        set
        {
            if (AppSettings.Default.ExportRoundToNextMultiple != value)
            {
                AppSettings.Default.ExportRoundToNextMultiple = value;
                OnPropertyChanged(nameof(ExportRoundToNextMultiple));
            }
        }
    }

    public bool ExportCsvUseSystemSeparators
    {
        get => AppSettings.Default.ExportCsvSeparatorsFromSystem;
        set
        {
            if (AppSettings.Default.ExportCsvSeparatorsFromSystem == value)
            {
                return;
            }

            AppSettings.Default.ExportCsvSeparatorsFromSystem = value;
            OnPropertyChanged(nameof(ExportCsvUseSystemSeparators));
            // Switching off keeps the current separators if they are listed; a culture-derived
            // separator that is not listed is replaced by the first listed entry.
            if (!value)
            {
                if (!AvailableColumnSeparators.Contains(ExportCsvColumnSeparator))
                {
                    ExportCsvColumnSeparator = AvailableColumnSeparators[0];
                }

                if (!AvailableDecimalSeparators.Contains(ExportCsvDecimalSeparator))
                {
                    ExportCsvDecimalSeparator = AvailableDecimalSeparators[0];
                }

                return;
            }

            // Switching on copies the installed UI culture's list and decimal separators, e.g. ";"
            // and "," for German or "," and "." for US English; each assignment goes through the
            // setters below.
            var culture = CultureInfo.InstalledUICulture;
            ExportCsvColumnSeparator = culture.TextInfo.ListSeparator;
            ExportCsvDecimalSeparator = culture.NumberFormat.NumberDecimalSeparator;
        }
    }

    public string ExportCsvColumnSeparator
    {
        get => AppSettings.Default.ExportCsvColumnSeparator;
        set
        {
            if (AppSettings.Default.ExportCsvColumnSeparator == value)
            {
                return;
            }

            AppSettings.Default.ExportCsvColumnSeparator = value;
            OnPropertyChanged(nameof(ExportCsvColumnSeparator));
            // A clash moves the decimal separator to the first listed one that differs, e.g.
            // choosing "," while the decimal separator is "," switches it to "."; that list holds
            // two distinct entries, so First always finds one and the nested setter sees no clash,
            // ending the chain.
            if (ExportCsvDecimalSeparator == value)
            {
                ExportCsvDecimalSeparator = AvailableDecimalSeparators.First(f => f != value);
            }
        }
    }

    public string ExportCsvDecimalSeparator
    {
        get => AppSettings.Default.ExportCsvDecimalSeparator;
        set
        {
            if (AppSettings.Default.ExportCsvDecimalSeparator == value)
            {
                return;
            }

            AppSettings.Default.ExportCsvDecimalSeparator = value;
            OnPropertyChanged(nameof(ExportCsvDecimalSeparator));
            // Mirror of the column-separator rule: choosing "," as decimal separator while the
            // column separator is "," moves the column separator to ";".
            if (ExportCsvColumnSeparator == value)
            {
                ExportCsvColumnSeparator = AvailableColumnSeparators.First(f => f != value);
            }
        }
    }

    public double TrackMergeMaxDqDh
    {
        get => AppSettings.Default.TrackMergeMaxDqDh;
        set
        {
            AppSettings.Default.TrackMergeMaxDqDh = value;
            OnPropertyChanged(nameof(TrackMergeMaxDqDh));
        }
    }

    public double TrackMergeMaxGap
    {
        get => AppSettings.Default.TrackMergeMaxGap;
        set
        {
            AppSettings.Default.TrackMergeMaxGap = value;
            OnPropertyChanged(nameof(TrackMergeMaxGap));
        }
    }

    public double TrackMergeMaxOverlap
    {
        get => AppSettings.Default.TrackMergeMaxOverlap;
        set
        {
            AppSettings.Default.TrackMergeMaxOverlap = value;
            OnPropertyChanged(nameof(TrackMergeMaxOverlap));
        }
    }

    public double TrackMergeOverlapMaxDeltaTangentAngle
    {
        get => AppSettings.Default.TrackMergeOverlapMaxDeltaTangentAngle;
        set
        {
            AppSettings.Default.TrackMergeOverlapMaxDeltaTangentAngle = value;
            OnPropertyChanged(nameof(TrackMergeOverlapMaxDeltaTangentAngle));
        }
    }

    public double TrackMergeGapMaxDeltaTangentAnglePerMeter
    {
        get => AppSettings.Default.TrackMergeGapMaxDeltaTangentAnglePerMeter;
        set
        {
            AppSettings.Default.TrackMergeGapMaxDeltaTangentAnglePerMeter = value;
            OnPropertyChanged(nameof(TrackMergeGapMaxDeltaTangentAnglePerMeter));
        }
    }

    public double ImsTrackPointMinDistance
    {
        get => AppSettings.Default.TrackMinDistanceIms;
        set
        {
            AppSettings.Default.TrackMinDistanceIms = value;
            OnPropertyChanged(nameof(ImsTrackPointMinDistance));
        }
    }

    /// <summary>
    /// Switching it off restores the default value; switching it on leaves the value alone.
    /// </summary>
    public bool ImsPointSelectionCalibCheckMaxStationDifferenceOverride
    {
        get => _imsPointSelectionCalibCheckMaxStationDifferenceOverride;
        set
        {
            if (value == _imsPointSelectionCalibCheckMaxStationDifferenceOverride)
            {
                return;
            }

            _imsPointSelectionCalibCheckMaxStationDifferenceOverride = value;
            OnPropertyChanged(nameof(ImsPointSelectionCalibCheckMaxStationDifferenceOverride));
            if (!value)
            {
                // Setting the default through the property re-runs
                // UpdateCalibCheckOverrideProperty, which sees zero difference and leaves the flag
                // off.
                ImsPointSelectionCalibCheckMaxStationDifference = ImsPointSelectionCalibCheckMaxStationDifferenceDefault;
            }
        }
    }

    public double ImsPointSelectionCalibCheckMaxStationDifference
    {
        get => AppSettings.Default.ImsPointSelectionCalibCheckMaxStationDifference;
        set
        {
            AppSettings.Default.ImsPointSelectionCalibCheckMaxStationDifference = value;
            OnPropertyChanged(nameof(ImsPointSelectionCalibCheckMaxStationDifference));
            // A value more than 0.1 from the default turns the override on; nothing here turns it
            // off again.
            UpdateCalibCheckOverrideProperty();
        }
    }

    /// <summary>
    /// Only ever sets the flag to true: e.g. 2 gives a difference of 1 &gt; 0.1 and enables it,
    /// while 1.05 gives 0.05 and leaves it as is.
    /// </summary>
    private void UpdateCalibCheckOverrideProperty()
    {
        if (System.Math.Abs(ImsPointSelectionCalibCheckMaxStationDifference - ImsPointSelectionCalibCheckMaxStationDifferenceDefault) > 0.1)
        {
            ImsPointSelectionCalibCheckMaxStationDifferenceOverride = true;
        }
    }

    public double VectorizationFactor
    {
        get => AppSettings.Default.VectorizationFactor;
        set
        {
            AppSettings.Default.VectorizationFactor = value;
            OnPropertyChanged(nameof(VectorizationFactor));
        }
    }

    public double VectorizationMaxDistance
    {
        get => AppSettings.Default.VectorizationMaxDistance;
        set
        {
            AppSettings.Default.VectorizationMaxDistance = value;
            OnPropertyChanged(nameof(VectorizationMaxDistance));
        }
    }

    public double VectorizationAngularResolution
    {
        get => AppSettings.Default.VectorizationAngularResolution;
        set
        {
            AppSettings.Default.VectorizationAngularResolution = value;
            OnPropertyChanged(nameof(VectorizationAngularResolution));
        }
    }

    public double VectorizationPolyLineSeparationDistance
    {
        get => AppSettings.Default.VectorizationPolyLineSeparationDistance;
        set
        {
            AppSettings.Default.VectorizationPolyLineSeparationDistance = value;
            OnPropertyChanged(nameof(VectorizationPolyLineSeparationDistance));
        }
    }

    /// <summary>
    /// No validation rule covers this or the other Vectorization settings except
    /// VectorizationFactor.
    /// </summary>
    public VectorizationAlgorithm VectorizationAlgorithm
    {
        get => AppSettings.Default.VectorizationAlgorithm;
        set
        {
            AppSettings.Default.VectorizationAlgorithm = value;
            OnPropertyChanged(nameof(VectorizationAlgorithm));
        }
    }

    public double VectorizationStraightPolyLineThreshold
    {
        get => AppSettings.Default.VectorizationStraightPolyLineThreshold;
        set
        {
            AppSettings.Default.VectorizationStraightPolyLineThreshold = value;
            OnPropertyChanged(nameof(VectorizationStraightPolyLineThreshold));
        }
    }

    public bool DontShowPolyLineDeleteQuestion
    {
        get => AppSettings.Default.DontShowPolyLineDeleteQuestion;
        set
        {
            AppSettings.Default.DontShowPolyLineDeleteQuestion = value;
            OnPropertyChanged(nameof(DontShowPolyLineDeleteQuestion));
        }
    }

    /// <summary>
    /// Supplies a new GeneralSettingsValidator on each call, so its unit factors reflect
    /// UnitsManager at that call.
    /// </summary>
    protected override IValidator<GeneralSettingsViewModel> Validator()
    {
        return new GeneralSettingsValidator();
    }
}
