/*
 * Holds the detector settings that the settings panel binds to, and validates them with
 * TrackDetectorSettingsValidator. Changes to rail geometry, inclination, visible rail part, gauge
 * or cant raise DetectionInvalidated. Step size and automation settings only notify bindings.
 * Gauge and cant are read from and written to WpfCoreSettings.Default, not kept in this object.
 * The rail geometry list is refilled when a project loads and emptied when it closes.
 */
using System.Collections.ObjectModel;
using FluentValidation;
using Brimeto.Rw.GedoScan2.Core.RailDetection;
using Brimeto.Rw.GedoScan2.IO.Project;
using Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Commands;
using Brimeto.Rw.GedoScan2.Ui.Core.Analysis3D;
using Brimeto.Rw.Wpf.Core;
using Brimeto.Rw.Core.PatternMatching.Objects;
using Brimeto.Rw.Wpf.Core.Commands;
using Brimeto.Rw.Wpf.Core.ViewModels;
using Brimeto.Rw.GedoScan2.Ui.Core.ViewModels;

namespace Brimeto.Rw.GedoScan2.Ui.Analysis3D.ChildTools.TrackDetector.Settings;

public class TrackDetectorSettingsViewModel :
    ValidatableViewModelBase<TrackDetectorSettingsViewModel>,
    ITrackDetectorSettings
{
    /// <summary>
    /// Raised after a change that affects detection results. StepSize, AutomaticDetection,
    /// AutomationThresholdPercent and IsExpanded do not raise it.
    /// </summary>
    public event EventHandler<EventArgs>? DetectionInvalidated;

    public RailGeometry? RailGeometry
    {
        get;
        set
        {
            // Setting the same instance again is ignored, so no invalidation is raised.
            if (ReferenceEquals(field, value))
            {
                return;
            }
            
            // The chosen geometry object is changed in place so its inclination matches the
            // current ratio before it becomes active.
            if (value != null)
            {
                value.RailInclination = RailInclinationRatio;
            }
            field = value;
            OnPropertyChanged();
            DetectionInvalidated?.Invoke(this, EventArgs.Empty);
        }
    }

    public RailInclinationRatio RailInclinationRatio
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            
            // The active geometry object follows the new ratio, so both values stay in step.
            if (RailGeometry is { } railGeometry)
            {
                railGeometry.RailInclination = value;
            }
            
            OnPropertyChanged();
            DetectionInvalidated?.Invoke(this, EventArgs.Empty);
        }
    } = RailInclinationRatio.OneInTwenty;

    public VisibleRailPart VisiblePart
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
            DetectionInvalidated?.Invoke(this, EventArgs.Empty);
        }
    } = VisibleRailPart.Both;

    /// <summary>
    /// Gets or sets the reference gauge distance.
    /// </summary>
    public double ReferenceGauge
    {
        // No backing field: every read and write goes to the shared WpfCoreSettings.Default.
        get => WpfCoreSettings.Default.ReferenceGauge;
        set
        {
            WpfCoreSettings.Default.ReferenceGauge = value;
            OnPropertyChanged();
            // The validator compares gauge with cant, so changing one also notifies the other's
            // binding.
            OnPropertyChanged(nameof(BaseCant));
            DetectionInvalidated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// Gets or sets the base cant.
    /// </summary>
    public double BaseCant
    {
        get => WpfCoreSettings.Default.CantBase;
        set
        {
            WpfCoreSettings.Default.CantBase = value;
            OnPropertyChanged();
            OnPropertyChanged(nameof(ReferenceGauge));
            DetectionInvalidated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// No equality check: every assignment notifies, even when the value is unchanged.
    /// </summary>
    public double StepSize
    {
        get;
        set
        {
            field = value;
            OnPropertyChanged();
        }
    } = 3;

    /// <summary>
    /// How many of the newest accepted results the track prediction is fitted through.
    /// </summary>
    public int NumberOfKnotsForPrediction { get; } = 10;

    public bool AutomaticDetection
    {
        get;
        set
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged();
            }
        }
    } = true;

    /// <summary>
    /// Converts the whole percent to a fraction, for example 80 gives 0.8.
    /// </summary>
    public double AutomationThreshold => AutomationThresholdPercent / 100.0;

    public int AutomationThresholdPercent
    {
        get;
        set
        {
            if (field != value)
            {
                field = value;
                OnPropertyChanged();
            }
        }
    } = 80;

    public ObservableCollection<RailGeometry> RailGeometries { get; } = [];

    public RailInclinationRatio[] RailInclinationRatios =>
        [RailInclinationRatio.OneInTwenty, RailInclinationRatio.OneInForty];

    public bool IsExpanded
    {
        get;
        set
        {
            if (field == value)
            {
                return;
            }

            field = value;
            OnPropertyChanged();
        }
    } = true;

    /// <summary>
    /// Refills the list from ProfileService and selects the first entry, or null if there is none.
    /// Selecting a different instance raises DetectionInvalidated.
    /// </summary>
    internal ValueTask OnProjectLoadedAsync(GedoScan2Project project)
    {
        RailGeometries.Clear();
        foreach (var railGeometry in ProfileService.EnumerateRailFigures())
        {
            RailGeometries.Add(railGeometry);
        }

        RailGeometry = RailGeometries.FirstOrDefault();
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Only the list is cleared. RailGeometry keeps its current value, and no invalidation is
    /// raised.
    /// </summary>
    internal ValueTask OnProjectClosedAsync()
    {
        RailGeometries.Clear();
        return ValueTask.CompletedTask;
    }

    /// <summary>
    /// Created on first access and cached in the property's backing field.
    /// </summary>
    public CommandBase OpenRailGeometryCommand =>
        field ??= new OpenRailGeometryCommand(this);

    protected override IValidator<TrackDetectorSettingsViewModel> Validator() =>
        new TrackDetectorSettingsValidator();
}
